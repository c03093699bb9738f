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
using Form = System.Windows.Forms.Form;

namespace PlaneDe_Rev.Tests
{
    public class EngineTests : HostTest
    {
        /// <summary>
        /// The order fixes the digits checked at the end: each digit is how many parameters of that
        /// name an element has.
        /// </summary>
        private static readonly string[] Shared = { "模型ID集_TORBELOR", "关联楼板_TORBELOR", "起点连接_TORBELOR", "终点连接_TORBELOR" };

        [Fact]
        public void ModelUpdateOffersSaveAsThenMakesTheSharedParametersAndStopsAtTheRefusedLicence()
        {
            // The document has no path yet, so with the answer 1 the command posts Save As and
            // cancels.
            Answer("1");
            Assert.Equal(Result.Cancelled, Run("ModelUpdate"));
            Assert.Equal(PostableCommand.SaveAs, Host.UIApp.PostedCommands.Single().Command);

            // A new folder for each run, so no relation data saved by an earlier run is read.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString("N"))).FullName;
            Doc.PathName = Path.Combine(folder, "工程.rvt");
            // Both refused runs must leave the element ids as they were, in the same order, even
            // while they make the shared parameters.
            List<ElementId> before = new FilteredElementCollector(Doc).ToElementIds().ToList();
            //PKPM经Main、YJK经CheckYjk校验授权；第二次不重复创建参数
            foreach (string type in new[] { "PKPM", "YJK" })
            {
                PLANE001001 relate = new PLANE001001();
                relate.GetRevitModelPath(Doc, CommandData, false);
                relate.ModelRelate.Add(new CSimModelRelateInfo { ModelId = 1, ModelPath = folder, ModelType = type, IfActiv = true });
                relate.ModeFloorName.Add(new CSimModelRelateFloorInfo { FloorNum = 1, IfChoose = true });
                relate.SaveModelRelateData();
                // Each run shows exactly one message box and leaves no form open.
                Assert.Equal(1, ClosingMessageBoxes(() => Assert.Equal(Result.Cancelled, Run("ModelUpdate"))));
                Assert.Empty(System.Windows.Forms.Application.OpenForms);
            }
            Assert.Equal(before, new FilteredElementCollector(Doc).ToElementIds());
            // Only the first, unsaved run posts a command.
            Assert.Single(Host.UIApp.PostedCommands);

            Element[] members = null;
            Change(() => members = new Element[]
            {
                new FilteredElementCollector(Doc).OfClass(typeof(Level)).Single(),
                Doc.AddElement(new FamilyInstance { Category = new Category(BuiltInCategory.OST_StructuralColumns) }),
                Doc.AddElement(new FamilyInstance { Category = new Category(BuiltInCategory.OST_StructuralFraming) }),
                Doc.AddElement(new Wall()),
                Doc.AddElement(new Floor()),
                Doc.AddElement(new FamilyInstance { Category = new Category(BuiltInCategory.OST_GenericModel) }),
            });
            // Per element, in the order of Shared: the framing has one of each (1111), the wall
            // only the model id and linked plate (1100), level, column and floor only the model
            // id, and a generic model none.
            Assert.Equal(new[] { "1000", "1000", "1111", "1100", "1000", "0000" },
                members.Select(e => string.Concat(Shared.Select(n => e.GetParameters(n).Count))));
        }

        [Fact]
        public void ModelRenewFindsAModelOnceALevelCarriesAModelId()
        {
            // Making the parameters, or an empty id, does not count as a model; only a set id
            // does.
            Assert.False(EBimToRevit.Function2.ifmodelexist(Doc));
            Function.CreatShareParameters(CommandData, Doc);
            Level level = Doc.ActiveView.GenLevel;
            Assert.False(EBimToRevit.Function2.ifmodelexist(Doc));
            Change(() => level.LookupParameter(Shared[0]).Set(""));
            Assert.False(EBimToRevit.Function2.ifmodelexist(Doc));
            Change(() => level.LookupParameter(Shared[0]).Set("2"));
            Assert.True(EBimToRevit.Function2.ifmodelexist(Doc));
        }

        [Fact]
        public void WallsAtANodeAreRankedByHowFarTheirAngleIsFromSquare()
        {
            // A line square to the wall scores 0 and a collinear one 90, whatever its direction or
            // where it starts; a 60 degree angle scores 30.
            CMyLine wall = L(0, 0, 1000, 0);
            Assert.Equal(0, MathCal.GetAngDist_90(wall, L(0, 0, 0, 500)), 9);
            Assert.Equal(0, MathCal.GetAngDist_90(wall, L(0, 500, 0, -200)), 9);
            Assert.Equal(90, MathCal.GetAngDist_90(wall, L(2000, 5, 0, 5)), 9);
            Assert.Equal(90, MathCal.GetAngDist_90(wall, L(0, 0, 300, 0)), 9);
            Assert.Equal(30, MathCal.GetAngDist_90(L(1000, 0, 0, 0), L(0, 0, 500, Math.Sqrt(3) * 500)), 9);
            Assert.Equal(30, MathCal.GetAngDist_90(L(0, 0, 1000, 1000), L(0, 0, -1000, 1000 * Math.Tan(Math.PI / 12))), 9);
        }

        private static CMyLine L(double x1, double y1, double x2, double y2) => new CMyLine { Stx = x1, Sty = y1, Endx = x2, Endy = y2 };
    }
}
