/*
 * Lets the user move one straight boundary edge of a floor onto the line of a picked straight beam
 * or wall. The edge can be centred on that line, or offset toward the side away from the floor's
 * outline centre. Both commands need a saved document and an open active view, then repeat
 * pick-and-edit passes until a pick is cancelled. The floor's sketch lines are found by deleting
 * the floor in a transaction that is rolled back, keeping the reported ids. Edges are stored by
 * their position in that id collection, and the same position is used to write the adjusted lines
 * back.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using EBimToRevit;
using GtS;
using GuiDB;
using MyPlPlCadIni;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MyProjectInfo;
using MyClass;
using System.Windows.Controls;
using System.Windows.Shapes;
using Autodesk.Revit.Attributes;
using Cal_Interface;

namespace PlaneDe_Rev
{
    class PlatePlugIn
    {
        /// <summary>
        /// Returns true only when the document path contains a backslash. Otherwise it shows a
        /// two-link dialog and returns false whichever link is chosen, so the caller stops. The
        /// first link posts Revit's Save As command, which Revit runs after the current external
        /// command has returned, so the user must start the tool again after saving.
        /// </summary>
        public static bool TipForSaveAs(Autodesk.Revit.DB.Document doc, UIApplication uiApp)//当没有路径的时候提醒飞另存为
        {
            // An empty path means the model has never been saved. A path without a backslash is
            // handled the same way.
            if (doc.PathName == ""|| !doc.PathName.Contains("\\"))
            {
                TaskDialog dialog = new TaskDialog("消息提醒");
                dialog.MainContent = "当前模型未设置保存路径，保存项目后即可使用该功能";
                dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【保存当前项目】");
                dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【取消且不保存】");
                TaskDialogResult result = dialog.Show();
                if (result == TaskDialogResult.CommandLink1)
                {
                    RevitCommandId commandId = RevitCommandId.LookupPostableCommandId(PostableCommand.SaveAs);
                    uiApp.PostCommand(commandId);
                }
                return false;
            }
            else return true;
        }
       
        private string RebarMark = "$";//钢筋锚固识别标记
        //计算一系列的板边形成的多边形的质心
        public PlatePoint GetCenterP(PlateLine[]PArr)
        {
            // Weights each edge's midpoint by its length and divides by the total length, which
            // gives the centre of the outline's perimeter rather than of its enclosed area.
            // Example: an edge of length 2 with midpoint (0,0) and one of length 1 with midpoint
            // (3,0) give (2·(0,0)+1·(3,0))/3 = (1,0). Null slots, which the callers leave for
            // non-straight or filtered-out elements, are skipped and add no length.
            PlatePoint plp = new PlatePoint();
            double tleng = 0;
            for (int i = 0; i < PArr.Length; i++)
            {
                if (PArr[i] == null)
                {
                    continue;
                }
                else
                {
                    plp += PArr[i].MidP * PArr[i].Length;
                    tleng += PArr[i].Length;
                }

            }
            plp /= tleng;
            return plp;

        }
        //楼板和梁墙的对齐功能——定位对中
        public void TryAlignPlateToBeamWall(ExternalCommandData commandData)
        {
            // Centred alignment: moves one straight edge of a picked floor onto the location line
            // of a picked beam or wall. The two edges that meet it are trimmed or extended to the
            // same line, and the command repeats for new picks until a pick is cancelled.
            UIApplication uiapp = commandData.Application;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument.Document;
            Selection sel = uiapp.ActiveUIDocument.Selection;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            // Stops before any pick when the document has no saved path. TipForSaveAs has already
            // told the user why.
            if (!TipForSaveAs(doc, uiapp))
            {
                return;
            }
            // The active view must be one of the document's open UI views, matched by view id. If
            // none matches, the user is asked to click into the view and the command ends.
            View View_model = doc.ActiveView;
            UIView uiView = null;
            IList<UIView> uiViews = uidoc.GetOpenUIViews();
            foreach (UIView uiv in uiViews)
            {
                if (uiv.ViewId.Equals(View_model.Id))
                {
                    uiView = uiv;
                    break;
                }
            }
            if (uiView == null)
            {
                TaskDialog.Show("消息提醒", "请在屏幕中间左键点击激活视图，然后再进行此操作。");
                return;
            }
            Autodesk.Revit.DB.Rectangle rectb = uiView.GetWindowRectangle();

            // Each pass handles one floor and one beam or wall. Escape during either pick throws
            // out of PickObject and returns from the command, while a rejected pair or a failed
            // edit only starts the next pass.
            while (true)
            {
                Reference selref1 = null;//被偏移的板
                Reference selref2 = null;//偏移的梁或者墙
                Autodesk.Revit.DB.Floor plate = null;//被偏移的板
                Transaction tran = null;//编辑板边

                // Any exception in the pass lands in the outer catch, which rolls back the edit
                // transaction if it is still open and reports failure before the next pass.
                try
                {
                    try
                    {
                        //选择板
                        selref1 = sel.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, new PlateSelectedFilter(doc), "选择需要偏移的楼板或者或按ESC退出");
                    }
                    catch
                    {
                        return;
                    }
                    // PlateSelectedFilter's reference test checks names only, so the picked
                    // element may not be a Floor. In that case the cast gives null and the pass
                    // restarts.
                    plate = doc.GetElement(selref1.ElementId) as Autodesk.Revit.DB.Floor;
                    if (plate == null)
                    {
                        continue;
                    }
                    try
                    {
                        //选择梁墙
                        selref2 = sel.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, new BeamOrWallFilter(doc), "选择对中位置的梁或墙按ESC退出");

                    }
                    catch
                    {
                        return;
                    }

                    if (selref2 == null)
                    {
                        continue;
                    }

                    PlateLine CL = null;//轴线
                    // The reference line is the element's location curve, and only straight Line
                    // curves are accepted. Arcs and other curves show a message and restart the
                    // pass.
                    if (doc.GetElement(selref2.ElementId) is Wall)
                    {
                        Wall bim = doc.GetElement(selref2.ElementId) as Wall;
                        if ((((bim.Location as LocationCurve).Curve) as Autodesk.Revit.DB.Line) == null)
                        {
                            System.Windows.MessageBox.Show("当前不能对弧线梁、墙进行对中");
                            continue;
                        }
                        Autodesk.Revit.DB.Line curveBim = ((bim.Location as LocationCurve).Curve) as Autodesk.Revit.DB.Line;
                        CL = new PlateLine(curveBim);
                    }
                    else
                    {
                        Autodesk.Revit.DB.FamilyInstance beam = doc.GetElement(selref2.ElementId) as Autodesk.Revit.DB.FamilyInstance;
                        // Repeats BeamOrWallFilter's family-name test, so a family instance that
                        // is not a beam family is rejected here with a message.
                        if (!(beam.Symbol).FamilyName.Contains("梁"))
                        {
                            System.Windows.MessageBox.Show("选择错误");
                            continue;
                        }
                        if ((((beam.Location as LocationCurve).Curve) as Autodesk.Revit.DB.Line) == null)
                        {
                            System.Windows.MessageBox.Show("当前不能对弧线梁、墙进行对中");
                            continue;
                        }
                        Autodesk.Revit.DB.Line curveBeam = ((beam.Location as LocationCurve).Curve) as Autodesk.Revit.DB.Line;
                        CL = new PlateLine(curveBeam);
                    }
                    if (CL == null)
                    {
                        System.Windows.MessageBox.Show("选择错误");
                        continue;
                    }

                    SinglePlate singlePlate = new SinglePlate();
                    singlePlate.plateId = plate.Id;

                    ICollection<ElementId> collectionId;
                    // Deleting the floor and rolling back is how its dependent elements, including
                    // its boundary sketch lines, are found. Delete returns the ids of everything
                    // removed with the floor, and the rollback restores those elements, so the ids
                    // are still valid in the edit transaction below.
                    Transaction tran1 = new Transaction(doc);
                    tran1.Start("tempDelete");
                    FailureHandlingOptions failOpt0 = tran1.GetFailureHandlingOptions();
                    MyFailuresPreProcessor preproccesor0 = new MyFailuresPreProcessor();
                    failOpt0.SetFailuresPreprocessor(preproccesor0);
                    // Clears any failures posted during the temporary delete once it is rolled
                    // back, so they are not carried forward.
                    failOpt0.SetClearAfterRollback(true);
                    tran1.SetFailureHandlingOptions(failOpt0);
                    collectionId = doc.Delete(plate.Id);
                    tran1.RollBack();

                    // The real edit runs in its own transaction. Every path below either commits
                    // it or rolls it back before the loop continues.
                    tran = new Transaction(doc);
                    tran.Start("编辑板边");
                    FailureHandlingOptions failOpt1 = tran.GetFailureHandlingOptions();
                    MyFailuresPreProcessor preproccesor1 = new MyFailuresPreProcessor();
                    failOpt1.SetFailuresPreprocessor(preproccesor1);
                    failOpt1.SetClearAfterRollback(true);
                    tran.SetFailureHandlingOptions(failOpt1);

                    // LMArr and PArr are sized to the whole deleted-id collection and indexed by
                    // position in it, so slot i always refers to the i-th deleted id. Elements
                    // that are not lines leave null slots. The write-back loop further down relies
                    // on this same position indexing.
                    ModelLine[] LMArr = new ModelLine[collectionId.Count];
                    PlateLine[] PArr = new PlateLine[collectionId.Count];
                    List<ElementId> idList = (List<ElementId>)collectionId;
                    for (int i = 0; i < idList.Count; i++)//获取被删除的所有实体
                    {
                        Element elem = doc.GetElement(idList[i]);
                        if (elem is ModelLine)
                        {
                            // Only ModelLines with more than 12 parameters are kept as edge
                            // candidates. The rest stay null and take no part in matching.
                            if ((elem as ModelLine).Parameters.Size > 12)
                            {
                                LMArr[i] = elem as ModelLine;
                            }
                        }
                    }
                    // minDis starts at 100, so an edge whose midpoint is 100 or more from the beam
                    // or wall line is never chosen, however parallel it is.
                    int SelectedInd = -1;
                    double minDis = 100;
                    // Only straight sketch lines become PlateLine edges. Arc edges leave a null
                    // slot, so they can never be selected or counted as a crossing neighbour.
                    for (int i = 0; i < LMArr.Length; i++)
                    {

                        if (LMArr[i] != null)
                        {
                            LocationCurve _location = LMArr[i].Location as LocationCurve;
                            Autodesk.Revit.DB.Line _curveLine = _location.Curve as Autodesk.Revit.DB.Line;
                            if (_curveLine != null)
                            {
                                PArr[i] = new PlateLine(_curveLine);
                                continue;
                            }
                        }



                    }
                    // An edge qualifies when IsParallel(CL, edge, 0.98) holds and exactly two
                    // other edges pass Isintersect against it. Among qualifying edges, the one
                    // whose midpoint is nearest the beam or wall line wins.
                    for (int i = 0; i < PArr.Length; i++)
                    {
                        if (PArr[i] == null)
                        {
                            continue;
                        }
                        else
                        {
                            if(PlateLine.IsParallel(CL,PArr[i],0.98))
                            {
                                //相交关系确定
                                int Intersection_Count = 0;
                                for (int j = 0; j < PArr.Length; j++)
                                {
                                    //两条线不是同一根而且相交，则相交线+1
                                    if (j == i)
                                    {
                                        continue;
                                    }
                                    if (PArr[j] == null)
                                    {
                                        continue;
                                    }
                                    if (PlateLine.Isintersect(PArr[i], PArr[j], 0.01,10000,0.5) == 1)
                                    {
                                        Intersection_Count += 1;
                                    }
                                    
                                }
                                // An edge met by one neighbour, or by three or more, is skipped.
                                // For example, an edge next to an arc has only one straight
                                // neighbour, because the arc has no PlateLine.
                                if (Intersection_Count == 2)
                                {
                                    double _dis = PlateLine.GetDisToLine(CL, PArr[i].MidP, 10000);
                                    if (_dis < minDis)
                                    {
                                        SelectedInd = i;
                                        minDis = _dis;
                                    }
                                }
                            }

                            
                        }
                    }
                    // No qualifying edge was found. The edit transaction is rolled back with
                    // nothing changed and the user can pick again.
                    if (SelectedInd == -1)
                    {
                        tran.RollBack();
                        System.Windows.MessageBox.Show("对中失败");
                        continue;
                    }
                    // The chosen edge's crossing neighbours are found again, this time keeping
                    // their indexes, because the selection pass only counted them.
                    int IntersectionCount = 0;
                    List<int> crossIndexes = new List<int>();
                    for (int i = 0; i < PArr.Length; i++)
                    {

                        if (i == SelectedInd)
                        {
                            continue;
                        }
                        if (PArr[i] == null)
                        {
                            continue;
                        }
                        if (PlateLine.Isintersect(PArr[i], PArr[SelectedInd], 0.01, 10000, 0.5) == 1)
                        {
                            IntersectionCount += 1;
                            crossIndexes.Add(i);
                        }

                    }
                    List<PlatePoint> IntersectPlatePoint = new List<PlatePoint>();
                    // Uses the same Isintersect test and arguments that qualified the edge. Any
                    // count other than two rolls back and reports failure.
                    if (IntersectionCount == 2)
                    {
                        for (int i = 0; i < crossIndexes.Count; i++)
                        {

                            int index1 = crossIndexes[i];
                            // Each neighbour is cut or extended to where it meets the beam or wall
                            // line. Its endpoint nearer the crossing point is replaced and its far
                            // end stays. Example: a neighbour from (0,0) to (0,10) meeting the
                            // line at (0,9) has its start 9 away and its end 1 away, so EndP
                            // becomes (0,9).
                            PlatePoint CrossP1 = PlateLine.GetIntersection(CL, PArr[index1], 10000);
                            // A null crossing point adds nothing to IntersectPlatePoint. With
                            // fewer than two points, the indexing just below throws and the outer
                            // catch rolls back.
                            if (CrossP1 != null)
                            {
                                if ((PArr[index1].StP - CrossP1).Length > (PArr[index1].EndP - CrossP1).Length)
                                {
                                    PArr[index1].EndP = CrossP1;
                                }
                                else
                                {
                                    PArr[index1].StP = CrossP1;
                                }
                                IntersectPlatePoint.Add(CrossP1);
                            }
                        }
                        // The chosen edge becomes the segment between the two crossing points. The
                        // point nearer its old start becomes the new start, so the edge keeps its
                        // direction.
                        if ((PArr[SelectedInd].StP - IntersectPlatePoint[0]).Length < (PArr[SelectedInd].EndP - IntersectPlatePoint[0]).Length)
                        {
                            PArr[SelectedInd].StP = IntersectPlatePoint[0];
                            PArr[SelectedInd].EndP = IntersectPlatePoint[1];
                        }
                        else
                        {
                            PArr[SelectedInd].EndP = IntersectPlatePoint[0];
                            PArr[SelectedInd].StP = IntersectPlatePoint[1];
                        }

                        // The write-back walks collectionId in the same order used to fill PArr.
                        // eleCount1 counts positions, so Ind matches the PArr slot of each id.
                        int eleCount1 = 0;
                        foreach (ElementId item in collectionId)//修改所有实体
                        {
                            int Ind = eleCount1;
                            eleCount1++;
                            Element element = doc.GetElement(item);
                            if (element is ModelLine)
                            {
                                LocationCurve _location = element.Location as LocationCurve;
                                Autodesk.Revit.DB.Line _curveLine = _location.Curve as Autodesk.Revit.DB.Line;
                                if (_curveLine != null)
                                {
                                    // IsMindifyPlate reaches 1 only for the chosen edge or one of
                                    // its crossing neighbours. All other sketch lines keep their
                                    // geometry.
                                    int IsMindifyPlate = 0;
                                    for (int i = 0; i < crossIndexes.Count; i++)
                                    {
                                        if (Ind == crossIndexes[i])
                                        {
                                            IsMindifyPlate += 1;
                                            break;
                                        }
                                    }
                                    if (IsMindifyPlate == 0)
                                    {
                                        if (Ind == SelectedInd)
                                        {
                                            IsMindifyPlate += 1;
                                        }
                                    }
                                    if (IsMindifyPlate == 1)
                                    {
                                        // The sketch line's location curve is replaced by a new
                                        // bound line between the adjusted endpoints, which edits
                                        // the floor's sketch directly.
                                        XYZ P1 = PArr[Ind].StP.GetXYZ();
                                        XYZ P2 = PArr[Ind].EndP.GetXYZ();
                                        _curveLine = Autodesk.Revit.DB.Line.CreateBound(P1, P2);
                                        _location.Curve = _curveLine;
                                    }
                                }
                            }
                        }
                        // The commit applies all edited sketch lines together. Any failures raised
                        // then go to the preprocessor set on this transaction.
                        tran.Commit();
                    }
                    else
                    {
                        tran.RollBack();
                        System.Windows.MessageBox.Show("对中失败");
                        continue;
                    }
                }
                catch
                {
                    // tran is still null when the failure came before the edit transaction was
                    // created, for example during the temporary delete. It is only rolled back
                    // while it is still started.
                    if (tran != null && tran.GetStatus() == TransactionStatus.Started)
                    {
                        tran.RollBack();
                    }
                    System.Windows.MessageBox.Show("对中失败");
                }
            }
        }


        //楼板和梁墙的对齐功能——恰好靠外
        public void TryAlignPlateToBeamWallOut(ExternalCommandData commandData)
        {
            // Outward alignment follows the same flow as the centred command. The difference is
            // that the neighbours and the chosen edge are cut against a line shifted from the beam
            // or wall line toward the side away from the floor's outline centre.
            UIApplication uiapp = commandData.Application;
            Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
            Autodesk.Revit.DB.Document doc = uiapp.ActiveUIDocument.Document;
            Selection sel = uiapp.ActiveUIDocument.Selection;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            // As in the centred command, stops when the document has no saved path.
            if (!TipForSaveAs(doc, uiapp))
            {
                return;
            }
            View View_model = doc.ActiveView;
            UIView uiView = null;
            IList<UIView> uiViews = uidoc.GetOpenUIViews();
            foreach (UIView uiv in uiViews)
            {
                if (uiv.ViewId.Equals(View_model.Id))
                {
                    uiView = uiv;
                    break;
                }
            }
            if (uiView == null)
            {
                TaskDialog.Show("消息提醒", "请在屏幕中间左键点击激活视图，然后再进行此操作。");
                return;
            }
            Autodesk.Revit.DB.Rectangle rectb = uiView.GetWindowRectangle();



            // Each pass is one floor and one beam or wall. Escape during either pick ends the
            // command, while other failures only restart the pass.
            while (true)
            {



                Reference selref1 = null;//被偏移的板
                Reference selref2 = null;//偏移的梁或者墙
                Autodesk.Revit.DB.Floor plate = null;//被偏移的板
                Transaction tran = null;//编辑板边

                try
                {
                    try
                    {
                        //选择板
                        selref1 = sel.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, new PlateSelectedFilter(doc), "选择需要偏移的楼板或者或按ESC退出");
                    }
                    catch
                    {
                        return;
                    }
                    // A pick that is not a Floor restarts the pass, because the reference filter
                    // checks names only.
                    plate = doc.GetElement(selref1.ElementId) as Autodesk.Revit.DB.Floor;
                    if (plate == null)
                    {
                        continue;
                    }
                    try
                    {
                        //选择梁墙
                        selref2 = sel.PickObject(Autodesk.Revit.UI.Selection.ObjectType.Element, new BeamOrWallFilter(doc), "选择对中位置的梁或墙按ESC退出");

                    }
                    catch
                    {
                        return;
                    }

                    if (selref2 == null)
                    {
                        continue;
                    }

                    PlateLine CL = null;//轴线
                    // width stays 0 when the beam type has no parameter named B. The offset below
                    // is then only the −100/3048.0 term, which moves the edge slightly toward the
                    // floor's centre instead of away from it.
                    double width = 0;
                    if (doc.GetElement(selref2.ElementId) is Wall)
                    {
                        Wall bim = doc.GetElement(selref2.ElementId) as Wall;
                        if ((((bim.Location as LocationCurve).Curve) as Autodesk.Revit.DB.Line) == null)
                        {
                            System.Windows.MessageBox.Show("当前不能对弧线梁、墙进行对中");
                            continue;
                        }
                        Autodesk.Revit.DB.Line curveBim = ((bim.Location as LocationCurve).Curve) as Autodesk.Revit.DB.Line;
                        CL = new PlateLine(curveBim);
                        // Wall.Width is the wall type's thickness in Revit internal length units.
                        width = bim.Width;
                    }
                    else
                    {
                        Autodesk.Revit.DB.FamilyInstance beam = doc.GetElement(selref2.ElementId) as Autodesk.Revit.DB.FamilyInstance;
                        if (!(beam.Symbol).FamilyName.Contains("梁"))
                        {
                            System.Windows.MessageBox.Show("选择错误");
                            continue;
                        }
                        if ((((beam.Location as LocationCurve).Curve) as Autodesk.Revit.DB.Line) == null)
                        {
                            System.Windows.MessageBox.Show("当前不能对弧线梁、墙进行对中");
                            continue;
                        }
                        Autodesk.Revit.DB.Line curveBeam = ((beam.Location as LocationCurve).Curve) as Autodesk.Revit.DB.Line;
                        CL = new PlateLine(curveBeam);
                        // For beams, the width is the type's first parameter named B, read as a
                        // raw double.
                        if ((beam.Symbol).GetParameters("B").Count != 0)
                        {
                            width = (beam.Symbol).GetParameters("B").First().AsDouble();
                        }
                       
                    }
                    if (CL == null)
                    {
                        System.Windows.MessageBox.Show("选择错误");
                        continue;
                    }

                    SinglePlate singlePlate = new SinglePlate();
                    singlePlate.plateId = plate.Id;

                    ICollection<ElementId> collectionId;
                    Transaction tran1 = new Transaction(doc);
                    tran1.Start("tempDelete");
                    FailureHandlingOptions failOpt0 = tran1.GetFailureHandlingOptions();
                    MyFailuresPreProcessor preproccesor0 = new MyFailuresPreProcessor();
                    failOpt0.SetFailuresPreprocessor(preproccesor0);
                    failOpt0.SetClearAfterRollback(true);
                    tran1.SetFailureHandlingOptions(failOpt0);
                    collectionId = doc.Delete(plate.Id);
                    tran1.RollBack();

                    tran = new Transaction(doc);
                    tran.Start("编辑板边");
                    FailureHandlingOptions failOpt1 = tran.GetFailureHandlingOptions();
                    MyFailuresPreProcessor preproccesor1 = new MyFailuresPreProcessor();
                    failOpt1.SetFailuresPreprocessor(preproccesor1);
                    failOpt1.SetClearAfterRollback(true);
                    tran.SetFailureHandlingOptions(failOpt1);

                    ModelLine[] LMArr = new ModelLine[collectionId.Count];
                    PlateLine[] PArr = new PlateLine[collectionId.Count];
                    List<ElementId> idList = (List<ElementId>)collectionId;
                    for (int i = 0; i < idList.Count; i++)//获取被删除的所有实体
                    {
                        Element elem = doc.GetElement(idList[i]);
                        if (elem is ModelLine)
                        {
                            if ((elem as ModelLine).Parameters.Size > 12)
                            {
                                LMArr[i] = elem as ModelLine;
                            }
                        }
                    }
                    int SelectedInd = -1;
                    double minDis = 100;
                    for (int i = 0; i < LMArr.Length; i++)
                    {

                        if (LMArr[i] != null)
                        {
                            LocationCurve _location = LMArr[i].Location as LocationCurve;
                            Autodesk.Revit.DB.Line _curveLine = _location.Curve as Autodesk.Revit.DB.Line;
                            if (_curveLine != null)
                            {
                                PArr[i] = new PlateLine(_curveLine);
                                continue;
                            }
                        }



                    }

                    // CLNEW is built from CL and is the line that gets the offset. The edge
                    // selection below still measures against the unshifted CL.
                    PlateLine CLNEW = new PlateLine(CL);
                    for (int i = 0; i < PArr.Length; i++)
                    {
                        if (PArr[i] == null)
                        {
                            continue;
                        }
                        else
                        {
                            if (PlateLine.IsParallel(CL, PArr[i], 0.98))
                            {
                                //相交关系确定
                                int Intersection_Count = 0;
                                for (int j = 0; j < PArr.Length; j++)
                                {
                                    //两条线不是同一根而且相交，则相交线+1
                                    if (j == i)
                                    {
                                        continue;
                                    }
                                    if (PArr[j] == null)
                                    {
                                        continue;
                                    }
                                    if (PlateLine.Isintersect(PArr[i], PArr[j], 0.01, 10000, 0.5) == 1)
                                    {
                                        Intersection_Count += 1;
                                    }

                                }
                                if (Intersection_Count == 2)
                                {
                                    // The distance is taken to the unshifted line, so the parallel
                                    // edge nearest the beam or wall centreline is chosen, even
                                    // though it ends up on the offset line.
                                    double _dis = PlateLine.GetDisToLine(CL, PArr[i].MidP, 10000);
                                    if (_dis < minDis)
                                    {
                                        SelectedInd = i;
                                        minDis = _dis;
                                        
                                    }
                                }
                            }


                        }
                    }
                    // No qualifying edge was found. The edit is rolled back and the user can pick
                    // again.
                    if (SelectedInd == -1)
                    {
                        tran.RollBack();
                        System.Windows.MessageBox.Show("对中失败");
                        continue;
                    }
                    // The crossing neighbours of the chosen edge are collected with their indexes
                    // for trimming.
                    int IntersectionCount = 0;
                    List<int> crossIndexes = new List<int>();
                    for (int i = 0; i < PArr.Length; i++)
                    {

                        if (i == SelectedInd)
                        {
                            continue;
                        }
                        if (PArr[i] == null)
                        {
                            continue;
                        }
                        if (PlateLine.Isintersect(PArr[i], PArr[SelectedInd], 0.01, 10000, 0.5) == 1)
                        {
                            IntersectionCount += 1;
                            crossIndexes.Add(i);
                        }

                    }
                    List<PlatePoint> IntersectPlatePoint = new List<PlatePoint>();
                    if (IntersectionCount == 2)
                    {
                        // The outline centre is computed from PArr before any endpoint is moved.
                        // PlateVector is a perpendicular of the chosen edge. If its product with
                        // the vector from the centre to the edge midpoint is negative, it is
                        // flipped so it points to the side of the edge away from the centre.
                        PlatePoint Center = GetCenterP(PArr);
                        PlatePoint tempVector = PArr[SelectedInd].MidP - Center;
                        PlatePoint PlateVector = PlatePoint.GetVertVector(PArr[SelectedInd].Vector);
                        if (tempVector*PlateVector < 0)
                        {
                            PlateVector *= -1;
                        }
                        // The shift is width/2 − 100/3048.0 along PlateVector. Example: width 0.8
                        // gives 0.4 − 0.0328 ≈ 0.367, so with a unit-length normal the edge sits
                        // 0.0328 short of the element's side face away from the floor centre.
                        CLNEW = CLNEW + PlateVector* (width / 2-100 / 3048.0);
                        
                        for (int i = 0; i < crossIndexes.Count; i++)
                        {
                            int index1 = crossIndexes[i];
                            // Neighbours are now cut against CLNEW rather than the beam or wall
                            // line. The endpoint rule and the null case are the same as in the
                            // centred command.
                            PlatePoint CrossP1 = PlateLine.GetIntersection(CLNEW, PArr[index1], 10000);
                            if (CrossP1 != null)
                            {
                                if ((PArr[index1].StP - CrossP1).Length > (PArr[index1].EndP - CrossP1).Length)
                                {
                                    PArr[index1].EndP = CrossP1;
                                }
                                else
                                {
                                    PArr[index1].StP = CrossP1;
                                }
                                IntersectPlatePoint.Add(CrossP1);
                            }
                        }
                        // The chosen edge is rebuilt between the two points on CLNEW, oriented
                        // from the point nearer its old start.
                        if ((PArr[SelectedInd].StP - IntersectPlatePoint[0]).Length < (PArr[SelectedInd].EndP - IntersectPlatePoint[0]).Length)
                        {
                            PArr[SelectedInd].StP = IntersectPlatePoint[0];
                            PArr[SelectedInd].EndP = IntersectPlatePoint[1];
                        }
                        else
                        {
                            PArr[SelectedInd].EndP = IntersectPlatePoint[0];
                            PArr[SelectedInd].StP = IntersectPlatePoint[1];
                        }

                        // Same position-indexed write-back as the centred command: only the chosen
                        // edge and its crossing neighbours get new location curves.
                        int eleCount1 = 0;
                        foreach (ElementId item in collectionId)//修改所有实体
                        {
                            int Ind = eleCount1;
                            eleCount1++;
                            Element element = doc.GetElement(item);
                            if (element is ModelLine)
                            {
                                LocationCurve _location = element.Location as LocationCurve;
                                Autodesk.Revit.DB.Line _curveLine = _location.Curve as Autodesk.Revit.DB.Line;
                                if (_curveLine != null)
                                {
                                    int IsMindifyPlate = 0;
                                    for (int i = 0; i < crossIndexes.Count; i++)
                                    {
                                        if (Ind == crossIndexes[i])
                                        {
                                            IsMindifyPlate += 1;
                                            break;
                                        }
                                    }
                                    if (IsMindifyPlate == 0)
                                    {
                                        if (Ind == SelectedInd)
                                        {
                                            IsMindifyPlate += 1;
                                        }
                                    }
                                    if (IsMindifyPlate == 1)
                                    {
                                        XYZ P1 = PArr[Ind].StP.GetXYZ();
                                        XYZ P2 = PArr[Ind].EndP.GetXYZ();
                                        _curveLine = Autodesk.Revit.DB.Line.CreateBound(P1, P2);
                                        _location.Curve = _curveLine;
                                    }
                                }
                            }
                        }
                        // Commits the shifted edge and the trimmed neighbours in one step.
                        tran.Commit();
                    }
                    else
                    {
                        tran.RollBack();
                        System.Windows.MessageBox.Show("对中失败");
                        continue;
                    }
                }
                catch
                {
                    // Rolls back only a transaction that exists and is still started, then reports
                    // failure and continues the loop.
                    if (tran != null && tran.GetStatus() == TransactionStatus.Started)
                    {
                        tran.RollBack();
                    }
                    System.Windows.MessageBox.Show("对中失败");
                }
            }
        }







    }


    /// <summary>  
    /// 板选择过滤器
    /// </summary>  
    public class PlateSelectedFilter : ISelectionFilter
    {
        /// <summary>
        /// The document is kept for AllowReference, which receives only a Reference and must look
        /// up the element itself.
        /// </summary>
        private Autodesk.Revit.DB.Document doc = null;
        public PlateSelectedFilter(Autodesk.Revit.DB.Document document)
        {
            doc = document;
        }

        /// <summary>
        /// Accepts any Floor whose name does not contain "挑" and rejects every other element type.
        /// judge is only ever 0 or 1 here.
        /// </summary>
        public bool AllowElement(Element elem)
        {
            int judge = 0;
            Autodesk.Revit.DB.Floor floor = elem as Autodesk.Revit.DB.Floor;
            if (floor != null)
            {
                if (!floor.Name.Contains("挑"))
                {
                    judge += 1;
                }
            }
            if (judge != 0)
            {
                return true;

            }
            return false;
        }


        public bool AllowReference(Autodesk.Revit.DB.Reference reference, XYZ position)
        {
            int judge = 0;
            // The reference test uses names only: the element's name must contain "楼板" and must
            // not contain "挑". The element's type is not checked, so the commands cast the pick to
            // Floor and restart on null.
            if (doc.GetElement(reference).Name.Contains("楼板") && !doc.GetElement(reference).Name.Contains("挑"))
            {
                judge += 1;
            }
            if (judge != 0)
            {
                return true;
            }
            return false;


        }

    }
    /// <summary>  
    /// 梁或墙选择过滤器
    /// </summary>  
    public class BeamOrWallFilter : ISelectionFilter
    {
        /// <summary>
        /// Kept so AllowReference can resolve the picked reference to its element.
        /// </summary>
        private Autodesk.Revit.DB.Document doc = null;
        public BeamOrWallFilter(Autodesk.Revit.DB.Document document)
        {
            doc = document;
        }

        public bool AllowElement(Element elem)
        {
            // Walls pass outright. Family instances pass when their type's family name contains
            // "梁". An element cannot be both a Wall and a FamilyInstance, so judge is at most 1,
            // and any non-zero value allows the pick.
            int judge = 0;
            if (elem is Wall)
            {
                judge += 1;
            }
            Autodesk.Revit.DB.FamilyInstance fam = elem as Autodesk.Revit.DB.FamilyInstance;
            if (fam != null)
            {
                if ((fam.Symbol).FamilyName.Contains("梁"))
                {
                    judge += 1;
                }
            }
            if (judge != 0)
            {
                return true;
            }
            return false;

        }


        public bool AllowReference(Autodesk.Revit.DB.Reference reference, XYZ position)
        {
            // Applies the same wall or beam-family test to the element behind the reference,
            // looked up through the stored document. Each GetElement call repeats the lookup for
            // the same reference.
            int judge = 0;
            if (doc.GetElement(reference) is Wall)
            {
                judge += 1;
            }
            if (doc.GetElement(reference) is Autodesk.Revit.DB.FamilyInstance)
            {
                Autodesk.Revit.DB.FamilyInstance fam = doc.GetElement(reference) as Autodesk.Revit.DB.FamilyInstance;
                if ((fam.Symbol).FamilyName.Contains("梁"))
                {
                    judge += 1;
                }
            }
            if (judge != 0)
            {
                return true;
            }
            return false;

        }

    }

}
