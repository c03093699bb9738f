using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MyFunction;
using MyProjectInfo;
using Xunit;

namespace PlaneDe_Rev.Tests
{
    public class ToolTests : HostTest
    {
        /// <summary>
        /// The .dat settings files live in this folder, outside the temp directory, so the tests
        /// delete them.
        /// </summary>
        private string Folder => Function.GetBIMIPath(CommandData);

        [Fact]
        public void LinkBreakUnjoinsEachPickedElementUntilEsc()
        {
            Wall[] w = new Wall[7];
            Change(() =>
            {
                for (int i = 0; i < 7; i++) w[i] = Wall.Create(Doc, Line.CreateBound(new XYZ(i, 0, 0), new XYZ(i, 5, 0)), Doc.ActiveView.GenLevel.Id, true);
                // Joins: 0–1, 0–2, 3–4, 5–6.
                foreach (var (a, b) in new[] { (0, 1), (0, 2), (3, 4), (5, 6) }) JoinGeometryUtils.JoinGeometry(Doc, w[a], w[b]);
            });
            // w0 and w3 are picked. When the answers run out the pick ends like Esc.
            Answer(w[0].Id.ToString(), w[3].Id.ToString());

            Assert.Equal(Result.Succeeded, Run("LinkBreak"));

            Assert.Empty(JoinGeometryUtils.GetJoinedElements(Doc, w[0]));
            Assert.Empty(JoinGeometryUtils.GetJoinedElements(Doc, w[3]));
            // The unpicked pair stays joined.
            Assert.True(JoinGeometryUtils.AreElementsJoined(Doc, w[5], w[6]));
        }

        [Fact]
        public void TtttttttttRunsOnTheSelectedElementAndSaysSoWhenNoneIsSelected()
        {
            FamilyInstance e = null;
            Change(() =>
            {
                e = Doc.AddElement(new FamilyInstance());
                e.AddParameter("B", StorageType.Double, 1.0);
                e.AddParameter("H1", StorageType.Double, 2.0);
            });
            // With nothing selected the command shows one message box and fails.
            Assert.Equal(1, ClosingMessageBoxes(() => Assert.Equal(Result.Failed, Run("tttttttttt"))));

            Host.UIApp.ActiveUIDocument.Selection.SetElementIds(new[] { e.Id });
            // With the element that carries B and H1 selected, it succeeds silently.
            Assert.Equal(0, ClosingMessageBoxes(() => Assert.Equal(Result.Succeeded, Run("tttttttttt"))));
        }

        [Fact]
        public void CreatBreaklineLoadsTheFamilyOnceAndPlacesIt()
        {
            Answer("1 2");
            Assert.Equal(Result.Succeeded, Run("CreatBreakline"));
            Answer("3 4");
            Assert.Equal(Result.Succeeded, Run("CreatBreakline"));

            // Running twice must reuse the loaded family, not load it again.
            Assert.Single(new FilteredElementCollector(Doc).OfClass(typeof(Family)), f => f.Name == "折断线");
            var placed = new FilteredElementCollector(Doc).OfClass(typeof(FamilyInstance)).Where(i => i.Name == "折断线").ToList();
            Assert.Equal(new[] { 1.0, 3.0 }, placed.Select(i => ((LocationPoint)i.Location).Point.X));
        }

        [Fact]
        public void CreatNotelineSetsTheTextPositionToHalfTheLength()
        {
            // Lines of length 4 and 6 give text positions 2 and 3.
            Answer("0 0 4 0", "1 1 1 7");

            Assert.Equal(Result.Succeeded, Run("CreatNoteline"));

            var notes = new FilteredElementCollector(Doc).OfClass(typeof(FamilyInstance)).Where(i => i.Name == "注释线");
            Assert.Equal(new[] { 2.0, 3.0 }, notes.Select(i => i.LookupParameter("文字定位").AsDouble()));
        }

        [Fact]
        public void CreatSpotPostsComponent()
        {
            Assert.Equal(Result.Succeeded, Run("CreatSpot"));
            Assert.Equal(PostableCommand.Component, Host.UIApp.PostedCommands.Single().Command);
        }

