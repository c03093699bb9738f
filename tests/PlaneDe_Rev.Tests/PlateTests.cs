using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MyProjectInfo;
using Xunit;

namespace PlaneDe_Rev.Tests
{
    public class PlateTests : HostTest
    {
        /// <summary>
        /// Builds a PlateLine from a bound line. z defaults to 0.
        /// </summary>
        private static PlateLine L(double x1, double y1, double x2, double y2, double z = 0) => new PlateLine(Line.CreateBound(new XYZ(x1, y1, z), new XYZ(x2, y2, z)));
        private static PlatePoint P(double x, double y) => new PlatePoint { x = x, y = y };

        [Fact]
        public void AlignCommandsOnAnUnsavedModelOfferToSaveFirst()
        {
            // Answer "1" accepts saving the unsaved model, which posts SaveAs.
            Answer("1");
            Assert.Equal(Result.Succeeded, Run("AlignToBeam"));
            Assert.Equal(PostableCommand.SaveAs, Host.UIApp.PostedCommands.Single().Command);
            // Answer "2" declines, so no second command is posted.
            Answer("2");
            Run("AlignToBeamOut");
            Assert.Single(Host.UIApp.PostedCommands);
        }

        [Fact]
        public void EdgeGeometryWithKnownFigures()
        {
            PlateLine bottom = L(0, 0, 10, 0), right = L(10, 0, 10, 5);
            // The trailing angles fall on either side of acos 0.98 ≈ 11.5°.
            Assert.True(PlateLine.IsParallel(bottom, L(0, 1, 10, 2.7), 0.98));   // 9.6°
            Assert.False(PlateLine.IsParallel(bottom, L(0, 1, 10, 4), 0.98));    // 16.7°
            // 1 means the two lines touch at a shared end, here (10,0).
            Assert.Equal(1, PlateLine.Isintersect(bottom, right, 0.01, 10000, 0.5));
            // 2 means they meet on an extension. The line x=12 meets y=0 at (12,0), which is 2
            // past bottom's end and 1 before the other line's start.
            Assert.Equal(2, PlateLine.Isintersect(bottom, L(12, 1, 12, 5), 0.01, 10000, 0.5));
            // With the extension limit cut to 1, the same pair no longer counts as meeting.
            Assert.Equal(0, PlateLine.Isintersect(bottom, L(12, 1, 12, 5), 0.01, 1, 0.5));
            // Nearly parallel lines count as not meeting.
            Assert.Equal(0, PlateLine.Isintersect(bottom, L(0, 0, 10, 0.05), 0.01, 10000, 0.5)); // 0.3°
            // With a third argument of 0, the distance is measured to the segment, so (13,4) is 5
            // from the end point (10,0).
            Assert.Equal(3, PlateLine.GetDisToLine(bottom, P(5, 3), 0), 9);
            Assert.Equal(5, PlateLine.GetDisToLine(bottom, P(13, 4), 0), 9);
            // With 10000 the line is extended, so (13,4) is 4 from the line y=0.
            Assert.Equal(4, PlateLine.GetDisToLine(bottom, P(13, 4), 10000), 9);
            // The lines cross in plan at (0,2). The result takes z 3 from the second line.
            PlatePoint cross = PlateLine.GetIntersection(L(-1, 2, 5, 2, 1), L(0, 0, 0, 10, 3), 10000);
            Assert.Equal(new XYZ(0, 2, 3).ToString(), cross.GetXYZ().ToString());
            Assert.Null(PlateLine.GetIntersection(bottom, L(0, 3, 10, 3), 10000));
            // The vertical line at x=20 meets y=0 at 10 past bottom's end, which is beyond the
            // limit of 1.
            Assert.Null(PlateLine.GetIntersection(bottom, L(20, 1, 20, 5), 1));
            // (0,1) turned a quarter turn counter-clockwise gives (-1,0).
            Assert.Equal(P(-1, 0), PlatePoint.GetVertVector(right.Vector), new PointEq());
            Assert.Equal(P(5, 0.5), (bottom + P(0, 0.5)).MidP, new PointEq());
            Assert.Equal(P(5, 0), bottom.MidP, new PointEq());
        }

