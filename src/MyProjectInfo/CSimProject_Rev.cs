using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MyClass;
using MyWindows;

namespace MyProjectInfo
{
    /// <summary>
    /// Revit模型数据(轴网、楼层及各层构件)
    /// </summary>
    public partial class CSimProject_Rev
    {
        public ExternalCommandData commandData;
        /// <summary>
        /// BIMI程序路径
        /// </summary>
        public string SoftPath;
        /// <summary>
        /// 进度条
        /// </summary>
        public TheWindows MyWinPro;
        /// <summary>
        /// 导入错误及差异信息
        /// </summary>
        public List<ErrorOrWarningInfo> ImportErrorInfo = new List<ErrorOrWarningInfo>();

        public int AxisNum_Rev = 0;
        public CSimAxis_Rev[] Axis_Rev = new CSimAxis_Rev[1];

        public int FloorNum_Rev = 0;
        public CSimFloor_Rev[] Floor_Rev = new CSimFloor_Rev[1];

        public CSimProject_Rev(ExternalCommandData CommandData)
        {
            commandData = CommandData;
            SoftPath = MyFunction.Function.GetBIMIPath(CommandData);
        }

        /// <summary>
        /// 读取文档中的轴网
        /// </summary>
        public void GetAxisInfo_Rev(Document doc)
        {
            throw new NotImplementedException("issue 3");
        }

        /// <summary>
        /// 由轴线数据创建轴网(ifName为true时沿用轴线名称)
        /// </summary>
        public void CreateAxis_Rev(Document doc, IList<CSimAxis_Rev> axisList, bool ifName)
        {
            throw new NotImplementedException("issue 3");
        }

        /// <summary>
        /// 由当前楼层的墙、柱创建轴网
        /// </summary>
        public void CreateAxis_Rev(Document doc)
        {
            throw new NotImplementedException("issue 3");
        }

        /// <summary>
        /// 获取当前视图所在楼层
        /// </summary>
        public void GetActiveFloorInfo_Rev(Document doc)
        {
            throw new NotImplementedException("issue 3");
        }

        /// <summary>
        /// 获取当前楼层的墙
        /// </summary>
        public void GetWallInfo_Rev(Document doc)
        {
            throw new NotImplementedException("issue 3");
        }

        /// <summary>
        /// 获取各楼层的柱(modelIdList为null时取当前楼层)
        /// </summary>
        public void GetColumnInfo_Rev(Document doc, List<int> modelIdList, string str)
        {
            throw new NotImplementedException("issue 3");
        }

        /// <summary>
        /// 绘制差异标记(带标记的云线)并列出信息
        /// </summary>
        public void ShowImportErrorInfo(Document doc, string title, Rectangle rect, string tag)
        {
            throw new NotImplementedException("issue 3");
        }
    }

    /// <summary>
    /// 轴线
    /// </summary>
    public class CSimAxis_Rev
    {
        public CMyLine Axis = new CMyLine();
        public CMyPoint PtOnArc = new CMyPoint();
        public bool IsCurved = false;
        public string AxisName = null;
        public string newAxisName = null;
        public ElementId AxisId = null;
        public Grid grid = null;
        public double Radius = 0;
        public CMyPoint Center = null;

        /// <summary>
        /// 计算弧形轴线的半径及圆心
        /// </summary>
        public void GetRadiusAndCenter()
        {
            throw new NotImplementedException("issue 3");
        }
    }

    /// <summary>
    /// 错误或警告信息
    /// </summary>
    public class ErrorOrWarningInfo
    {
        public int FloorNum = 0;
        public string Title;
        public string Info;
        public XYZ Point;
        public Document doc;
        public View view;
        public double Size;

        public ErrorOrWarningInfo(int floorNum, string title, string info, XYZ point, Document Doc, double size)
        {
            FloorNum = floorNum;
            Title = title;
            Info = info;
            Point = point;
            doc = Doc;
            Size = size;
        }

        public ErrorOrWarningInfo(string title, string info, XYZ point, View View, double size)
        {
            Title = title;
            Info = info;
            Point = point;
            view = View;
            doc = View.Document;
            Size = size;
        }
    }

    /// <summary>
    /// Revit模型楼层
    /// </summary>
    public class CSimFloor_Rev
    {
        public ElementId levelId_Rev = null;
        public List<View> views_Rev = new List<View>();
        public int ColumnNum_Rev = 0;
        public CSimColumn_Rev[] Column_Rev = new CSimColumn_Rev[1];
        public int WallNum_Rev = 0;
        public CSimWall_Rev[] Wall_Rev = new CSimWall_Rev[1];
        public int BeamSpanNum_Rev = 0;
        public CSimBeamSpan_Rev[] BeamSpan_Rev = new CSimBeamSpan_Rev[1];
        public int PlateNum_Rev = 0;
        public CSimPlate_Rev[] Plate_Rev = new CSimPlate_Rev[1];
    }

    /// <summary>
    /// Revit模型中的柱(mm)
    /// </summary>
    public class CSimColumn_Rev
    {
        public double Stx;
        public double Sty;
        public double Stz;
        public FamilyInstance ColumnElement;
    }

    /// <summary>
    /// Revit模型中的墙(mm)
    /// </summary>
    public class CSimWall_Rev
    {
        public XYZ StPt;
        public XYZ EndPt;
        public Wall WallElement;
    }

    /// <summary>
    /// Revit模型中的梁段(mm)
    /// </summary>
    public class CSimBeamSpan_Rev
    {
        public XYZ StPt;
        public XYZ EndPt;
        public FamilyInstance BeamSpanElement;
    }

    /// <summary>
    /// Revit模型中的楼板(mm)
    /// </summary>
    public class CSimPlate_Rev
    {
        public List<CMyLine> OutLineList = new List<CMyLine>();
        public Floor PlateElement;
    }

    /// <summary>
    /// 公用方法
    /// </summary>
    public static class PubMathMethod
    {
        /// <summary>
        /// 删除带有指定标记的云线
        /// </summary>
        public static void DeleteColud(Document doc, string tag)
        {
            List<ElementId> ids = new List<ElementId>();
            foreach (Element e in new FilteredElementCollector(doc).OfClass(typeof(RevisionCloud)))
            {
                if (e.GetParameters("注释")[0].AsString() == tag)
                {
                    ids.Add(e.Id);
                }
            }
            using (Transaction trans = new Transaction(doc, "清除差异标记"))
            {
                trans.Start();
                doc.Delete(ids);
                trans.Commit();
            }
        }
    }
}