        [Fact]
        public void ChangingAnEdgeMemberUpdatesItsTwoLoftPieces()
        {
            FamilyInstance edge = null, piece1 = null, piece2 = null, plan = null;
            Change(() =>
            {
                piece1 = Instance("L字形_详图_放样1");
                piece2 = Instance("L字形_详图_放样2");
                edge = Instance("L字形_详图_边缘构件");
                // The edge member finds its two loft pieces through these id parameters. Its
                // number links it to the plan instance.
                edge.AddParameter("L字形_详图_放样1Id", StorageType.Integer, piece1.Id.IntegerValue);
                edge.AddParameter("L字形_详图_放样2Id", StorageType.Integer, piece2.Id.IntegerValue);
                edge.AddParameter("边缘构件编号", StorageType.String, "GBZ1");
                plan = Instance("L字形_平面");
                plan.AddParameter("编号", StorageType.String, "GBZ1");
            });

            Change(() =>
            {
                edge.LookupParameter("B1").Set(0.5);
                edge.LookupParameter("H2").Set(0.9);
                edge.LookupParameter("H端剖断线可见").Set(1);
            });

            foreach (FamilyInstance p in new[] { piece1, piece2 })
            {
                Assert.Equal(0.5, p.LookupParameter("B1").AsDouble());
                Assert.Equal(0.9, p.LookupParameter("H2").AsDouble());
            }
            // H-end break-line visibility goes only to the second piece. The first keeps 0.
            Assert.Equal(0, piece1.LookupParameter("H端剖断线可见").AsInteger());
            Assert.Equal(1, piece2.LookupParameter("H端剖断线可见").AsInteger());

            Change(() => plan.LookupParameter("B2").Set(0.7));   // 平面改动同步到同编号的详图
            Assert.Equal(0.7, edge.LookupParameter("B2").AsDouble());
        }

        private FamilyInstance Instance(string symbolName)
        {
            FamilySymbol symbol = Doc.AddElement(new FamilySymbol());
            symbol.InitName(symbolName);
            FamilyInstance fi = Doc.AddElement(new FamilyInstance { TypeId = symbol.Id });
            // Every test instance gets the four size parameters at 0.2 and both visibility flags
            // at 0.
            foreach (string p in new[] { "B1", "B2", "H1", "H2" }) fi.AddParameter(p, StorageType.Double, 0.2);
            foreach (string p in new[] { "B端剖断线可见", "H端剖断线可见" }) fi.AddParameter(p, StorageType.Integer, 0);
            return fi;
        }

        [Fact]
        public void TextListIsSavedLoadedAndItsFamilyPlaced()
        {
            string rfa = Path.Combine(Path.GetTempPath(), "文字_正文.rfa");
            // An empty file is enough for the path to exist. The second path does not exist and
            // must still round-trip.
            File.WriteAllText(rfa, "");
            try
            {
                PLANE003001 saved = new PLANE003001();
                saved.TextInfoList.Add(new CSimTextInfo(rfa, "正文"));
                saved.TextInfoList.Add(new CSimTextInfo("D:\\族\\图名.rfa", "图名"));
                saved.SaveData(CommandData);
                PLANE003001 loaded = new PLANE003001();
                loaded.LoadData(CommandData);
                Assert.Equal(saved.TextInfoList.Select(t => t.TextPath + "|" + t.TextName), loaded.TextInfoList.Select(t => t.TextPath + "|" + t.TextName));

                Answer("3 4");
                Function.PlaceText(Doc, Host.UIApp.ActiveUIDocument, loaded.TextInfoList[0].TextPath);
                // The placed instance is named after the file, without .rfa.
                Assert.Single(new FilteredElementCollector(Doc).OfClass(typeof(FamilyInstance)), i => i.Name == "文字_正文");
            }
            finally
            {
                File.Delete(rfa);
                File.Delete(Path.Combine(Folder, "TextInfo.dat"));
            }
        }

