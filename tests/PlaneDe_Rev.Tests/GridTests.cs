using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using MyClass;
using MyMath;
using MyProjectInfo;
using Xunit;

namespace PlaneDe_Rev.Tests
{
    public class GridTests : HostTest
    {
        /// <summary>
        /// Millimetres per foot; the API works in feet, these checks in millimetres.
        /// </summary>
        private const double F = 304.8;

        [Fact]
        public void CreateAxisGridsTheWallsAndColumnsOfTheActiveFloorAndNamesThem()
        {
            Change(() =>
            {
                // Elements on the second level (3000 mm) must give no grids; the expected names
                // and positions come only from the first.
                ElementId l1 = Doc.ActiveView.GenLevel.Id, l2 = Level.Create(Doc, 3000 / F).Id;
                FamilySymbol col = Doc.AddElement(new FamilySymbol { Category = new Category(BuiltInCategory.OST_StructuralColumns) });
                // A symbol must be active before instances of it can be placed.
                col.Activate();
                Wall.Create(Doc, Line.CreateBound(P(0, 0), P(6000, 0)), l1, false);
                Wall.Create(Doc, Line.CreateBound(P(0, 8000), P(0, 0)), l1, false);
                // Collinear with the first wall, so y=0 still gives a single grid, A.
                Wall.Create(Doc, Line.CreateBound(P(6000, 0), P(9000, 0)), l1, false);
                Wall.Create(Doc, Line.CreateBound(P(0, 20000), P(5000, 20000)), l2, false);
                Doc.Create.NewFamilyInstance(P(3000, 8000), col, StructuralType.Column).LevelId = l1;
                Doc.Create.NewFamilyInstance(P(9000, 4000), col, StructuralType.Column).LevelId = l1;
                Doc.Create.NewFamilyInstance(P(5000, 5000), col, StructuralType.Column).LevelId = l2;
            });

            ClosingMessageBoxes(() => Assert.Equal(Result.Succeeded, Run("CreateAxis")));

            Dictionary<string, Curve> grids = new FilteredElementCollector(Doc).OfClass(typeof(Grid)).Cast<Grid>().ToDictionary(g => g.Name, g => g.Curve);
            // Grids 1 to 3 run along Y and are numbered by X (wall at 0, columns at 3000 and
            // 9000). A to C are lettered by Y (walls at 0, columns at 4000 and 8000).
            Assert.Equal(new[] { "1", "2", "3", "A", "B", "C" }, grids.Keys.OrderBy(n => n));
            Assert.Equal(new[] { 0.0, 3000, 9000 }, new[] { "1", "2", "3" }.Select(n => Math.Round(grids[n].GetEndPoint(0).X * F, 3)));
            Assert.Equal(new[] { 0.0, 4000, 8000 }, new[] { "A", "B", "C" }.Select(n => Math.Round(grids[n].GetEndPoint(0).Y * F, 3)));
            // 两端伸出构件范围1000mm
            Assert.True(grids["1"].GetEndPoint(0).IsAlmostEqualTo(P(0, -1000)) && grids["1"].GetEndPoint(1).IsAlmostEqualTo(P(0, 9000)));
            // The members span X 0 to 9000, hence -1000 to 10000.
            Assert.True(grids["A"].GetEndPoint(0).IsAlmostEqualTo(P(-1000, 0)) && grids["A"].GetEndPoint(1).IsAlmostEqualTo(P(10000, 0)));
        }

