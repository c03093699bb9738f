/*
 * Static plan-geometry helpers on CMyLine segments, CMyPoint points and XYZ points. The line
 * routines read only X and Y. The parallel test compares the sine of the angle between two
 * directions with a tolerance, and the segment distance reuses that test, returning
 * double.MaxValue for non-parallel segments so that any distance limit rejects them.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using MyClass;

namespace MyMath
{
    /// <summary>
    /// 几何计算
    /// </summary>
    public static class MathCal
    {
        /// <summary>
        /// 两线段是否平行
        /// </summary>
        public static bool IfParallel(CMyLine line1, CMyLine line2, double tolerance)
        {
            // The cross product divided by both lengths is the sine of the angle; (1,0) and
            // (1,0.05) give 0.05/1.00125 ≈ 0.0499, which is under the 5-degree value 0.0872.
            double dx1 = line1.Endx - line1.Stx, dy1 = line1.Endy - line1.Sty;
            double dx2 = line2.Endx - line2.Stx, dy2 = line2.Endy - line2.Sty;
            //方向叉积(夹角正弦)
            double sin = (dx1 * dy2 - dy1 * dx2) / Math.Sqrt(dx1 * dx1 + dy1 * dy1) / Math.Sqrt(dx2 * dx2 + dy2 * dy2);
            // A zero-length segment makes sin NaN, and NaN < tolerance is false, so that segment
            // is never parallel.
            return Math.Abs(sin) < tolerance;
        }

        /// <summary>
        /// 两平行线段之间的距离
        /// </summary>
        public static double CalDist(CMyLine line1, CMyLine line2, double tolerance)
        {
            if (!IfParallel(line1, line2, tolerance))
            {
                return double.MaxValue;
            }
            //line2起点到line1所在直线的距离
            double dx = line1.Endx - line1.Stx, dy = line1.Endy - line1.Sty;
            // Only line2's start point is measured, to the infinite line through line1: line1
            // (0,0)-(1000,0) and start (200,80) give |1000×80 − 0|/1000 = 80.
            return Math.Abs(dx * (line2.Sty - line1.Sty) - dy * (line2.Stx - line1.Stx)) / Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// 两点之间的距离
        /// </summary>
        public static double CalDist(CMyPoint point1, CMyPoint point2)
        {
            double dx = point1.x - point2.x, dy = point1.y - point2.y, dz = point1.z - point2.z;
            return Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        /// <summary>
        /// 两点之间的距离(ifPlane为true时只计平面距离)
        /// </summary>
        public static double CalDist(XYZ point1, XYZ point2, bool ifPlane)
        {
            double dz = ifPlane ? 0 : point1.Z - point2.Z;
            return Math.Sqrt(Math.Pow(point1.X - point2.X, 2) + Math.Pow(point1.Y - point2.Y, 2) + dz * dz);
        }

        /// <summary>
        /// 两数是否近似相等
        /// </summary>
        public static bool IsNumAlmostEqual(double a, double b, double tolerance)
        {
            // The test is strict, so a difference exactly equal to tolerance is not equal.
            return Math.Abs(a - b) < tolerance;
        }

        /// <summary>
        /// 点是否在多边形内
        /// </summary>
        public static bool IfPtInPolygon(XYZ point, List<XYZ> polygon)
        {
            //射线法(只计平面)
            bool ifIn = false;
            // j trails i, starting at the last vertex, so each edge, including the closing one, is
            // visited once; an empty list gives false.
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                XYZ a = polygon[i], b = polygon[j];
                // An edge counts when exactly one end lies strictly above the point and its
                // crossing lies to the point's right, and an odd count means inside; the straddle
                // test also keeps b.Y − a.Y from being zero.
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < a.X + (point.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                {
                    ifIn = !ifIn;
                }
            }
            return ifIn;
        }

        /// <summary>
        /// 两线段夹角与90度之差
        /// </summary>
        public static double GetAngDist_90(CMyLine line1, CMyLine line2)
        {
            //夹角(度，0~180)
            double ang = Math.Abs(Math.Atan2(line1.Endy - line1.Sty, line1.Endx - line1.Stx) - Math.Atan2(line2.Endy - line2.Sty, line2.Endx - line2.Stx)) * 180 / Math.PI % 180;
            return Math.Abs(90 - ang);
        }
    }
}
