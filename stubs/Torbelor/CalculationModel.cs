// Stand-in for TORBELOR's calculation-model engine (the PKPM / YJK / ETABS / SIM readers and the
// model-merge algorithms), outside this repository: the members of CSimProject_Rev that load and rework
// a calculation model, its data classes, and the floor-height table. What needs the calculation model's
// data throws NotSupportedException (Engine.Missing); what the data classes hold is computed.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MyClass;
using MyDataInterface;

namespace MyProjectInfo
{
    public partial class CSimProject_Rev
    {
        public int ModelId_Rev = 0;
        public int FloorNum = 0;
        public CSimFloor[] Floor = new CSimFloor[1];
        public CSimNode[] Node = new CSimNode[1];
        public CSimBeamSection[] BeamSection = new CSimBeamSection[1];

        public void DataLoading_Rev(string proPath, PLANE001001 plane001001, CSimModelRelateInfo modelRelate, string modelType) { throw Engine.Missing(); }
        public void WallEleMerge_Rev() { throw Engine.Missing(); }
        public void PackageBeamData_Rev(PLANE001001 plane001001, CSimBeamSection[] beamSection) { throw Engine.Missing(); }
        public void CorClomunAng() { throw Engine.Missing(); }
        public void AngCorrect(string revitModelPath, string revitProName, bool ifCorrect) { throw Engine.Missing(); }
        public void CorWallandBeam(PLANE001001 plane001001) { throw Engine.Missing(); }
        public void CorrectWallElePosi_Rev() { throw Engine.Missing(); }
        public void LevelMerge(Document doc) { throw Engine.Missing(); }
        public void GetRigid(PLANE001001 plane001001) { throw Engine.Missing(); }
        public void CreateColumnTypes_Rev(Document doc) { throw Engine.Missing(); }
        public void CreateWallTypes_Rev(Document doc) { throw Engine.Missing(); }
        public void CreateBeamTypes_Rev(Document doc) { throw Engine.Missing(); }
        public void CreatePlateTypes_Rev(Document doc) { throw Engine.Missing(); }
        public void CorSteelBeamL(PLANE001001 plane001001, CSimBeamSection[] beamSection) { throw Engine.Missing(); }
        public void DifferWall(Document doc, int height) { throw Engine.Missing(); }
        public void CorWallandBeamJd(PLANE001001 plane001001) { throw Engine.Missing(); }
        public void CorBeamAndWallEle(PLANE001001 plane001001) { throw Engine.Missing(); }
        public void ModifyPlate(Document doc, PLANE001001 plane001001) { throw Engine.Missing(); }
        public void GetBeamSpanLinkPlate(PLANE001001 plane001001) { throw Engine.Missing(); }
        public void GetWallLinkPlate(PLANE001001 plane001001) { throw Engine.Missing(); }
        public void MemberMerge1(ExternalCommandData commandData, Document doc, UIDocument uidoc, PLANE001001 plane001001, CSimModelRelateInfo modelRelate, CMyRectangle rectangle, bool creatOrTag) { throw Engine.Missing(); }
        public void CreateColumn_Rev(Document doc, int floor, int num) { throw Engine.Missing(); }
        public void CreateWall_Rev(Document doc, int floor, int num) { throw Engine.Missing(); }
        public void CreateBeam_Rev(Document doc, int floor, int comp, int span, bool ifTwoSide) { throw Engine.Missing(); }
        public void CreateBeam_Rev(Document doc, int floor, int num) { throw Engine.Missing(); }
        public void CreatePlate_Rev(Document doc, int floor, int num) { throw Engine.Missing(); }
        public void Exchange_Rev(Document doc, PLANE001001 plane001001) { throw Engine.Missing(); }
        public void EnclosePlate(Document doc, PLANE001001 plane001001, CSimModelRelateInfo modelRelate) { throw Engine.Missing(); }
        public void DrawWallHoleSign(Document doc, PLANE001001 plane001001) { throw Engine.Missing(); }
        public void CreateWallSimp(Document doc, int floor, int num, FamilySymbol symbol) { throw Engine.Missing(); }
        public void CreateBeamSimp(Document doc, int floor, int comp, int span, FamilySymbol symbol) { throw Engine.Missing(); }
        public void CreateColumnSimp(Document doc, int floor, int num, FamilySymbol symbol) { throw Engine.Missing(); }
    }

    public class CSimFloor
    {
        public double FloorLev;
        public double MaxX, MaxY, MaxZ, MinX, MinY, MinZ;
        public ElementId levelId_Rev;
        public ViewPlan view_Rev;
        public int WallNum;
        public CSimWall[] Wall = new CSimWall[1];
        public int ColumnNum;
        public CSimColumn[] Column = new CSimColumn[1];
        public int BeamNum;
        public CSimBeam[] Beam = new CSimBeam[1];
        public int BeamCompNum;
        public CSimBeamComp[] BeamComp = new CSimBeamComp[1];
        public int PlateNum;
        public CSimPlate[] Plate = new CSimPlate[0];
    }

    public class CSimWall
    {
        public double Stx, Sty, Endx, Endy, B;
        public int WallType, StJdNum, EndJdNum;
        public string LinkPlateUid;
        public Wall WallElement;
        public List<CSimWall> SimpWalls = new List<CSimWall>();
        public CMyLine GetLine()
        {
            return new CMyLine { Stx = Stx, Sty = Sty, Endx = Endx, Endy = Endy };
        }
    }

    public class CSimColumn
    {
        public double Stx, Sty;
        public bool CanbeCreate;
    }

    public class BeamSpanIndex
    {
        public int beamCompIndex;
        public int beamSpanIndex;
    }

    public class CSimBeam
    {
        public int BeamType;
        public BeamSpanIndex beamSpanIndex;
    }

    public class CSimBeamSpan
    {
        public double Stx, Sty, Endx, Endy;
        public int StJdNum, EndJdNum;
        public bool ifTwoSide;
        public string LinkPlateUid;
        public FamilyInstance BeamSpanElement;
    }

    public class CSimBeamNode
    {
        public int NodeNum, NumL, NumR, SeatType;
    }

    public class CSimBeamComp
    {
        public List<CSimBeamSpan> BeamSpanList = new List<CSimBeamSpan>();
        public List<CSimBeamNode> BeamNodeList = new List<CSimBeamNode>();
    }

    public class CSimPlate
    {
        public bool CanbeCreate;
        public PlatePoint CenterP;
        public void GetCenterP1() { throw Engine.Missing(); }
    }

    public class CSimNode
    {
        public int WallNum;
        public int[] Wall = new int[0];
    }

    public class CSimBeamSection
    {
    }

    /// <summary>
    /// 层高表
    /// </summary>
    public class CSimTotalFloorHeight
    {
        public void CreateFloorTable(Document doc, View view, string softPath, double rowHeight, double columnWidth, double startFloor, string tableName, double scale, XYZ insertPoint) { throw Engine.Missing(); }
    }
}

namespace MyFunction
{
    using MyProjectInfo;

    public static partial class Function
    {
        /// <summary>
        /// 由计算模型汇总各层层高
        /// </summary>
        public static CSimTotalFloorHeight GetFloorHeight(CSimProject_Rev project, bool a, bool b, bool c, bool d) { throw Engine.Missing(); }
    }
}
