using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using MyFunction;
using Xunit;

namespace PlaneDe_Rev.Tests
{
    public class MatchCadTests : HostTest
    {
        private const string Dwg = @"C:\图纸\平面.dwg";

        /// <summary>
        /// Queues the pick answers, runs the operation chosen by OperaType, and checks that the
        /// event resets OperaType to 0 afterwards.
        /// </summary>
        private MatchCADEvent Raise(MatchCADEvent ev, int operaType, params string[] answers)
        {
            Answer(answers);
            ev.OperaType = operaType;
            ev.Execute(Host.UIApp);
            Assert.Equal(0, ev.OperaType);
            return ev;
        }

        private static Line L(double x1, double y1, double x2, double y2) => Line.CreateBound(new XYZ(x1, y1, 0), new XYZ(x2, y2, 0));

        [Fact]
        public void LinkAlignAndPickLayersUntilEsc()
        {
            Host.App.SetLinkedFile(Dwg, new CadFile().Add("WALL", L(0, 0, 20, 0)).Add("BEAM", L(0, 5, 20, 5)));
            MatchCADEvent ev = new MatchCADEvent(CommandData, Doc);
            ev.boxStr.Str4 = Dwg;
            // Operation 1 links the drawing named in boxStr.Str4 into the active view.
            Raise(ev, 1);
            Assert.Equal(Dwg, Function.GetActiveViewCADLinkPath(Doc));
            ImportInstance cad = new FilteredElementCollector(Doc).OfClass(typeof(ImportInstance)).Cast<ImportInstance>().Single();

            // CAD上的点(0,0)对齐到模型中的点(1,2)
            Raise(ev, 2, cad.Id + " 0 0", "1 2");
            Assert.True(cad.GetTransform().Origin.IsAlmostEqualTo(new XYZ(1, 2, 0)));

            // With the CAD origin moved to (1,2), model point (11,2.1) is CAD (10,0.1), next to
            // the WALL line at y=0. Point (11,6.9) is CAD (10,4.9), next to the BEAM line at y=5.
            Raise(ev, 3, cad.Id + " 11 2.1");
            Raise(ev, 4, cad.Id + " 11 6.9");
            Assert.Equal(new[] { "WALL", "BEAM" }, new[] { ev.boxStr.Str1, ev.boxStr.Str2 });

            // Esc：不变
            Raise(ev, 5);
            // Operation 2 with no answers queued is cancelled too, so the origin stays at (1,2)
            // and Str3 stays null.
            Raise(ev, 2);
            Assert.Null(ev.boxStr.Str3);
            Assert.True(cad.GetTransform().Origin.IsAlmostEqualTo(new XYZ(1, 2, 0)));
        }

        [Fact]
        public void AutoMatchMarksWallsAndBeamsWithoutACadLineThenClearRemovesTheMarks()
        {
            // 墙A匹配(距61mm、夹角<5度)；墙B只有同轴不重叠的线及未选图层的线；梁C匹配；梁D无线；另一层的墙E不计
            Host.App.SetLinkedFile(Dwg, new CadFile().Add("WALL", L(0, 0.2, 20, 0.4)).Add("WALL", L(25, 10, 40, 10))
                .Add("AXIS", L(0, 10, 20, 10)).Add("BEAM", L(20.1, 0, 20.1, 10)));
            Function.LinkCAD(CommandData, Dwg);
            Level level = Doc.ActiveView.GenLevel;
            Change(() =>
            {
                Wall.Create(Doc, L(0, 0, 20, 0), level.Id, true);
                Wall.Create(Doc, L(0, 10, 20, 10), level.Id, true);
                Wall.Create(Doc, L(0, 30, 20, 30), Level.Create(Doc, 10).Id, true);
                foreach (Line l in new[] { L(20, 0, 20, 10), L(0, 5, 20, 5) })
                    Doc.AddElement(new FamilyInstance { Category = new Category(BuiltInCategory.OST_StructuralFraming), Host = level, Location = new LocationCurve(l) });
            });
            MatchCADEvent ev = new MatchCADEvent(CommandData, Doc);
            ev.boxStr.Str1 = "WALL"; ev.boxStr.Str2 = "BEAM"; ev.boxStr.Str3 = ""; ev.boxStr.Str4 = Dwg;

            // Operation 7 auto-matches the members on the chosen layers. Only the unmatched ones
            // get a cloud.
            Raise(ev, 7);

            var clouds = new FilteredElementCollector(Doc).OfClass(typeof(RevisionCloud)).Cast<RevisionCloud>().ToList();
            Assert.All(clouds, c => Assert.Equal("匹配CAD标记", c.LookupParameter("注释").AsString()));
            // The average of the four curve start points gives the centre of each rectangular
            // cloud.
            XYZ[] centers = clouds.Select(c => c.Curves.Aggregate(XYZ.Zero, (s, x) => s + x.GetEndPoint(0) / 4)).ToArray();
            Assert.Equal(2, centers.Length);
            // (10,10) is wall B and (10,5) is beam D.
            Assert.True(centers[0].IsAlmostEqualTo(new XYZ(10, 10, 0)) && centers[1].IsAlmostEqualTo(new XYZ(10, 5, 0)));
            Form list = Application.OpenForms.Cast<Form>().Single(f => f.Text == "匹配CAD差异列表");
            Assert.Equal(new[] { "墙未找到匹配的CAD线", "梁未找到匹配的CAD线" }, list.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            list.Close();

            // Operation 6 removes every marking cloud.
            Raise(ev, 6);
            Assert.Empty(new FilteredElementCollector(Doc).OfClass(typeof(RevisionCloud)));
        }
    }
}