        [Fact]
        public void TextTypesComeFromTheDocumentUntilSavedThenFromTheFileWhichKeepsWhatTheDocumentHolds()
        {
            string file = Path.Combine(Folder, "TextType.dat");
            // Deleting the file first makes the first load read the text type from the document.
            File.Delete(file);
            try
            {
                PLANE009001 first = new PLANE009001();
                first.LoadData(CommandData);
                CSimTextTypeInfo row = first.TextTypeList.Single();
                Assert.Equal(new[] { "仿宋", "3.5", "0.7" }, new[] { row.OldTextType, row.OldTextSize, row.OldTextScale });
                row.TextType = "宋体";
                row.TextSize = "5";
                first.SaveData(CommandData);

                PLANE009001 again = new PLANE009001();
                again.LoadData(CommandData);
                row = again.TextTypeList.Single();
                // After saving, the current values come from the file while the Old values still
                // show what the document holds. TextScale keeps 0.7.
                Assert.Equal(new[] { "宋体", "5", "0.7", "仿宋", "3.5", "0.7" }, new[] { row.TextType, row.TextSize, row.TextScale, row.OldTextType, row.OldTextSize, row.OldTextScale });

                row.TextType = "黑体";
                row.TextSize = "4";
                // theSize and theScal are set along with the strings. The call returns 1 here,
                // with one text type in the document.
                row.theSize = 4;
                row.theScal = 0.7;
                Assert.Equal(1, Function.ChangFontType1(Doc, again));
                Assert.Equal("黑体 4 0.7", Style(new FilteredElementCollector(Doc).OfClass(typeof(TextNoteType)).Single()));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FontChangesReachMatchingTextTypesDimensionsAndFamiliesOnly()
        {
            TextNoteType changed = (TextNoteType)new FilteredElementCollector(Doc).OfClass(typeof(TextNoteType)).Single(), kept = null;
            DimensionType dimChanged = null, dimKept = null;
            FamilySymbol symChanged = null, symKept = null;
            Change(() =>
            {
                kept = Doc.AddElement(new TextNoteType());
                kept.LookupParameter("文字字体").Init("黑体");
                dimChanged = Doc.AddElement(new DimensionType());
                dimChanged.AddParameter("文字字体", StorageType.String, "仿宋");
                dimKept = Doc.AddElement(new DimensionType());
                dimKept.AddParameter("文字字体", StorageType.String, "黑体");
                symChanged = Symbol("梁集中标注", "仿宋");
                symKept = Symbol("柱编号", "黑体");
            });
            PLANE009001 p = new PLANE009001();
            // Only the first row changes anything. The second maps 黑体 3.5 0.7 to the same values.
            p.TextTypeList.Add(new CSimTextTypeInfo { TextType = "宋体", TextSize = "5", TextScale = "0.8", OldTextType = "仿宋", OldTextSize = "3.5", OldTextScale = "0.7", theSize = 5, theScal = 0.8 });
            p.TextTypeList.Add(new CSimTextTypeInfo { TextType = "黑体", TextSize = "3.5", TextScale = "0.7", OldTextType = "黑体", OldTextSize = "3.5", OldTextScale = "0.7", theSize = 3.5, theScal = 0.7 });
            Document keptFamily = symKept.Family.FamilyDocument;

            Function.ChangFontType1(Doc, p);
            Function.ChangFontType2(Doc, p);
            Function.ChangFontType2(Doc, symChanged, p);
            Function.ChangFontType2(Doc, symKept, p);

            Assert.Equal("宋体 5 0.8", Style(changed));
            Assert.Equal("黑体 3.5 0.7", Style(kept));
            Assert.Equal("宋体 5 0.8", Style(new FilteredElementCollector(symChanged.Family.FamilyDocument).OfClass(typeof(TextNoteType)).Single()));
            // A family whose text does not match keeps the same family document object.
            Assert.Same(keptFamily, symKept.Family.FamilyDocument);
            Assert.Equal("宋体", dimChanged.LookupParameter("文字字体").AsString());
            Assert.Equal("黑体", dimKept.LookupParameter("文字字体").AsString());
        }

        private FamilySymbol Symbol(string name, string font)
        {
            // A family document holding one text type in the given font.
            Document fd = new Document(Doc.Application, name);
            fd.AddElement(new TextNoteType()).LookupParameter("文字字体").Init(font);
            Family family = Doc.AddElement(new Family { FamilyDocument = fd });
            family.InitName(name);
            FamilySymbol symbol = Doc.AddElement(new FamilySymbol { Family = family, Category = new Category(BuiltInCategory.OST_GenericAnnotation) });
            symbol.InitName(name);
            return symbol;
        }

        private static string Style(Element t) =>
            t.LookupParameter("文字字体").AsString() + " " + Math.Round(t.LookupParameter("文字大小").AsDouble() * 304.8, 3) + " " + Math.Round(t.LookupParameter("宽度系数").AsDouble(), 3);
    }
}
