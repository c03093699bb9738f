/*
 * Holds one floor plate's outline geometry and its rebar design settings as public fields that
 * other code fills in. Straight edges, arc edges and their nodes are kept both as current arrays
 * and as Orign copies. GetCenterP reads whichever set exists to find a length-weighted centre, and
 * GeneralArea derives the top steel area from bar diameter and spacing.
 */
using System;
using MyProjectInfo;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace PlaneDe_Rev
{
    public class SinglePlate
    {
        public bool IsIncludeArc = false;
        public int LocNum = -1;
        public int[] PlateArea = new int[2];
        public MyProjectInfo.PlatePoint centerP = null;
        public ElementId plateId;
        public string uniqueId;
        public PlatePoint[] NodeArray;
        public PlateLine[] EdgeArray;
        public PlateArc[] ArcEdgeArray;
        public PlatePoint[] ArcNodeArray;
        public int[] SupportIndex;
        public int[] subLineIndex;
        public double[] DisToSupport;
        public int[] ArcSupportIndex;
        public int[] subArcIndex;
        public double PlateThick;
        public double PlateH;
        public double RebarAngle;
        public int IsCanti;
        public double Span;
        /// <summary>
        /// Counts straight edges only, so arc edges are not included. Reading it before EdgeArray
        /// is assigned throws NullReferenceException.
        /// </summary>
        public int EdgeNum
        {
            get
            {
                return EdgeArray.Length;
            }
        }
        /// <summary>
        /// Finds the centroid of the edge midpoints, weighted by edge length. For example, edges of
        /// length 2 and 4 with midpoints (0,0) and (3,0) give S = 6 and SumPoint = (12,0), so the
        /// centre is (2,0).
        /// </summary>
        public void GetCenterP()
        {
            double S = 0;
            MyProjectInfo.PlatePoint SumPoint = new PlatePoint();
            // The Orign straight edges take priority. EdgeArray is used only when there is no
            // Orign set, so the two sets are never summed together.
            if (OrignEdgeArray != null)
            {
                for (int j = 0; j < OrignEdgeArray.Length; j++)
                {
                    S = S + OrignEdgeArray[j].Length;
                    SumPoint = SumPoint + OrignEdgeArray[j].MidP * OrignEdgeArray[j].Length; //长度权重
                }
            }
            else if (EdgeArray != null)
            {
                for (int j = 0; j < EdgeArray.Length; j++)
                {
                    S = S + EdgeArray[j].Length;
                    SumPoint = SumPoint + EdgeArray[j].MidP * EdgeArray[j].Length; //长度权重
                }
            }
            // Arc edges follow the same priority rule, chosen separately from the straight-edge
            // choice, and are weighted by arc length.
            if (OrignArcEdgeArray != null)
            {
                for (int j = 0; j < OrignArcEdgeArray.Length; j++)
                {
                    S = S + OrignArcEdgeArray[j].ArcLength;
                    SumPoint = SumPoint + OrignArcEdgeArray[j].MidP * OrignArcEdgeArray[j].ArcLength; //长度权重
                }
            }
            else if (ArcEdgeArray != null)
            {
                for (int j = 0; j < ArcEdgeArray.Length; j++)
                {
                    S = S + ArcEdgeArray[j].ArcLength;
                    SumPoint = SumPoint + ArcEdgeArray[j].MidP * ArcEdgeArray[j].ArcLength; //长度权重
                }
            }

            centerP = SumPoint / S;

            // A total length near zero means there are no usable edges. The quotient computed
            // above is then discarded and centerP becomes null.
            if (Math.Abs(S) < 0.0001)
            {
                centerP = null;//没有边的板不搜索
            }
        }

        public int OrignEdgeNum;
        public PlateLine[] OrignEdgeArray;
        public PlatePoint[] OrignP;
        public PlateArc[] OrignArcEdgeArray;
        public int CalBottomRebarX;
        public int CalBottomRebarY;
        public int BottomType;
        public int IsTopRebarGeneralLength;
        public PlateLine X_RebarLine;
        public PlateLine Y_RebarLine;
        public bool IsRect = false;
        public double RectArea = 0;
        public PlatePoint[] RectVector = new PlatePoint[2];
        public bool IsForDesign = true;
        public bool IsPaired = false;
        public string prefix = "";
        public int TopGeneralLengthDiam = 0;
        public int TopGeneralLengthSpace = 0;
        public int[] StandTopAddRebarDiam = null;
        public int[] StandTopAddRebarSpace = null;
        public int BottomGeneralLengthDiam = 0;
        public int BottomGeneralLengthSpace = 0;
        public int[] StandBottomAddRebarDiam = null;
        public int[] StandBottomAddRebarSpace = null;

        public int XDesignRebarDiam = 0;
        public int XDesignRebarSpace = 200;
        public int YDesignRebarDiam = 0;
        public int YDesignRebarSpace = 200;

        /// <summary>
        /// Gives the top bar area per unit width as pi/4·d²·1000/s, which is mm² per metre when d
        /// and s are in millimetres. For example, d = 10 and s = 200 give 78.54·1000/200 = 392.7,
        /// which Convert.ToInt32 rounds to 393. A zero diameter returns 0, but a nonzero diameter
        /// with zero spacing gives infinity, and Convert.ToInt32 then throws OverflowException.
        /// </summary>
        public int GeneralArea {
            get
            {
                if (TopGeneralLengthDiam == 0)
                {
                    return 0;
                }

                return Convert.ToInt32(Math.PI / 4 * TopGeneralLengthDiam * TopGeneralLengthDiam * 1000 / TopGeneralLengthSpace);

            }
        }
        public SinglePlate() {
            
        }
    }
}
