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
            get { throw new NotImplementedException("issue 5"); }
        }
        public XYZ GetXYZ()
        {
            throw new NotImplementedException("issue 5");
        }
        public static PlatePoint GetVertVector(PlatePoint vector)
        {
            throw new NotImplementedException("issue 5");
        }
        public static PlatePoint operator +(PlatePoint a, PlatePoint b)
        {
            throw new NotImplementedException("issue 5");
        }
        public static PlatePoint operator -(PlatePoint a, PlatePoint b)
        {
            throw new NotImplementedException("issue 5");
        }
        public static PlatePoint operator *(PlatePoint a, double k)
        {
            throw new NotImplementedException("issue 5");
        }
        public static double operator *(PlatePoint a, PlatePoint b)
        {
            throw new NotImplementedException("issue 5");
        }
        public static PlatePoint operator /(PlatePoint a, double k)
        {
            throw new NotImplementedException("issue 5");
        }
    }

    /// <summary>
    /// 板边线段(英尺)
    /// </summary>
    public class PlateLine
    {
        public PlatePoint StP;
        public PlatePoint EndP;
        public PlateLine(Line line)
        {
            throw new NotImplementedException("issue 5");
        }
        public PlateLine(PlateLine line)
        {
            throw new NotImplementedException("issue 5");
        }
        public PlatePoint MidP
        {
            get { throw new NotImplementedException("issue 5"); }
        }
        public double Length
        {
            get { throw new NotImplementedException("issue 5"); }
        }
        public PlatePoint Vector
        {
            get { throw new NotImplementedException("issue 5"); }
        }
        public static bool IsParallel(PlateLine line1, PlateLine line2, double cosTolerance)
        {
            throw new NotImplementedException("issue 5");
        }
        public static int Isintersect(PlateLine line1, PlateLine line2, double tolerance, double extend, double angTolerance)
        {
            throw new NotImplementedException("issue 5");
        }
        public static double GetDisToLine(PlateLine line, PlatePoint point, double extend)
        {
            throw new NotImplementedException("issue 5");
        }
        public static PlatePoint GetIntersection(PlateLine line1, PlateLine line2, double extend)
        {
            throw new NotImplementedException("issue 5");
        }
        public static PlateLine operator +(PlateLine line, PlatePoint vector)
        {
            throw new NotImplementedException("issue 5");
        }
    }

    /// <summary>
    /// 板边圆弧(英尺)
    /// </summary>
    public class PlateArc
    {
        public PlatePoint MidP
        {
            get { throw new NotImplementedException("issue 5"); }
        }
        public double ArcLength
        {
            get { throw new NotImplementedException("issue 5"); }
        }
    }
}
