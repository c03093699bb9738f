// Stand-in for Autodesk Revit's API: the element classes the add-in's files use (levels, views, grids,
// walls, floors, families, annotations, lines, clouds, CAD and Revit links), kept plain.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public class Level : Element
    {
        private double elevation;
        public Level() { Category = new Category(BuiltInCategory.OST_Levels); }
        public double Elevation
        {
            get => elevation;
            set { double old = elevation; Document?.Record(this, () => elevation = old); elevation = value; }
        }
        public static Level Create(Document document, double elevation)
        {
            document.RequireTransaction();
            Level level = document.AddElement(new Level { elevation = elevation });
            level.InitName("标高 " + new FilteredElementCollector(document).OfClass(typeof(Level)).GetElementCount());
            return level;
        }
    }

    public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, DrawingSheet, Section, Detail, EngineeringPlan, AreaPlan, DraftingView, Legend }
    public enum ViewFamily { Invalid, FloorPlan, CeilingPlan, StructuralPlan, ThreeDimensional, Section, Elevation, Drafting, Legend }
    public enum PlanViewPlane { TopClipPlane, CutPlane, BottomClipPlane, UnderlayBottom, ViewDepthPlane }

    public class ViewFamilyType : ElementType
    {
        public ViewFamilyType(ViewFamily family) { ViewFamily = family; }
        public ViewFamily ViewFamily { get; }
    }

    public class View : Element
    {
        public View(ViewType type)
        {
            ViewType = type;
            Category = new Category(BuiltInCategory.OST_Views);
            AddParameter("视图样板", StorageType.ElementId, ElementId.InvalidElementId);
        }
        public ViewType ViewType { get; }
        public virtual Level GenLevel => null;
        public override string Name
        {
            get => base.Name;
            set
            {
                if (Document != null && new FilteredElementCollector(Document).OfClass(typeof(View)).Any(v => v != this && ((View)v).ViewType == ViewType && v.Name == value))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("视图名称已存在: " + value);
                base.Name = value;
            }
        }
    }

    public class PlanViewRange
    {
        internal readonly Dictionary<PlanViewPlane, double> Offsets = new Dictionary<PlanViewPlane, double>();
        public double GetOffset(PlanViewPlane plane) => Offsets.TryGetValue(plane, out double d) ? d : 0;
        public void SetOffset(PlanViewPlane plane, double offset) { Offsets[plane] = offset; }
    }

    public class ViewPlan : View
    {
        private ElementId levelId;
        private PlanViewRange range = new PlanViewRange();
        public ViewPlan(ViewType type, ElementId levelId) : base(type) { this.levelId = levelId; }
        public override Level GenLevel => Document?.GetElement(levelId) as Level;
        internal override bool DependsOn(ElementId id) => base.DependsOn(id) || levelId == id;
        public PlanViewRange GetViewRange()
        {
            PlanViewRange copy = new PlanViewRange();
            foreach (var o in range.Offsets) copy.SetOffset(o.Key, o.Value);
            return copy;
        }
        /// <summary>
        /// Stores any range without checking it, unlike Revit, which throws on an invalid view
        /// range.
        /// </summary>
        public void SetViewRange(PlanViewRange viewRange)
        {
            PlanViewRange old = range;
            Document.Record(this, () => range = old);
            range = viewRange;
        }
        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            document.RequireTransaction();
            ViewFamilyType type = (ViewFamilyType)document.GetElement(viewFamilyTypeId);
            Level level = (Level)document.GetElement(levelId);
            // Any family other than structural plan gives a floor plan here, whereas Revit makes a
            // ceiling plan from a ceiling plan type and throws for a type that is not a plan.
            ViewPlan plan = document.AddElement(new ViewPlan(type.ViewFamily == ViewFamily.StructuralPlan ? ViewType.EngineeringPlan : ViewType.FloorPlan, levelId) { TypeId = viewFamilyTypeId });
            string name = level.Name;
            for (int i = 1; new FilteredElementCollector(document).OfClass(typeof(View)).Any(v => v != plan && ((View)v).ViewType == plan.ViewType && v.Name == name); i++) name = level.Name + "(" + i + ")";
            plan.InitName(name);
            return plan;
        }
    }

    public class View3D : View
    {
        public View3D() : base(ViewType.ThreeD) { }
    }

    public class GridType : ElementType { }

    public class Grid : Element
    {
        private double bottom, top;
        public Grid(Curve curve) { Curve = curve; Category = new Category(BuiltInCategory.OST_Grids); }
        public Curve Curve { get; }
        public bool IsCurved => Curve is Arc;
        public override string Name
        {
            get => base.Name;
            set
            {
                if (Document != null && new FilteredElementCollector(Document).OfClass(typeof(Grid)).Any(g => g != this && g.Name == value))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("轴网名称已存在: " + value);
                base.Name = value;
            }
        }
        public static Grid Create(Document document, Line line) => Create(document, (Curve)line);
        public static Grid Create(Document document, Arc arc) => Create(document, (Curve)arc);
        private static Grid Create(Document document, Curve curve)
        {
            document.RequireTransaction();
            Grid grid = document.AddElement(new Grid(curve) { TypeId = new FilteredElementCollector(document).OfClass(typeof(GridType)).FirstElement()?.Id });
            int n = 1;
            while (new FilteredElementCollector(document).OfClass(typeof(Grid)).Any(g => g.Name == n.ToString())) n++;
            grid.InitName(n.ToString());
            return grid;
        }
        public void SetVerticalExtents(double bottom, double top)
        {
            double b = this.bottom, t = this.top;
            Document.Record(this, () => { this.bottom = b; this.top = t; });
            this.bottom = bottom; this.top = top;
        }
    }

    public class WallType : ElementType
    {
        public WallType(double width) { Width = width; Category = new Category(BuiltInCategory.OST_Walls); }
        public double Width { get; }
    }

    public class Wall : Element
    {
        public Wall() { Category = new Category(BuiltInCategory.OST_Walls); }
        public WallType WallType => Document.GetElement(GetTypeId()) as WallType;
        public double Width => WallType.Width;
        public static Wall Create(Document document, Curve curve, ElementId levelId, bool structural)
        {
            // Takes the first wall type found, whereas Revit's overload uses the document's
            // default wall type.
            ElementId typeId = new FilteredElementCollector(document).OfClass(typeof(WallType)).FirstElement().Id;
            return Create(document, curve, typeId, levelId, 10, 0, false, structural);
        }
        /// <summary>
        /// Height, offset, flip and the structural flag are ignored in this stub; Revit applies
        /// them to the new wall.
        /// </summary>
        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
        {
            document.RequireTransaction();
            Wall wall = document.AddElement(new Wall { TypeId = wallTypeId, LevelId = levelId });
            wall.InitName(document.GetElement(wallTypeId).Name);
            wall.Location = new LocationCurve(curve);
            return wall;
        }
    }

    public class FloorType : ElementType
    {
        public FloorType() { Category = new Category(BuiltInCategory.OST_Floors); }
    }

    public partial class Floor : Element
    {
        public Floor() { Category = new Category(BuiltInCategory.OST_Floors); }
        public FloorType FloorType => Document.GetElement(GetTypeId()) as FloorType;
    }

    public partial class Family : Element
    {
        internal readonly List<ElementId> SymbolIds = new List<ElementId>();
        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(SymbolIds);
    }

    public class FamilySymbol : ElementType
    {
        private bool active;
        public Family Family { get; set; }
        public bool IsActive => active;
        public void Activate()
        {
            Document.Record(this, () => active = false);
            active = true;
        }
    }

    public class FamilyInstance : Element, IViewSpecific
    {
        /// <summary>The view of a detail or annotation instance; invalid for a model instance.</summary>
        public ElementId ViewId { get; set; } = ElementId.InvalidElementId;
        public FamilySymbol Symbol => Document.GetElement(GetTypeId()) as FamilySymbol;
        public override string Name { get => Symbol?.Name; set => throw new Autodesk.Revit.Exceptions.InvalidOperationException("族实例的名称是其类型名称。"); }
        /// <summary>
        /// Host and StructuralType can be set here, unlike Revit, where both are read-only and
        /// fixed when the instance is placed.
        /// </summary>
        public Element Host { get; set; }
        public StructuralType StructuralType { get; set; }
    }

    public class AnnotationSymbol : FamilyInstance { }

    public class TextNoteType : ElementType
    {
        public TextNoteType()
        {
            Category = new Category(BuiltInCategory.OST_TextNotes);
            AddParameter("文字字体", StorageType.String, "仿宋");
            AddParameter("文字大小", StorageType.Double, 3.5 / 304.8);
            AddParameter("宽度系数", StorageType.Double, 0.7);
        }
    }

    public class TextNote : Element, IViewSpecific
    {
        public TextNote() { Category = new Category(BuiltInCategory.OST_TextNotes); }
        public ElementId ViewId { get; set; } = ElementId.InvalidElementId;
        /// <summary>
        /// Setting Text here needs no open transaction and records nothing, while in Revit changing
        /// it outside a transaction throws.
        /// </summary>
        public string Text { get; set; }
        public TextNoteType TextNoteType => Document.GetElement(GetTypeId()) as TextNoteType;
    }

    public class DimensionType : ElementType { }

    public class Dimension : Element
    {
        public Dimension() { Category = new Category(BuiltInCategory.OST_Dimensions); }
        public DimensionType DimensionType => Document.GetElement(GetTypeId()) as DimensionType;
    }

    public class SpotDimensionType : DimensionType { }

    public class SpotDimension : Dimension
    {
        public SpotDimension() { Category = new Category(BuiltInCategory.OST_SpotElevations); }
        public SpotDimensionType SpotDimensionType => Document.GetElement(GetTypeId()) as SpotDimensionType;
    }

    public class GraphicsStyle : Element
    {
        public Category GraphicsStyleCategory { get; set; }
    }

    public abstract class CurveElement : Element
    {
        private ElementId lineStyleId = ElementId.InvalidElementId;
        protected CurveElement() { Category = new Category(BuiltInCategory.OST_Lines); }
        public Curve GeometryCurve => (Location as LocationCurve)?.Curve;
        public Element LineStyle
        {
            get => Document.GetElement(lineStyleId);
            set { ElementId old = lineStyleId; Document.Record(this, () => lineStyleId = old); lineStyleId = value.Id; }
        }
        public override GeometryElement get_Geometry(Options options) => new GeometryElement(new GeometryObject[] { GeometryCurve });
    }

    public class DetailCurve : CurveElement, IViewSpecific
    {
        public ElementId ViewId { get; set; } = ElementId.InvalidElementId;
    }
    public class DetailLine : DetailCurve { }
    public class ModelCurve : CurveElement { }
    public class ModelLine : ModelCurve { }

    public class Revision : Element
    {
        public Revision() { Category = new Category(BuiltInCategory.OST_Revisions); }
        public static Revision Create(Document document)
        {
            document.RequireTransaction();
            Revision r = document.AddElement(new Revision());
            r.InitName("修订 " + new FilteredElementCollector(document).OfClass(typeof(Revision)).GetElementCount());
            return r;
        }
    }

    public class RevisionCloud : Element, IViewSpecific
    {
        public RevisionCloud()
        {
            Category = new Category(BuiltInCategory.OST_RevisionClouds);
            AddParameter("注释", StorageType.String);
            AddParameter("标记", StorageType.String);
        }
        public ElementId ViewId { get; private set; }
        public ElementId RevisionId { get; private set; }
        public IList<Curve> Curves { get; private set; }
        public static RevisionCloud Create(Document document, View view, ElementId revisionId, IList<Curve> curves)
        {
            document.RequireTransaction();
            if (!(document.GetElement(revisionId) is Revision)) throw new Autodesk.Revit.Exceptions.ArgumentException("修订无效。");
            RevisionCloud cloud = document.AddElement(new RevisionCloud { ViewId = view.Id, RevisionId = revisionId, Curves = curves.ToList() });
            cloud.InitName("云线批注");
            return cloud;
        }
        internal override bool DependsOn(ElementId id) => base.DependsOn(id) || RevisionId == id;
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element { }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;

    public class Document
    {
        private readonly Autodesk.Revit.DB.Document doc;
        internal Document(Autodesk.Revit.DB.Document document) { doc = document; }

        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            doc.RequireTransaction();
            DetailCurve c = doc.AddElement(geometryCurve is Line ? new DetailLine { ViewId = view.Id } : new DetailCurve { ViewId = view.Id });
            c.Location = new LocationCurve(geometryCurve);
            return c;
        }
        /// <summary>
        /// The sketch plane is ignored here; Revit draws the curve on that plane and throws when
        /// the curve does not lie in it.
        /// </summary>
        public ModelCurve NewModelCurve(Curve geometryCurve, object sketchPlane)
        {
            doc.RequireTransaction();
            ModelCurve c = doc.AddElement(geometryCurve is Line ? new ModelLine() : new ModelCurve());
            c.Location = new LocationCurve(geometryCurve);
            return c;
        }
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType)
        {
            return Place(symbol, new LocationPoint(location), ElementId.InvalidElementId, structuralType);
        }
        public FamilyInstance NewFamilyInstance(XYZ origin, FamilySymbol symbol, View specView)
        {
            return Place(symbol, new LocationPoint(origin), specView.Id, StructuralType.NonStructural);
        }
        public FamilyInstance NewFamilyInstance(Line line, FamilySymbol symbol, View specView)
        {
            return Place(symbol, new LocationCurve(line), specView.Id, StructuralType.NonStructural);
        }
        private FamilyInstance Place(FamilySymbol symbol, Location location, ElementId viewId, StructuralType structuralType)
        {
            doc.RequireTransaction();
            if (!symbol.IsActive) throw new Autodesk.Revit.Exceptions.ArgumentException("族类型未激活。");
            FamilyInstance fi = doc.AddElement(new FamilyInstance { ViewId = viewId });
            fi.TypeId = symbol.Id;
            fi.Category = symbol.Category;
            fi.StructuralType = structuralType;
            fi.Location = location;
            foreach (var p in doc.Application.FamilyParameters(symbol.FamilyName)) fi.AddParameter(p.Key, p.Value);
            return fi;
        }
    }
}
