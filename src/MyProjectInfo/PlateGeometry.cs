/*
 * Plate edge geometry in feet: PlatePoint is a mutable vector whose operators all build new
 * points, PlateLine holds two of them taken from a Revit Line, and PlateArc gives an arc by
 * centre, radius and angles. Length uses all three components, while PlateLine's parallel,
 * intersection and distance tests work in xy only. GetIntersection asks Isintersect first and
 * takes its point, with its elevation, from line2.
 */
using System;
using Autodesk.Revit.DB;

namespace MyProjectInfo
{
    /// <summary>
    /// 板边计算用的点(英尺)
    /// </summary>
    public class PlatePoint
    {
        public double x;
        public double y;
        public double z;
        public PlatePoint()
        {
        }
        public double Length
        {
            get { return Math.Sqrt(x * x + y * y + z * z); }
        }
        public XYZ GetXYZ()
        {
            return new XYZ(x, y, z);
        }
        //平面内的单位垂直向量
        public static PlatePoint GetVertVector(PlatePoint vector)
        {
            // Turns the xy part 90° counterclockwise and scales it to length 1, leaving z at 0:
            // (3, 4) gives (-0.8, 0.6), and a vector with no xy length gives NaN components.
            double l = Math.Sqrt(vector.x * vector.x + vector.y * vector.y);
            return new PlatePoint { x = -vector.y / l, y = vector.x / l };
        }
        public static PlatePoint operator +(PlatePoint a, PlatePoint b)
        {
            return new PlatePoint { x = a.x + b.x, y = a.y + b.y, z = a.z + b.z };
        }
        public static PlatePoint operator -(PlatePoint a, PlatePoint b)
        {
            return a + b * -1;
        }
        public static PlatePoint operator *(PlatePoint a, double k)
        {
            return new PlatePoint { x = a.x * k, y = a.y * k, z = a.z * k };
        }
        //点积
        public static double operator *(PlatePoint a, PlatePoint b)
        {
            // Chosen when the right operand is a PlatePoint; a double operand gives the scaled
            // point instead.
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }
        public static PlatePoint operator /(PlatePoint a, double k)
        {
            return a * (1 / k);
        }
    }

