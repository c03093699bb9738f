using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace PlaneDe_Rev.Tests
{
    public class HostTests : HostTest
    {
        [Fact]
        public void TagClearFromTheManifestDeletesTaggedCloudsAndDifferenceMarks()
        {
            RevisionCloud tagged = null, untagged = null;
            FamilyInstance mark = null, other = null;
            Change(() =>
            {
                Revision revision = Revision.Create(Doc);
                IList<Curve> square = new List<Curve> { Line.CreateBound(new XYZ(0, 0, 0), new XYZ(3, 0, 0)), Line.CreateBound(new XYZ(3, 0, 0), new XYZ(3, 3, 0)) };
                tagged = RevisionCloud.Create(Doc, Doc.ActiveView, revision.Id, square);
                tagged.LookupParameter("注释").Set("平面模块标记");
                untagged = RevisionCloud.Create(Doc, Doc.ActiveView, revision.Id, square);
                mark = Doc.Create.NewFamilyInstance(XYZ.Zero, DetailSymbol("差异标记_墙"), Doc.ActiveView);
                other = Doc.Create.NewFamilyInstance(XYZ.Zero, DetailSymbol("折断线"), Doc.ActiveView);
            });

            // Only the cloud with this comment and the instance of the 差异标记_墙 family may be
            // deleted; the untagged cloud and the other detail family must stay.
            Assert.Equal(Result.Succeeded, Run("TagClear"));

            Assert.Null(Doc.GetElement(tagged.Id));
            Assert.Null(Doc.GetElement(mark.Id));
            Assert.NotNull(Doc.GetElement(untagged.Id));
            Assert.NotNull(Doc.GetElement(other.Id));
        }

        private FamilySymbol DetailSymbol(string name)
        {
            FamilySymbol symbol = Doc.AddElement(new FamilySymbol { FamilyName = name, Category = new Category(BuiltInCategory.OST_DetailComponents) });
            symbol.InitName(name);
            // An instance can only be placed from an active symbol.
            symbol.Activate();
            return symbol;
        }
    }
}