        [Fact]
        public void SinglePlateCentroidWeighsEdgesAndArcsByLength()
        {
            // Segment of length 2 with midpoint (0,0), plus a semicircle of length π whose mid-arc
            // point is (0,1). Weighted by length, y = π·1/(2+π). The far-off EdgeArray segment
            // does not change the result.
            SinglePlate half = new SinglePlate
            {
                EdgeArray = new[] { L(9, 9, 9, 19) },
                OrignEdgeArray = new[] { L(-1, 0, 1, 0) },
                ArcEdgeArray = new[] { new PlateArc { Center = P(0, 0), Radius = 1, StAngle = 0, EndAngle = System.Math.PI } },
            };
            half.GetCenterP();
            Assert.Equal(P(0, System.Math.PI / (2 + System.Math.PI)), half.centerP, new PointEq());
            SinglePlate none = new SinglePlate { EdgeArray = new PlateLine[0] };
            // With an empty EdgeArray and nothing else set, centerP stays null.
            none.GetCenterP();
            Assert.Null(none.centerP);
        }

        [Fact]
        public void FloorSketchLinesComeFromARolledBackDeleteAndEachMeetsTwoEdges()
        {
            Floor floor = null;
            double[] xy = { 0, 0, 6, 0, 6, 3, 3, 3, 3, 6, 0, 6 };   // L字形楼板
            Change(() => floor = Floor.Create(Doc, new[] { CurveLoop.Create(Enumerable.Range(0, 6).Select(i => (Curve)Line.CreateBound(
                new XYZ(xy[2 * i], xy[2 * i + 1], 1), new XYZ(xy[(2 * i + 2) % 12], xy[(2 * i + 3) % 12], 1))).ToList()) }, new FilteredElementCollector(Doc).OfClass(typeof(FloorType)).FirstElement().Id, Doc.ActiveView.GenLevel.Id));
            // Deleting inside a transaction that is rolled back returns the dependent ids, sketch
            // lines included, and leaves the floor in place.
            Transaction t = new Transaction(Doc);
            t.Start("tempDelete");
            List<ElementId> ids = (List<ElementId>)Doc.Delete(floor.Id);
            t.RollBack();
            // Only ModelLines with more than 12 parameters are kept as sketch edges. The first
            // returned id yields none.
            PlateLine[] edges = ids.Select(id => Doc.GetElement(id) is ModelLine m && m.Parameters.Size > 12 ? new PlateLine((Line)m.GeometryCurve) : null).ToArray();
            Assert.Equal(6, edges.Count(e => e != null));
            Assert.Null(edges[0]);
            foreach (PlateLine e in edges.Where(e => e != null))
                Assert.Equal(2, edges.Count(o => o != null && o != e && PlateLine.Isintersect(e, o, 0.01, 10000, 0.5) == 1));
            PlatePoint center = new PlatePlugIn().GetCenterP(edges);
            // The six edge midpoints are weighted by length: x = (6·3+3·6+3·4.5+3·3+3·1.5+6·0)/24
            // = 2.625. The area centroid would be 2.5.
            Assert.Equal(new PlatePoint { x = 2.625, y = 2.625, z = 1 }, center, new PointEq());
        }

        [Fact]
        public void SelectionFiltersTakeFloorsButNotCantileversAndBeamsOrWalls()
        {
            Element floor = null, canti = null, beam = null, column = null, wall = null;
            Change(() =>
            {
                floor = Doc.AddElement(new Floor()); floor.InitName("楼板 120");
                canti = Doc.AddElement(new Floor()); canti.InitName("挑檐楼板");
                wall = Doc.AddElement(new Wall());
                beam = Doc.AddElement(new FamilyInstance { TypeId = Doc.AddElement(new FamilySymbol { FamilyName = "混凝土-矩形梁" }).Id });
                column = Doc.AddElement(new FamilyInstance { TypeId = Doc.AddElement(new FamilySymbol { FamilyName = "混凝土-矩形-柱" }).Id });
            });
            var plates = new PlateSelectedFilter(Doc);
            var supports = new BeamOrWallFilter(Doc);
            Element[] all = { floor, canti, beam, column, wall };
            Assert.Equal(new[] { true, false, false, false, false }, all.Select(e => plates.AllowElement(e) && plates.AllowReference(new Reference(e), null)));
            Assert.Equal(new[] { false, false, true, false, true }, all.Select(e => supports.AllowElement(e) && supports.AllowReference(new Reference(e), null)));
            // After the rename AllowElement still passes but AllowReference rejects, so the
            // filters need both checks.
            floor.InitName("常规 - 150mm");
            Assert.True(plates.AllowElement(floor));
            Assert.False(plates.AllowReference(new Reference(floor), null));
        }

        private class PointEq : IEqualityComparer<PlatePoint>
        {
            /// <summary>
            /// Points count as equal within 1e-9. A constant hash makes every comparison go through
            /// Equals.
            /// </summary>
            public bool Equals(PlatePoint a, PlatePoint b) => (a - b).Length < 1e-9;
            public int GetHashCode(PlatePoint p) => 0;
        }
    }
}
