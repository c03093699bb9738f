/*
 * Lets the user link the open Revit document to one or more external structural calculation
 * models, pick which floors to process, and draw or erase "invalid regions" in plan whose elements
 * are then deleted from the Revit model. All of this state lives in the shared plane_001001
 * object: its ModelRelate list holds one entry per linked model, ModeFloorName holds the floor
 * checklist for the active entry, and the grids and group boxes are bound straight to these
 * collections. The button handlers edit that state. The region handlers hide the window, run Revit
 * point picking until the user presses Esc, and then call ShowDialog again. Closing the window is
 * the commit point: it drops entries without a path, makes the user fix or delete entries whose
 * type could not be detected, optionally deletes Revit elements inside changed regions, and only
 * then saves the relation data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.IO;




using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.Creation;

using System.Windows.Forms;
using MyFunction;
using MyMath;

using MyProjectInfo;

using MyClass;

namespace PlaneDe_Rev
{
    /// <summary>
    /// PLANE001001_Wpf.xaml 的交互逻辑
    /// </summary>
    public partial class PLANE001001_Wpf : System.Windows.Window
    {
        /// <summary>
        /// Shared settings object for this window and its child windows; the offset window receives
        /// it by ref and the advanced window receives it as an argument, so their edits land in the
        /// same ModelRelate and ModeFloorName collections.
        /// </summary>
        public MyProjectInfo.PLANE001001 plane_001001 = new MyProjectInfo.PLANE001001();
        /// <summary>
        /// Revit document the window reads levels from and deletes or draws elements in; stays null
        /// when the parameterless constructor is used.
        /// </summary>
        public Autodesk.Revit.DB.Document doc;
        /// <summary>
        /// Command context used to reach the active UIDocument, the Revit window rectangle and the
        /// helpers in MyProjectInfo and MyFunction.
        /// </summary>
        public Autodesk.Revit.UI.ExternalCommandData commandData;

        /// <summary>
        /// Loads the saved model relations only when GetRevitModelPath reports success; otherwise
        /// the window opens with empty, unbound grids.
        /// </summary>
        public PLANE001001_Wpf(Autodesk.Revit.DB.Document Doc, Autodesk.Revit.UI.ExternalCommandData CommandData)
        {
            InitializeComponent();
            doc = Doc;
            commandData = CommandData;

            // The boolean result gates every later step, so LoadModelRelateData runs only for a
            // document whose model path could be resolved.
            if (plane_001001.GetRevitModelPath(doc, commandData, true))
            {

                // Fills ModelRelate and ModeFloorName from the stored data before the floor count
                // is checked against it.
                plane_001001.LoadModelRelateData();

                // Only the first active relation is examined; once it has been handled, i is
                // pushed past the end to leave the loop.
                for (int i = 0; i < plane_001001.ModelRelate.Count; i++)
                {
                    if (plane_001001.ModelRelate[i].IfActiv)
                    {
                        try
                        {
                            // Asks the external model how many floors it has; any exception from
                            // this or the rebuild is swallowed, and the saved floor list is kept
                            // as loaded.
                            int floorCount = MyDataInterface.DATAInterface.GetFloorNum(plane_001001.ModelRelate[i]);
                            // The floor list is rebuilt only when its length disagrees with the
                            // model, so a saved list of matching length keeps the user's earlier
                            // floor choices. For example, a saved list of 12 entries for a
                            // 12-floor model is kept, while a 15-floor model produces a fresh list
                            // of 15.
                            if (floorCount != plane_001001.ModeFloorName.Count)
                            {
                                plane_001001.ModeFloorName.Clear();
                                for (int j = 0; j < floorCount; j++)
                                {
                                    MyProjectInfo.CSimModelRelateFloorInfo FloorInfo = new
                                    MyProjectInfo.CSimModelRelateFloorInfo();
                                    // Floor numbers are 1-based and every rebuilt floor starts
                                    // selected, so floor j = 0 becomes FloorNum 1.
                                    FloorInfo.FloorNum = j + 1;
                                    FloorInfo.IfChoose = true;
                                    plane_001001.ModeFloorName.Add(FloorInfo);

                                }
                            }
                            // Setting i to Count + 2 ends the for loop after the first active
                            // relation, whether or not the floor list was rebuilt.
                            i = plane_001001.ModelRelate.Count + 2;
                        }
                        catch
                        { }
                    }
                }

                // With no saved relations, one active placeholder with ModelId 1 is added so the
                // grid has a row to fill in.
                if (plane_001001.ModelRelate.Count == 0)
                {
                    MyProjectInfo.CSimModelRelateInfo ModelRelateInfo = new
                                    MyProjectInfo.CSimModelRelateInfo();
                    ModelRelateInfo.IfActiv = true;
                    ModelRelateInfo.ModelId = 1;
                    plane_001001.ModelRelate.Add(ModelRelateInfo);
                }



                // Binding happens after the list is finalised, so the grids show the placeholder
                // or the rebuilt floor list.
                dataGrid.DataContext = plane_001001.ModelRelate;
                dataGrid1.DataContext = plane_001001.ModeFloorName;
                groupBox.DataContext = plane_001001;
                groupBox1.DataContext = plane_001001;
            }
        }

        /// <summary>
        /// Leaves doc and commandData null and does not call InitializeComponent, so none of the
        /// handlers below can work on an instance made this way.
        /// </summary>
        public PLANE001001_Wpf()
        {
        }

        /// <summary>
        /// Validates and saves when the window closes. Entries without a path are removed silently.
        /// If any entry has a path but no detected type, the close is cancelled and the user is
        /// asked what to do. Otherwise, changed invalid regions may be applied to the Revit model,
        /// and the relations are saved.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //检查路径是否有效;
            string message = null;
            int invalidPath = 0;
            // Indices of entries whose path is set but whose ModelType is null; filled in
            // ascending order.
            List<int> RemoveList = new List<int>();

            // Indices of entries with a null ModelPath, also in ascending order.
            List<int> RemoveNullList = new List<int>();

            // Collects the indices first, because removing while scanning forward would shift the
            // later indices.
            for (int i = 0; i < plane_001001.ModelRelate.Count; i++)
            {
                if (plane_001001.ModelRelate[i].ModelPath == null)
                {
                    RemoveNullList.Add(i);
                }

            }

            {
                bool ifactiv = false;
                // Removing from the highest index down keeps the lower stored indices valid. For
                // instance, removing indices 1 and 3 in that order would make the second removal
                // hit the wrong item.
                for (int i = RemoveNullList.Count - 1; i >= 0; i--)
                {
                    if (plane_001001.ModelRelate[RemoveNullList[i]].IfActiv)
                    {
                        ifactiv = true;
                    }

                    plane_001001.ModelRelate.RemoveAt(RemoveNullList[i]);
                }
                // If an active entry was removed, the last remaining entry inherits the active
                // flag so one relation stays active.
                if (ifactiv && plane_001001.ModelRelate.Count > 0)
                {
                    plane_001001.ModelRelate.Last().IfActiv = true;

                    ifactiv = false;
                }
            }

            // A non-null path with a null type means type detection failed when the path was set,
            // so the entry is reported by its ModelId.
            for (int i = 0; i < plane_001001.ModelRelate.Count; i++)
            {
                if (plane_001001.ModelRelate[i].ModelPath != null && plane_001001.ModelRelate[i].ModelType == null)
                {
                    message += "模型ID为[" + plane_001001.ModelRelate[i].ModelId.ToString() + "]的模型路径为无效路径！\r\n";
                    invalidPath = 1;
                    RemoveList.Add(i);
                }
            }

            // Any invalid entry blocks the normal close and skips saving and region processing
            // entirely for this attempt.
            if (invalidPath == 1)
            {
                // The WPF window is hidden so the Revit TaskDialog is not covered by it.
                this.Visibility = System.Windows.Visibility.Hidden;
                TaskDialog taskDialog = new TaskDialog("消息提醒");
                taskDialog.MainContent = (message + ("\r\n请设置正确的工程路径!\r\n如果路径无误，请检查计算模型是否还未完成计算！"));
                // Link 1 removes the invalid entries; link 2, or dismissing the dialog, changes
                // nothing, and in both cases the window stays open.
                taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【删除路径无效的关联项】");
                taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【取消本次操作】");

                TaskDialogResult tResult = taskDialog.Show();

                // The same reverse-order removal and active-flag handover as for null paths,
                // applied to RemoveList.
                if (TaskDialogResult.CommandLink1 == tResult)
                {
                    bool ifactiv = false;
                    for (int i = RemoveList.Count - 1; i >= 0; i--)
                    {
                        if (plane_001001.ModelRelate[RemoveList[i]].IfActiv)
                        {
                            ifactiv = true;
                        }
                        plane_001001.ModelRelate.RemoveAt(RemoveList[i]);
                    }
                    if (ifactiv && plane_001001.ModelRelate.Count > 0)
                    {
                        plane_001001.ModelRelate.Last().IfActiv = true;
                    }
                }

                // The close is cancelled and ShowDialog is called again, so the user returns to
                // the form either with the invalid entries removed or with them still listed.
                e.Cancel = true;
                this.ShowDialog();



            }
            else
            {
                //区域发生变化;->删除区域内的内容;
                {
                    // Counts whether the user agreed to process changed regions. The prompt is
                    // raised for each changed entry in turn until the user picks link 1, and
                    // choosing it stops the scan.
                    int processChosen = 0;
                    for (int i = 0; i < plane_001001.ModelRelate.Count; i++)
                    {
                        if (plane_001001.ModelRelate[i].ifNotUseBoundChange)
                        {
                            // While nothing has been agreed yet, each further entry with
                            // ifNotUseBoundChange shows the prompt again, so declining once does
                            // not silence later prompts.
                            if (processChosen == 0)
                            {

                                TaskDialog taskDialog = new TaskDialog("消息提醒");
                                taskDialog.MainContent = "检测到模型无效区域发生变化，请选择需要进行的操作！";

                                taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【立即对Revit模型进行处理】");
                                taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【不处理，直接退出】");

                                TaskDialogResult tResult = taskDialog.Show();

                                // Link 1 means process now; i is pushed past the end so the
                                // question is not asked again.
                                if (TaskDialogResult.CommandLink1 == tResult)
                                {
                                    processChosen++;
                                    // Ends the scan; the loop below then walks every relation
                                    // again and handles all changed ones, not only this one.
                                    i = plane_001001.ModelRelate.Count + 2;
                                }

                            }

                        }
                    }
                    //根据类型删除;
                    if (processChosen != 0)
                    {
                        // The window stays hidden while the deletion runs in Revit, and it is not
                        // shown again because the close proceeds.
                        this.Visibility = System.Windows.Visibility.Hidden;
                        UIDocument uidoc = commandData.Application.ActiveUIDocument;
                        FilteredElementCollector fec = new FilteredElementCollector(doc);
                        // Finds the 3D view named "{三维}" and makes it active, so the deletion
                        // happens with the whole model on screen.
                        IList<Element> frameElementsRvt = fec.OfClass(typeof(View3D)).ToElements();
                        View3D view3D = null;
                        foreach (Element element in frameElementsRvt)
                        {
                            View3D view3d1 = element as View3D;
                            // Matching is by exact view name; if no view has that name, the
                            // current active view is kept.
                            if (view3d1.Name == "{三维}")
                            {
                                view3D = view3d1;
                                break;
                            }
                        }
                        if (view3D != null)
                        {
                            uidoc.ActiveView = view3D;
                        }

                        // Lets Windows process pending messages so the view switch takes effect
                        // before the open UI views are queried.
                        System.Windows.Forms.Application.DoEvents();
                        IList<UIView> uiviews = uidoc.GetOpenUIViews();
                        UIView uiview = null;
                        foreach (var item in uiviews)
                        {
                            // Finds the UIView that belongs to doc.ActiveView, so ZoomToFit acts
                            // on the view just activated.
                            if (item.ViewId == doc.ActiveView.Id)
                            {
                                uiview = item;
                                break;
                            }
                        }

                        // Zooms the found view to show the whole model.
                        uiview.ZoomToFit();



                        // Screen rectangle of the Revit window, used to position each progress
                        // window.
                        Autodesk.Revit.DB.Rectangle myrec = MyFunction.Function.GetWindowRectangle(commandData);

                        // Each relation flagged as changed gets its own data collection, progress
                        // window and transaction.
                        for (int i = 0; i < plane_001001.ModelRelate.Count; i++)
                        {
                            if (plane_001001.ModelRelate[i].ifNotUseBoundChange)
                            {

                                // Fresh project reader per relation, so floor, column, wall, beam
                                // and plate data never carry over between models.
                                MyProjectInfo.CSimProject_Rev SimProject_Rev_01 = new MyProjectInfo.CSimProject_Rev(commandData);

                                // Progress window placed by the Revit rectangle and shown with
                                // Revit's main window as owner, through the WindowWrapper handle.
                                SimProject_Rev_01.MyWinPro = new MyWindows.TheWindows(myrec);
                                IntPtr mainWindow = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                                MyClass.WindowWrapper wrapper = new MyClass.WindowWrapper(mainWindow);
                                SimProject_Rev_01.MyWinPro.Show(wrapper);



                                try
                                {
                                    // The element readers are filtered to this single model ID, so
                                    // only elements generated from this relation are candidates
                                    // for deletion.
                                    List<int> modelIdList = new List<int>();
                                    modelIdList.Add(plane_001001.ModelRelate[i].ModelId);
                                    // Floor data is read first because the per-floor column, wall,
                                    // beam and plate arrays below are indexed by floor.
                                    SimProject_Rev_01.GetFloorInfo_Rev(doc);
                                    SimProject_Rev_01.GetColumnInfo_Rev(doc, modelIdList, "");
                                    SimProject_Rev_01.GetWallInfo_Rev(doc, modelIdList, 1, true, "");
                                    SimProject_Rev_01.GetBeamSpanInfo_Rev(doc, modelIdList);
                                    SimProject_Rev_01.GetPlateInfo_Rev(doc, plane_001001.ModelRelate[i].ModelId);

                                    #region 删除构件;
                                    // All deletions for one relation happen in one transaction,
                                    // committed once after every region has been tested.
                                    using (Transaction trans = new Transaction(doc, "删除构件"))
                                    {
                                        var failureHandlingOptions = trans.GetFailureHandlingOptions();

                                        // Custom failure preprocessor attached so Revit warnings
                                        // raised by the deletions are routed to
                                        // MyFailuresPreProcessor.
                                        var failurePreProcessor = new MyFailuresPreProcessor();
                                        failureHandlingOptions = failureHandlingOptions.SetFailuresPreprocessor(failurePreProcessor);
                                        // Clears the failure messages if the transaction is rolled
                                        // back.
                                        failureHandlingOptions = failureHandlingOptions.SetClearAfterRollback(true);
                                        trans.SetFailureHandlingOptions(failureHandlingOptions);

                                        trans.Start();


                                        //区域重叠时同一构件只删除一次
                                        HashSet<ElementId> deleteIds = new HashSet<ElementId>();
                                        // Each invalid region is tested against every element of
                                        // every floor; the HashSet above keeps an element that
                                        // lies in overlapping regions from being added twice.
                                        for (int ii = 0; ii < plane_001001.ModelRelate[i].NotUseBoundList.Count; ii++)
                                        {
                                            string progressMessage = "正在删除无效区域范围内的构件(" + (ii + 1).ToString() + "/" + plane_001001.ModelRelate[i].NotUseBoundList.Count.ToString() + ")";
                                            // Percent done, from integer division with a floor of
                                            // 1. With 3 regions the bar reads 33, 66 and 100.
                                            SimProject_Rev_01.MyWinPro.ProSet(Math.Max(100 * (ii + 1) / (plane_001001.ModelRelate[i].NotUseBoundList.Count), 1), true, progressMessage);
                                            System.Windows.Forms.Application.DoEvents();


                                            // Type 1 deletes an element as soon as any one of its
                                            // nodes lies inside the region. Every other type, such
                                            // as 2, requires all tested nodes to be inside.
                                            if (plane_001001.ModelRelate[i].NotUseBoundList[ii].Type == 1)
                                            {
                                                for (int j = 1; j <= SimProject_Rev_01.FloorNum_Rev; j++)
                                                {
                                                    for (int k = 1; k <= SimProject_Rev_01.Floor_Rev[j].ColumnNum_Rev; k++)
                                                    {

                                                        // Element coordinates are in millimetres and are
                                                        // divided by 304.8 to give Revit's internal feet; a
                                                        // column at X = 3048 mm is tested at 10 ft. The
                                                        // floor and element arrays are walked from index 1
                                                        // to their counts.
                                                        if (plane_001001.ModelRelate[i].NotUseBoundList[ii].
                                                                             IfIn(new XYZ(SimProject_Rev_01.Floor_Rev[j].Column_Rev[k].Stx / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].Column_Rev[k].Sty / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].Column_Rev[k].Stz / 304.8)))
                                                        {
                                                            deleteIds.Add(SimProject_Rev_01.Floor_Rev[j].Column_Rev[k].ColumnElement.Id);
                                                        }
                                                    }
                                                    // Walls are tested at both end points, and with type
                                                    // 1 either end inside is enough.
                                                    for (int k = 1; k <= SimProject_Rev_01.Floor_Rev[j].WallNum_Rev; k++)
                                                    {
                                                        if (plane_001001.ModelRelate[i].NotUseBoundList[ii].
                                                                             IfIn(new XYZ(SimProject_Rev_01.Floor_Rev[j].Wall_Rev[k].StPt.X / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].Wall_Rev[k].StPt.Y / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].Wall_Rev[k].StPt.Z / 304.8)) ||

                                                            plane_001001.ModelRelate[i].NotUseBoundList[ii].
                                                                             IfIn(new XYZ(SimProject_Rev_01.Floor_Rev[j].Wall_Rev[k].EndPt.X / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].Wall_Rev[k].EndPt.Y / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].Wall_Rev[k].EndPt.Z / 304.8)))
                                                        {
                                                            deleteIds.Add(SimProject_Rev_01.Floor_Rev[j].Wall_Rev[k].WallElement.Id);
                                                        }
                                                    }
                                                    // Beam spans follow the same either-end rule as
                                                    // walls.
                                                    for (int k = 1; k <= SimProject_Rev_01.Floor_Rev[j].BeamSpanNum_Rev; k++)
                                                    {

                                                        if (plane_001001.ModelRelate[i].NotUseBoundList[ii].
                                                                      IfIn(new XYZ(SimProject_Rev_01.Floor_Rev[j].BeamSpan_Rev[k].StPt.X / 304.8,
                                                                          SimProject_Rev_01.Floor_Rev[j].BeamSpan_Rev[k].StPt.Y / 304.8,
                                                                          SimProject_Rev_01.Floor_Rev[j].BeamSpan_Rev[k].StPt.Z / 304.8)) ||

                                                         plane_001001.ModelRelate[i].NotUseBoundList[ii].
                                                                             IfIn(new XYZ(SimProject_Rev_01.Floor_Rev[j].BeamSpan_Rev[k].EndPt.X / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].BeamSpan_Rev[k].EndPt.Y / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].BeamSpan_Rev[k].EndPt.Z / 304.8)))
                                                        {
                                                            deleteIds.Add(SimProject_Rev_01.Floor_Rev[j].BeamSpan_Rev[k].BeamSpanElement.Id);
                                                        }
                                                    }
                                                    // Plates are tested edge by edge on their outline in
                                                    // the XY plane with Z set to 0, so the region check
                                                    // ignores plate elevation.
                                                    for (int k = 1; k <= SimProject_Rev_01.Floor_Rev[j].PlateNum_Rev; k++)
                                                    {
                                                        // The first edge with an end point inside marks the
                                                        // plate and stops testing its remaining edges.
                                                        for (int ll = 0; ll < SimProject_Rev_01.Floor_Rev[j].Plate_Rev[k].OutLineList.Count; ll++)
                                                        {
                                                            if (plane_001001.ModelRelate[i].NotUseBoundList[ii].
                                                                                     IfIn(new XYZ(SimProject_Rev_01.Floor_Rev[j].Plate_Rev[k].OutLineList[ll].Stx / 304.8,
                                                                                         SimProject_Rev_01.Floor_Rev[j].Plate_Rev[k].OutLineList[ll].Sty / 304.8, 0)) ||
                                                                  plane_001001.ModelRelate[i].NotUseBoundList[ii].
                                                                                     IfIn(new XYZ(SimProject_Rev_01.Floor_Rev[j].Plate_Rev[k].OutLineList[ll].Endx / 304.8,
                                                                                         SimProject_Rev_01.Floor_Rev[j].Plate_Rev[k].OutLineList[ll].Endy / 304.8, 0)))
                                                            {
                                                                deleteIds.Add(SimProject_Rev_01.Floor_Rev[j].Plate_Rev[k].PlateElement.Id);
                                                                // Pushing ll past the end exits the edge loop once
                                                                // the plate has been marked.
                                                                ll = SimProject_Rev_01.Floor_Rev[j].Plate_Rev[k].OutLineList.Count + 2;
                                                            }
                                                        }
                                                    }
                                                }

                                            }
                                            else
                                            {
                                                // All-inside branch: columns still have one node, so
                                                // they are handled exactly as in type 1.
                                                for (int j = 1; j <= SimProject_Rev_01.FloorNum_Rev; j++)
                                                {
                                                    for (int k = 1; k <= SimProject_Rev_01.Floor_Rev[j].ColumnNum_Rev; k++)
                                                    {
                                                        if (plane_001001.ModelRelate[i].NotUseBoundList[ii].
                                                                             IfIn(new XYZ(SimProject_Rev_01.Floor_Rev[j].Column_Rev[k].Stx / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].Column_Rev[k].Sty / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].Column_Rev[k].Stz / 304.8)))
                                                        {
                                                            deleteIds.Add(SimProject_Rev_01.Floor_Rev[j].Column_Rev[k].ColumnElement.Id);
                                                        }
                                                    }
                                                    for (int k = 1; k <= SimProject_Rev_01.Floor_Rev[j].WallNum_Rev; k++)
                                                    {
                                                        // With this type, a wall is deleted only when both
                                                        // its start and its end lie inside the region.
                                                        if (plane_001001.ModelRelate[i].NotUseBoundList[ii].
                                                                             IfIn(new XYZ(SimProject_Rev_01.Floor_Rev[j].Wall_Rev[k].StPt.X / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].Wall_Rev[k].StPt.Y / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].Wall_Rev[k].StPt.Z / 304.8)) &&

                                                            plane_001001.ModelRelate[i].NotUseBoundList[ii].
                                                                             IfIn(new XYZ(SimProject_Rev_01.Floor_Rev[j].Wall_Rev[k].EndPt.X / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].Wall_Rev[k].EndPt.Y / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].Wall_Rev[k].EndPt.Z / 304.8)))
                                                        {
                                                            deleteIds.Add(SimProject_Rev_01.Floor_Rev[j].Wall_Rev[k].WallElement.Id);
                                                        }
                                                    }
                                                    for (int k = 1; k <= SimProject_Rev_01.Floor_Rev[j].BeamSpanNum_Rev; k++)
                                                    {
                                                        if (plane_001001.ModelRelate[i].NotUseBoundList[ii].
                                                                      IfIn(new XYZ(SimProject_Rev_01.Floor_Rev[j].BeamSpan_Rev[k].StPt.X / 304.8,
                                                                          SimProject_Rev_01.Floor_Rev[j].BeamSpan_Rev[k].StPt.Y / 304.8,
                                                                          SimProject_Rev_01.Floor_Rev[j].BeamSpan_Rev[k].StPt.Z / 304.8)) &&

                                                         plane_001001.ModelRelate[i].NotUseBoundList[ii].
                                                                             IfIn(new XYZ(SimProject_Rev_01.Floor_Rev[j].BeamSpan_Rev[k].EndPt.X / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].BeamSpan_Rev[k].EndPt.Y / 304.8,
                                                                                 SimProject_Rev_01.Floor_Rev[j].BeamSpan_Rev[k].EndPt.Z / 304.8)))
                                                        {
                                                            deleteIds.Add(SimProject_Rev_01.Floor_Rev[j].BeamSpan_Rev[k].BeamSpanElement.Id);
                                                        }
                                                    }
                                                    // A plate is deleted only when every outline edge
                                                    // has both end points inside. insideEdgeCount counts
                                                    // the edges that pass.
                                                    for (int k = 1; k <= SimProject_Rev_01.Floor_Rev[j].PlateNum_Rev; k++)
                                                    {
                                                        int insideEdgeCount = 0;
                                                        for (int ll = 0; ll < SimProject_Rev_01.Floor_Rev[j].Plate_Rev[k].OutLineList.Count; ll++)
                                                        {
                                                            if (plane_001001.ModelRelate[i].NotUseBoundList[ii].
                                                                                     IfIn(new XYZ(SimProject_Rev_01.Floor_Rev[j].Plate_Rev[k].OutLineList[ll].Stx / 304.8,
                                                                                         SimProject_Rev_01.Floor_Rev[j].Plate_Rev[k].OutLineList[ll].Sty / 304.8, 0)) &&
                                                                  plane_001001.ModelRelate[i].NotUseBoundList[ii].
                                                                                     IfIn(new XYZ(SimProject_Rev_01.Floor_Rev[j].Plate_Rev[k].OutLineList[ll].Endx / 304.8,
                                                                                         SimProject_Rev_01.Floor_Rev[j].Plate_Rev[k].OutLineList[ll].Endy / 304.8, 0)))
                                                            {
                                                                insideEdgeCount++;
                                                            }
                                                        }

                                                        // Requires the count to equal the edge total.
                                                        // Example: 4 edges, with only 3 of them fully
                                                        // inside, keeps the plate. A plate with no outline
                                                        // edges gives 0 == 0 and is added.
                                                        if (insideEdgeCount == SimProject_Rev_01.Floor_Rev[j].Plate_Rev[k].OutLineList.Count)
                                                        {
                                                            deleteIds.Add(SimProject_Rev_01.Floor_Rev[j].Plate_Rev[k].PlateElement.Id);
                                                        }
                                                    }

                                                }
                                            }


                                        }
                                        // Deletes the collected IDs in one call; an empty set
                                        // reaches this call as well.
                                        doc.Delete(deleteIds);
                                        trans.Commit();
                                    }
                                    #endregion
                                    // The progress window is closed on success and also in the
                                    // catch block, so it never stays open.
                                    SimProject_Rev_01.MyWinPro.Close();
                                }
                                catch (Exception ex)
                                {
                                    // Any failure while reading data or deleting closes the
                                    // progress window and reports the message. Processing then
                                    // moves on to the next changed relation.
                                    SimProject_Rev_01.MyWinPro.Close();
                                    System.Windows.Forms.MessageBox.Show("删除无效区域范围内的构件时发生异常：" + ex.Message);
                                }
                            }

                        }

                    }

                }
                // Saving runs only on this branch, that is, after no entry with an undetected type
                // remained.
                plane_001001.SaveModelRelateData();
            }


        }

        /// <summary>
        /// Lets the user pick a model file for the selected relation, then works out its type and
        /// path and reloads the floor list when that relation is active.
        /// </summary>
        private void mybutton_Click(object sender, RoutedEventArgs e)
        {

            string modelpath = null;
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = "计算模型所在路径确定";
            // The filter limits the dialog to the five model file extensions listed; the FileName
            // text is only a hint shown in the box.
            dialog.Filter = ".jws/.yjk/.sim/.eb/.accdb文件|*.jws;*.yjk;*.sim;*.eb;*.accdb";
            dialog.FileName = "(.jws)或(.yjk)或(.sim)或(.eb)或(.accdb)！";
            // DialogResult is compared by its name, so only an OK result goes on.
            if (dialog.ShowDialog().ToString() == "OK")
            {
                // The model's directory is tried first for type detection; the full file path is
                // used only in the extension fallback below.
                modelpath = System.IO.Path.GetDirectoryName(dialog.FileName);

                // The row must be selected before anything is stored; with none selected the
                // handler returns without changing any relation.
                MyProjectInfo.CSimModelRelateInfo ModelRelateInfo = dataGrid.SelectedItem as MyProjectInfo.CSimModelRelateInfo;
                if (ModelRelateInfo == null)
                {
                    System.Windows.Forms.MessageBox.Show("未选中任何模型!");
                    return;
                }

                string Type = null;

                try
                {
                    // GetModelType is given the directory. A null result falls through to the
                    // extension checks, which look for the text anywhere in the chosen file name,
                    // in the order .sim, .eb, .accdb.
                    Type = MyFunction.Function.GetModelType(modelpath);

                    if (Type == null)
                    {
                        // In these fallback cases the stored path becomes the full file name
                        // rather than the directory. For example, a file ending in .eb is stored
                        // whole with type "EasyBIM".
                        if (dialog.FileName.Contains(".sim"))
                        {
                            Type = "SIM";
                            modelpath = dialog.FileName;
                        }

                        else if (dialog.FileName.Contains(".eb"))
                        {
                            Type = "EasyBIM";
                            modelpath = dialog.FileName;
                        }
                        else if (dialog.FileName.Contains(".accdb"))
                        {
                            Type = "ETABS";
                            modelpath = dialog.FileName;

                        }
                    }

                    // Path and type are written even when Type is null; a null type is what
                    // Window_Closing later reports as an invalid path.
                    ModelRelateInfo.ModelType = Type;
                    ModelRelateInfo.ModelPath = modelpath;

                    if (Type != null)
                    {
                        ModelRelateInfo.ModelType = Type;
                        ModelRelateInfo.ModelPath = modelpath;

                        // The floor list reflects only the active relation, so picking a path for
                        // an inactive row leaves the current floor checklist alone.
                        if (ModelRelateInfo.IfActiv)
                        {


                            try
                            {
                                // A failed floor read clears the path, so the entry is later
                                // dropped on close as having no path.
                                int floorCount = MyDataInterface.DATAInterface.GetFloorNum(ModelRelateInfo);

                                plane_001001.ModeFloorName.Clear();
                                for (int i = 0; i < floorCount; i++)
                                {
                                    MyProjectInfo.CSimModelRelateFloorInfo FloorInfo = new
                                    MyProjectInfo.CSimModelRelateFloorInfo();
                                    FloorInfo.FloorNum = i + 1;
                                    FloorInfo.IfChoose = true;
                                    plane_001001.ModeFloorName.Add(FloorInfo);

                                }
                            }
                            catch
                            {
                                System.Windows.Forms.MessageBox.Show("获取模型层数出错!");

                                // Clearing the path here means Window_Closing removes this
                                // relation silently instead of flagging it.
                                ModelRelateInfo.ModelPath = null;
                            }
                        }
                    }
                    else
                    {
                        // Undetected type: the user is told to check the path or whether the
                        // calculation has finished, and the path is cleared.
                        System.Windows.Forms.MessageBox.Show("无效的模型路径或未识别的模型!\n\r1.请检查当前模型是否未完成计算！\n\r2.请检查当前路径是否错误！");
                        ModelRelateInfo.ModelPath = null;
                    }

                }
                catch
                {
                    System.Windows.Forms.MessageBox.Show("获取模型类别出错!");

                    ModelRelateInfo.ModelPath = null;
                }

            }


        }

        /// <summary>
        /// Adds a new, active relation with a ModelId larger than any existing one and selects it
        /// in the grid.
        /// </summary>
        private void button_Click2(object sender, RoutedEventArgs e)
        {

            int modelrelateid = 0;

            for (int i = 0; i < plane_001001.ModelRelate.Count; i++)
            {
                {
                    // Tracks the highest ModelId + 1 seen so far.
                    modelrelateid = Math.Max(plane_001001.ModelRelate[i].ModelId + 1, modelrelateid);
                }
            }
            // Also at least Count + 1. Example: IDs 1, 2 and 5 give max(6, 4) = 6; an empty list
            // gives 1.
            modelrelateid = Math.Max(modelrelateid, plane_001001.ModelRelate.Count + 1);


            MyProjectInfo.CSimModelRelateInfo ModelRelateInfo = new MyProjectInfo.CSimModelRelateInfo()
            {
                ModelId = modelrelateid,
                IfPub = false
            };

            // The new entry is marked active; the active flags of the existing entries are not
            // changed here.
            ModelRelateInfo.IfActiv = true;
            plane_001001.ModelRelate.Add(ModelRelateInfo);

            // Selects the new last row and focuses the grid so the user can fill in its path.
            dataGrid.SelectedIndex = plane_001001.ModelRelate.Count - 1;
            dataGrid.Focus();
        }



        /// <summary>
        /// Refreshes the floor checklist for the selected row; it is also called at the end of
        /// button2_Click after a deletion.
        /// </summary>
        private void radioButton_Click(object sender, RoutedEventArgs e)
        {
            int i = dataGrid.SelectedIndex;

            if (i >= 0)
            {
                // Only "PKPM" and "YJK" types rebuild the floor list. Every other type, or a null
                // type, leaves it empty.
                if (plane_001001.ModelRelate[i].ModelType == "PKPM" ||
                        plane_001001.ModelRelate[i].ModelType == "YJK")
                {

                    int floorCount = MyDataInterface.DATAInterface.GetFloorNum(plane_001001.ModelRelate[i]);

                    plane_001001.ModeFloorName.Clear();

                    for (int j = 0; j < floorCount; j++)
                    {
                        MyProjectInfo.CSimModelRelateFloorInfo FloorInfo = new
                        MyProjectInfo.CSimModelRelateFloorInfo();
                        FloorInfo.FloorNum = j + 1;
                        FloorInfo.IfChoose = true;
                        plane_001001.ModeFloorName.Add(FloorInfo);

                    }
                }
                else
                {
                    // Non-matching types and an empty selection (index -1) both end with an empty
                    // checklist.
                    plane_001001.ModeFloorName.Clear();

                }
            }
            else
            {
                plane_001001.ModeFloorName.Clear();
            }
        }

        /// <summary>
        /// Toggles every floor's IfChoose. IfActivAll holds the next action: true selects all and
        /// sets it false, false clears all and sets it true.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (plane_001001.IfActivAll)
            {
                for (int i = 0; i < plane_001001.ModeFloorName.Count; i++)
                {
                    plane_001001.ModeFloorName[i].IfChoose = true;
                }
                plane_001001.IfActivAll = false;
            }
            else
            {
                for (int i = 0; i < plane_001001.ModeFloorName.Count; i++)
                {
                    plane_001001.ModeFloorName[i].IfChoose = false;
                }
                plane_001001.IfActivAll = true;
            }

        }

        /// <summary>
        /// Same toggle pattern for the five element-kind flags, with IfUpAll deciding whether the
        /// next click sets them all true or all false.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (plane_001001.IfUpAll)
            {
                plane_001001.IfBeam = true;
                plane_001001.IfColumn = true;
                plane_001001.IfWall = true;
                plane_001001.IfPlate = true;
                plane_001001.IfBase = true;
                plane_001001.IfUpAll = false;
            }
            else
            {
                plane_001001.IfBeam = false;
                plane_001001.IfColumn = false;
                plane_001001.IfWall = false;
                plane_001001.IfPlate = false;
                plane_001001.IfBase = false;
                plane_001001.IfUpAll = true;
            }
        }

        /// <summary>
        /// Empty handler.
        /// </summary>
        private void textBox1_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// When the path text changes, the selected relation is made active and its type is
        /// detected again from the ModelPath already stored on it.
        /// </summary>
        private void textBox1_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

            int i = dataGrid.SelectedIndex;

            try
            {
                if (i >= 0)
                {
                    // The edited row is forced active, so its floors fill the checklist below.
                    plane_001001.ModelRelate[i].IfActiv = true;
                    string modelpath = plane_001001.ModelRelate[i].ModelPath;

                    MyProjectInfo.CSimModelRelateInfo ModelRelateInfo = dataGrid.SelectedItem as MyProjectInfo.CSimModelRelateInfo;
                    // Detection uses the stored path, whatever form it has (directory or full file
                    // name).
                    string Type = MyFunction.Function.GetModelType(modelpath);

                    if (Type == null)
                    {
                        // Only ".sim" is recognised as a fallback here. A null modelpath reaching
                        // Contains throws, and the catch block below handles that.
                        if (modelpath.Contains(".sim"))
                        {
                            Type = "SIM";
                        }

                    }

                    // A detected type is written back together with the path, and the floor list
                    // is rebuilt from the model.
                    if (Type != null)
                    {
                        ModelRelateInfo.ModelType = Type;
                        ModelRelateInfo.ModelPath = modelpath;

                        if (ModelRelateInfo.IfActiv)
                        {
                            int floorCount = MyDataInterface.DATAInterface.GetFloorNum(ModelRelateInfo);

                            plane_001001.ModeFloorName.Clear();
                            for (int j = 0; j < floorCount; j++)
                            {
                                MyProjectInfo.CSimModelRelateFloorInfo FloorInfo = new
                                MyProjectInfo.CSimModelRelateFloorInfo();
                                FloorInfo.FloorNum = j + 1;
                                FloorInfo.IfChoose = true;
                                plane_001001.ModeFloorName.Add(FloorInfo);

                            }
                        }

                    }
                    else
                    {
                        // An undetected type clears both the checklist and ModelType, so
                        // Window_Closing will flag this path as invalid.
                        plane_001001.ModeFloorName.Clear();
                        plane_001001.ModelRelate[i].ModelType = null;
                    }
                }
            }
            catch
            {
                // Any exception, from detection or from reading floors, leaves only an empty floor
                // checklist.
                plane_001001.ModeFloorName.Clear();

            }
        }

        /// <summary>
        /// Removes the selected relation. If its model already exists in Revit, the user chooses
        /// whether to clear that Revit model, keep it, or cancel.
        /// </summary>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            MyProjectInfo.CSimModelRelateInfo ModelRelateInfo = dataGrid.SelectedItem as MyProjectInfo.CSimModelRelateInfo;

            int indx = dataGrid.SelectedIndex;

            if (ModelRelateInfo == null)
            {
                System.Windows.Forms.MessageBox.Show("未选中任何模型!");
            }
            else
            {
                // IfModelExist decides which path is taken. Without a generated model, the row is
                // simply removed below.
                if (MyFunction.Function.IfModelExist(doc, (plane_001001.ModelRelate[indx].ModelId)))
                {
                    // Hidden so the TaskDialog is not covered; ShowDialog below brings the form
                    // back for all three choices.
                    this.Visibility = Visibility.Hidden;
                    TaskDialog taskDialog = new TaskDialog("消息提醒");
                    taskDialog.MainContent = "BIMI检测到模型已创建，请选择需要进行的操作：";

                    taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【删除关联并且清空对应的Revit模型】");
                    taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【删除关联但不处理对应的Revit模型】");
                    taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "【什么也不做，取消本次操作】");

                    TaskDialogResult tResult = taskDialog.Show();

                    // Link 1 clears the Revit levels of this model through LevelClear, then
                    // removes the row.
                    if (TaskDialogResult.CommandLink1 == tResult)
                    {
                        MyProjectInfo.CSimProject_Rev SimProject_Rev_01 = new MyProjectInfo.CSimProject_Rev(commandData);
                        // The Revit model is cleared before the relation is removed, while
                        // ModelRelateInfo still carries the ModelId.
                        SimProject_Rev_01.LevelClear(commandData, doc, ModelRelateInfo.ModelId);
                        bool ifactiv = plane_001001.ModelRelate[indx].IfActiv;
                        plane_001001.ModelRelate.RemoveAt(indx);
                        // If the removed row was active, the previous row takes over, or row 0
                        // when the first row was removed. Example: rows A, B, C with B active at
                        // index 1; deleting B makes A active.
                        if (ifactiv && plane_001001.ModelRelate.Count > 0)
                        {
                            plane_001001.ModelRelate[Math.Max(indx - 1, 0)].IfActiv = true;
                        }
                    }
                    else if (TaskDialogResult.CommandLink2 == tResult)
                    {
                        // Link 2 removes only the relation and hands the active flag on in the
                        // same way, without touching the Revit model.
                        if (plane_001001.ModelRelate[indx].IfActiv)
                        {
                            plane_001001.ModelRelate.RemoveAt(indx);

                            // After removing index 0, the new first row is activated; otherwise
                            // the row before it is.
                            if (indx > 0)
                            {
                                plane_001001.ModelRelate[indx - 1].IfActiv = true;
                            }
                            else
                            {
                                if (plane_001001.ModelRelate.Count > 0)
                                {

                                    plane_001001.ModelRelate.First().IfActiv = true;
                                }
                            }

                        }
                        else
                        {
                            plane_001001.ModelRelate.RemoveAt(indx);
                        }
                    }

                    // Shown again after any of the three choices; link 3 (or closing the dialog)
                    // changes nothing.
                    this.ShowDialog();
                }
                else
                {
                    // No generated model: the row is removed directly, using the same active-flag
                    // handover.
                    if (plane_001001.ModelRelate[indx].IfActiv)
                    {
                        plane_001001.ModelRelate.RemoveAt(indx);

                        if (indx > 0)
                        {
                            plane_001001.ModelRelate[indx - 1].IfActiv = true;
                        }
                        else
                        {
                            if (plane_001001.ModelRelate.Count > 0)
                            {

                                plane_001001.ModelRelate.First().IfActiv = true;
                            }
                        }

                    }
                    else
                    {

                        plane_001001.ModelRelate.RemoveAt(indx);
                    }

                    // Keeps the same selection index, which now points at the following row, or
                    // steps back one row when the last row was removed.
                    if (plane_001001.ModelRelate.Count > indx)
                    {
                        dataGrid.SelectedIndex = indx;
                    }
                    else
                    {
                        if (indx >= 1)
                        {
                            dataGrid.SelectedIndex = indx - 1;
                        }
                    }
                    if (plane_001001.ModelRelate.Count > 0)
                    {
                        dataGrid.Focus();
                    }
                }

                // Rebuilds the floor checklist for whatever row is selected after the removal.
                radioButton_Click(sender, e);

            }

        }

        /// <summary>
        /// Adds invalid regions to the selected relation by picking polygon corners in the active
        /// plan view, after redrawing its existing regions as temporary detail lines.
        /// </summary>
        private void mybutton1_Click(object sender, RoutedEventArgs e)
        {

            int i = dataGrid.SelectedIndex;
            if (i < 0)
            {
                System.Windows.Forms.MessageBox.Show("未选中任何模型!");
                return;
            }
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            bool okview = false;
            // The active view must also be an open UI view, so the points picked below land in a
            // view the user can see.
            IList<UIView> uiviews = uidoc.GetOpenUIViews();
            foreach (var item in uiviews)
            {
                if (item.ViewId == doc.ActiveView.Id)
                {
                    okview = true;
                    break;
                }
            }
            if (okview)
            {
                // Only structural plan views (ViewType EngineeringPlan) are accepted for drawing
                // regions.
                if (doc.ActiveView.ViewType.ToString() != "EngineeringPlan")
                {
                    okview = false;
                }

            }
            if (okview)
            {
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                // The model counts as generated when some Level has a non-null "模型ID集_TORBELOR"
                // value and IfInModel matches this relation's ModelId.
                IList<Element> frameElementsRvt = collector.OfClass(typeof(Autodesk.Revit.DB.Level)).ToElements();
                bool okmodel = false;
                foreach (var item in frameElementsRvt)
                {
                    Autodesk.Revit.DB.Level l1 = item as Autodesk.Revit.DB.Level;

                    foreach (Autodesk.Revit.DB.Parameter para in l1.Parameters)
                    {
                        // Parameters are matched by their exact definition name.
                        if (para.Definition.Name == "模型ID集_TORBELOR")
                        {
                            if (para.AsString() != null)
                            {
                                // Inner break leaves the parameter loop; the check after it leaves
                                // the level loop.
                                if (MyProjectInfo.CSimProject_Rev.IfInModel(l1, new[] { plane_001001.ModelRelate[i].ModelId }))
                                {
                                    okmodel = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (okmodel)
                    {
                        break;
                    }

                }


                // Without a generated model, no dialog is shown and the user is told to generate
                // the model first.
                if (okmodel)
                {

                    TaskDialog taskDialog = new TaskDialog("消息提醒");
                    taskDialog.MainContent = "请确定模型无效区域边界类型(无效区域内的构件增量更新时不再导出)：";
                    taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【类型1：构件只要一个节点在区域内即删除(红色)】");
                    taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【类型2：构件所有节点均在区域内才删除(白色)】");
                    taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "【取消并退出】");

                    TaskDialogResult tResult = taskDialog.Show();
                    // The chosen link sets the region type: 1 deletes an element when any node is
                    // inside, 2 only when all its nodes are inside. Cancel leaves -1, and nothing
                    // is drawn.
                    int boundType = -1;
                    if (TaskDialogResult.CommandLink1 == tResult)
                    {
                        boundType = 1;
                    }
                    else if (TaskDialogResult.CommandLink2 == tResult)
                    {
                        boundType = 2;
                    }


                    // Only a chosen type proceeds; the window then stays hidden until the pick
                    // loop ends with ShowDialog.
                    if (boundType > 0)
                    {
                        //开始;        

                        //创建和删除;
                        this.Visibility = Visibility.Hidden;


                        // Existing regions are drawn as detail lines in the active view so the
                        // user can see them while picking; their old BoundCurve references are
                        // replaced.
                        using (Transaction trans = new Transaction(doc, "临时创建边界线"))
                        {
                            trans.Start();
                            for (int k = 0; k < plane_001001.ModelRelate[i].NotUseBoundList.Count; k++)
                            {
                                plane_001001.ModelRelate[i].NotUseBoundList[k].BoundCurve.Clear();
                                // Draws one line per pair of consecutive corners.
                                for (int j = 0; j < plane_001001.ModelRelate[i].NotUseBoundList[k].NotUseBound.Count - 1; j++)
                                {
                                    DetailCurve myline = doc.Create.NewDetailCurve(doc.ActiveView, Autodesk.Revit.DB.Line.CreateBound(plane_001001.ModelRelate[i].NotUseBoundList[k].NotUseBound[j],
                                        plane_001001.ModelRelate[i].NotUseBoundList[k].NotUseBound[j + 1]));
                                    plane_001001.ModelRelate[i].NotUseBoundList[k].BoundCurve.Add(myline);

                                    MyFunction.Function.DetailCurveStyle(doc, plane_001001.ModelRelate[i].NotUseBoundList[k].Type, ref myline);

                                }
                                // Closes each polygon with a line from its last corner back to its
                                // first, so a 4-corner region gets 4 lines.
                                DetailCurve myline1 = doc.Create.NewDetailCurve(doc.ActiveView, Autodesk.Revit.DB.Line.CreateBound(plane_001001.ModelRelate[i].NotUseBoundList[k].NotUseBound.Last(),
                                        plane_001001.ModelRelate[i].NotUseBoundList[k].NotUseBound.First()));

                                plane_001001.ModelRelate[i].NotUseBoundList[k].BoundCurve.Add(myline1);

                                MyFunction.Function.DetailCurveStyle(doc, plane_001001.ModelRelate[i].NotUseBoundList[k].Type, ref myline1);

                            }

                            trans.Commit();
                        }

                        // The polygon being drawn; it is added to NotUseBoundList only when it is
                        // closed.
                        MyClass.CMyNotUseBound CreateBound = new MyClass.CMyNotUseBound();



                        // Picks repeat until Esc. PickPoint throws when picking is cancelled, and
                        // the catch block below ends or resumes the loop.
                        while (true)
                        {

                            try
                            {
                                // The first two picks always make the opening edge, so an open
                                // polygon always has at least 2 corners.
                                if (CreateBound.NotUseBound.Count == 0)
                                {
                                    XYZ point1 = uidoc.Selection.PickPoint("请拾取点[Esc退出]：");
                                    XYZ point2 = uidoc.Selection.PickPoint("请拾取点[Esc退出]：");
                                    using (Transaction trans = new Transaction(doc, "临时创建边界线"))
                                    {
                                        trans.Start();
                                        DetailCurve myline = doc.Create.NewDetailCurve(doc.ActiveView, Autodesk.Revit.DB.Line.CreateBound(point1, point2));
                                        CreateBound.BoundCurve.Add(myline);

                                        MyFunction.Function.DetailCurveStyle(doc, boundType, ref myline);

                                        trans.Commit();
                                    }

                                    CreateBound.NotUseBound.Add(point1);
                                    CreateBound.NotUseBound.Add(point2);

                                }
                                else
                                {
                                    XYZ point1 = uidoc.Selection.PickPoint("请拾取点[Esc退出]：");

                                    // A pick within 0.1 of the first corner, as measured by
                                    // CalDist, closes the polygon, and the clicked point itself is
                                    // not stored. For example, after corners A, B and C, clicking
                                    // near A adds the edge from A to C.
                                    if (MyMath.MathCal.CalDist(point1, CreateBound.NotUseBound.First(),true) <= 0.1)
                                    {
                                        using (Transaction trans = new Transaction(doc, "临时创建边界线"))
                                        {
                                            trans.Start();

                                            DetailCurve myline = doc.Create.NewDetailCurve(doc.ActiveView, Autodesk.Revit.DB.Line.CreateBound(CreateBound.NotUseBound.First(), CreateBound.NotUseBound.Last()));
                                            CreateBound.BoundCurve.Add(myline);

                                            MyFunction.Function.DetailCurveStyle(doc, boundType, ref myline);

                                            trans.Commit();
                                        }

                                        // The closed region takes the chosen type, is appended to
                                        // the relation, and a fresh polygon starts for the next
                                        // region.
                                        CreateBound.Type = boundType;
                                        plane_001001.ModelRelate[i].NotUseBoundList.Add(CreateBound);
                                        CreateBound = new MyClass.CMyNotUseBound();

                                        // Marks the relation so that closing the window offers to
                                        // delete the elements inside its regions.
                                        plane_001001.ModelRelate[i].ifNotUseBoundChange = true;
                                    }
                                    else if(MyMath.MathCal.CalDist(point1, CreateBound.NotUseBound.Last(), true) >= 0.1)
                                    {
                                        // A pick at least 0.1 from the last corner adds an edge
                                        // and a corner; a pick closer than that is ignored.
                                        using (Transaction trans = new Transaction(doc, "临时创建边界线"))
                                        {
                                            trans.Start();

                                            DetailCurve myline = doc.Create.NewDetailCurve(doc.ActiveView, Autodesk.Revit.DB.Line.CreateBound(CreateBound.NotUseBound.Last(), point1));
                                            CreateBound.BoundCurve.Add(myline);

                                            MyFunction.Function.DetailCurveStyle(doc, boundType, ref myline);

                                            trans.Commit();
                                        }

                                        // The corner is stored after its line has been committed.
                                        CreateBound.NotUseBound.Add(point1);
                                    }

                                }
                            }
                            catch
                            {

                                // Esc with no open polygon deletes every temporary line of the
                                // stored regions, including regions closed in this session, then
                                // shows the form again and leaves the loop.
                                if (CreateBound.NotUseBound.Count == 0)
                                {
                                    using (Transaction trans = new Transaction(doc, "删除临时边界线"))
                                    {
                                        trans.Start();
                                        for (int k = 0; k < plane_001001.ModelRelate[i].NotUseBoundList.Count; k++)
                                        {
                                            for (int j = 0; j < plane_001001.ModelRelate[i].NotUseBoundList[k].BoundCurve.Count; j++)
                                            {
                                                doc.Delete(plane_001001.ModelRelate[i].NotUseBoundList[k].BoundCurve[j].Id);
                                            }
                                        }

                                        trans.Commit();
                                    }

                                    // The form returns while the regions themselves stay saved in
                                    // NotUseBoundList.
                                    this.ShowDialog();
                                    break;
                                    //退出;
                                }
                                else
                                {
                                    // Esc during an open polygon lets the user either drop the
                                    // unclosed shape and exit, or continue picking.
                                    TaskDialog taskDialog1 = new TaskDialog("消息提醒");
                                    taskDialog1.MainContent = "存在未闭合的边界，请选择需要进行的操作！";

                                    taskDialog1.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【删除未闭合的边界，并退出】");
                                    taskDialog1.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【返回继续修改边界】");

                                    TaskDialogResult tResult1 = taskDialog1.Show();
                                    // Link 1 deletes the lines of all stored regions and of the
                                    // unclosed polygon, whose corners are never stored.
                                    if (TaskDialogResult.CommandLink1 == tResult1)
                                    {
                                        using (Transaction trans = new Transaction(doc, "删除临时边界线"))
                                        {
                                            trans.Start();
                                            for (int k = 0; k < plane_001001.ModelRelate[i].NotUseBoundList.Count; k++)
                                            {
                                                for (int j = 0; j < plane_001001.ModelRelate[i].NotUseBoundList[k].BoundCurve.Count; j++)
                                                {
                                                    doc.Delete(plane_001001.ModelRelate[i].NotUseBoundList[k].BoundCurve[j].Id);
                                                }
                                            }

                                            // The unclosed polygon's own lines are deleted here;
                                            // its corners are discarded with it.
                                            for (int j = 0; j < CreateBound.BoundCurve.Count; j++)
                                            {
                                                doc.Delete(CreateBound.BoundCurve[j].Id);
                                            }

                                            trans.Commit();
                                        }

                                        this.ShowDialog();
                                        break;
                                    }
                                    else { continue; }

                                }

                            }



                        }







                    }


                }
                else
                {
                    // Shown when no level carries this relation's ModelId.
                    System.Windows.Forms.MessageBox.Show("模型未生成，请先生成模型再进行此操作!");
                }

            }
            else
            {
                // Shown when the active view is not an open structural plan.
                System.Windows.Forms.MessageBox.Show("当前鼠标焦点不再平面视图中，请将焦点放置到平面视图中再重试！");
            }
        }

        /// <summary>
        /// Removes invalid regions from the selected relation: the user clicks inside a region to
        /// delete it, and Esc ends the session. It runs the same view and generated-model checks as
        /// mybutton1_Click.
        /// </summary>
        private void mybutton1_Click_1(object sender, RoutedEventArgs e)
        {

            int i = dataGrid.SelectedIndex;
            if (i < 0)
            {
                System.Windows.Forms.MessageBox.Show("未选中任何模型!");
                return;
            }
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            bool okview = false;
            IList<UIView> uiviews = uidoc.GetOpenUIViews();
            foreach (var item in uiviews)
            {
                if (item.ViewId == doc.ActiveView.Id)
                {
                    okview = true;
                    break;
                }
            }
            if (okview)
            {
                if (doc.ActiveView.ViewType.ToString() != "EngineeringPlan")
                {
                    okview = false;
                }

            }
            if (okview)
            {
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                // Same generated-model test: some Level's "模型ID集_TORBELOR" value must include this
                // relation's ModelId.
                IList<Element> frameElementsRvt = collector.OfClass(typeof(Autodesk.Revit.DB.Level)).ToElements();
                bool okmodel = false;
                foreach (var item in frameElementsRvt)
                {
                    Autodesk.Revit.DB.Level l1 = item as Autodesk.Revit.DB.Level;

                    foreach (Autodesk.Revit.DB.Parameter para in l1.Parameters)
                    {
                        if (para.Definition.Name == "模型ID集_TORBELOR")
                        {
                            if (para.AsString() != null)
                            {
                                if (MyProjectInfo.CSimProject_Rev.IfInModel(l1, new[] { plane_001001.ModelRelate[i].ModelId }))
                                {
                                    okmodel = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (okmodel)
                    {
                        break;
                    }

                }


                // The regions are drawn without asking for a type, because each one is redrawn
                // with its stored Type.
                if (okmodel)
                {

                    this.Visibility = Visibility.Hidden;


                    // Redraws every stored region as a closed polygon of detail lines so the user
                    // can see what to click.
                    using (Transaction trans = new Transaction(doc, "临时创建边界线"))
                    {
                        trans.Start();
                        for (int k = 0; k < plane_001001.ModelRelate[i].NotUseBoundList.Count; k++)
                        {
                            plane_001001.ModelRelate[i].NotUseBoundList[k].BoundCurve.Clear();
                            for (int j = 0; j < plane_001001.ModelRelate[i].NotUseBoundList[k].NotUseBound.Count - 1; j++)
                            {
                                DetailCurve myline = doc.Create.NewDetailCurve(doc.ActiveView, Autodesk.Revit.DB.Line.CreateBound(plane_001001.ModelRelate[i].NotUseBoundList[k].NotUseBound[j],
                                    plane_001001.ModelRelate[i].NotUseBoundList[k].NotUseBound[j + 1]));
                                plane_001001.ModelRelate[i].NotUseBoundList[k].BoundCurve.Add(myline);

                                MyFunction.Function.DetailCurveStyle(doc, plane_001001.ModelRelate[i].NotUseBoundList[k].Type, ref myline);

                            }
                            DetailCurve myline1 = doc.Create.NewDetailCurve(doc.ActiveView, Autodesk.Revit.DB.Line.CreateBound(plane_001001.ModelRelate[i].NotUseBoundList[k].NotUseBound.Last(),
                                    plane_001001.ModelRelate[i].NotUseBoundList[k].NotUseBound.First()));

                            plane_001001.ModelRelate[i].NotUseBoundList[k].BoundCurve.Add(myline1);

                            MyFunction.Function.DetailCurveStyle(doc, plane_001001.ModelRelate[i].NotUseBoundList[k].Type, ref myline1);

                        }

                        trans.Commit();
                    }

                    // Each click may remove several regions; the loop ends only through Esc and
                    // the catch block.
                    while (true)
                    {
                        try
                        {
                            // The point is tested against each region's stored corners with
                            // IfPtInPolygon.
                            XYZ point1 = uidoc.Selection.PickPoint("请在需要删除的边界内部点击[Esc退出]：");

                            // Every region containing the point is removed, so one click inside
                            // overlapping regions deletes all of them.
                            for (int j = 0; j < plane_001001.ModelRelate[i].NotUseBoundList.Count; j++)
                            {
                                //判断是否在边界内;
                                if (MyMath.MathCal.IfPtInPolygon(point1, plane_001001.ModelRelate[i].NotUseBoundList[j].NotUseBound))
                                {
                                    using (Transaction trans = new Transaction(doc, "删除临时边界线"))
                                    {
                                        trans.Start();
                                        for (int k = 0; k < plane_001001.ModelRelate[i].NotUseBoundList[j].BoundCurve.Count; k++)
                                        {
                                            doc.Delete(plane_001001.ModelRelate[i].NotUseBoundList[j].BoundCurve[k].Id);
                                        }

                                        trans.Commit();
                                    }
                                    // The region's lines are deleted before it leaves the list,
                                    // while its BoundCurve references are still reachable.
                                    plane_001001.ModelRelate[i].NotUseBoundList.RemoveAt(j);
                                    // Steps j back so the region that slid into slot j after
                                    // RemoveAt is tested too.
                                    j--;

                                }
                            }
                        }
                        catch
                        {
                            // On Esc, the temporary lines of the remaining regions are deleted
                            // before the form is shown again.
                            using (Transaction trans = new Transaction(doc, "删除临时边界线"))
                            {
                                trans.Start();
                                for (int k = 0; k < plane_001001.ModelRelate[i].NotUseBoundList.Count; k++)
                                {
                                    for (int j = 0; j < plane_001001.ModelRelate[i].NotUseBoundList[k].BoundCurve.Count; j++)
                                    {
                                        doc.Delete(plane_001001.ModelRelate[i].NotUseBoundList[k].BoundCurve[j].Id);
                                    }
                                }

                                trans.Commit();
                            }

                            // Shows the form again and ends the loop.
                            this.ShowDialog();
                            break;
                        }





                    }







                }


                else
                {
                    // Shown when no level carries this relation's ModelId.
                    System.Windows.Forms.MessageBox.Show("模型未生成，请先生成模型再进行此操作!");
                }

            }
            else
            {
                System.Windows.Forms.MessageBox.Show("当前鼠标焦点不再平面视图中，请将焦点放置到平面视图中再重试！");
            }

        }

        /// <summary>
        /// Opens the offset window for the selected relation, passing the shared settings by ref
        /// together with this window and the row index.
        /// </summary>
        private void mybutton1_Click_2(object sender, RoutedEventArgs e)
        {
            int i = dataGrid.SelectedIndex;
            if (i >= 0)
            {
                // Both a path and a detected type are required; otherwise the user is asked to set
                // the model path first.
                if (plane_001001.ModelRelate[i].ModelPath != null && plane_001001.ModelRelate[i].ModelType != null)
                {
                    // The child window is modal, so the form waits until the offset edits are
                    // finished.
                    PLANE001001sub001_Wpf offsetWin = new
                      PLANE001001sub001_Wpf(doc, commandData, ref plane_001001, this, i);
                    offsetWin.ShowDialog();
                }


                else
                {
                    System.Windows.Forms.MessageBox.Show("请先正确设置计算模型路径!");

                }
            }

        }

        /// <summary>
        /// Closing runs Window_Closing, so validation, region processing and saving all happen on
        /// this click.
        /// </summary>
        private void button_Click_2(object sender, RoutedEventArgs e)
        {
            // May not actually close if Window_Closing cancels it because a path has an undetected
            // type.
            this.Close();
        }

        /// <summary>
        /// Opens the modal advanced window on the same plane_001001 instance, so its changes are
        /// saved with the rest when this window closes.
        /// </summary>
        private void button01_Click(object sender, RoutedEventArgs e)
        {
            PLANE001001sub003_Wpf advancedWin = new
                     PLANE001001sub003_Wpf(commandData, plane_001001);
            advancedWin.ShowDialog();
        }




    }
}
