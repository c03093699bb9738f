using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MyClass;
using MyFunction;
using MyMath;
using MyProjectInfo;
using Xunit;

namespace PlaneDe_Rev.Tests
{
    public class RelateTests : HostTest
    {
        [Fact]
        public void AnUnsavedModelIsOfferedToBeSavedAndASavedOneWithoutRelationsToBeRelated()
        {
            // Answer "1" accepts saving the unsaved model, so the method returns false and posts
            // one command.
            Answer("1");
            Assert.False(new PLANE001001().GetRevitModelPath(Doc, CommandData, true));
            Assert.Single(Host.UIApp.PostedCommands);

            // Answer "2" declines. The no-path message is printed on exactly one line.
            Answer("2");
            string shown = Output(() => Assert.Equal(Result.Cancelled, Run("ModelUpdate")));
            Assert.Single(shown.Split('\n'), l => l.Contains("当前模型未设置保存路径"));

            string folder = Folder();
            // Relation files are read from the folder "<model name>[ProData]" next to the .rvt.
            Doc.PathName = Path.Combine(folder, "工程.rvt");
            Answer("2");
            Assert.Contains("当前未关联计算模型", Output(() => Assert.Equal(Result.Cancelled, Run("ModelUpdate"))));

            Directory.CreateDirectory(Path.Combine(folder, "工程[ProData]"));
            // A truncated XML file is reported as a read error, not as a model with no relations,
            // and posts no further command.
            File.WriteAllText(Path.Combine(folder, "工程[ProData]", "ModelRelate.xml"), "<ModelRelate");
            shown = Output(() => Assert.Equal(Result.Cancelled, Run("ModelUpdate")));
            Assert.Contains("读取出错", shown);
            Assert.DoesNotContain("当前未关联计算模型", shown);
            Assert.Single(Host.UIApp.PostedCommands);
        }

        [Fact]
        public void RelationsAreSavedBesideTheModelAndLoadedAgain()
        {
            string folder = Folder();
            Doc.PathName = Path.Combine(folder, "工程.rvt");
            PLANE001001 saved = new PLANE001001 { IfPlate = false, IfUpAll = true };
            Assert.True(saved.GetRevitModelPath(Doc, CommandData, true));
            CSimModelRelateInfo info = new CSimModelRelateInfo { ModelId = 2, ModelPath = @"D:\模型\yjk", ModelType = "YJK", IfActiv = true, Off_X = 1200.5, Off_Y = -300, DevVector = "(1200.5,-300,0)" };
            CMyNotUseBound bound = new CMyNotUseBound { Type = 2 };
            bound.NotUseBound.AddRange(new[] { new XYZ(0, 0, 1), new XYZ(10, 0, 1), new XYZ(10, 5.25, 1) });
            info.NotUseBoundList.Add(bound);
            saved.ModelRelate.Add(new CSimModelRelateInfo { ModelId = 1 });
            saved.ModelRelate.Add(info);
            saved.ModeFloorName.Add(new CSimModelRelateFloorInfo { FloorNum = 1, IfChoose = true });
            saved.ModeFloorName.Add(new CSimModelRelateFloorInfo { FloorNum = 2 });
            saved.SaveModelRelateData();

            Assert.True(File.Exists(Path.Combine(folder, "工程[ProData]", "ModelRelate.xml")));
            PLANE001001 loaded = new PLANE001001();
            // Loading passes false, so with a path already set nothing is offered.
            Assert.True(loaded.GetRevitModelPath(Doc, CommandData, false));
            Assert.True(loaded.LoadModelRelateData());
            Assert.Equal(new[] { 1, 2 }, loaded.ModelRelate.Select(m => m.ModelId));
            // A ModelPath that was never set comes back null, not empty.
            Assert.Null(loaded.ModelRelate[0].ModelPath);
            CSimModelRelateInfo m2 = loaded.ModelRelate[1];
            Assert.Equal((@"D:\模型\yjk", "YJK", true, false), (m2.ModelPath, m2.ModelType, m2.IfActiv, m2.IfPub));
            // Off_Z was never set and comes back 0. DevVector round-trips as the same string.
            Assert.Equal((1200.5, -300.0, 0.0, "(1200.5,-300,0)"), (m2.Off_X, m2.Off_Y, m2.Off_Z, m2.DevVector));
            Assert.Equal(2, m2.NotUseBoundList.Single().Type);
            // The points are compared by their text form.
            Assert.Equal(bound.NotUseBound.Select(p => p.ToString()), m2.NotUseBoundList[0].NotUseBound.Select(p => p.ToString()));
            Assert.Equal(new[] { (1, true), (2, false) }, loaded.ModeFloorName.Select(f => (f.FloorNum, f.IfChoose)));
            Assert.Equal((true, false, true), (loaded.IfBeam, loaded.IfPlate, loaded.IfUpAll));
        }

