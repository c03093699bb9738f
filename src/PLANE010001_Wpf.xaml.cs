/*
 * Lets the user pick one Revit element and inspect it: the window hides while PickObject runs,
 * stores the element in theEle and enables the editing controls. comboBox chooses what to read:
 * category, family name, type name, type parameters or instance parameters. For the two parameter
 * kinds, the names go into theParas and comboBox2, and choosing one shows its formatted value in
 * textBox. textBox2 holds comma-separated separator tokens that cut textBox's text into pieces;
 * these fill ChooseIndex and ChooseValue, and comboBox3 picks which piece textBox5 shows. The Get
 * helpers share one dispatch on the element's runtime class name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Collections.ObjectModel;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using enOrCn;
using PhUtility;

namespace PlaneDe_Rev
{
    public partial class PLANE010001_Wpf : System.Windows.Window
    {
        /// <summary>
        /// Document used to resolve element and type ids. It is assigned only in the constructor,
        /// and the GetElement call in button_Click and the Grid branches depend on it.
        /// </summary>
        public Document doc = null;
        /// <summary>
        /// Source of the active UIDocument whose Selection performs the pick in button_Click; set
        /// once in the constructor.
        /// </summary>
        public ExternalCommandData commandData = null;
        /// <summary>
        /// Element from the last successful pick. It stays null until a pick succeeds and is never
        /// reset, so a cancelled pick keeps the previous element. comboBox_SelectionChanged does
        /// nothing while it is null.
        /// </summary>
        public Element theEle = null;

        // 过滤条件字符的集合
        public ObservableCollection<string> filterStr = new ObservableCollection<string>();
        // 临时参数名
        public List<string> theParas = new List<string>();
        // 临时标记索引
        public List<int> ChooseIndex = new List<int>();
        /// <summary>
        /// Parallel to ChooseIndex: position i holds the i-th piece cut from textBox's text, while
        /// ChooseIndex holds i itself, so a comboBox3 position reads straight into this list. Both
        /// lists are replaced together in textBox2_TextChanged.
        /// </summary>
        public List<string> ChooseValue = new List<string>();

        /// <summary>
        /// 
        ///    拾取Revit构件并读取其参数
        /// 
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="CommandData"></param>
        /// <param name="Rec"></param>
        public PLANE010001_Wpf(Autodesk.Revit.DB.Document Doc, ExternalCommandData CommandData, Autodesk.Revit.DB.Rectangle Rec)
        {
            // Must run before any named control such as listBox is touched, because it creates
            // those controls from the XAML.
            InitializeComponent();
            // 赋值
            this.doc = Doc;
            this.commandData = CommandData;
            // 窗体出现的起始坐标，位于Revit界面左上角
            this.Top = Rec.Top;
            this.Left = Rec.Left;

            // filterStr is an ObservableCollection, so strings appended later in button4_Click
            // raise change notifications without a fresh DataContext assignment.
            this.listBox.DataContext = filterStr;
        }
        #region 方法

        /// <summary>
        /// 得到图元的族名称
        /// </summary>
        /// <param name="ele"></param>
        /// <returns></returns>
        private string GetFamilyName(Element ele)
        {
            // Chooses a label by the exact runtime class name rather than a type test. A
            // FamilyInstance subclass whose class is not named AnnotationSymbol therefore falls to
            // the last branch and gets "-". Family instances and annotation symbols report their
            // family's name. Floor, Wall, TextNote, Dimension, SpotDimension and Grid get fixed
            // labels. DetailLine, RevisionCloud and every unlisted class get "-".
            string theFam = null;
            string eleType = ele.GetType().Name;
            if(eleType == "FamilyInstance" || eleType == "AnnotationSymbol")
            {
                FamilyInstance fins = ele as FamilyInstance;
                theFam = fins.Symbol.Family.Name;
            }
            else if(eleType == "Floor")
            {
                Floor aFloor = ele as Floor;
                theFam = "系统族:楼板";
            }
            else if(eleType == "Wall")
            {
                Wall aWall = ele as Wall;
                theFam = "系统族:基本墙";
            }
            else if(eleType == "TextNote")
            {
                TextNote aText = ele as TextNote;
                theFam = "系统族:文字";
            }
            else if(eleType == "Dimension")
            {
                Dimension dim = ele as Dimension;
                theFam = "系统族:尺寸标注";
            }
            else if(eleType == "SpotDimension")
            {
                SpotDimension adim = ele as SpotDimension;
                theFam = "系统族:高程点";
            }
            else if(eleType == "Grid")
            {
                Autodesk.Revit.DB.Grid gri = ele as Autodesk.Revit.DB.Grid;
                theFam = "系统族:轴网";
            }
            else if(eleType == "DetailLine")
            {
                DetailLine dl = ele as DetailLine;
                theFam = "-";
            }
            else if(eleType == "RevisionCloud")
            {
                RevisionCloud rc = ele as RevisionCloud;
                theFam = "-";
            }
            else
            {
                theFam = "-";
            }
            return theFam;
        }

        /// <summary>
        /// 得到图元的实例类型名称
        /// </summary>
        /// <param name="ele"></param>
        /// <returns></returns>
        private string GetSymbolName(Element ele)
        {
            // Same runtime-name dispatch as GetFamilyName, but returns the name of the element's
            // type object; for Grid, that type is fetched through doc by its type id. DetailLine
            // gives its line style name, while RevisionCloud and unlisted classes give the
            // element's own Name.
            string theName = null;
            string eleType = ele.GetType().Name;
            if(eleType == "FamilyInstance" || eleType == "AnnotationSymbol")
            {
                FamilyInstance fins = ele as FamilyInstance;
                theName = fins.Symbol.Name;
            }
            else if(eleType == "Floor")
            {
                Floor aFloor = ele as Floor;
                theName = aFloor.FloorType.Name;
            }
            else if(eleType == "Wall")
            {
                Wall aWall = ele as Wall;
                theName = aWall.WallType.Name;
            }
            else if(eleType == "TextNote")
            {
                TextNote aText = ele as TextNote;
                theName = aText.TextNoteType.Name;
            }
            else if(eleType == "Dimension")
            {
                Dimension dim = ele as Dimension;
                theName = dim.DimensionType.Name;
            }
            else if(eleType == "SpotDimension")
            {
                SpotDimension adim = ele as SpotDimension;
                theName = adim.SpotDimensionType.Name;
            }
            else if(eleType == "Grid")
            {
                Autodesk.Revit.DB.Grid gri = ele as Autodesk.Revit.DB.Grid;
                GridType aGri = doc.GetElement(gri.GetTypeId()) as GridType;
                theName = aGri.Name;
            }
            else if(eleType == "DetailLine")
            {
                DetailLine dl = ele as DetailLine;
                theName = "-";
                theName = dl.LineStyle.Name;
            }
            else if(eleType == "RevisionCloud")
            {
                RevisionCloud rc = ele as RevisionCloud;
                theName = "-";
                theName = rc.Name;
            }
            else
            {
                theName = "-";
                theName = ele.Name;
            }
            return theName;
        }

        /// <summary>
        /// 得到图元的类型参数列表
        /// </summary>
        /// <param name="ele"></param>
        /// <returns></returns>
        private List<string> GetSymbolPara(Element ele)
        {
            // Collects type-level parameter names, in the order the type's Parameters set
            // enumerates them, for the same classes GetSymbolName handles. DetailLine,
            // RevisionCloud and unlisted classes return an empty list, so comboBox2 then offers
            // nothing. Names are not de-duplicated; if two parameters share a name,
            // GetSymbolParaValue resolves both entries to the first match. The class list here
            // must stay in step with GetSymbolParaValue, or a listed name would yield no value.
            List<string> paraList = new List<string>();
            string eleType = ele.GetType().Name;
            if(eleType == "FamilyInstance" || eleType == "AnnotationSymbol")
            {
                FamilyInstance fins = ele as FamilyInstance;
                foreach(Parameter p in fins.Symbol.Parameters)
                {
                    paraList.Add(p.Definition.Name);
                }
            }
            else if(eleType == "Floor")
            {
                Floor aFloor = ele as Floor;
                foreach(Parameter p in aFloor.FloorType.Parameters)
                {
                    paraList.Add(p.Definition.Name);
                }
            }
            else if(eleType == "Wall")
            {
                Wall aWall = ele as Wall;
                foreach(Parameter p in aWall.WallType.Parameters)
                {
                    paraList.Add(p.Definition.Name);
                }
            }
            else if(eleType == "TextNote")
            {
                TextNote aText = ele as TextNote;
                foreach(Parameter p in aText.TextNoteType.Parameters)
                {
                    paraList.Add(p.Definition.Name);
                }
            }
            else if(eleType == "Dimension")
            {
                Dimension dim = ele as Dimension;
                foreach(Parameter p in dim.DimensionType.Parameters)
                {
                    paraList.Add(p.Definition.Name);
                }
            }
            else if(eleType == "SpotDimension")
            {
                SpotDimension adim = ele as SpotDimension;
                foreach(Parameter p in adim.SpotDimensionType.Parameters)
                {
                    paraList.Add(p.Definition.Name);
                }
            }
            else if(eleType == "Grid")
            {
                Autodesk.Revit.DB.Grid gri = ele as Autodesk.Revit.DB.Grid;
                GridType aGri = doc.GetElement(gri.GetTypeId()) as GridType;
                foreach(Parameter p in aGri.Parameters)
                {
                    paraList.Add(p.Definition.Name);
                }
            }
            else if(eleType == "DetailLine")
            {
                DetailLine dl = ele as DetailLine;
            }
            else if(eleType == "RevisionCloud")
            {
                RevisionCloud rc = ele as RevisionCloud;
            }
            else
            {
            }
            return paraList;
        }

        /// <summary>
        /// 得到图图元的实例参数列表
        /// </summary>
        /// <param name="ele"></param>
        /// <returns></returns>
        private List<string> GetInslPara(Element ele)
        {
            // Lists every instance parameter name in enumeration order, with no class dispatch, so
            // it works for any element. The list becomes theParas, and GetInslParaValue later
            // finds the value by name rather than by position.
            List<string> paraList = new List<string>();
            foreach(Parameter p in ele.Parameters)
            {
                paraList.Add(p.Definition.Name);
            }
            return paraList;
        }

        /// <summary>
        /// 获取实例参数值
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="paraName"></param>
        /// <returns></returns>
        private string GetInslParaValue(Element ele, string paraName)
        {
            // Returns the value of the first instance parameter whose definition name matches. It
            // returns null when no name matches or when the storage type is None, since no branch
            // handles None. A String parameter can also yield null from AsString.
            string strVal = null;
            foreach(Parameter p in ele.Parameters)
            {
                if(p.Definition.Name == paraName)
                {
                    if(p.StorageType == StorageType.Double)
                    {
                        // Every Double is multiplied by 304.8 and written with one decimal in the
                        // current culture, whatever the parameter measures. For example, 2.0
                        // becomes 609.6 and shows "609.6", and 0.0328 becomes 9.99744 and rounds
                        // to "10.0".
                        strVal = (p.AsDouble() * 304.8).ToString("f1");
                    }
                    else if(p.StorageType == StorageType.ElementId)
                    {
                        strVal = p.AsElementId().ToString();
                    }
                    else if(p.StorageType == StorageType.Integer)
                    {
                        strVal = p.AsInteger().ToString();
                    }
                    else if(p.StorageType == StorageType.String)
                    {
                        strVal = p.AsString();
                    }
                    // Stops at the first name match, so later parameters with the same name are
                    // never read.
                    break;
                }
            }
            return strVal;
        }


        /// <summary>
        /// 获取类型参数值
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="paraName"></param>
        /// <returns></returns>
        private string GetSymbolParaValue(Element ele, string paraName)
        {
            // Combines GetSymbolPara's class dispatch with GetInslParaValue's formatting: it
            // searches the type's parameters for the first name match and converts that value the
            // same way. It returns null for DetailLine, RevisionCloud and unlisted classes, and
            // whenever the name is absent. A change to the class list or to the formatting must be
            // repeated in every branch and in GetInslParaValue to keep type and instance values
            // consistent.
            string strVal = null;
            string eleType = ele.GetType().Name;
            if(eleType == "FamilyInstance" || eleType == "AnnotationSymbol")
            {
                FamilyInstance fins = ele as FamilyInstance;
                foreach(Parameter p in fins.Symbol.Parameters)
                {
                    if(p.Definition.Name == paraName)
                    {
                        if(p.StorageType == StorageType.Double)
                        {
                            strVal = (p.AsDouble() * 304.8).ToString("f1");
                        }
                        else if(p.StorageType == StorageType.ElementId)
                        {
                            strVal = p.AsElementId().ToString();
                        }
                        else if(p.StorageType == StorageType.Integer)
                        {
                            strVal = p.AsInteger().ToString();
                        }
                        else if(p.StorageType == StorageType.String)
                        {
                            strVal = p.AsString();
                        }
                        break;
                    }
                }
            }
            else if(eleType == "Floor")
            {
                Floor aFloor = ele as Floor;
                foreach(Parameter p in aFloor.FloorType.Parameters)
                {
                    if(p.Definition.Name == paraName)
                    {
                        if(p.StorageType == StorageType.Double)
                        {
                            strVal = (p.AsDouble() * 304.8).ToString("f1");
                        }
                        else if(p.StorageType == StorageType.ElementId)
                        {
                            strVal = p.AsElementId().ToString();
                        }
                        else if(p.StorageType == StorageType.Integer)
                        {
                            strVal = p.AsInteger().ToString();
                        }
                        else if(p.StorageType == StorageType.String)
                        {
                            strVal = p.AsString();
                        }
                        break;
                    }
                }
            }
            else if(eleType == "Wall")
            {
                Wall aWall = ele as Wall;
                foreach(Parameter p in aWall.WallType.Parameters)
                {
                    if(p.Definition.Name == paraName)
                    {
                        if(p.StorageType == StorageType.Double)
                        {
                            strVal = (p.AsDouble() * 304.8).ToString("f1");
                        }
                        else if(p.StorageType == StorageType.ElementId)
                        {
                            strVal = p.AsElementId().ToString();
                        }
                        else if(p.StorageType == StorageType.Integer)
                        {
                            strVal = p.AsInteger().ToString();
                        }
                        else if(p.StorageType == StorageType.String)
                        {
                            strVal = p.AsString();
                        }
                        break;
                    }
                }
            }
            else if(eleType == "TextNote")
            {
                TextNote aText = ele as TextNote;
                foreach(Parameter p in aText.TextNoteType.Parameters)
                {
                    if(p.Definition.Name == paraName)
                    {
                        if(p.StorageType == StorageType.Double)
                        {
                            strVal = (p.AsDouble() * 304.8).ToString("f1");
                        }
                        else if(p.StorageType == StorageType.ElementId)
                        {
                            strVal = p.AsElementId().ToString();
                        }
                        else if(p.StorageType == StorageType.Integer)
                        {
                            strVal = p.AsInteger().ToString();
                        }
                        else if(p.StorageType == StorageType.String)
                        {
                            strVal = p.AsString();
                        }
                        break;
                    }
                }
            }
            else if(eleType == "Dimension")
            {
                Dimension dim = ele as Dimension;
                foreach(Parameter p in dim.DimensionType.Parameters)
                {
                    if(p.Definition.Name == paraName)
                    {
                        if(p.StorageType == StorageType.Double)
                        {
                            strVal = (p.AsDouble() * 304.8).ToString("f1");
                        }
                        else if(p.StorageType == StorageType.ElementId)
                        {
                            strVal = p.AsElementId().ToString();
                        }
                        else if(p.StorageType == StorageType.Integer)
                        {
                            strVal = p.AsInteger().ToString();
                        }
                        else if(p.StorageType == StorageType.String)
                        {
                            strVal = p.AsString();
                        }
                        break;
                    }
                }
            }
            else if(eleType == "SpotDimension")
            {
                SpotDimension adim = ele as SpotDimension;
                foreach(Parameter p in adim.SpotDimensionType.Parameters)
                {
                    if(p.Definition.Name == paraName)
                    {
                        if(p.StorageType == StorageType.Double)
                        {
                            strVal = (p.AsDouble() * 304.8).ToString("f1");
                        }
                        else if(p.StorageType == StorageType.ElementId)
                        {
                            strVal = p.AsElementId().ToString();
                        }
                        else if(p.StorageType == StorageType.Integer)
                        {
                            strVal = p.AsInteger().ToString();
                        }
                        else if(p.StorageType == StorageType.String)
                        {
                            strVal = p.AsString();
                        }
                        break;
                    }
                }
            }
            else if(eleType == "Grid")
            {
                // As in GetSymbolName, the grid's type comes from a document lookup by type id
                // rather than from a property of the element.
                Autodesk.Revit.DB.Grid gri = ele as Autodesk.Revit.DB.Grid;
                GridType aGri = doc.GetElement(gri.GetTypeId()) as GridType;
                foreach(Parameter p in aGri.Parameters)
                {
                    if(p.Definition.Name == paraName)
                    {
                        if(p.StorageType == StorageType.Double)
                        {
                            strVal = (p.AsDouble() * 304.8).ToString("f1");
                        }
                        else if(p.StorageType == StorageType.ElementId)
                        {
                            strVal = p.AsElementId().ToString();
                        }
                        else if(p.StorageType == StorageType.Integer)
                        {
                            strVal = p.AsInteger().ToString();
                        }
                        else if(p.StorageType == StorageType.String)
                        {
                            strVal = p.AsString();
                        }
                        break;
                    }
                }
            }
            else if(eleType == "DetailLine")
            {
                DetailLine dl = ele as DetailLine;
            }
            else if(eleType == "RevisionCloud")
            {
                RevisionCloud rc = ele as RevisionCloud;
            }
            else
            {
            }
            return strVal;
        }

        #endregion

        #region 事件

        /// <summary>
        /// 选择元素
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            // 1 隐藏对话框
            this.Visibility = System.Windows.Visibility.Hidden;
            // 2 选择图形
            try
            {
                // Runs after the window has been hidden so the user can click in the Revit view.
                // PickObject with ObjectType.Element accepts whole elements only and throws when
                // the user cancels with Esc. The catch then reshows the window without enabling
                // the controls and with theEle unchanged.
                UIDocument UIdoc = this.commandData.Application.ActiveUIDocument;
                Reference r = UIdoc.Selection.PickObject(ObjectType.Element, "请选择对象[Esc退出]");               
                theEle = doc.GetElement(r.ElementId);
                // 2 允许控件
                comboBox.IsEnabled = true;
                textBox.IsEnabled = true;
                textBox2.IsEnabled = true;
                textBox4.IsEnabled = true;
                // ShowDialog blocks until the window is closed, so this click handler does not
                // return before then.
                this.ShowDialog();
            }
            catch
            {
                this.ShowDialog();
            }
        }

        /// <summary>
        /// Appends the same fixed string to filterStr on every click, so repeated clicks add
        /// duplicate entries.
        /// </summary>
        private void button4_Click(object sender, RoutedEventArgs e)
        {
            MyClass.FilterCondition filterCondition = new MyClass.FilterCondition();
            filterStr.Add("1212121212");
        }

        /// <summary>
        /// Index 0 shows the category name, 1 the family label and 2 the type name directly in
        /// textBox. Indexes 3 and 4 only replace theParas with type or instance parameter names and
        /// hand the list to comboBox2. textBox keeps its old text until a parameter is chosen.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(theEle != null)
            {
                int index = comboBox.SelectedIndex;
                if(index == 0)
                {
                    textBox.Text = theEle.Category.Name;
                }
                else if(index == 1)
                {
                    textBox.Text = GetFamilyName(theEle);
                }
                else if(index == 2)
                {
                    textBox.Text = GetSymbolName(theEle);
                }
                else if(index == 3)
                {
                    // theParas is reassigned before comboBox2 receives it, so
                    // comboBox2_SelectionChanged, which indexes theParas by comboBox2's position,
                    // reads the list now displayed.
                    theParas = GetSymbolPara(theEle);
                    comboBox2.DataContext = theParas;
                }
                else if(index == 4)
                {
                    theParas = GetInslPara(theEle);
                    comboBox2.DataContext = theParas;
                }
            }


        }

        /// <summary>
        /// Maps the chosen comboBox2 position back to a name through theParas, then reads the value
        /// according to comboBox's current kind. Kinds other than 3 and 4 leave textBox untouched.
        /// </summary>
        private void comboBox2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int kindIndex = comboBox.SelectedIndex;
            int index = comboBox2.SelectedIndex;
            // SelectedIndex is -1 when nothing is selected. theParas stays empty until kind 3 or 4
            // runs after a pick, and theEle is never reset, so passing this check also means
            // theEle is set.
            if(index < 0 || index >= theParas.Count)
            {
                return;
            }
            string selPara = theParas[index];
            if(kindIndex == 3)
            {
                textBox.Text = GetSymbolParaValue(theEle, selPara);
            }
            else if(kindIndex == 4)
            {
                textBox.Text = GetInslParaValue(theEle, selPara);
            }
        }

        /// <summary>
        /// Treats textBox2 as a comma-separated list of separator tokens and applies them to
        /// textBox's current text. Tokens "-,_" on "A-B_C" put "A B C" in textBox4 and give pieces
        /// A, B, C at indexes 0 to 2, with textBox5 showing "A". Tokens are replaced in the order
        /// written, so an earlier token can consume text a later one would match: tokens "ab,b" on
        /// "xaby" give "x y" and the pieces "x" and "y".
        /// </summary>
        private void textBox2_TextChanged(object sender, TextChangedEventArgs e)
        {
            string symbols = textBox2.Text;
            string completeStr = textBox.Text;
            string selStr = textBox.Text;
            // Empty entries are dropped, so a comma can never itself be a token. With no tokens,
            // textBox4 gets the text unchanged, and the split below still cuts the text at any
            // commas it already contains.
            string[] strArr = symbols.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for(int i = 0; i < strArr.Length; i++)
            {
                completeStr = completeStr.Replace(strArr[i], " ");
                selStr = selStr.Replace(strArr[i], ",");
            }
            textBox4.Text = completeStr;

            // Adjacent separators leave empty entries that this split drops. "A--B" with token "-"
            // gives two pieces, while textBox4 keeps both spaces as "A  B".
            strArr = selStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            ChooseIndex = new List<int>();
            ChooseValue = new List<string>();
            for(int i = 0; i < strArr.Length; i++)
            {
                ChooseIndex.Add(i);
                ChooseValue.Add(strArr[i]);
            }
            // When no piece remains, comboBox3 and textBox5 keep their earlier content.
            // ChooseValue is already empty, so comboBox3_SelectionChanged returns early until new
            // pieces exist.
            if(strArr.Length != 0)
            {
                comboBox3.DataContext = ChooseIndex;
                // ChooseIndex[0] is always 0. Setting it raises comboBox3_SelectionChanged only
                // when the selection actually changes, so textBox5 is also set directly for the
                // case where index 0 was already selected.
                comboBox3.SelectedIndex = ChooseIndex[0];
                textBox5.Text = ChooseValue[0];
            }
        }

        /// <summary>
        /// Shows the piece at the chosen position; because ChooseIndex holds 0 to n-1, the combo
        /// position equals the ChooseValue index. The range check covers -1 and positions beyond a
        /// list that was rebuilt shorter.
        /// </summary>
        private void comboBox3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = comboBox3.SelectedIndex;
            if(index < 0 || index >= ChooseValue.Count)
            {
                return;
            }
            textBox5.Text = ChooseValue[index];
        }
        #endregion

    }
}