    /// <summary>
    /// 板边线段(英尺)，相交、距离按平面(xy)计算
    /// </summary>
    public class PlateLine
    {
        public PlatePoint StP;
        public PlatePoint EndP;
        public PlateLine(Line line)
        {
            XYZ p0 = line.GetEndPoint(0), p1 = line.GetEndPoint(1);
            StP = new PlatePoint { x = p0.X, y = p0.Y, z = p0.Z };
            EndP = new PlatePoint { x = p1.X, y = p1.Y, z = p1.Z };
        }
        public PlateLine(PlateLine line)
        {
            // Multiplying by 1 makes new point objects, so changing a coordinate of the copy
            // leaves the source line alone.
            StP = line.StP * 1;
            EndP = line.EndP * 1;
        }
        public PlatePoint MidP
        {
            get { return (StP + EndP) / 2; }
        }
        public double Length
        {
            get { return Vector.Length; }
        }
        public PlatePoint Vector
        {
            get { return EndP - StP; }
        }
        private static double Cross(PlatePoint a, PlatePoint b)
        {
            return a.x * b.y - a.y * b.x;
        }
        private static double Len2D(PlatePoint a)
        {
            return Math.Sqrt(a.x * a.x + a.y * a.y);
        }
        //两线夹角余弦绝对值不小于cosTolerance即平行
        public static bool IsParallel(PlateLine line1, PlateLine line2, double cosTolerance)
        {
            PlatePoint v1 = line1.Vector, v2 = line2.Vector;
            // Compares |cos| of the xy angle with cosTolerance without dividing, so opposite
            // directions count too, and a line with no xy length always counts as parallel.
            return Math.Abs(v1.x * v2.x + v1.y * v2.y) >= cosTolerance * Len2D(v1) * Len2D(v2);
        }
        //交点在两线段上(容差tolerance)返回1，仅在两端各延长extend的范围内返回2，夹角小于angTolerance(度)或不相交返回0
        public static int Isintersect(PlateLine line1, PlateLine line2, double tolerance, double extend, double angTolerance)
        {
            PlatePoint v1 = line1.Vector, v2 = line2.Vector;
            double c = Cross(v1, v2);
            // |Cross| equals |v1||v2|·sin of the angle, so lines within angTolerance degrees of
            // parallel, or with no xy length, give 0; with angTolerance 0, only exactly parallel
            // lines do.
            if (Math.Abs(c) <= Math.Sin(angTolerance * Math.PI / 180) * Len2D(v1) * Len2D(v2))
            {
                return 0;
            }
            PlatePoint d = line2.StP - line1.StP;
            // Cross(d,v2)/c is the fraction along line1 and Cross(d,v1)/c the fraction along
            // line2, turned into distances: (0,0)-(10,0) against (5,-2)-(5,3) gives c=50, s1=5,
            // s2=2, so 1.
            double s1 = Cross(d, v2) / c * Len2D(v1), s2 = Cross(d, v1) / c * Len2D(v2);//交点到起点的距离
            if (s1 >= -tolerance && s1 <= Len2D(v1) + tolerance && s2 >= -tolerance && s2 <= Len2D(v2) + tolerance)
            {
                return 1;
            }
            if (s1 >= -extend && s1 <= Len2D(v1) + extend && s2 >= -extend && s2 <= Len2D(v2) + extend)
            {
                return 2;
            }
            return 0;
        }
        //点到线段(两端各延长extend)的平面距离
        public static double GetDisToLine(PlateLine line, PlatePoint point, double extend)
        {
            PlatePoint v = line.Vector, d = point - line.StP;
            double l = Len2D(v);
            // Projects onto the segment clamped to its extension: line (0,0)-(10,0), point (15,3),
            // extend 2 clamps 15 to 12, foot (12,0), distance about 4.24.
            double s = Math.Max(-extend, Math.Min(l + extend, (d.x * v.x + d.y * v.y) / l));
            PlatePoint foot = line.StP + v * (s / l);
            return Math.Sqrt((point.x - foot.x) * (point.x - foot.x) + (point.y - foot.y) * (point.y - foot.y));
        }
        //两线(各延长extend)的交点，取line2上的点(保留其标高)；平行或超出时为null
        public static PlatePoint GetIntersection(PlateLine line1, PlateLine line2, double extend)
        {
            if (Isintersect(line1, line2, 0, extend, 0) == 0)
            {
                return null;
            }
            PlatePoint v1 = line1.Vector, v2 = line2.Vector;
            // Same fraction as s2 in Isintersect, applied to line2 so z follows line2; the example
            // there gives 0.4, point (5,0).
            return line2.StP + v2 * (Cross(line2.StP - line1.StP, v1) / Cross(v1, v2));
        }
        public static PlateLine operator +(PlateLine line, PlatePoint vector)
        {
            PlateLine moved = new PlateLine(line);
            moved.StP += vector;
            moved.EndP += vector;
            return moved;
        }
    }

    /// <summary>
    /// 板边圆弧(英尺)：圆心、半径，自StAngle逆时针至EndAngle(弧度)
    /// </summary>
    public class PlateArc
    {
        public PlatePoint Center;
        public double Radius;
        public double StAngle;
        public double EndAngle;
        public PlatePoint MidP
        {
            get
            {
                // Needs EndAngle not below StAngle: centre (0,0), radius 2, angles 0 to π/2 give
                // midpoint (1.414, 1.414) at the centre's z and ArcLength π.
                double a = (StAngle + EndAngle) / 2;
                return Center + new PlatePoint { x = Math.Cos(a), y = Math.Sin(a) } * Radius;
            }
        }
        public double ArcLength
        {
            get { return Radius * (EndAngle - StAngle); }
        }
    }
}