        [Fact]
        public void SubDisciplinesDefaultToWhatModelUpdateReadsAndAreSavedBesideTheRelations()
        {
            PLANE002001 list = new PLANE002001();
            // Without a path the call returns false, yet LoadData still fills the defaults.
            Assert.False(list.GetRevitModelPath(Doc, CommandData, false));
            list.LoadData();
            Assert.Equal(("墙柱提资平面", "模板平面"), (list.SeedRegulationList[2].GetName(), list.SeedRegulationList[4].GetName()));
            Assert.NotEqual(list.SeedRegulationList[2].SeedRegulation_F, list.SeedRegulationList[4].SeedRegulation_F);

            string folder = Folder();
            Doc.PathName = Path.Combine(folder, "工程.rvt");
            Assert.True(list.GetRevitModelPath(Doc, CommandData, false));
            // Removing the first entry shifts the indexes, so [3] is the former [4]. The saved
            // file keeps this order.
            list.SeedRegulationList.RemoveAt(0);
            list.SeedRegulationList[3].SeedRegulation_F = "MB-";
            list.SaveData();
            PLANE002001 again = new PLANE002001();
            again.GetRevitModelPath(Doc, CommandData, false);
            again.LoadData();
            Assert.Equal(list.SeedRegulationList.Select(r => r.GetName() + r.SeedRegulation_F), again.SeedRegulationList.Select(r => r.GetName() + r.SeedRegulation_F));
            Assert.True(File.Exists(Path.Combine(folder, "工程[ProData]", "SeedRegulation.xml")));
        }

        [Fact]
        public void ModelTypeIsPkpmForJwsAndYjkForYjkFolders()
        {
            // The model type comes from the file extensions in a folder: .jws gives PKPM and .yjk
            // gives YJK. Any other extension, a file path or null gives null.
            string pkpm = Folder(), yjk = Folder(), sim = Folder();
            File.WriteAllText(Path.Combine(pkpm, "工程.jws"), "");
            File.WriteAllText(Path.Combine(yjk, "工程.yjk"), "");
            File.WriteAllText(Path.Combine(sim, "工程.sim"), "");
            Assert.Equal("PKPM", Function.GetModelType(pkpm));
            Assert.Equal("YJK", Function.GetModelType(yjk));
            Assert.Null(Function.GetModelType(sim));
            Assert.Null(Function.GetModelType(Path.Combine(sim, "工程.sim")));
            Assert.Null(Function.GetModelType(null));
        }