        [Fact]
        public void LinkedGridsMatchByLineAndCircleThenDifferencesAreTaggedClouds()
        {
            Document link = new Document(Host.App, "结构.rvt");
            Change(() =>
            {
                AddGrid(Doc, "1", Line.CreateBound(new XYZ(0, -5, 0), new XYZ(0, 40, 0)));
                AddGrid(Doc, "2", Line.CreateBound(new XYZ(20, -5, 0), new XYZ(20, 40, 0)));
                AddGrid(Doc, "3", Line.CreateBound(new XYZ(40, -5, 0), new XYZ(40, 40, 0)));
                AddGrid(Doc, "A", Line.CreateBound(new XYZ(0, 0, 0), new XYZ(40, 0, 0)));
                // The arc through these three points has centre (20,15) and radius 25.
                AddGrid(Doc, "R", Arc.Create(new XYZ(0, 30, 0), new XYZ(40, 30, 0), new XYZ(20, 40, 0)));
            });
            using (Transaction t = new Transaction(link, "链接模型"))
            {
                t.Start();
                // 链接模型位置偏移-10(链接实例变换+10)：新增4，A起点在1上，2改名，3删除，弧线端点不同
                AddGrid(link, "4", Line.CreateBound(new XYZ(50, 0, 0), new XYZ(50, 20, 0)));
                AddGrid(link, "A", Line.CreateBound(new XYZ(-10, 0, 0), new XYZ(30, 0, 0)));
                AddGrid(link, "1", Line.CreateBound(new XYZ(-10, 40, 0), new XYZ(-10, 10, 0)));
                AddGrid(link, "B2", Line.CreateBound(new XYZ(10, 0, 0), new XYZ(10, 30, 0)));
                // Centre (10,15) and radius 25, so after the +10 shift it matches R even though
                // its end points differ.
                AddGrid(link, "R", Arc.Create(new XYZ(-15, 15, 0), new XYZ(35, 15, 0), new XYZ(10, 40, 0)));
                t.Commit();
            }

            // 如PLANE005001_Wpf.xaml.cs同步轴网(变更)
            CSimProject_Rev oProject = new CSimProject_Rev(CommandData), tProject = new CSimProject_Rev(CommandData);
            oProject.GetAxisInfo_Rev(link);
            // The same +10 foot shift the link instance applies; points are moved in feet and
            // stored back in millimetres.
            Transform transArr = Transform.CreateTranslation(new XYZ(10, 0, 0));
            for (int i = 1; i <= oProject.AxisNum_Rev; i++)
            {
                CSimAxis_Rev a = oProject.Axis_Rev[i];
                XYZ s = transArr.OfPoint(a.Axis.GetPoint(true).ToXYZ()), e = transArr.OfPoint(a.Axis.GetPoint(false).ToXYZ()), m = transArr.OfPoint(a.PtOnArc.ToXYZ());
                a.Axis = new CMyLine { Stx = s.X * F, Sty = s.Y * F, Endx = e.X * F, Endy = e.Y * F };
                a.PtOnArc = new CMyPoint(m.X * F, m.Y * F, 0);
            }
            tProject.GetAxisInfo_Rev(Doc);
            // Holds the link axes still unmatched; whatever is left at the end counts as added.
            CDataContainer dCont = new CDataContainer(1, oProject.AxisNum_Rev);
            for (int i = 1; i <= tProject.AxisNum_Rev; i++)
            {
                CSimAxis_Rev a = tProject.Axis_Rev[i];
                for (int j = 0; j < dCont.Count; j++)
                {
                    int dId = dCont.NextData();
                    CSimAxis_Rev b = oProject.Axis_Rev[dId];
                    // A line never matches an arc.
                    if (a.IsCurved != b.IsCurved) continue;
                    if (a.IsCurved) { a.GetRadiusAndCenter(); b.GetRadiusAndCenter(); }
                    // Only radius and centre, or direction and line distance, are compared. End
                    // points, length and drawing direction don't matter, so the reversed, shorter
                    // link 1 still matches.
                    if (a.IsCurved ? MathCal.IsNumAlmostEqual(a.Radius, b.Radius, 0.01) && MathCal.CalDist(a.Center, b.Center) < 0.01
                        : MathCal.IfParallel(a.Axis, b.Axis, 0.01) && MathCal.CalDist(a.Axis, b.Axis, 0.001) < 0.01)
                    {
                        a.newAxisName = b.AxisName;
                        dCont.DataDecrease(dId);
                        // Leaves the inner loop; Count has just dropped by one.
                        j = dCont.Count + 2;
                    }
                }
            }
            // Host order is 1, 2, 3, A, R: 2 becomes B2, and 3 finds no match, so it counts as
            // deleted.
            Assert.Equal(new[] { "1", "B2", null, "A", "R" }, tProject.Axis_Rev.Skip(1).Select(a => a.newAxisName));
            Assert.Equal(new[] { "4" }, dCont.Data.Select(i => oProject.Axis_Rev[i].AxisName));

            // Only the renamed 2 and the deleted 3 get a cloud here. The added 4 follows, then one
            // more cloud in a second list, four in all.
            foreach (CSimAxis_Rev a in tProject.Axis_Rev.Skip(1).Where(a => a.newAxisName != a.AxisName))
                tProject.ImportErrorInfo.Add(new ErrorOrWarningInfo("同步轴网", a.newAxisName == null ? "轴线已删除" : "轴线名称变更", a.Axis.GetPoint(true).ToXYZ(), Doc.ActiveView, 2.5));
            tProject.ImportErrorInfo.Add(new ErrorOrWarningInfo(1, "同步轴网", "新增轴线", oProject.Axis_Rev[dCont.Data[0]].Axis.GetPoint(true).ToXYZ(), Doc, 2.5));
            tProject.ShowImportErrorInfo(Doc, "轴网变更列表", new Rectangle(0, 80, 1920, 1040), "平面模块标记");
            tProject.ImportErrorInfo.Clear();
            tProject.ImportErrorInfo.Add(new ErrorOrWarningInfo("同步轴网", "其它", XYZ.Zero, Doc.ActiveView, 1));
            tProject.ShowImportErrorInfo(Doc, "其它", new Rectangle(0, 80, 1920, 1040), "");

            List<RevisionCloud> clouds = new FilteredElementCollector(Doc).OfClass(typeof(RevisionCloud)).Cast<RevisionCloud>().ToList();
            Assert.Equal(4, clouds.Count);
            Assert.All(clouds, c => Assert.Equal(Doc.ActiveView.Id, c.ViewId));
            // The cloud of the deleted axis 3 starts at (40,-5). With edges of 2.5 centred there,
            // each corner lies 2.5/√2 ≈ 1.77 away, inside 1.8.
            RevisionCloud deleted = clouds[1];
            Assert.Equal("平面模块标记", deleted.LookupParameter("注释").AsString());
            Assert.True(deleted.Curves.All(c => c.GetEndPoint(0).DistanceTo(new XYZ(40, -5, 0)) < 1.8) && Math.Abs(deleted.Curves[0].Length - 2.5) < 1e-9);
            // Both lists share one revision.
            Assert.Single(new FilteredElementCollector(Doc).OfClass(typeof(Revision)));
            Form list = Application.OpenForms.Cast<Form>().Single(f => f.Text == "轴网变更列表");
            Assert.Equal(new[] { "轴线名称变更", "轴线已删除", "新增轴线" }, list.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Close();

            // Only clouds with this comment are deleted; the one from the second list stays.
            PubMathMethod.DeleteColud(Doc, "平面模块标记");
            Assert.Equal(new[] { "" }, new FilteredElementCollector(Doc).OfClass(typeof(RevisionCloud)).Select(c => c.LookupParameter("注释").AsString()));
        }

        [Fact]
        public void LinkCADLinksTheDwgInTheActiveViewAndReMoveCADRemovesIt()
        {
            const string path = @"C:\图纸\轴网.dwg";
            Host.App.SetLinkedFile(path, new CadFile().Add("AXIS", Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0))));
            MyFunction.Function.LinkCAD(CommandData, path);
            ImportInstance inst = new FilteredElementCollector(Doc).OfClass(typeof(ImportInstance)).Cast<ImportInstance>().Single();
            // The dwg is linked in the active view only and left unpinned.
            Assert.Equal(Doc.ActiveView.Id, inst.ViewId);
            Assert.False(inst.Pinned);

            ClosingMessageBoxes(() => MyFunction.Function.ReMoveCAD(CommandData, path));
            Assert.Empty(new FilteredElementCollector(Doc).OfClass(typeof(ImportInstance)));
            // Removal takes the link type too, not only the instance.
            Assert.Empty(new FilteredElementCollector(Doc).OfClass(typeof(CADLinkType)));
        }

        /// <summary>
        /// Millimetres in, feet out.
        /// </summary>
        private static XYZ P(double x, double y) => new XYZ(x / F, y / F, 0);

        private static void AddGrid(Document d, string name, Curve c)
        {
            // Grid.Create has one overload for lines and one for arcs.
            Grid g = c is Arc arc ? Grid.Create(d, arc) : Grid.Create(d, (Line)c);
            g.Name = name;
        }
    }
}
