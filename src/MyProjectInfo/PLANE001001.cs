/*
 * Holds the settings objects behind several bound views and stores them in files. CSimNotify
 * raises a property-change event from each setter so bound views refresh. PLANE001001 finds where
 * the saved Revit model lives, then loads and saves calculation-model links, their excluded
 * boundaries and floor choices as XML in a [ProData] folder beside the model. It uses reflection
 * helpers that turn public properties into attributes and back, and PLANE002001 reuses the same
 * path logic and helpers for sub-discipline entries. PLANE003001 and PLANE009001 keep text-note
 * family entries and text styles as tab-separated lines in the program folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MyClass;

namespace MyProjectInfo
{
    /// <summary>
    /// 绑定数据的基类(属性变化时通知界面)
    /// </summary>
    public class CSimNotify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Assigns the field and always raises PropertyChanged, even when the value is unchanged.
        /// CallerMemberName supplies the name, so a setter calling Set(ref field, value) reports
        /// its own property name.
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    /// <summary>
    /// 计算模型关联设置
    /// </summary>
    public class PLANE001001 : CSimNotify
    {
        /// <summary>
        /// Revit模型所在文件夹
        /// </summary>
        public string RevitModelPath = null;
        /// <summary>
        /// Revit模型名称(不含扩展名)
        /// </summary>
        public string RevitProName = null;
        /// <summary>
        /// 关联的计算模型
        /// </summary>
        public ObservableCollection<CSimModelRelateInfo> ModelRelate = new ObservableCollection<CSimModelRelateInfo>();
        /// <summary>
        /// 当前计算模型的楼层
        /// </summary>
        public ObservableCollection<CSimModelRelateFloorInfo> ModeFloorName = new ObservableCollection<CSimModelRelateFloorInfo>();
        /// <summary>
        /// 选中的楼层号
        /// </summary>
        public List<int> BeChooseFloors = new List<int>();

        /// <summary>
        /// Backing fields for the flags. Their properties are public, so ToXml writes them as
        /// attributes on the root element and FromXml reads them back.
        /// </summary>
        private bool ifBeam = true, ifColumn = true, ifWall = true, ifPlate = true, ifBase = true, ifActivAll = false, ifUpAll = false;
        public bool IfBeam
        {
            get { return ifBeam; }
            set { Set(ref ifBeam, value); }
        }
        public bool IfColumn
        {
            get { return ifColumn; }
            set { Set(ref ifColumn, value); }
        }
        public bool IfWall
        {
            get { return ifWall; }
            set { Set(ref ifWall, value); }
        }
        public bool IfPlate
        {
            get { return ifPlate; }
            set { Set(ref ifPlate, value); }
        }
        public bool IfBase
        {
            get { return ifBase; }
            set { Set(ref ifBase, value); }
        }
        public bool IfActivAll
        {
            get { return ifActivAll; }
            set { Set(ref ifActivAll, value); }
        }
        public bool IfUpAll
        {
            get { return ifUpAll; }
            set { Set(ref ifUpAll, value); }
        }

        /// <summary>
        /// 获取Revit模型的保存路径(未保存时返回false，ifTip为true时提示保存)
        /// </summary>
        public bool GetRevitModelPath(Document doc, ExternalCommandData commandData, bool ifTip)
        {
            // An empty PathName means the document has never been saved.
            if (doc.PathName == "")
            {
                if (ifTip)
                {
                    TaskDialog taskDialog = new TaskDialog("消息提醒");
                    taskDialog.MainContent = "当前模型未设置保存路径，请先设置！";
                    taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【保存当前项目】");
                    taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【退出且不保存】");
                    if (taskDialog.Show() == TaskDialogResult.CommandLink1)
                    {
                        // PostCommand only posts Save As; this method still returns false in every
                        // branch where the path is empty.
                        commandData.Application.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.SaveAs));
                    }
                }
                return false;
            }
            // For example, a model saved as Tower.rvt gives its folder and the name Tower.
            RevitModelPath = Path.GetDirectoryName(doc.PathName);
            RevitProName = Path.GetFileNameWithoutExtension(doc.PathName);
            return true;
        }

        /// <summary>
        /// 读取关联数据(无数据文件即未关联)
        /// </summary>
        public bool LoadModelRelateData()
        {
            // No file means the model has never been linked; that counts as success, with the
            // collections left empty.
            string file = DataFile(RevitModelPath, RevitProName, "ModelRelate.xml");
            if (!File.Exists(file))
            {
                return true;
            }
            try
            {
                XElement root = XElement.Load(file);
                // Root attributes fill this object's flag properties.
                FromXml(root, this);
                // ModelRelate and ModeFloorName are appended to rather than cleared, so loading is
                // meant for a newly created instance.
                foreach (XElement x in root.Elements("Model"))
                {
                    CSimModelRelateInfo info = FromXml(x, new CSimModelRelateInfo());
                    foreach (XElement b in x.Elements("Bound"))
                    {
                        // Each Bound element holds its Type and an ordered list of Pt children
                        // carrying X, Y and Z.
                        CMyNotUseBound bound = new CMyNotUseBound { Type = (int)b.Attribute("Type") };
                        bound.NotUseBound.AddRange(b.Elements("Pt").Select(p => new XYZ((double)p.Attribute("X"), (double)p.Attribute("Y"), (double)p.Attribute("Z"))));
                        info.NotUseBoundList.Add(bound);
                    }
                    ModelRelate.Add(info);
                }
                foreach (XElement x in root.Elements("Floor"))
                {
                    ModeFloorName.Add(FromXml(x, new CSimModelRelateFloorInfo()));
                }
                return true;
            }
            catch
            {
                // Any read or parse failure ends here, including an attribute with no matching
                // property; items added before the failure stay in the collections.
                TaskDialog.Show("消息提醒", "计算模型关联数据读取出错！");
                return false;
            }
        }

        /// <summary>
        /// 保存关联数据
        /// </summary>
        public void SaveModelRelateData()
        {
            // Only public properties become attributes, so fields such as the paths,
            // BeChooseFloors and ifNotUseBoundChange are not saved; NotUseBoundList is written by
            // hand below.
            XElement root = ToXml("ModelRelate", this);
            foreach (CSimModelRelateInfo info in ModelRelate)
            {
                XElement x = ToXml("Model", info);
                foreach (CMyNotUseBound b in info.NotUseBoundList)
                {
                    x.Add(new XElement("Bound", new XAttribute("Type", b.Type),
                        b.NotUseBound.Select(p => new XElement("Pt", new XAttribute("X", p.X), new XAttribute("Y", p.Y), new XAttribute("Z", p.Z)))));
                }
                root.Add(x);
            }
            // The resulting layout is a ModelRelate root with flag attributes, then Model children
            // holding Bound and Pt children, then Floor children.
            root.Add(ModeFloorName.Select(f => ToXml("Floor", f)));
            string file = DataFile(RevitModelPath, RevitProName, "ModelRelate.xml");
            // Creates the [ProData] folder if it is missing; saving replaces any earlier file.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            root.Save(file);
        }

        /// <summary>
        /// 模型旁[ProData]文件夹中的数据文件
        /// </summary>
        internal static string DataFile(string revitModelPath, string revitProName, string name)
        {
            // For example, a model named Tower gets a folder Tower[ProData] beside it that holds
            // the named file.
            return Path.Combine(revitModelPath, revitProName + "[ProData]", name);
        }

        /// <summary>
        /// 属性写为XML属性
        /// </summary>
        internal static XElement ToXml(string name, object o)
        {
            // Reads the properties of the runtime type and leaves out any whose value is null.
            // XAttribute formats values such as bool and double in XML form, for example true and
            // 0.5.
            return new XElement(name, o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetValue(o) != null).Select(p => new XAttribute(p.Name, p.GetValue(o))));
        }

        /// <summary>
        /// 由XML属性读回属性
        /// </summary>
        internal static T FromXml<T>(XElement x, T o)
        {
            foreach (XAttribute a in x.Attributes())
            {
                // Properties are looked up by attribute name on the static type T; an unknown name
                // gives null, and the next line then throws.
                PropertyInfo p = typeof(T).GetProperty(a.Name.LocalName);
                // The invariant culture matches the culture-neutral text that ToXml writes, so 0.5
                // reads back as 0.5 whatever the system locale.
                p.SetValue(o, Convert.ChangeType(a.Value, p.PropertyType, CultureInfo.InvariantCulture));
            }
            return o;
        }
    }

    /// <summary>
    /// 关联的计算模型
    /// </summary>
    public class CSimModelRelateInfo : CSimNotify
    {
        private int modelId;
        /// <summary>
        /// DevVector defaults to the text (0,0,0) and is kept as a string.
        /// </summary>
        private string modelPath, modelType, devVector = "(0,0,0)";
        private bool ifActiv, ifPub;
        private double off_X, off_Y, off_Z;
        public int ModelId
        {
            get { return modelId; }
            set { Set(ref modelId, value); }
        }
        public string ModelPath
        {
            get { return modelPath; }
            set { Set(ref modelPath, value); }
        }
        public string ModelType
        {
            get { return modelType; }
            set { Set(ref modelType, value); }
        }
        public bool IfActiv
        {
            get { return ifActiv; }
            set { Set(ref ifActiv, value); }
        }
        public bool IfPub
        {
            get { return ifPub; }
            set { Set(ref ifPub, value); }
        }
        public double Off_X
        {
            get { return off_X; }
            set { Set(ref off_X, value); }
        }
        public double Off_Y
        {
            get { return off_Y; }
            set { Set(ref off_Y, value); }
        }
        public double Off_Z
        {
            get { return off_Z; }
            set { Set(ref off_Z, value); }
        }
        public string DevVector
        {
            get { return devVector; }
            set { Set(ref devVector, value); }
        }
        /// <summary>
        /// 无效区域
        /// </summary>
        public List<CMyNotUseBound> NotUseBoundList = new List<CMyNotUseBound>();
        /// <summary>
        /// 无效区域是否变化
        /// </summary>
        public bool ifNotUseBoundChange = false;
    }

    /// <summary>
    /// 计算模型楼层
    /// </summary>
    public class CSimModelRelateFloorInfo : CSimNotify
    {
        /// <summary>
        /// Saved as the FloorNum and IfChoose attributes of a Floor element.
        /// </summary>
        private int floorNum;
        private bool ifChoose;
        public int FloorNum
        {
            get { return floorNum; }
            set { Set(ref floorNum, value); }
        }
        public bool IfChoose
        {
            get { return ifChoose; }
            set { Set(ref ifChoose, value); }
        }
    }

    /// <summary>
    /// 子规程设置
    /// </summary>
    public class PLANE002001
    {
        public string RevitModelPath = null;
        public string RevitProName = null;
        /// <summary>
        /// 子规程列表
        /// </summary>
        public ObservableCollection<CSimSeedRegulation> SeedRegulationList = new ObservableCollection<CSimSeedRegulation>();

        /// <summary>
        /// Reuses PLANE001001's path lookup, including its dialog. On an unsaved model both fields
        /// stay null, so SaveData does nothing and LoadData falls back to the defaults.
        /// </summary>
        public bool GetRevitModelPath(Document doc, ExternalCommandData commandData, bool ifTip)
        {
            PLANE001001 plane001001 = new PLANE001001();
            bool ifSave = plane001001.GetRevitModelPath(doc, commandData, ifTip);
            RevitModelPath = plane001001.RevitModelPath;
            RevitProName = plane001001.RevitProName;
            return ifSave;
        }

        /// <summary>
        /// 读取子规程(未保存过时为默认列表：2为墙柱提资平面，4为模板平面)
        /// </summary>
        public void LoadData()
        {
            // Cleared first, so repeated loads do not duplicate entries.
            SeedRegulationList.Clear();
            // File.Exists returns false for a null path, so an unsaved model falls through to the
            // defaults.
            if (File.Exists(DataFile()))
            {
                foreach (XElement x in XElement.Load(DataFile()).Elements("Item"))
                {
                    SeedRegulationList.Add(PLANE001001.FromXml(x, new CSimSeedRegulation()));
                }
                return;
            }
            // Each default is a name and a view-name prefix separated by one comma.
            foreach (string s in new[] { "基础平面,基础-", "墙柱平面,墙柱-", "墙柱提资平面,墙柱提资-", "梁配筋平面,梁配筋-", "模板平面,模板-" })
            {
                SeedRegulationList.Add(new CSimSeedRegulation { SeedRegulation = s.Split(',')[0], SeedRegulation_F = s.Split(',')[1] });
            }
        }

        /// <summary>
        /// 保存子规程(模型未保存时不保存)
        /// </summary>
        public void SaveData()
        {
            if (DataFile() != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(DataFile()));
                new XElement("SeedRegulation", SeedRegulationList.Select(r => PLANE001001.ToXml("Item", r))).Save(DataFile());
            }
        }

        private string DataFile()
        {
            // Null when no path is known; otherwise SeedRegulation.xml in the same [ProData]
            // folder as ModelRelate.xml.
            return RevitModelPath == null ? null : PLANE001001.DataFile(RevitModelPath, RevitProName, "SeedRegulation.xml");
        }
    }

    /// <summary>
    /// 子规程(名称及视图名称前缀)
    /// </summary>
    public class CSimSeedRegulation : CSimNotify
    {
        private string seedRegulation, seedRegulation_F;
        public string SeedRegulation
        {
            get { return seedRegulation; }
            set { Set(ref seedRegulation, value); }
        }
        public string SeedRegulation_F
        {
            get { return seedRegulation_F; }
            set { Set(ref seedRegulation_F, value); }
        }
        /// <summary>
        /// Returns the name only, without the prefix.
        /// </summary>
        public string GetName()
        {
            return SeedRegulation;
        }
    }

    /// <summary>
    /// 文注加载
    /// </summary>
    public class PLANE003001
    {
        public ObservableCollection<CSimTextInfo> TextInfoList = new ObservableCollection<CSimTextInfo>();

        /// <summary>
        /// 读取文注族列表(每行: 路径\t名称)
        /// </summary>
        public void LoadData(ExternalCommandData commandData)
        {
            // Read from the program folder rather than the model folder, so the list does not
            // depend on which model is open.
            string file = Path.Combine(MyFunction.Function.GetBIMIPath(commandData), "TextInfo.dat");
            if (!File.Exists(file))
            {
                return;
            }
            // Appends without clearing. Every line needs a tab, because s[1] is read.
            foreach (string line in File.ReadAllLines(file))
            {
                string[] s = line.Split('\t');
                TextInfoList.Add(new CSimTextInfo(s[0], s[1]));
            }
        }

        public void SaveData(ExternalCommandData commandData)
        {
            // Writes the same path-tab-name lines that LoadData reads.
            File.WriteAllLines(Path.Combine(MyFunction.Function.GetBIMIPath(commandData), "TextInfo.dat"), TextInfoList.Select(t => t.TextPath + "\t" + t.TextName));
        }
    }

    /// <summary>
    /// 文注族
    /// </summary>
    public class CSimTextInfo : CSimNotify
    {
        private string textPath, textName;
        public CSimTextInfo(string path, string name)
        {
            textPath = path;
            textName = name;
        }
        public string TextPath
        {
            get { return textPath; }
            set { Set(ref textPath, value); }
        }
        public string TextName
        {
            get { return textName; }
            set { Set(ref textName, value); }
        }
    }

    /// <summary>
    /// 文字样式管理
    /// </summary>
    public class PLANE009001
    {
        public ObservableCollection<CSimTextTypeInfo> TextTypeList = new ObservableCollection<CSimTextTypeInfo>();

        /// <summary>
        /// 读取文字样式(每行: 字体\t字高mm\t宽度系数\t原字体\t原字高mm\t原宽度系数)；无文件时取当前文档的文字类型
        /// </summary>
        public void LoadData(ExternalCommandData commandData)
        {
            // Same program-folder location as TextInfo.dat.
            string file = Path.Combine(MyFunction.Function.GetBIMIPath(commandData), "TextType.dat");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    // Lines written by SaveData have six fields, so old values come from fields
                    // four to six.
                    Add(line.Split('\t'));
                }
                return;
            }
            // Without the file, one entry is added for each distinct font, size and width-factor
            // combination among the document's text note types.
            foreach (Element type in new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document).OfClass(typeof(TextNoteType)))
            {
                // Parameters are looked up by their Chinese display names. Size is converted from
                // feet to mm and trimmed to three decimals; for example, 0.00820209 ft becomes
                // 2.5.
                string[] s = { type.LookupParameter("文字字体").AsString(), (type.LookupParameter("文字大小").AsDouble() * 304.8).ToString("0.###"), type.LookupParameter("宽度系数").AsDouble().ToString("0.###") };
                if (!TextTypeList.Any(t => t.TextType == s[0] && t.TextSize == s[1] && t.TextScale == s[2]))
                {
                    Add(s);
                }
            }
        }

        private void Add(string[] s)
        {
            // 原值为末三项(文档读取时即为当前值)
            TextTypeList.Add(new CSimTextTypeInfo { TextType = s[0], TextSize = s[1], TextScale = s[2], OldTextType = s[s.Length - 3], OldTextSize = s[s.Length - 2], OldTextScale = s[s.Length - 1] });
        }

        public void SaveData(ExternalCommandData commandData)
        {
            // Writes six tab-separated fields per line, current values then old values, which is
            // the layout LoadData expects.
            File.WriteAllLines(Path.Combine(MyFunction.Function.GetBIMIPath(commandData), "TextType.dat"), TextTypeList.Select(t => t.TextType + "\t" + t.TextSize + "\t" + t.TextScale + "\t" + t.OldTextType + "\t" + t.OldTextSize + "\t" + t.OldTextScale));
        }
    }

    /// <summary>
    /// 文字样式(字体、字高、宽度系数)
    /// </summary>
    public class CSimTextTypeInfo : CSimNotify
    {
        private string textType, textSize, textScale;
        public string TextType
        {
            get { return textType; }
            set { Set(ref textType, value); }
        }
        public string TextSize
        {
            get { return textSize; }
            set { Set(ref textSize, value); }
        }
        public string TextScale
        {
            get { return textScale; }
            set { Set(ref textScale, value); }
        }
        /// <summary>
        /// Plain fields without change notification, so editing them does not refresh bound views.
        /// </summary>
        public string OldTextType;
        public string OldTextSize;
        public string OldTextScale;
        public double theSize;
        public double theScal;
        public bool ifChange = false;
    }
}