        [Fact]
        public void BoundsOfBothTypesHoldThePointsInsideTheirPolygonInPlan()
        {
            // An L shape with a 6×6 notch at the top right. (8,8) lies in the notch.
            XYZ[] lShape = { new XYZ(0, 0, 1), new XYZ(10, 0, 1), new XYZ(10, 4, 1), new XYZ(4, 4, 1), new XYZ(4, 10, 1), new XYZ(0, 10, 1) };
            foreach (int type in new[] { 1, 2 })
            {
                CMyNotUseBound bound = new CMyNotUseBound { Type = type };
                bound.NotUseBound.AddRange(lShape);
                // Only x and y are tested, so z -5 still counts as inside.
                Assert.True(bound.IfIn(new XYZ(2, 8, -5)));
                Assert.True(bound.IfIn(new XYZ(8, 2, 0)));
                Assert.False(bound.IfIn(new XYZ(8, 8, 1)));
                Assert.False(bound.IfIn(new XYZ(-1, 2, 1)));
            }
            // true drops z: sqrt(3²+4²) = 5. false keeps it: sqrt(9+16+144) = 13.
            Assert.Equal(5, MathCal.CalDist(XYZ.Zero, new XYZ(3, 4, 12), true), 9);
            Assert.Equal(13, MathCal.CalDist(XYZ.Zero, new XYZ(3, 4, 12), false), 9);
        }

        [Fact]
        public void BoundLinesAreRedForType1AndWhiteForType2()
        {
            Change(() =>
            {
                DetailCurve[] curves = new[] { 1, 2, 3 }.Select(i => Doc.Create.NewDetailCurve(Doc.ActiveView, Line.CreateBound(XYZ.Zero, new XYZ(i, 0, 0)))).ToArray();
                Function.DetailCurveStyle(Doc, 1, ref curves[0]);
                Function.DetailCurveStyle(Doc, 1, ref curves[1]);
                Function.DetailCurveStyle(Doc, 2, ref curves[2]);
                // Two curves of the same type share one style.
                Assert.Same(curves[0].LineStyle, curves[1].LineStyle);
                Color red = ((GraphicsStyle)curves[0].LineStyle).GraphicsStyleCategory.LineColor, white = ((GraphicsStyle)curves[2].LineStyle).GraphicsStyleCategory.LineColor;
                Assert.Equal(new byte[] { 255, 0, 0, 255, 255, 255 }, new[] { red.Red, red.Green, red.Blue, white.Red, white.Green, white.Blue });
            });
        }

