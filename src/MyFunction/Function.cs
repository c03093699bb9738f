/*
 * Shared helpers for the plan commands, each working directly on the Revit document API. They
 * cover finding the add-in folder and the view window, linking, finding and removing CAD links,
 * loading families, and rewriting text and dimension fonts in the project and in annotation
 * families. They also set up shared parameters and line styles and do small file checks. Most
 * editing helpers open and commit their own Transaction, so callers must not have one open;
 * LoadFamilySym and DetailCurveStyle instead need a transaction from the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MyProjectInfo;

namespace MyFunction
{
    /// <summary>
    /// 平面模块公用函数
    /// </summary>
    public static partial class Function
    {
        /// <summary>
        /// BIMI程序所在路径(Axis.dat、matchCAD.dat及Familys_Rev所在文件夹)
        /// </summary>
        public static string GetBIMIPath(ExternalCommandData commandData)
        {
            return Path.GetDirectoryName(typeof(Function).Assembly.Location);
        }

        /// <summary>
        /// 当前活动视图窗口的位置(用于窗体定位)
        /// </summary>
        public static Rectangle GetWindowRectangle(ExternalCommandData commandData)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            // Looks for the open UI view that shows the active view, and falls back to the main
            // window extents when none does.
            foreach (UIView uiview in uidoc.GetOpenUIViews())
            {
                if (uiview.ViewId == uidoc.ActiveView.Id)
                {
                    return uiview.GetWindowRectangle();
                }
            }
            return commandData.Application.MainWindowExtents;
        }

        /// <summary>
        /// 在当前视图中链接CAD文件
        /// </summary>
        public static void LinkCAD(ExternalCommandData commandData, string CadPath)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            try
            {
                using (Transaction trans = new Transaction(doc, "载入CAD链接"))
                {
                    trans.Start();
                    // The import option snaps nearly horizontal and vertical lines, and the link
                    // is placed in the active view only.
                    DWGImportOptions dwgImportOption = new DWGImportOptions();
                    dwgImportOption.AutoCorrectAlmostVHLines = true;
                    ElementId eid;
                    doc.Link(CadPath, dwgImportOption, doc.ActiveView, out eid);
                    ImportInstance ImportInst = doc.GetElement(eid) as ImportInstance;
                    // The link is unpinned so it can be moved afterwards, as MatchCADEvent's align
                    // case does with MoveElement.
                    ImportInst.Pinned = false;
                    trans.Commit();
                }
            }
            catch
            {
                // Any failure ends here, a bad path included; the transaction is disposed without
                // a commit, so its changes roll back.
                System.Windows.Forms.MessageBox.Show("载入CAD链接失败，请检查CAD链接路径是否正确！");
            }
        }

        /// <summary>
        /// 移除当前视图中指定路径的CAD链接
        /// </summary>
        public static void ReMoveCAD(ExternalCommandData commandData, string CadPath)
        {
            Document doc = commandData.Application.ActiveUIDocument.Document;
            try
            {
                CADLinkType linkType = null;
                // Searches every import instance in the document, not only those in the active
                // view, and stops at the first whose path matches.
                foreach (ImportInstance inst in new FilteredElementCollector(doc).OfClass(typeof(ImportInstance)))
                {
                    if (GetCADLinkPath(doc, inst) == CadPath)
                    {
                        linkType = doc.GetElement(inst.GetTypeId()) as CADLinkType;
                        break;
                    }
                }
                if (linkType != null)
                {
                    //删除链接类型及其实例
                    using (Transaction trans = new Transaction(doc, "移除CAD链接"))
                    {
                        trans.Start();
                        doc.Delete(linkType.Id);
                        trans.Commit();
                    }
                    System.Windows.Forms.MessageBox.Show("CAD链接已成功移除！");
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("CAD链接不存在或已被移除！");
                }
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("操作失败，请检查CAD链接路径是否有误！");
            }
        }

        /// <summary>
        /// 载入族(folder\familyName.rfa，已载入则不再载入)并返回激活的族类型(symbolName为null时取第一个)
        /// </summary>
        public static FamilySymbol LoadFamilySym(Document doc, string folder, string familyName, string symbolName)
        {
            // An already loaded family is found by name first, so the file is read only when none
            // exists; if loading fails, family stays null and the loop below throws.
            Family family = new FilteredElementCollector(doc).OfClass(typeof(Family)).FirstOrDefault(f => f.Name == familyName) as Family;
            if (family == null)
            {
                doc.LoadFamily(Path.Combine(folder, familyName + ".rfa"), out family);
            }
            foreach (ElementId id in family.GetFamilySymbolIds())
            {
                FamilySymbol symbol = doc.GetElement(id) as FamilySymbol;
                // With symbolName null the first symbol id wins; an inactive symbol is activated
                // before being returned because it cannot be placed otherwise, and the result is
                // null when no symbol has that name.
                if (symbolName == null || symbol.Name == symbolName)
                {
                    if (!symbol.IsActive)
                    {
                        symbol.Activate();
                    }
                    return symbol;
                }
            }
            return null;
        }

        /// <summary>
        /// 载入指定路径的族并放置
        /// </summary>
        public static void PlaceText(Document doc, UIDocument uidoc, string path)
        {
            FamilySymbol symbol;
            // The load is committed in its own transaction because the placement prompt must run
            // outside any transaction.
            using (Transaction trans = new Transaction(doc, "载入文注族"))
            {
                trans.Start();
                symbol = LoadFamilySym(doc, Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path), null);
                trans.Commit();
            }
            try
            {
                uidoc.PromptForFamilyInstancePlacement(symbol);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                //Esc结束放置
            }
        }

        /// <summary>
        /// 修改文字类型的字体、大小及宽度系数(原值与列表中某行原值相同且该行已修改者)，返回修改的个数
        /// </summary>
        public static int ChangFontType1(Document doc, PLANE009001 plane009001)
        {
            // Counts changed text types; each type is changed at most once, by the first changed
            // row whose old font, size and width factor all match it.
            int count = 0;
            using (Transaction trans = new Transaction(doc, "修改文字样式"))
            {
                trans.Start();
                foreach (Element type in new FilteredElementCollector(doc).OfClass(typeof(TextNoteType)))
                {
                    Parameter font = type.LookupParameter("文字字体"), size = type.LookupParameter("文字大小"), scale = type.LookupParameter("宽度系数");
                    foreach (CSimTextTypeInfo info in plane009001.TextTypeList)
                    {
                        // Size is stored in feet and compared in millimetres: 2.5 mm text is
                        // stored as about 0.0082 ft, times 304.8 gives 2.5 back, matched within
                        // 0.001.
                        if (IfTextChange(info) && font.AsString() == info.OldTextType && Math.Abs(size.AsDouble() * 304.8 - Convert.ToDouble(info.OldTextSize)) < 0.001 && Math.Abs(scale.AsDouble() - Convert.ToDouble(info.OldTextScale)) < 0.001)
                        {
                            font.Set(info.TextType);
                            // The new size comes from theSize in millimetres, converted to feet,
                            // and the new width factor from theScal.
                            size.Set(info.theSize / 304.8);
                            scale.Set(info.theScal);
                            count++;
                            break;
                        }
                    }
                }
                trans.Commit();
            }
            return count;
        }

        /// <summary>
        /// 修改文字字体(尺寸标注类型，字体与某行原字体相同者)
        /// </summary>
        public static void ChangFontType2(Document doc, PLANE009001 plane009001)
        {
            using (Transaction trans = new Transaction(doc, "修改文字字体"))
            {
                trans.Start();
                foreach (Element type in new FilteredElementCollector(doc).OfClass(typeof(DimensionType)))
                {
                    Parameter font = type.LookupParameter("文字字体");
                    // Dimension types without the font parameter are skipped; the first changed
                    // row whose old font equals the type's font supplies only the new font.
                    CSimTextTypeInfo info = font == null ? null : plane009001.TextTypeList.FirstOrDefault(t => IfTextChange(t) && t.OldTextType == font.AsString());
                    if (info != null)
                    {
                        font.Set(info.TextType);
                    }
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// 修改注释族内的文字(编辑族，有修改时重新载入)
        /// </summary>
        public static void ChangFontType2(Document doc, FamilySymbol familySymbol, PLANE009001 plane009001)
        {
            // The family is opened as a separate document, which needs doc to have no open
            // transaction; it is reloaded into doc only when at least one text type changed, and
            // is closed unsaved either way, even after an exception.
            Document familyDoc = doc.EditFamily(familySymbol.Family);
            try
            {
                if (ChangFontType1(familyDoc, plane009001) > 0)
                {
                    familyDoc.LoadFamily(doc, new MyClass.CMyFamilyLoadOptions());
                }
            }
            finally
            {
                familyDoc.Close(false);
            }
        }

        private static bool IfTextChange(CSimTextTypeInfo info)
        {
            // A row counts as changed when its font, size or scale differs from the old value.
            return info.TextType != info.OldTextType || info.TextSize != info.OldTextSize || info.TextScale != info.OldTextScale;
        }

        /// <summary>
        /// 检查模型是否已保存(未保存时提示另存)
        /// </summary>
        public static bool CheckIfModelSave(ExternalCommandData commandData, Document doc)
        {
            return PlaneDe_Rev.PlatePlugIn.TipForSaveAs(doc, commandData.Application);
        }

        /// <summary>
        /// 当前视图中链接的CAD文件路径(无则为null)
        /// </summary>
        public static string GetActiveViewCADLinkPath(Document doc)
        {
            // Returns the first link's path in collector order, or null when the active view has
            // none.
            return GetActiveViewCADLinks(doc).Select(l => GetCADLinkPath(doc, l)).FirstOrDefault();
        }

        /// <summary>
        /// 当前视图中的CAD链接
        /// </summary>
        public static IEnumerable<ImportInstance> GetActiveViewCADLinks(Document doc)
        {
            // The collector is scoped to the active view, so only links visible there are
            // returned, and enumeration is deferred until the caller iterates.
            return new FilteredElementCollector(doc, doc.ActiveView.Id).OfClass(typeof(ImportInstance)).Cast<ImportInstance>();
        }

        /// <summary>
        /// CAD链接的文件路径
        /// </summary>
        public static string GetCADLinkPath(Document doc, ImportInstance inst)
        {
            CADLinkType linkType = doc.GetElement(inst.GetTypeId()) as CADLinkType;
            // The absolute path in user-visible form, the string that callers compare with a CAD
            // path box.
            return ModelPathUtils.ConvertModelPathToUserVisiblePath(linkType.GetExternalFileReference().GetAbsolutePath());
        }

        /// <summary>
        /// 计算模型类型(PKPM/YJK)，无法识别时为null
        /// </summary>
        public static string GetModelType(string modelPath)
        {
            // Only the top folder is searched, one extension after the other, so a folder holding
            // both kinds gets the first label.
            if (!Directory.Exists(modelPath))
            {
                return null;
            }
            if (Directory.GetFiles(modelPath, "*.jws").Length > 0)
            {
                return "PKPM";
            }
            if (Directory.GetFiles(modelPath, "*.yjk").Length > 0)
            {
                return "YJK";
            }
            return null;
        }

        /// <summary>
        /// 模型ID对应的Revit模型是否已创建
        /// </summary>
        public static bool IfModelExist(Document doc, int modelId)
        {
            // True when any level's model-ID text lists modelId as a whole number, so id 1 does
            // not match 12.
            return new FilteredElementCollector(doc).OfClass(typeof(Level)).Any(l => CSimProject_Rev.IfInModel(l, new[] { modelId }));
        }

        /// <summary>
        /// 无效区域边界线样式(类型1红色，类型2白色)
        /// </summary>
        public static void DetailCurveStyle(Document doc, int type, ref DetailCurve detailCurve)
        {
            // The Lines subcategory is created on first use and recoloured on every call; any type
            // other than 1 gets the white style.
            Categories categories = doc.Settings.Categories;
            Category lines = categories.get_Item(BuiltInCategory.OST_Lines);
            string name = type == 1 ? "无效区域边界_红" : "无效区域边界_白";
            Category style = lines.SubCategories.Contains(name) ? lines.SubCategories.get_Item(name) : categories.NewSubcategory(lines, name);
            style.LineColor = type == 1 ? new Color(255, 0, 0) : new Color(255, 255, 255);
            detailCurve.LineStyle = style.GetGraphicsStyle(GraphicsStyleType.Projection);
        }

        /// <summary>
        /// 创建共享参数
        /// </summary>
        public static void CreatShareParameters(ExternalCommandData commandData, Document doc)
        {
            Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
            // A missing file is created empty so OpenSharedParameterFile has one to open; this
            // changes the application-wide shared parameter file setting.
            string file = Path.Combine(GetBIMIPath(commandData), "SharedParameters.txt");
            if (!File.Exists(file))
            {
                File.WriteAllText(file, "");
            }
            app.SharedParametersFilename = file;
            DefinitionFile definitionFile = app.OpenSharedParameterFile();
            // The group and every definition are reused when present and created otherwise, so
            // repeated calls add no duplicates.
            DefinitionGroup group = definitionFile.Groups.get_Item("TORBELOR") ?? definitionFile.Groups.Create("TORBELOR");
            //参数及其类别：模型ID集(标高及构件)、关联楼板(梁、墙)、起点/终点连接(梁)
            BuiltInCategory beam = BuiltInCategory.OST_StructuralFraming, wall = BuiltInCategory.OST_Walls;
            string[] names = { "模型ID集_TORBELOR", "关联楼板_TORBELOR", "起点连接_TORBELOR", "终点连接_TORBELOR" };
            BuiltInCategory[][] categories =
            {
                new[] { BuiltInCategory.OST_Levels, BuiltInCategory.OST_StructuralColumns, wall, beam, BuiltInCategory.OST_Floors },
                new[] { beam, wall },
                new[] { beam },
                new[] { beam },
            };
            using (Transaction trans = new Transaction(doc, "创建共享参数"))
            {
                trans.Start();
                // names[i] is bound to the categories in categories[i], so the two arrays must
                // keep the same length and order.
                for (int i = 0; i < names.Length; i++)
                {
                    CategorySet set = new CategorySet();
                    foreach (BuiltInCategory c in categories[i])
                    {
                        set.Insert(doc.Settings.Categories.get_Item(c));
                    }
                    Definition definition = group.Definitions.get_Item(names[i]) ?? group.Definitions.Create(new ExternalDefinitionCreationOptions(names[i], ParameterType.Text));
                    // Insert returns false and leaves the existing binding as it is when the
                    // definition is already bound.
                    doc.ParameterBindings.Insert(definition, new InstanceBinding(set));
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// 清理PKPM未知杆件报错信息
        /// </summary>
        public static void ClearPKPMErrorTxt(string softPath)
        {
            // File.Delete does nothing when the file is absent but throws when the folder does not
            // exist.
            File.Delete(Path.Combine(softPath, "PKPMError.txt"));
        }
    }

    /// <summary>
    /// 鼠标操作
    /// </summary>
    public static class MouseFlag
    {
        /// <summary>
        /// 在窗口中部双击鼠标中键(视图缩放到合适大小)
        /// </summary>
        public static void MouseMidDoubleClick(Rectangle rect, int wait)
        {
            // The user32 calls exist only on Windows, so elsewhere nothing happens.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }
            // Waits wait milliseconds, then centres the cursor in rect; two press-and-release
            // pairs make the double click.
            System.Threading.Thread.Sleep(wait);
            SetCursorPos((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
            for (int i = 0; i < 2; i++)
            {
                mouse_event(0x20, 0, 0, 0, 0);//中键按下
                mouse_event(0x40, 0, 0, 0, 0);//中键抬起
            }
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetCursorPos(int x, int y);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern void mouse_event(int flags, int dx, int dy, int data, int extraInfo);
    }
}
