/*
 * Runs one queued operation per external-event call for matching a linked CAD drawing against the
 * model. A caller writes OperaType and the layer and path boxes in boxStr, then raises the event;
 * Execute dispatches on OperaType and then resets it to 0. The operations link the CAD file, move
 * the link so two picked points meet, copy a picked CAD line's layer into a layer box, delete
 * earlier markers, or run AutoMatch. AutoMatch marks every wall and straight beam of the active
 * floor that has no nearby, nearly parallel, overlapping CAD line on the chosen layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using MyClass;
using MyFunction;
using MyMath;
using MyProjectInfo;

namespace PlaneDe_Rev
{
    /// <summary>
    /// 匹配CAD平面外部事件
    /// </summary>
    public class MatchCADEvent : IExternalEventHandler
    {
        /// <summary>
        /// Both are set once in the constructor; Execute uses doc for transactions and commandData
        /// for linking and floor data, but takes the UI document from the UIApplication it is
        /// given.
        /// </summary>
        public ExternalCommandData commandData;
        public Document doc;
        /// <summary>
        /// 界面文本框的值(Str1~Str3:匹配图层，Str4:CAD链接文件)
        /// </summary>
        public MatchCADBoxStr boxStr = new MatchCADBoxStr();
        /// <summary>
        /// 当前操作(0:无)
        /// </summary>
        public int OperaType = 0;
        /// <summary>
        /// 最大距离(mm)
        /// </summary>
        public double maxDist = 100;
        /// <summary>
        /// 最大角度(度)
        /// </summary>
        public double maxAng = 5;

        public MatchCADEvent(ExternalCommandData CommandData, Document Doc)
        {
            commandData = CommandData;
            doc = Doc;
        }

        /// <summary>
        /// 匹配CAD标记(云线注释)
        /// </summary>
        private const string Tag = "匹配CAD标记";

        /// <summary>
        /// Pressing Esc during a pick throws OperationCanceledException, which is swallowed; any
        /// other exception propagates, but finally still resets OperaType, so a stale operation
        /// never reruns on the next raise.
        /// </summary>
        public void Execute(UIApplication app)
        {
            UIDocument uidoc = app.ActiveUIDocument;
            try
            {
                // A value outside 1 to 7, including 0, does nothing.
                switch (OperaType)
                {
                    case 1:
                        Function.LinkCAD(commandData, boxStr.Str4);
                        break;
                    case 2:
                        // Alignment needs the active view's link whose path equals Str4; without
                        // one the user is told and nothing moves.
                        ImportInstance cad = GetCADLink();
                        if (cad == null)
                        {
                            break;
                        }
                        // p1 lies on the link and p2 is anywhere in the model, so moving by p2 -
                        // p1 carries the picked drawing point onto the model point: p1 (10,0,0)
                        // and p2 (12,5,0) move the link by (2,5,0).
                        XYZ p1 = uidoc.Selection.PickObject(ObjectType.PointOnElement, "请选择CAD链接上的点[Esc退出]").GlobalPoint;
                        XYZ p2 = uidoc.Selection.PickPoint("请选择模型中对应的点[Esc退出]");
                        using (Transaction trans = new Transaction(doc, "对齐CAD"))
                        {
                            trans.Start();
                            ElementTransformUtils.MoveElement(doc, cad.Id, p2 - p1);
                            trans.Commit();
                        }
                        break;
                    case 3:
                    case 4:
                    case 5:
                        // Cases 3 to 5 share this pick; the layer name is the picked line's
                        // graphics style category name, and OperaType chooses which of the three
                        // layer boxes receives it.
                        Reference refer = uidoc.Selection.PickObject(ObjectType.PointOnElement, "请选择CAD链接中的线[Esc退出]");
                        // GetElement(refer) is the import instance, and the geometry object inside
                        // it carries the style id; when that id is not a GraphicsStyle, no box
                        // changes.
                        GraphicsStyle gs = doc.GetElement(doc.GetElement(refer).GetGeometryObjectFromReference(refer).GraphicsStyleId) as GraphicsStyle;
                        if (gs == null)
                        {
                            break;
                        }
                        if (OperaType == 3)
                        {
                            boxStr.Str1 = gs.GraphicsStyleCategory.Name;
                        }
                        else if (OperaType == 4)
                        {
                            boxStr.Str2 = gs.GraphicsStyleCategory.Name;
                        }
                        else
                        {
                            boxStr.Str3 = gs.GraphicsStyleCategory.Name;
                        }
                        break;
                    case 6:
                        // Uses the same Tag that AutoMatch passes to ShowImportErrorInfo.
                        PubMathMethod.DeleteColud(doc, Tag);
                        break;
                    case 7:
                        AutoMatch();
                        break;
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException) { }
            finally
            {
                OperaType = 0;
            }
        }

        /// <summary>
        /// 当前视图中Str4的CAD链接(无则提示)
        /// </summary>
        private ImportInstance GetCADLink()
        {
            // Compares the full user-visible path with Str4 by exact, case-sensitive string
            // equality.
            ImportInstance cad = Function.GetActiveViewCADLinks(doc).FirstOrDefault(l => Function.GetCADLinkPath(doc, l) == boxStr.Str4);
            if (cad == null)
            {
                System.Windows.Forms.MessageBox.Show("当前视图中未找到该CAD链接，请先链接CAD！");
            }
            return cad;
        }

        /// <summary>
        /// 自动匹配：当前楼层无对应CAD线的墙、梁绘制标记
        /// </summary>
        private void AutoMatch()
        {
            ImportInstance cad = GetCADLink();
            if (cad == null)
            {
                return;
            }
            //匹配图层上的CAD直线(mm)
            string[] layers = { boxStr.Str1, boxStr.Str2, boxStr.Str3 };
            List<CMyLine> cadLines = new List<CMyLine>();
            // Only lines placed directly in each GeometryInstance's symbol geometry are collected,
            // so arcs and polylines are skipped; the instance transform brings them into model
            // coordinates, and 304.8 turns feet into millimetres.
            foreach (GeometryInstance gIns in cad.get_Geometry(new Options()).OfType<GeometryInstance>())
            {
                foreach (Line line in gIns.SymbolGeometry.OfType<Line>())
                {
                    GraphicsStyle gs = doc.GetElement(line.GraphicsStyleId) as GraphicsStyle;
                    // Empty layer boxes are skipped, so with all three empty no CAD line is
                    // collected and every member gets a marker.
                    if (gs != null && layers.Any(l => !string.IsNullOrEmpty(l) && l == gs.GraphicsStyleCategory.Name))
                    {
                        cadLines.Add(ToMyLine(gIns.Transform.OfPoint(line.GetEndPoint(0)) * 304.8, gIns.Transform.OfPoint(line.GetEndPoint(1)) * 304.8));
                    }
                }
            }
            //当前楼层的墙及梁
            CSimProject_Rev project = new CSimProject_Rev(commandData);
            project.GetActiveFloorInfo_Rev(doc);
            project.GetWallInfo_Rev(doc);
            CSimFloor_Rev floor = project.Floor_Rev[1];
            //构件类型及其线
            List<string> types = new List<string>();
            // types and members are parallel lists, and types[i] names the kind of members[i] in
            // its message.
            List<CMyLine> members = new List<CMyLine>();
            // Wall_Rev is numbered from 1 to WallNum_Rev, and wall points are used as stored,
            // without the feet-to-millimetre scaling applied to beams below.
            for (int i = 1; i <= floor.WallNum_Rev; i++)
            {
                types.Add("墙");
                members.Add(ToMyLine(floor.Wall_Rev[i].StPt, floor.Wall_Rev[i].EndPt));
            }
            foreach (FamilyInstance beam in new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_StructuralFraming).OfClass(typeof(FamilyInstance)))
            {
                LocationCurve location = beam.Location as LocationCurve;
                // A beam belongs to the floor when its host or its own level is the floor's level;
                // only beams with a straight location line are checked.
                if (((beam.Host != null && beam.Host.Id == floor.levelId_Rev) || beam.LevelId == floor.levelId_Rev) && location != null && location.Curve is Line)
                {
                    types.Add("梁");
                    members.Add(ToMyLine(location.Curve.GetEndPoint(0) * 304.8, location.Curve.GetEndPoint(1) * 304.8));
                }
            }
            // The angle limit becomes a sine: maxAng 5 gives sin ≈ 0.0872, so lines within about 5
            // degrees of each other count as parallel.
            double sin = Math.Sin(maxAng * Math.PI / 180);
            for (int i = 0; i < members.Count; i++)
            {
                CMyLine m = members[i];
                // A member is matched when any CAD line passes all three tests: parallel within
                // the angle, at most maxDist mm from the member's line, and overlapping it along
                // its length; each unmatched member adds one entry.
                if (!cadLines.Any(c => MathCal.IfParallel(m, c, sin) && MathCal.CalDist(m, c, sin) <= maxDist && IfOverlap(m, c)))
                {
                    // The marker goes at the member's midpoint, converted back to feet at
                    // elevation 0; a wall from (0,0) to (6000,0) mm gets (3000/304.8, 0) ≈ (9.84,
                    // 0) ft, and 1000/304.8 is 1000 mm in feet.
                    XYZ mid = new XYZ((m.Stx + m.Endx) / 2 / 304.8, (m.Sty + m.Endy) / 2 / 304.8, 0);
                    project.ImportErrorInfo.Add(new ErrorOrWarningInfo("匹配CAD", types[i] + "未找到匹配的CAD线", mid, doc.ActiveView, 1000 / 304.8));
                }
            }
            // All entries are shown together, under Tag, the same string that case 6 deletes by.
            project.ShowImportErrorInfo(doc, "匹配CAD差异列表", Function.GetWindowRectangle(commandData), Tag);
        }

        /// <summary>
        /// Z is dropped; the plan line keeps whatever units the points were given in.
        /// </summary>
        private static CMyLine ToMyLine(XYZ st, XYZ end)
        {
            return new CMyLine { Stx = st.X, Sty = st.Y, Endx = end.X, Endy = end.Y };
        }

        /// <summary>
        /// CAD线在构件方向上的投影与构件有重叠
        /// </summary>
        private static bool IfOverlap(CMyLine m, CMyLine c)
        {
            // Both CAD endpoints are projected on the member's unit direction, giving distances t
            // from the member start, and the two overlap when [min t, max t] reaches strictly into
            // (0, len). For member (0,0)-(1000,0) and CAD (900,50)-(1500,50), t is 900 and 1500,
            // so the result is true. A zero-length member gives NaN directions and never overlaps.
            double len = m.GetLineLong(), dx = (m.Endx - m.Stx) / len, dy = (m.Endy - m.Sty) / len;
            double t1 = (c.Stx - m.Stx) * dx + (c.Sty - m.Sty) * dy, t2 = (c.Endx - m.Stx) * dx + (c.Endy - m.Sty) * dy;
            return Math.Max(t1, t2) > 0 && Math.Min(t1, t2) < len;
        }

        public string GetName()
        {
            return "匹配CAD平面";
        }
    }

    /// <summary>
    /// 匹配CAD平面界面的文本
    /// </summary>
    public class MatchCADBoxStr : CSimNotify
    {
        /// <summary>
        /// Each setter passes its backing field by ref to Set from CSimNotify.
        /// </summary>
        private string str1, str2, str3, str4;
        public string Str1
        {
            get { return str1; }
            set { Set(ref str1, value); }
        }
        public string Str2
        {
            get { return str2; }
            set { Set(ref str2, value); }
        }
        public string Str3
        {
            get { return str3; }
            set { Set(ref str3, value); }
        }
        public string Str4
        {
            get { return str4; }
            set { Set(ref str4, value); }
        }
    }
}
