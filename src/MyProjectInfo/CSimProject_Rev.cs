/*
 * Reads grids, the active view's level and that level's straight walls and columns from a Revit
 * document into 1-based arrays, and creates grids from them. Callers set up Floor_Rev[1] with
 * GetActiveFloorInfo_Rev before GetWallInfo_Rev and GetColumnInfo_Rev. Those results feed the
 * parameterless CreateAxis_Rev, which derives, sorts and names axis lines and passes them to the
 * list overload to create the grids in one transaction. ShowImportErrorInfo draws revision clouds
 * carrying a tag for the collected difference records and lists them in a floating form.
 * PubMathMethod.DeleteColud removes clouds by that same tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MyClass;
using MyWindows;
using WF = System.Windows.Forms;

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

        /// <summary>
        /// Number of grids held in Axis_Rev; entries run from index 1 to AxisNum_Rev and slot 0
        /// stays empty.
        /// </summary>
        public int AxisNum_Rev = 0;
        public CSimAxis_Rev[] Axis_Rev = new CSimAxis_Rev[1];

        /// <summary>
        /// Number of floors held in Floor_Rev, using the same 1-based layout;
        /// GetActiveFloorInfo_Rev sets it to 1.
        /// </summary>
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
            // Every grid in the document, in collector order; that order decides the index each
            // grid gets in Axis_Rev.
            List<Grid> grids = new FilteredElementCollector(doc).OfClass(typeof(Grid)).Cast<Grid>().ToList();
            AxisNum_Rev = grids.Count;
            // One extra slot makes indices 1..AxisNum_Rev valid; with no grids the array has only
            // the empty slot 0.
            Axis_Rev = new CSimAxis_Rev[AxisNum_Rev + 1];
            for (int i = 1; i <= AxisNum_Rev; i++)
            {
                Grid grid = grids[i - 1];
                // p3 is the curve point at normalized parameter 0.5, which is the midpoint of a
                // line or a point on an arc; it is kept so an arc can be rebuilt from three
                // points.
                XYZ p1 = grid.Curve.GetEndPoint(0), p2 = grid.Curve.GetEndPoint(1), p3 = grid.Curve.Evaluate(0.5, true);
                CSimAxis_Rev axis = new CSimAxis_Rev();
                // Revit stores lengths in feet, and multiplying by 304.8 gives millimetres; for
                // example, X = 10 ft becomes 3048 mm.
                axis.Axis.Stx = p1.X * 304.8; axis.Axis.Sty = p1.Y * 304.8;
                axis.Axis.Endx = p2.X * 304.8; axis.Axis.Endy = p2.Y * 304.8;
                axis.PtOnArc = new CMyPoint(p3.X * 304.8, p3.Y * 304.8, 0);
                axis.IsCurved = grid.IsCurved;
                axis.AxisName = grid.Name;
                axis.AxisId = grid.Id;
                axis.grid = grid;
                Axis_Rev[i] = axis;
            }
        }

        /// <summary>
        /// 由轴线数据创建轴网(ifName为true时沿用轴线名称)
        /// </summary>
        public void CreateAxis_Rev(Document doc, IList<CSimAxis_Rev> axisList, bool ifName)
        {
            //求标高
            List<Level> levels = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>().OrderBy(l => l.Elevation).ToList();
            // All grids are created in one transaction, so a failure before Commit rolls back
            // every grid from this call.
            using (Transaction trans = new Transaction(doc, "创建轴网"))
            {
                trans.Start();
                foreach (CSimAxis_Rev axis in axisList)
                {
                    //Axis_Rev从1开始
                    if (axis == null)
                    {
                        // Null entries are skipped, so the 1-based Axis_Rev array with its empty
                        // slot 0 can be passed in directly.
                        continue;
                    }
                    // A curved axis becomes an arc through its start, end and PtOnArc; a straight
                    // one uses the line from CMyLine.ToLine.
                    Grid grid = axis.IsCurved
                        ? Grid.Create(doc, Arc.Create(axis.Axis.GetPoint(true).ToXYZ(), axis.Axis.GetPoint(false).ToXYZ(), axis.PtOnArc.ToXYZ()))
                        : Grid.Create(doc, axis.Axis.ToLine(0));
                    // With ifName false, Revit keeps the names it assigns itself.
                    if (ifName)
                    {
                        grid.Name = axis.AxisName;
                    }
                    // The vertical extent runs from the lowest level to the highest level by
                    // elevation; with only one level it spans one foot (one internal unit) above
                    // it, so the extent is not zero.
                    grid.SetVerticalExtents(levels.First().Elevation, levels.Count > 1 ? levels.Last().Elevation : levels.First().Elevation + 1);
                    // The created grid and its id are written back into the caller's axis object.
                    axis.grid = grid;
                    axis.AxisId = grid.Id;
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// 由当前楼层的墙、柱创建轴网
        /// </summary>
        public void CreateAxis_Rev(Document doc)
        {
            // Progress is reported only when a progress window has been assigned.
            if (MyWinPro != null)
            {
                MyWinPro.ProSet(90, true, "正在创建轴网......");
            }
            // Works on the single floor set up by GetActiveFloorInfo_Rev and filled by
            // GetWallInfo_Rev and GetColumnInfo_Rev.
            CSimFloor_Rev floor = Floor_Rev[1];
            //墙轴线及柱中心的x、y向线
            List<CMyLine> lines = new List<CMyLine>();
            // pts collects every wall end and column centre; these points decide how far each axis
            // extends.
            List<XYZ> pts = new List<XYZ>();
            for (int i = 1; i <= floor.WallNum_Rev; i++)
            {
                XYZ st = floor.Wall_Rev[i].StPt, end = floor.Wall_Rev[i].EndPt;
                lines.Add(new CMyLine { Stx = st.X, Sty = st.Y, Endx = end.X, Endy = end.Y });
                pts.Add(st);
                pts.Add(end);
            }
            for (int i = 1; i <= floor.ColumnNum_Rev; i++)
            {
                double x = floor.Column_Rev[i].Stx, y = floor.Column_Rev[i].Sty;
                // Each column adds a vertical and a horizontal line through its centre; the 1000
                // length only sets the direction.
                lines.Add(new CMyLine { Stx = x, Sty = y, Endx = x, Endy = y + 1000 });
                lines.Add(new CMyLine { Stx = x, Sty = y, Endx = x + 1000, Endy = y });
                pts.Add(new XYZ(x, y, 0));
            }
            //去除重合的线，竖向轴线按x从左到右编号1、2、3…，横向轴线按y从下到上编号A、B、C…(不用I、O、Z)
            List<CSimAxis_Rev> axes = new List<CSimAxis_Rev>();
            List<CMyExtendNum> vNum = new List<CMyExtendNum>(), hNum = new List<CMyExtendNum>();
            for (int i = 0; i < lines.Count; i++)
            {
                CMyLine l = lines[i];
                // A line is dropped when any earlier line is parallel to it and lies within 0.01
                // of it, so walls and columns in one row give a single axis.
                if (lines.Take(i).Any(a => MyMath.MathCal.IfParallel(a, l, 0.01) && MyMath.MathCal.CalDist(a, l, 0.001) < 0.01))
                {
                    continue;
                }
                XYZ o = new XYZ(l.Stx, l.Sty, 0), d = new XYZ(l.Endx - l.Stx, l.Endy - l.Sty, 0).Normalize();
                // Each direction is classed by its larger component and flipped to point up (+Y)
                // or right (+X), so every axis of a kind runs the same way.
                bool vertical = Math.Abs(d.X) < Math.Abs(d.Y);
                if (vertical ? d.Y < 0 : d.X < 0)
                {
                    d = -d;
                }
                //轴线两端伸出构件范围1000mm
                double tMin = pts.Min(p => (p - o).DotProduct(d)) - 1000, tMax = pts.Max(p => (p - o).DotProduct(d)) + 1000;
                CSimAxis_Rev axis = new CSimAxis_Rev();
                // tMin and tMax are the lowest and highest projections of all points onto the
                // line, each pushed out by 1000. For example, a vertical line at x = 0 with points
                // from y = 0 to y = 6000 runs from y = -1000 to y = 7000.
                axis.Axis.Stx = o.X + d.X * tMin; axis.Axis.Sty = o.Y + d.Y * tMin;
                axis.Axis.Endx = o.X + d.X * tMax; axis.Axis.Endy = o.Y + d.Y * tMax;
                //按轴线的法向位置排序
                (vertical ? vNum : hNum).Add(new CMyExtendNum(axes.Count, vertical ? o.X * d.Y - o.Y * d.X : o.Y * d.X - o.X * d.Y));
                // axes.Count before this Add is the index stored in the number entry, which links
                // the sorted keys back to this axis. The key is the signed normal offset: o.X for
                // an upward vertical line and o.Y for a rightward horizontal one.
                axes.Add(axis);
            }
            // Sorting by that key numbers vertical axes from left to right and letters horizontal
            // axes from bottom to top.
            List<CSimAxis_Rev> vAxis = vNum.OrderBy(n => n.Dist).Select(n => axes[n.Num]).ToList();
            List<CSimAxis_Rev> hAxis = hNum.OrderBy(n => n.Dist).Select(n => axes[n.Num]).ToList();
            string letters = "ABCDEFGHJKLMNPQRSTUVWXY";
            for (int i = 0; i < vAxis.Count; i++)
            {
                vAxis[i].AxisName = (i + 1).ToString();
            }
            for (int i = 0; i < hAxis.Count; i++)
            {
                // After the 23 letters the cycle restarts with a count suffix: i = 22 gives Y, i =
                // 23 gives A1 and i = 47 gives B2.
                hAxis[i].AxisName = letters[i % letters.Length] + (i < letters.Length ? "" : (i / letters.Length).ToString());
            }
            // Vertical axes are created before horizontal ones, and the generated names are
            // applied.
            CreateAxis_Rev(doc, vAxis.Concat(hAxis).ToList(), true);
        }

        /// <summary>
        /// 获取当前视图所在楼层
        /// </summary>
        public void GetActiveFloorInfo_Rev(Document doc)
        {
            // Replaces any earlier floors with one floor at index 1, taken from the active view's
            // generating level; the active view must have such a level.
            FloorNum_Rev = 1;
            Floor_Rev = new CSimFloor_Rev[2];
            Floor_Rev[1] = new CSimFloor_Rev();
            Floor_Rev[1].levelId_Rev = doc.ActiveView.GenLevel.Id;
            Floor_Rev[1].views_Rev.Add(doc.ActiveView);
        }

        /// <summary>
        /// 获取当前楼层的墙
        /// </summary>
        public void GetWallInfo_Rev(Document doc)
        {
            if (MyWinPro != null)
            {
                MyWinPro.ProSet(30, true, "正在读取墙信息......");
            }
            // Needs GetActiveFloorInfo_Rev to have run; the wall count restarts from 0 on each
            // call.
            CSimFloor_Rev floor = Floor_Rev[1];
            //只取直墙
            floor.WallNum_Rev = 0;
            // Keeps walls on that level whose location curve is a straight Line, and passes each
            // one to AddWall.
            foreach (Wall wall in new FilteredElementCollector(doc).OfClass(typeof(Wall)).Cast<Wall>()
                .Where(w => w.LevelId == floor.levelId_Rev && w.Location is LocationCurve && ((LocationCurve)w.Location).Curve is Line))
            {
                AddWall(floor, wall);
            }
        }

        /// <summary>
        /// 获取各楼层的柱(modelIdList为null时取当前楼层)
        /// </summary>
        public void GetColumnInfo_Rev(Document doc, List<int> modelIdList, string str)
        {
            // When a model id list is given, the columns come from GetModelColumnInfo_Rev instead,
            // and no progress is reported here.
            if (modelIdList != null)
            {
                GetModelColumnInfo_Rev(doc, modelIdList);
                return;
            }
            if (MyWinPro != null)
            {
                MyWinPro.ProSet(60, true, "正在读取柱信息" + str + "......");
            }
            CSimFloor_Rev floor = Floor_Rev[1];
            //只取直柱
            floor.ColumnNum_Rev = 0;
            // Structural-column family instances on the floor's level that have a point location;
            // instances located by a curve are skipped. The column count restarts from 0 on each
            // call.
            foreach (FamilyInstance column in new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_StructuralColumns).OfClass(typeof(FamilyInstance))
                .Cast<FamilyInstance>().Where(c => c.LevelId == floor.levelId_Rev && c.Location is LocationPoint))
            {
                AddColumn(floor, column);
            }
        }

        /// <summary>
        /// 绘制差异标记(带标记的云线)并列出信息
        /// </summary>
        public void ShowImportErrorInfo(Document doc, string title, Rectangle rect, string tag)
        {
            // With no records there is no transaction and no form.
            if (ImportErrorInfo.Count == 0)
            {
                return;
            }
            using (Transaction trans = new Transaction(doc, "绘制差异标记"))
            {
                trans.Start();
                // A cloud needs a revision; the first existing revision is reused, and a new one
                // is created only if the document has none.
                Revision revision = new FilteredElementCollector(doc).OfClass(typeof(Revision)).FirstElement() as Revision ?? Revision.Create(doc);
                foreach (ErrorOrWarningInfo info in ImportErrorInfo)
                {
                    //以信息点为中心、边长Size的云线
                    double r = info.Size / 2;
                    // Corner offsets of a square with side Size; for example, Size 2000 puts the
                    // corners at ±1000 around Point. Index (i + 1) % 4 closes the last edge back
                    // to the first corner.
                    XYZ[] c = { new XYZ(-r, -r, 0), new XYZ(r, -r, 0), new XYZ(r, r, 0), new XYZ(-r, r, 0) };
                    List<Curve> curves = new List<Curve>();
                    for (int i = 0; i < 4; i++)
                    {
                        curves.Add(Line.CreateBound(info.Point + c[i], info.Point + c[(i + 1) % 4]));
                    }
                    // Records without a view are drawn on the active view.
                    RevisionCloud cloud = RevisionCloud.Create(doc, info.view ?? doc.ActiveView, revision.Id, curves);
                    // The tag is stored in the first 注释 parameter, and DeleteColud later matches
                    // clouds on it.
                    cloud.GetParameters("注释")[0].Set(tag);
                }
                trans.Commit();
            }
            //信息列表
            WF.Form form = new WF.Form();
            form.Text = title;
            form.TopMost = true;
            form.ShowInTaskbar = false;
            form.Size = new System.Drawing.Size(420, 320);
            form.StartPosition = WF.FormStartPosition.Manual;
            // The manual position puts the form's top-right corner at the top-right corner of
            // rect.
            form.Location = new System.Drawing.Point(rect.Right - form.Width, rect.Top);
            WF.ListView list = new WF.ListView();
            list.View = WF.View.Details;
            list.FullRowSelect = true;
            list.Dock = WF.DockStyle.Fill;
            list.Columns.Add("类型", 120);
            list.Columns.Add("信息", 280);
            foreach (ErrorOrWarningInfo info in ImportErrorInfo)
            {
                list.Items.Add(new WF.ListViewItem(new[] { info.Title, info.Info }));
            }
            form.Controls.Add(list);
            // Show is modeless, so this method returns while the list stays open.
            form.Show();
        }
    }

    /// <summary>
    /// 轴线
    /// </summary>
    public class CSimAxis_Rev
    {
        /// <summary>
        /// Start and end are in mm when filled by GetAxisInfo_Rev; PtOnArc is the third point used
        /// for curved axes.
        /// </summary>
        public CMyLine Axis = new CMyLine();
        public CMyPoint PtOnArc = new CMyPoint();
        public bool IsCurved = false;
        public string AxisName = null;
        public string newAxisName = null;
        public ElementId AxisId = null;
        public Grid grid = null;
        /// <summary>
        /// Radius and Center are set only by GetRadiusAndCenter.
        /// </summary>
        public double Radius = 0;
        public CMyPoint Center = null;

        /// <summary>
        /// 计算弧形轴线的半径及圆心
        /// </summary>
        public void GetRadiusAndCenter()
        {
            //三点(起点、终点、弧上点)外接圆
            double ax = Axis.Stx, ay = Axis.Sty, bx = Axis.Endx, by = Axis.Endy, cx = PtOnArc.x, cy = PtOnArc.y;
            double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
            // d is zero when the three points are collinear, so this applies only to real arcs.
            // For example, (1,0), (-1,0) and (0,1) give d = -4, centre (0,0) and radius 1.
            double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
            Center = new CMyPoint((a2 * (by - cy) + b2 * (cy - ay) + c2 * (ay - by)) / d, (a2 * (cx - bx) + b2 * (ax - cx) + c2 * (bx - ax)) / d, 0);
            // Radius is the distance from the centre to the start point.
            Radius = Math.Sqrt((ax - Center.x) * (ax - Center.x) + (ay - Center.y) * (ay - Center.y));
        }
    }

    /// <summary>
    /// 错误或警告信息
    /// </summary>
    public class ErrorOrWarningInfo
    {
        /// <summary>
        /// FloorNum is set only by the first constructor.
        /// </summary>
        public int FloorNum = 0;
        public string Title;
        public string Info;
        public XYZ Point;
        public Document doc;
        public View view;
        public double Size;

        /// <summary>
        /// Leaves view null, so ShowImportErrorInfo draws this record's cloud on the active view.
        /// </summary>
        public ErrorOrWarningInfo(int floorNum, string title, string info, XYZ point, Document Doc, double size)
        {
            FloorNum = floorNum;
            Title = title;
            Info = info;
            Point = point;
            doc = Doc;
            Size = size;
        }

        /// <summary>
        /// Takes doc from the view, so the view must not be null.
        /// </summary>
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
        /// <summary>
        /// Each count pairs with a 1-based array whose slot 0 is empty; counts start at 0 with a
        /// one-slot array.
        /// </summary>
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
            // Clouds whose first 注释 parameter equals tag, as set by ShowImportErrorInfo, are
            // gathered first and then deleted together in one transaction.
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
