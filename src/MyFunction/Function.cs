using System;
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
            throw new NotImplementedException("issue 3");
        }

        /// <summary>
        /// 移除当前视图中指定路径的CAD链接
        /// </summary>
        public static void ReMoveCAD(ExternalCommandData commandData, string CadPath)
        {
            throw new NotImplementedException("issue 3");
        }

        /// <summary>
        /// 载入族(folder\familyName.rfa)并返回激活的族类型
        /// </summary>
        public static FamilySymbol LoadFamilySym(Document doc, string folder, string familyName, string symbolName)
        {
            throw new NotImplementedException("issue 4");
        }

        /// <summary>
        /// 载入指定路径的族并放置
        /// </summary>
        public static void PlaceText(Document doc, UIDocument uidoc, string path)
        {
            throw new NotImplementedException("issue 4");
        }

        /// <summary>
        /// 修改文字类型的字体、大小及宽度系数
        /// </summary>
        public static void ChangFontType1(Document doc, PLANE009001 plane009001)
        {
            throw new NotImplementedException("issue 4");
        }

        /// <summary>
        /// 修改文字字体
        /// </summary>
        public static void ChangFontType2(Document doc, PLANE009001 plane009001)
        {
            throw new NotImplementedException("issue 4");
        }

        /// <summary>
        /// 修改注释族内的文字字体
        /// </summary>
        public static void ChangFontType2(Document doc, FamilySymbol familySymbol, PLANE009001 plane009001)
        {
            throw new NotImplementedException("issue 4");
        }

        /// <summary>
        /// 检查模型是否已保存(未保存时提示另存)
        /// </summary>
        public static bool CheckIfModelSave(ExternalCommandData commandData, Document doc)
        {
            throw new NotImplementedException("issue 5");
        }

        /// <summary>
        /// 当前视图中链接的CAD文件路径(无则为null)
        /// </summary>
        public static string GetActiveViewCADLinkPath(Document doc)
        {
            throw new NotImplementedException("issue 6");
        }

        /// <summary>
        /// 计算模型类型(PKPM/YJK)，无法识别时为null
        /// </summary>
        public static string GetModelType(string modelPath)
        {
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
            return new FilteredElementCollector(doc).OfClass(typeof(Level)).Any(l => CSimProject_Rev.IfInModel(l, new[] { modelId }));
        }

        /// <summary>
        /// 无效区域边界线样式(类型1红色，类型2白色)
        /// </summary>
        public static void DetailCurveStyle(Document doc, int type, ref DetailCurve detailCurve)
        {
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
            throw new NotImplementedException("issue 8");
        }

        /// <summary>
        /// 清理PKPM未知杆件报错信息
        /// </summary>
        public static void ClearPKPMErrorTxt(string softPath)
        {
            throw new NotImplementedException("issue 8");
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
            throw new NotImplementedException("issue 8");
        }
    }
}