        [Fact]
        public void TheRevitModelOfACalculationModelIsReadByFloorAndCleared()
        {
            CategorySet categories = new CategorySet();
            foreach (BuiltInCategory c in new[] { BuiltInCategory.OST_Levels, BuiltInCategory.OST_StructuralColumns, BuiltInCategory.OST_StructuralFraming, BuiltInCategory.OST_Walls, BuiltInCategory.OST_Floors })
                categories.Insert(new Category(c));
            // Each element stores the ids of its calculation models as text in this shared
            // parameter.
            Doc.ParameterBindings.Insert(new ExternalDefinition("模型ID集_TORBELOR", StorageType.String), new InstanceBinding(categories));
            Level l0 = null, l1 = null, l2 = null, other = Doc.ActiveView.GenLevel;
            Element column = null, wall = null, beam = null, beam2 = null, floor = null, otherWall = null;
            Change(() =>
            {
                l1 = Model(Level.Create(Doc, 10), "1");
                l0 = Model(Level.Create(Doc, 0), "1");
                l2 = Model(Level.Create(Doc, 20), "12");   // 模型12不属于模型1
                column = Model(new FamilyInstance { Category = new Category(BuiltInCategory.OST_StructuralColumns), LevelId = l0.Id, Location = new LocationPoint(new XYZ(1, 2, 0)) }, "1");
                wall = Model(Wall.Create(Doc, Line.CreateBound(XYZ.Zero, new XYZ(5, 0, 0)), l0.Id, true), "1");
                beam = Model(new FamilyInstance { Category = new Category(BuiltInCategory.OST_StructuralFraming), LevelId = l1.Id, Location = new LocationCurve(Line.CreateBound(new XYZ(0, 0, 10), new XYZ(5, 0, 10))) }, "1");
                beam2 = Model(new FamilyInstance { Category = new Category(BuiltInCategory.OST_StructuralFraming), LevelId = l1.Id, Location = new LocationCurve(Line.CreateBound(new XYZ(0, 5, 10), new XYZ(5, 5, 10))) }, "12");
                floor = Model(new Floor { LevelId = l1.Id }, "1");
                XYZ[] corners = { new XYZ(0, 0, 10), new XYZ(5, 0, 10), new XYZ(5, 5, 10), new XYZ(0, 5, 10) };
                for (int i = 0; i < 4; i++) Doc.Create.NewModelCurve(Line.CreateBound(corners[i], corners[(i + 1) % 4]), null).OwnerId = floor.Id;
                otherWall = Wall.Create(Doc, Line.CreateBound(XYZ.Zero, new XYZ(0, 5, 0)), other.Id, true);
            });
            Assert.True(Function.IfModelExist(Doc, 1));
            Assert.False(Function.IfModelExist(Doc, 3));

            CSimProject_Rev project = new CSimProject_Rev(CommandData);
            List<int> ids = new List<int> { 1 };
            project.GetFloorInfo_Rev(Doc);
            project.GetColumnInfo_Rev(Doc, ids, "");
            project.GetWallInfo_Rev(Doc, ids, 1, true, "");
            project.GetBeamSpanInfo_Rev(Doc, ids);
            project.GetPlateInfo_Rev(Doc, 1);

            Assert.Equal(new[] { l0.Id, l1.Id, l2.Id }, project.Floor_Rev.Select(f => f.levelId_Rev));
            CSimFloor_Rev f1 = project.Floor_Rev[1];
            Assert.Equal((1, 1, 1, 1), (f1.ColumnNum_Rev, f1.WallNum_Rev, f1.BeamSpanNum_Rev, f1.PlateNum_Rev));
            // The column at (1,2) feet reads as 304.8 and 609.6 mm.
            Assert.Equal((304.8, 609.6, column), (f1.Column_Rev[1].Stx, f1.Column_Rev[1].Sty, (Element)f1.Column_Rev[1].ColumnElement));
            // The wall end at x = 5 feet gives 1524 mm. The beam at z = 10 feet gives 3048 mm.
            Assert.Equal(1524, f1.Wall_Rev[1].EndPt.X, 6);
            Assert.Same(beam, f1.BeamSpan_Rev[1].BeamSpanElement);
            Assert.Equal(3048, f1.BeamSpan_Rev[1].StPt.Z, 6);
            // Start x of the four 5-foot square edges, in mm.
            Assert.Equal(new[] { 0, 1524.0, 1524, 0 }, f1.Plate_Rev[1].OutLineList.Select(l => Math.Round(l.Stx, 6)));
            Assert.NotNull(Doc.GetElement(floor.Id));
            Assert.Equal(0, project.Floor_Rev[2].ColumnNum_Rev + project.Floor_Rev[2].BeamSpanNum_Rev);

            // Clearing model 1 also deletes beam2, tagged "12", because it sits on l1. l2, the
            // other level and its wall remain.
            project.LevelClear(CommandData, Doc, 1);
            Assert.All(new[] { l0, l1, column, wall, beam, beam2, floor }, e => Assert.Null(Doc.GetElement(e.Id)));
            Assert.All(new[] { l2, other, otherWall }, e => Assert.NotNull(Doc.GetElement(e.Id)));
            Assert.False(Function.IfModelExist(Doc, 1));
            // The active view ends up as the 3D view.
            Assert.Equal("{三维}", Doc.ActiveView.Name);
        }

        private T Model<T>(T e, string modelIds) where T : Element
        {
            // Elements made by Wall.Create or Level.Create are already in the document and are not
            // added twice.
            if (e.Document == null) Doc.AddElement(e);
            e.LookupParameter("模型ID集_TORBELOR").Set(modelIds);
            return e;
        }

        private static string Folder()
        {
            // A fresh folder per test keeps saved relation files from leaking between tests.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "relate-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        private static string Output(Action run)
        {
            // Console output is captured, and finally restores it even when the run throws.
            TextWriter old = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try { run(); }
            finally { Console.SetOut(old); }
            return output.ToString();
        }
    }
}
