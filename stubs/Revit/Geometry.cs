// Stand-in for Autodesk Revit's API: points, curves, transforms, geometry objects and locations
// (internal units: feet), with only what the add-in's files call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double DistanceTo(XYZ p) => (this - p).GetLength();
        public double DotProduct(XYZ p) => X * p.X + Y * p.Y + Z * p.Z;
        public XYZ CrossProduct(XYZ p) => new XYZ(Y * p.Z - Z * p.Y, Z * p.X - X * p.Z, X * p.Y - Y * p.X);
        public XYZ Normalize() => this / GetLength();
        public bool IsAlmostEqualTo(XYZ p) => DistanceTo(p) < 1e-9;
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double k) => new XYZ(a.X * k, a.Y * k, a.Z * k);
        public static XYZ operator *(double k, XYZ a) => a * k;
        public static XYZ operator /(XYZ a, double k) => new XYZ(a.X / k, a.Y / k, a.Z / k);
        public override string ToString() => "(" + X.ToString("0.######") + ", " + Y.ToString("0.######") + ", " + Z.ToString("0.######") + ")";
    }

    public class Transform
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        public static Transform Identity => new Transform();
        public static Transform CreateTranslation(XYZ v) => new Transform { Origin = v };
        /// <summary>
        /// The axis is ignored: the stub always turns about the Z axis through the origin, while
        /// Revit turns about the axis it is given.
        /// </summary>
        public static Transform CreateRotation(XYZ axis, double angle)
        {
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return new Transform { BasisX = new XYZ(c, s, 0), BasisY = new XYZ(-s, c, 0) };
        }
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public Transform Multiply(Transform right) => new Transform
        {
            Origin = OfPoint(right.Origin), BasisX = OfVector(right.BasisX), BasisY = OfVector(right.BasisY), BasisZ = OfVector(right.BasisZ)
        };
    }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public View View { get; set; }
    }

    public abstract class GeometryObject
    {
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> items;
        public GeometryElement(IEnumerable<GeometryObject> objects) { items = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GeometryInstance : GeometryObject
    {
        public GeometryInstance(Transform transform, GeometryElement symbolGeometry) { Transform = transform; SymbolGeometry = symbolGeometry; }
        public Transform Transform { get; }
        public GeometryElement SymbolGeometry { get; }
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        /// <summary>The point at parameter p (normalized: 0 at the start, 1 at the end).</summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);
        public abstract double Length { get; }
        public abstract Curve CreateTransformed(Transform transform);
        public double ApproximateLength => Length;
    }

    public class Line : Curve
    {
        private readonly XYZ p0, p1;
        private Line(XYZ p0, XYZ p1) { this.p0 = p0; this.p1 = p1; }
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1.DistanceTo(endpoint2) < 0.00256026455729167) throw new Autodesk.Revit.Exceptions.ArgumentException("曲线长度太短。");
            return new Line(endpoint1, endpoint2);
        }
        /// <summary>
        /// The stub keeps a segment as long as the direction, so GetEndPoint, Length and Evaluate
        /// answer as for a bound line; in Revit an unbound line has no end points.
        /// </summary>
        public static Line CreateUnbound(XYZ origin, XYZ direction) => new Line(origin, origin + direction);
        public XYZ Origin => p0;
        public XYZ Direction => (p1 - p0).Normalize();
        public override XYZ GetEndPoint(int index) => index == 0 ? p0 : p1;
        public override XYZ Evaluate(double parameter, bool normalized) => p0 + (p1 - p0) * (normalized ? parameter : parameter / Length);
        public override double Length => p0.DistanceTo(p1);
        public override Curve CreateTransformed(Transform transform) => new Line(transform.OfPoint(p0), transform.OfPoint(p1)) { GraphicsStyleId = GraphicsStyleId };
    }

    public class Arc : Curve
    {
        private readonly XYZ p0, p1, mid;
        /// <summary>
        /// Only X and Y enter the circle, and the center takes the height of end 0, so the arc
        /// always lies flat at that height; Revit builds the arc in the plane of the three points,
        /// whatever its tilt.
        /// </summary>
        private Arc(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            p0 = end0; p1 = end1; mid = pointOnArc;
            double ax = end0.X, ay = end0.Y, bx = end1.X, by = end1.Y, cx = pointOnArc.X, cy = pointOnArc.Y;
            double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
            if (Math.Abs(d) < 1e-12) throw new Autodesk.Revit.Exceptions.ArgumentException("三点共线，无法创建圆弧。");
            double ux = ((ax * ax + ay * ay) * (by - cy) + (bx * bx + by * by) * (cy - ay) + (cx * cx + cy * cy) * (ay - by)) / d;
            double uy = ((ax * ax + ay * ay) * (cx - bx) + (bx * bx + by * by) * (ax - cx) + (cx * cx + cy * cy) * (bx - ax)) / d;
            Center = new XYZ(ux, uy, end0.Z);
            Radius = Center.DistanceTo(new XYZ(ax, ay, end0.Z));
        }
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc) => new Arc(end0, end1, pointOnArc);
        public XYZ Center { get; }
        public double Radius { get; }
        private double Angle(XYZ p) => Math.Atan2(p.Y - Center.Y, p.X - Center.X);
        /// <summary>Signed sweep from end 0 through the point on the arc to end 1.</summary>
        private double Sweep()
        {
            double a0 = Angle(p0), am = Angle(mid) - a0, a1 = Angle(p1) - a0;
            am = (am + 4 * Math.PI) % (2 * Math.PI); a1 = (a1 + 4 * Math.PI) % (2 * Math.PI);
            return am < a1 ? a1 : a1 - 2 * Math.PI;
        }
        public override XYZ GetEndPoint(int index) => index == 0 ? p0 : p1;
        public override XYZ Evaluate(double parameter, bool normalized)
        {
            double t = normalized ? parameter : parameter / Length;
            double a = Angle(p0) + Sweep() * t;
            return new XYZ(Center.X + Radius * Math.Cos(a), Center.Y + Radius * Math.Sin(a), p0.Z);
        }
        public override double Length => Math.Abs(Sweep()) * Radius;
        public override Curve CreateTransformed(Transform transform) => new Arc(transform.OfPoint(p0), transform.OfPoint(p1), transform.OfPoint(mid)) { GraphicsStyleId = GraphicsStyleId };
    }

    public class PolyLine : GeometryObject
    {
        private readonly List<XYZ> points;
        private PolyLine(IEnumerable<XYZ> coordinates) { points = coordinates.ToList(); }
        public static PolyLine Create(IList<XYZ> coordinates) => new PolyLine(coordinates);
        public IList<XYZ> GetCoordinates() => points.ToList();
    }

    public class NurbSpline : Curve
    {
        private readonly List<XYZ> points;
        private NurbSpline(IEnumerable<XYZ> controlPoints) { points = controlPoints.ToList(); }
        public static NurbSpline Create(IList<XYZ> controlPoints) => new NurbSpline(controlPoints);
        public override XYZ GetEndPoint(int index) => index == 0 ? points.First() : points.Last();
        /// <summary>
        /// The stub walks straight from the first to the last control point and takes the parameter
        /// as normalized either way, and Length sums the control polygon, while Revit evaluates the
        /// spline itself.
        /// </summary>
        public override XYZ Evaluate(double parameter, bool normalized) => GetEndPoint(0) + (GetEndPoint(1) - GetEndPoint(0)) * parameter;
        public override double Length => points.Zip(points.Skip(1), (a, b) => a.DistanceTo(b)).Sum();
        public override Curve CreateTransformed(Transform transform) => new NurbSpline(points.Select(transform.OfPoint)) { GraphicsStyleId = GraphicsStyleId };
    }

    public abstract class Location { }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; }
        public double Rotation { get; set; }
    }

    public class LocationCurve : Location
    {
        private Curve curve;
        private Element owner;
        public LocationCurve(Curve curve) { this.curve = curve; }
        internal LocationCurve Of(Element e) { owner = e; return this; }
        /// <summary>Setting the curve moves the element: it is undone with the transaction.</summary>
        public Curve Curve
        {
            get => curve;
            set
            {
                Curve old = curve;
                owner?.Document?.Record(owner, () => curve = old);
                curve = value;
            }
        }
    }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public Reference(Element element, GeometryObject geometryObject, XYZ globalPoint) : this(element) { GeometryObject = geometryObject; GlobalPoint = globalPoint; }
        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; }
        internal GeometryObject GeometryObject { get; }
        /// <summary>
        /// The string is the UniqueId plus a hash of the geometry object, not Revit's format, which
        /// ParseFromStableRepresentation turns back into a reference.
        /// </summary>
        public string ConvertToStableRepresentation(Document doc) => doc.GetElement(ElementId).UniqueId + (GeometryObject == null ? "" : ":" + GeometryObject.GetHashCode());
    }
}
