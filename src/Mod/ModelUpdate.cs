/*
 * Imports the first active linked calculation model of the current Revit project and builds Revit
 * columns, walls, beams, floor slabs and plan views from it. Execute loads the project's path and
 * model-relation settings. It then converts the chosen source into a .pro data file, or hands it
 * to a separate importer, and loads it into a CSimProject_Rev object that carries all geometry and
 * state through the later steps. After preprocessing and type creation, each chosen floor gets one
 * transaction per element kind, followed by link-parameter writes, plan-view creation and an error
 * list. A local flag records how far setup got, so the end of the method can prompt for a save
 * path or for relation settings.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Pro_Rev;
using Pub_Class;
using ProjectPub_Rev;
using MyDataInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Diagnostics;
using MyProjectInfo;
using MyClass;
using MyMath;
using MyWindows;
using YJK_PRO;
using SAT;
using Fileoperation;
using GuiDB;
using ETABS_PRO;
using EBimToRevit;
using View = Autodesk.Revit.DB.View;

namespace PlaneDe_Rev
{
    /// <summary>
    /// Manual mode leaves transaction control to the command, so every step below that edits the
    /// document opens, starts and commits its own Transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ModelUpdate : IExternalCommand
    {
        /// <summary>
        /// Runs the whole import inline on Revit's thread. Every return path, including a completed
        /// import, gives Result.Cancelled. Each return that comes after the progress window is
        /// shown closes that window first.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication MyuiApp = commandData.Application; //UIApplication类表示Revit应用程序
            UIDocument MyuiDoc = commandData.Application.ActiveUIDocument;
            Document MyDoc = MyuiDoc.Document;
            // Shows how far setup got. It is 0 when no Revit model path is set, and 1 when the
            // path and relation data loaded but no relation is active. It is 2 once an active
            // relation is being imported. Only 0 and 1 trigger the prompts at the end of the
            // method.
            int ifhaveModelDataPath = 0;
            MyProjectInfo.PLANE001001 projectInfo = new MyProjectInfo.PLANE001001();
            // Everything below needs the project's saved model path. When GetRevitModelPath
            // reports none, the whole block is skipped and the flag stays 0, which leads to the
            // save-path prompt.
            if (projectInfo.GetRevitModelPath(MyDoc, commandData, false) == true)
            {
                ifhaveModelDataPath = 1;
                // If the model-relation list fails to load, the command ends here, before the
                // progress window opens and without either closing prompt.
                if (projectInfo.LoadModelRelateData() == false) { return Result.Cancelled; }
                // projectInfo_PAD supplies the SeedRegulationList entries used later to name plan
                // views and to set their "子规程" value. LoadData runs whatever GetRevitModelPath
                // returns.
                MyProjectInfo.PLANE002001 projectInfo_PAD = new MyProjectInfo.PLANE002001();
                projectInfo_PAD.GetRevitModelPath(MyDoc, commandData, false);
                projectInfo_PAD.LoadData();
                // Relations are scanned in order. Only the first one flagged active is imported,
                // because the end of its branch pushes i past Count and the loop ends.
                for (int i = 0; i < projectInfo.ModelRelate.Count; i++)
                {
                    if (projectInfo.ModelRelate[i].IfActiv == true)
                    {
                        ifhaveModelDataPath = 2;
                        // myProjecct holds all data for this import: the loaded geometry, floors
                        // and nodes, references to the elements it creates, the progress window
                        // and the ImportErrorInfo list collected along the way.
                        MyProjectInfo.CSimProject_Rev myProjecct = new MyProjectInfo.CSimProject_Rev(commandData);
                        /******************************转化计算数据为Revit数据***************************************/
                        //显示提示窗口
                        FilteredElementCollector collector = new FilteredElementCollector(MyDoc);
                        // Looks for the 3D view named "{三维}" and makes it the active view when
                        // found, so the open UI view matched later is that 3D view. If no such
                        // view exists, the current active view stays.
                        IList<Element> viewList = collector.OfClass(typeof(View3D)).ToElements();
                        View3D v3d_Rev = null;
                        foreach (Element ele in viewList)
                        {
                            if (ele.Name == "{三维}")
                            {
                                v3d_Rev = ele as View3D;
                                break;
                            }
                        }
                        if (v3d_Rev != null)
                        {
                            MyuiDoc.ActiveView = v3d_Rev;
                        }
                        System.Windows.Forms.Application.DoEvents();//等待视图切换完成
                        // The Revit window rectangle goes to the progress window constructor. It
                        // is reused at the end for the mouse call and for the error list.
                        Rectangle win = MyFunction.Function.GetWindowRectangle(commandData);
                        myProjecct.MyWinPro = new TheWindows(win);
                        // Wrapping Revit's main window handle gives Show an IWin32Window owner for
                        // the progress window.
                        IntPtr win32Hander = Process.GetCurrentProcess().MainWindowHandle;   // .NET Framework 的属性
                        WindowWrapper iwin32Windows = new WindowWrapper(win32Hander);
                        myProjecct.MyWinPro.Show(iwin32Windows);
                        // Called once per import, after the progress window appears and before any
                        // data is loaded or any element is created.
                        MyFunction.Function.CreatShareParameters(commandData, MyDoc);

                        myProjecct.MyWinPro.ProSet(100, true, "正在整理模型数据......");
                        System.Windows.Forms.Application.DoEvents();
                        // result holds the converter's status code, and the checks after the
                        // branch read it in order. Zero or below cancels silently, 404 reports a
                        // network failure, and above 10000 reports an invalid license. Any other
                        // value continues.
                        int result = 0;
                        // For the "YJK" type the source is checked first. Only results 1 or 2
                        // rebuild the .pro file from ModelPath. Other positive results pass the
                        // checks and go on with the existing .pro path.
                        if (projectInfo.ModelRelate[i].ModelType == "YJK")
                        {
                            result = MyDataInterface.DATAInterface.CheckYjk(projectInfo.ModelRelate[i]);
                            if (result == 1 || result == 2)
                            {
                                // The .pro path is built as RevitModelPath, a backslash,
                                // RevitProName plus "[ProData]", then "ID" and the model id. With
                                // RevitModelPath "P", RevitProName "A" and ModelId 3 it is
                                // P\A[ProData]\ID3.pro. The same expression is built again for
                                // loading below.
                                CalFunction.CFunc.CreatSIMFile(projectInfo.ModelRelate[i].ModelPath, projectInfo.RevitModelPath + "\\" + projectInfo.RevitProName + "[ProData]\\ID" + projectInfo.ModelRelate[i].ModelId.ToString() + ".pro",
                                    CalSoft.SIM, CalInf.PM2);
                            }
                        }
                        else
                        {
                            // Every type other than "YJK" goes through DATAInterface.Main with the
                            // same .pro path and the program's SoftPath. Its return value feeds
                            // the same status checks.
                            result = MyDataInterface.DATAInterface.Main(projectInfo.ModelRelate[i], projectInfo.RevitModelPath + "\\" + projectInfo.RevitProName + "[ProData]\\ID" + projectInfo.ModelRelate[i].ModelId.ToString() + ".pro",
                            myProjecct.SoftPath);
                        }
                        if (result <= 0)
                        {
                            myProjecct.MyWinPro.Close();
                            return Result.Cancelled;
                        }
                        // Values at or below zero were handled just above, so 404 and values above
                        // 10000 are positive codes kept apart from success.
                        if (result == 404)
                        {
                            myProjecct.MyWinPro.Close();
                            System.Windows.Forms.MessageBox.Show("网络连接异常，请检查网络连接后重试！");
                            return Result.Cancelled;
                        }
                        if (result > 10000)
                        {
                            myProjecct.MyWinPro.Close();
                            myProjecct.MyWinPro.Close();
                            System.Windows.Forms.MessageBox.Show("授权文件无效或已过期！");
                            return Result.Cancelled;
                        }
                        // Only for "PKPM": clears the error text under SoftPath before the data
                        // are loaded.
                        if (projectInfo.ModelRelate[i].ModelType == "PKPM")
                        {
                            MyFunction.Function.ClearPKPMErrorTxt(myProjecct.SoftPath);
                        }
                        // "PKPM", "YJK" and "ETABS" load from the generated .pro file, "SIM" loads
                        // straight from ModelPath, and "EasyBIM" goes to a separate importer. A
                        // type matching none of these skips loading and continues with the steps
                        // below.
                        if (projectInfo.ModelRelate[i].ModelType == "PKPM" || projectInfo.ModelRelate[i].ModelType == "YJK")
                        {
                            myProjecct.DataLoading_Rev(projectInfo.RevitModelPath + "\\" + projectInfo.RevitProName + "[ProData]\\ID" + projectInfo.ModelRelate[i].ModelId.ToString() + ".pro", projectInfo,projectInfo.ModelRelate[i], projectInfo.ModelRelate[i].ModelType);
                        }
                        else if(projectInfo.ModelRelate[i].ModelType == "SIM")
                        { 
                            myProjecct.DataLoading_Rev(projectInfo.ModelRelate[i].ModelPath, projectInfo, projectInfo.ModelRelate[i], projectInfo.ModelRelate[i].ModelType);
                        }
                        else if (projectInfo.ModelRelate[i].ModelType == "ETABS")
                        {
                            myProjecct.DataLoading_Rev(projectInfo.RevitModelPath + "\\" + projectInfo.RevitProName + "[ProData]\\ID" + projectInfo.ModelRelate[i].ModelId.ToString() + ".pro", projectInfo, projectInfo.ModelRelate[i], projectInfo.ModelRelate[i].ModelType);
                        }
                        else if (projectInfo.ModelRelate[i].ModelType == "EasyBIM")
                        {
                            // The EasyBIM importer builds its own elements using the shared
                            // progress window and both settings objects. The command then closes
                            // the window and returns, skipping preprocessing, element creation,
                            // view setup and the end prompts.
                            EbToRvt exportInstance = new EbToRvt();
                            exportInstance.Execute(commandData, MyDoc, myProjecct.MyWinPro, projectInfo.ModelRelate[i].ModelPath, projectInfo, projectInfo_PAD, MyuiDoc);
                            myProjecct.MyWinPro.Close();
                            return Result.Cancelled;
                        }
                        // ModelId_Rev is set before the level filter further down, which keeps
                        // only levels whose model-ID set contains it.
                        myProjecct.ModelId_Rev = projectInfo.ModelRelate[i].ModelId;
                        myProjecct.WallEleMerge_Rev();
                        // GetFloorInfo_Rev runs before FloorNum is read by the floor loops that
                        // follow.
                        myProjecct.GetFloorInfo_Rev(MyDoc);
                        
                        // Model floors are numbered from 1 while ModeFloorName is 0-based, hence j
                        // - 1. BeChooseFloors collects each chosen floor number, and its Count is
                        // the denominator of every progress percentage below. Those percentages
                        // are computed only inside chosen-floor branches, so Count is at least 1
                        // there.
                        for (int j = 1; j <= myProjecct.FloorNum; j++)
                        {
                            if (projectInfo.ModeFloorName[j - 1].IfChoose)
                            {
                                projectInfo.BeChooseFloors.Add(j);
                            }
                        }
                        
                        // Level merging, rigid data and beam packaging run before type creation.
                        // Each type set is created only when its element kind is enabled in
                        // projectInfo. The angle and position corrections that follow also run
                        // before any element exists.
                        myProjecct.LevelMerge(MyDoc);
                        myProjecct.GetRigid(projectInfo);
                        myProjecct.PackageBeamData_Rev(projectInfo, myProjecct.BeamSection);
                        if (projectInfo.IfColumn) { myProjecct.CreateColumnTypes_Rev(MyDoc); }
                        if (projectInfo.IfWall) { myProjecct.CreateWallTypes_Rev(MyDoc); }
                        if (projectInfo.IfBeam) { myProjecct.CreateBeamTypes_Rev(MyDoc); }
                        if (projectInfo.IfPlate) { myProjecct.CreatePlateTypes_Rev(MyDoc); }
                        myProjecct.CorClomunAng();
                        myProjecct.AngCorrect(projectInfo.RevitModelPath, projectInfo.RevitProName, true);
                        myProjecct.CorWallandBeam(projectInfo);
                        /**************************************钢梁首末相连**/
                        if (projectInfo.IfBeam)
                        {
                            myProjecct.CorSteelBeamL(projectInfo, myProjecct.BeamSection);
                        }
                        
                        myProjecct.CorrectWallElePosi_Rev();

                        // DifferWall gets the document and the fixed value 40. The three wall,
                        // beam and plate joint corrections after it run only when plates or walls
                        // are being created.
                        myProjecct.DifferWall(MyDoc, 40);
                        if (projectInfo.IfPlate || projectInfo.IfWall)
                        {
                            myProjecct.CorWallandBeamJd(projectInfo);
                            myProjecct.CorBeamAndWallEle(projectInfo);
                            myProjecct.ModifyPlate(MyDoc, projectInfo);
                        }

                        // Collects this model's levels. A level qualifies when its
                        // "模型ID集_TORBELOR" value is non-null and IfInModel finds ModelId_Rev in
                        // it.
                        List<Level> LevelList_Rev = new List<Level>();
                        FilteredElementCollector collector_level = new FilteredElementCollector(MyDoc);
                        IList<Element> levels = collector_level.OfClass(typeof(Level)).ToElements();
                        foreach (Element element in levels)
                        {
                            if (element.GetParameters("模型ID集_TORBELOR").First().AsString() != null)
                            {
                                if (MyProjectInfo.CSimProject_Rev.IfInModel(element, new[] { myProjecct.ModelId_Rev }))
                                {
                                    LevelList_Rev.Add(element as Level);
                                }
                            }
                        }
                        // Ascending elevation puts the lowest level at index 0, so Floor_Rev[n]
                        // matches the n-th level from the bottom. With four matching levels,
                        // FloorNum_Rev is 3 and Floor_Rev has indices 0 to 3.
                        LevelList_Rev.Sort(delegate (Level a, Level b)
                        {
                            return a.Elevation.CompareTo(b.Elevation);
                        });
                        myProjecct.FloorNum_Rev = LevelList_Rev.Count() - 1;
                        myProjecct.Floor_Rev = new CSimFloor_Rev[myProjecct.FloorNum_Rev + 1];
                        // Each Floor_Rev slot records only its level id here. Its views_Rev list
                        // is filled during view creation.
                        for (int n = 0; n < LevelList_Rev.Count; n++)
                        {
                            myProjecct.Floor_Rev[n] = new MyProjectInfo.CSimFloor_Rev();
                            myProjecct.Floor_Rev[n].levelId_Rev = LevelList_Rev[n].Id;
                        }

                        /**************************************创建构件***************************************/
                        //获取当前打开的视图
                        IList<UIView> uiviews = MyuiDoc.GetOpenUIViews();
                        // Finds the UI view of the active view, so each creation transaction can
                        // zoom it to fit after committing.
                        UIView UIactiveview = null;
                        foreach (UIView uiview in uiviews)
                        {
                            if (uiview.ViewId == MyDoc.ActiveView.Id)
                            {
                                UIactiveview = uiview;
                                break;
                            }
                        }
                        // ChoosedFloor counts the chosen floors processed so far and drives the
                        // progress text and percentage. Unchosen floors are skipped before any
                        // transaction starts.
                        string bartext = null;
                        int ChoosedFloor = 0;
                        for (int j = 1; j <= myProjecct.FloorNum; j++)
                        {
                            if (!projectInfo.ModeFloorName[j - 1].IfChoose) continue;
                            ChoosedFloor++;
                            if (projectInfo.IfColumn)
                            {
                                //创建构件(柱)
                                using (Transaction tran = new Transaction(MyDoc, "创建柱"))
                                {
                                    // Each creation transaction installs MyFailuresPreProcessor to
                                    // handle failures raised at commit.
                                    // SetClearAfterRollback(true) clears the recorded failures if
                                    // the transaction rolls back. The same setup repeats for
                                    // walls, beams and plates.
                                    FailureHandlingOptions options = tran.GetFailureHandlingOptions();
                                    MyFailuresPreProcessor preproccessor = new MyFailuresPreProcessor();
                                    options.SetFailuresPreprocessor(preproccessor);
                                    options.SetClearAfterRollback(true);
                                    tran.SetFailureHandlingOptions(options);
                                    tran.Start();
                                    // Columns are numbered from 1 to ColumnNum. A column flagged
                                    // as not creatable, or whose creation throws, is logged at its
                                    // start point and the floor carries on. Dividing millimetre
                                    // coordinates by 304.8 gives Revit's internal feet, so Stx
                                    // 6096 becomes 20.
                                    for (int n = 1; n <= myProjecct.Floor[j].ColumnNum; n++)
                                    {
                                        if (myProjecct.Floor[j].Column[n].CanbeCreate == false)
                                        {
                                            ErrorOrWarningInfo errorInfo1 = new ErrorOrWarningInfo(j, j.ToString() + "层-柱", "未识别的柱类型",
                                                new XYZ(myProjecct.Floor[j].Column[n].Stx / 304.8, myProjecct.Floor[j].Column[n].Sty / 304.8, 0),
                                                MyDoc, 3.2808398950131235);
                                            myProjecct.ImportErrorInfo.Add(errorInfo1);
                                            continue;
                                        }
                                        try
                                        {
                                            myProjecct.CreateColumn_Rev(MyDoc, j, n);
                                        }
                                        catch
                                        {
                                            ErrorOrWarningInfo errorInfo1 = new ErrorOrWarningInfo(j, j.ToString() + "层-柱", "未识别的柱类型",
                                                                                                    new XYZ(myProjecct.Floor[j].Column[n].Stx / 304.8, myProjecct.Floor[j].Column[n].Sty / 304.8, 0),
                                                                                                    MyDoc, 3.2808398950131235);
                                            myProjecct.ImportErrorInfo.Add(errorInfo1);
                                        }
                                        bartext = "正在创建第" + ChoosedFloor.ToString() + "层柱 (" + n.ToString() + "/" + myProjecct.Floor[j].ColumnNum.ToString() + ")";
                                        // During the loop, progress stays at the chosen-floor
                                        // fraction: on the 2nd of 5 chosen floors it is 100*2/5 =
                                        // 40. Integer division can give 0, for example 100*1/200,
                                        // so Math.Max raises it to 1.
                                        myProjecct.MyWinPro.ProSet(Math.Max(100 * ChoosedFloor / projectInfo.BeChooseFloors.Count, 1), true, bartext);
                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                    bartext = "正在进行柱裁剪及重生成,请勿在视图中频繁点击鼠标(" + ChoosedFloor.ToString() + "/" + projectInfo.BeChooseFloors.Count.ToString() + ")......";
                                    myProjecct.MyWinPro.ProSet(100, true, bartext);
                                    System.Windows.Forms.Application.DoEvents();
                                    // Commit processes failures and regenerates all of this
                                    // floor's columns at once. The message set just before it
                                    // tells the user not to keep clicking in the view while this
                                    // runs.
                                    tran.Commit();
                                    UIactiveview.ZoomToFit();
                                }
                            }
                            if (projectInfo.IfWall)
                            {
                                //创建构件(墙)
                                using (Transaction tran = new Transaction(MyDoc, "创建墙"))
                                {
                                    FailureHandlingOptions options = tran.GetFailureHandlingOptions();
                                    MyFailuresPreProcessor preproccessor = new MyFailuresPreProcessor();
                                    options.SetFailuresPreprocessor(preproccessor);
                                    options.SetClearAfterRollback(true);
                                    tran.SetFailureHandlingOptions(options);
                                    tran.Start();
                                    // Walls are created in two groups. First, walls are ordered by
                                    // B from largest to smallest. Then walls that meet the current
                                    // wall at a node shared by three or more walls move into
                                    // Dist90WallList, and that group is created after all the
                                    // others.
                                    List<CMyExtendNum> WallNumSortByB = new List<CMyExtendNum>();
                                    List<CMyExtendNum> Dist90WallList = new List<CMyExtendNum>();
                                    for (int n = 1; n <= myProjecct.Floor[j].WallNum; n++)
                                    {
                                        WallNumSortByB.Add(new CMyExtendNum(n, myProjecct.Floor[j].Wall[n].B));
                                    }
                                    // The comparer puts larger values first.
                                    WallNumSortByB.Sort(delegate (CMyExtendNum a, CMyExtendNum b)
                                    {
                                        return b.Dist.CompareTo(a.Dist);
                                    });
                                    // For the current wall, both its start node and its end node
                                    // are checked. At a node with three or more walls, every other
                                    // wall still in WallNumSortByB moves into a per-node list,
                                    // scored by MathCal.GetAngDist_90 against the current wall.
                                    // Each wall number starts in the first list once and can only
                                    // be moved out once, so it ends up in exactly one of the two
                                    // lists.
                                    for (int n = 0; n < WallNumSortByB.Count; n++)
                                    {
                                        CMyLine line1 = myProjecct.Floor[j].Wall[WallNumSortByB[n].Num].GetLine();
                                        int ftJdnum = myProjecct.Floor[j].Wall[WallNumSortByB[n].Num].StJdNum;
                                        if (myProjecct.Node[ftJdnum].WallNum >= 3)
                                        {
                                            List<CMyExtendNum> ThisNodeWallNum = new List<CMyExtendNum>();
                                            for (int k = 0; k < myProjecct.Node[ftJdnum].WallNum; k++)
                                            {
                                                if (myProjecct.Node[ftJdnum].Wall[k] == WallNumSortByB[n].Num) continue;
                                                CMyLine line02 = myProjecct.Floor[j].Wall[myProjecct.Node[ftJdnum].Wall[k]].GetLine();
                                                double dist = MathCal.GetAngDist_90(line1, line02);
                                                foreach (CMyExtendNum temp in WallNumSortByB)
                                                {
                                                    if (temp.Num == myProjecct.Node[ftJdnum].Wall[k])
                                                    {
                                                        ThisNodeWallNum.Add(new CMyExtendNum(myProjecct.Node[ftJdnum].Wall[k], dist));
                                                        // Removing an entry that sits before n shifts the
                                                        // current wall one place left, so n is decremented
                                                        // to keep WallNumSortByB[n] on the current wall.
                                                        // With [A,B,C,D] and n = 2 (C), removing B puts C at
                                                        // index 1 and n becomes 1. The outer n++ then moves
                                                        // on to D. The end-node lookup below relies on this.
                                                        if (WallNumSortByB.IndexOf(temp) < n)
                                                        {
                                                            n--;
                                                        }
                                                        WallNumSortByB.Remove(temp);
                                                        break;
                                                    }
                                                }
                                            }
                                            // At one node, the moved walls are ordered by
                                            // ascending GetAngDist_90 value before being appended.
                                            // Groups then follow the order in which their nodes
                                            // were reached.
                                            ThisNodeWallNum.Sort(delegate (CMyExtendNum a, CMyExtendNum b)
                                            {
                                                return a.Dist.CompareTo(b.Dist);
                                            });
                                            Dist90WallList.AddRange(ThisNodeWallNum);
                                        }
                                        // The end node is handled like the start node. A wall
                                        // already moved out at the start node is no longer in the
                                        // list, so it cannot be moved twice.
                                        ftJdnum = myProjecct.Floor[j].Wall[WallNumSortByB[n].Num].EndJdNum;
                                        if (myProjecct.Node[ftJdnum].WallNum >= 3)
                                        {
                                            List<CMyExtendNum> ThisNodeWallNum = new List<CMyExtendNum>();
                                            for (int k = 0; k < myProjecct.Node[ftJdnum].WallNum; k++)
                                            {
                                                if (myProjecct.Node[ftJdnum].Wall[k] == WallNumSortByB[n].Num) continue;
                                                CMyLine line02 = myProjecct.Floor[j].Wall[myProjecct.Node[ftJdnum].Wall[k]].GetLine();
                                                double dist = MathCal.GetAngDist_90(line1, line02);
                                                foreach (CMyExtendNum temp in WallNumSortByB)
                                                {
                                                    if (temp.Num == myProjecct.Node[ftJdnum].Wall[k])
                                                    {
                                                        ThisNodeWallNum.Add(new CMyExtendNum(myProjecct.Node[ftJdnum].Wall[k], dist));
                                                        if (WallNumSortByB.IndexOf(temp) < n)
                                                        {
                                                            n--;
                                                        }
                                                        WallNumSortByB.Remove(temp);
                                                        break;
                                                    }
                                                }
                                            }
                                            ThisNodeWallNum.Sort(delegate (CMyExtendNum a, CMyExtendNum b)
                                            {
                                                return a.Dist.CompareTo(b.Dist);
                                            });
                                            Dist90WallList.AddRange(ThisNodeWallNum);
                                        }
                                    }

                                    int wallcount = 0;
                                    // The remaining walls are created in descending B order. A
                                    // failure is logged at the wall's midpoint, converted from
                                    // millimetres to feet, and the loop continues.
                                    for (int n = 0; n < WallNumSortByB.Count; n++)
                                    {
                                        try
                                        {
                                            myProjecct.CreateWall_Rev(MyDoc, j, WallNumSortByB[n].Num);
                                        }
                                        catch
                                        {
                                            double x = (myProjecct.Floor[j].Wall[WallNumSortByB[n].Num].Stx + myProjecct.Floor[j].Wall[WallNumSortByB[n].Num].Endx) / 2.0;
                                            double y = (myProjecct.Floor[j].Wall[WallNumSortByB[n].Num].Sty + myProjecct.Floor[j].Wall[WallNumSortByB[n].Num].Endy) / 2.0;
                                            ErrorOrWarningInfo errorInfo1 = new ErrorOrWarningInfo(j, j.ToString() + "层-墙", "未识别的墙类型",
                                                                                                    new XYZ(x / 304.8, y / 304.8, 0),
                                                                                                    MyDoc, 3.2808398950131235);
                                            myProjecct.ImportErrorInfo.Add(errorInfo1);
                                        }
                                        // The shown count is wallcount before its increment, so
                                        // the first wall reads 0 over WallNum.
                                        bartext = "正在创建第" + ChoosedFloor.ToString() + "层墙 (" + (wallcount).ToString() + "/" + myProjecct.Floor[j].WallNum.ToString() + ")";
                                        myProjecct.MyWinPro.ProSet(Math.Max(100 * ChoosedFloor / projectInfo.BeChooseFloors.Count, 1), true, bartext);
                                        System.Windows.Forms.Application.DoEvents();
                                        wallcount++;
                                    }
                                    // Junction walls follow in the order they were collected. This
                                    // pass shares wallcount with the first one, so the progress
                                    // count continues from where it stopped.
                                    for (int n = 0; n < Dist90WallList.Count; n++)
                                    {
                                        try
                                        {
                                            myProjecct.CreateWall_Rev(MyDoc, j, Dist90WallList[n].Num);
                                        }
                                        catch
                                        {
                                            double x = (myProjecct.Floor[j].Wall[Dist90WallList[n].Num].Stx + myProjecct.Floor[j].Wall[Dist90WallList[n].Num].Endx) / 2.0;
                                            double y = (myProjecct.Floor[j].Wall[Dist90WallList[n].Num].Sty + myProjecct.Floor[j].Wall[Dist90WallList[n].Num].Endy) / 2.0;
                                            ErrorOrWarningInfo errorInfo1 = new ErrorOrWarningInfo(j, j.ToString() + "层-墙", "未识别的墙类型",
                                                                                                    new XYZ(x / 304.8, y / 304.8, 0),
                                                                                                    MyDoc, 3.2808398950131235);
                                            myProjecct.ImportErrorInfo.Add(errorInfo1);
                                        }
                                        bartext = "正在创建第" + ChoosedFloor.ToString() + "层墙 (" + (wallcount).ToString() + "/" + myProjecct.Floor[j].WallNum.ToString() + ")";
                                        myProjecct.MyWinPro.ProSet(Math.Max(100 * ChoosedFloor / projectInfo.BeChooseFloors.Count, 1), true, bartext);
                                        System.Windows.Forms.Application.DoEvents();
                                        wallcount++;
                                    }
                                    bartext = "正在进行墙的裁剪及重生成,请勿在视图中频繁点击鼠标(" + ChoosedFloor.ToString() + "/" + projectInfo.BeChooseFloors.Count.ToString() + ")......";
                                    myProjecct.MyWinPro.ProSet(100, true, bartext);
                                    System.Windows.Forms.Application.DoEvents();
                                    tran.Commit();
                                    UIactiveview.ZoomToFit();

                                }
                            }
                            if (projectInfo.IfBeam)
                            {
                                using (Transaction tran = new Transaction(MyDoc, "创建梁"))
                                {



                                    FailureHandlingOptions options = tran.GetFailureHandlingOptions();
                                    MyFailuresPreProcessor preproccessor = new MyFailuresPreProcessor();
                                    options.SetFailuresPreprocessor(preproccessor);
                                    options.SetClearAfterRollback(true);
                                    tran.SetFailureHandlingOptions(options);
                                    tran.Start();
                                    // Beams are created span by span inside each beam component;
                                    // components start at 1 and spans at 0. Each span's ifTwoSide
                                    // flag is passed on. A failing span is logged at its midpoint
                                    // and the next span is tried.
                                    for (int n = 1; n <= myProjecct.Floor[j].BeamCompNum; n++)
                                    {
                                        for (int k = 0; k < myProjecct.Floor[j].BeamComp[n].BeamSpanList.Count; k++)
                                        {
                                            try
                                            {
                                                myProjecct.CreateBeam_Rev(MyDoc, j, n, k, myProjecct.Floor[j].BeamComp[n].BeamSpanList[k].ifTwoSide);
                                            }
                                            catch
                                            {
                                                double x = (myProjecct.Floor[j].BeamComp[n].BeamSpanList[k].Stx + myProjecct.Floor[j].BeamComp[n].BeamSpanList[k].Endx) / 2.0;
                                                double y = (myProjecct.Floor[j].BeamComp[n].BeamSpanList[k].Sty + myProjecct.Floor[j].BeamComp[n].BeamSpanList[k].Endy) / 2.0;
                                                ErrorOrWarningInfo errorInfo1 = new ErrorOrWarningInfo(j, j.ToString() + "层-梁", "未识别的梁类型",
                                                                                                        new XYZ(x / 304.8, y / 304.8, 0),
                                                                                                        MyDoc, 3.2808398950131235);
                                                myProjecct.ImportErrorInfo.Add(errorInfo1);
                                                continue;
                                            }

                                        }
                                        // Once a component's spans are attempted, its nodes with
                                        // SeatType 7, 8 or 10 and positive NumL and NumR have
                                        // their two adjacent spans linked to each other. Each link
                                        // stores the other span's UniqueId in a "起点连接_TORBELOR" or
                                        // "终点连接_TORBELOR" parameter.
                                        for (int i1 = 0; i1 < myProjecct.Floor[j].BeamComp[n].BeamNodeList.Count; i1++)
                                        {
                                            if (myProjecct.Floor[j].BeamComp[n].BeamNodeList[i1].SeatType == 7 || myProjecct.Floor[j].BeamComp[n].BeamNodeList[i1].SeatType == 8 || myProjecct.Floor[j].BeamComp[n].BeamNodeList[i1].SeatType == 10)
                                            {
                                                int numLeft = myProjecct.Floor[j].BeamComp[n].BeamNodeList[i1].NumL;
                                                int numRight = myProjecct.Floor[j].BeamComp[n].BeamNodeList[i1].NumR;
                                                if (numLeft > 0 && numRight > 0)
                                                {
                                                    // NumL and NumR index Floor[j].Beam. Each beam's
                                                    // beamSpanIndex gives the component and span holding
                                                    // its created element, which need not be component
                                                    // n.
                                                    BeamSpanIndex beamSpanIndexLeft = myProjecct.Floor[j].Beam[numLeft].beamSpanIndex;
                                                    BeamSpanIndex beamSpanIndexRight = myProjecct.Floor[j].Beam[numRight].beamSpanIndex;
                                                    // If the left span ends at this node, its
                                                    // end-connection parameter is set; otherwise its
                                                    // start-connection parameter is. A link is written
                                                    // only when both spans have an element, so a span
                                                    // that was not created leaves its neighbour unlinked
                                                    // at this node.
                                                    if (myProjecct.Floor[j].BeamComp[beamSpanIndexLeft.beamCompIndex].BeamSpanList[beamSpanIndexLeft.beamSpanIndex].EndJdNum == myProjecct.Floor[j].BeamComp[n].BeamNodeList[i1].NodeNum)
                                                    {
                                                        if (myProjecct.Floor[j].BeamComp[beamSpanIndexLeft.beamCompIndex].BeamSpanList[beamSpanIndexLeft.beamSpanIndex].BeamSpanElement != null && myProjecct.Floor[j].BeamComp[beamSpanIndexRight.beamCompIndex].BeamSpanList[beamSpanIndexRight.beamSpanIndex].BeamSpanElement != null)
                                                        {
                                                            myProjecct.Floor[j].BeamComp[beamSpanIndexLeft.beamCompIndex].BeamSpanList[beamSpanIndexLeft.beamSpanIndex].BeamSpanElement.GetParameters("终点连接_TORBELOR").First().Set(myProjecct.Floor[j].BeamComp[beamSpanIndexRight.beamCompIndex].BeamSpanList[beamSpanIndexRight.beamSpanIndex].BeamSpanElement.UniqueId);
                                                        }

                                                    }
                                                    else
                                                    {
                                                        if (myProjecct.Floor[j].BeamComp[beamSpanIndexLeft.beamCompIndex].BeamSpanList[beamSpanIndexLeft.beamSpanIndex].BeamSpanElement != null && myProjecct.Floor[j].BeamComp[beamSpanIndexRight.beamCompIndex].BeamSpanList[beamSpanIndexRight.beamSpanIndex].BeamSpanElement != null)
                                                        {
                                                            myProjecct.Floor[j].BeamComp[beamSpanIndexLeft.beamCompIndex].BeamSpanList[beamSpanIndexLeft.beamSpanIndex].BeamSpanElement.GetParameters("起点连接_TORBELOR").First().Set(myProjecct.Floor[j].BeamComp[beamSpanIndexRight.beamCompIndex].BeamSpanList[beamSpanIndexRight.beamSpanIndex].BeamSpanElement.UniqueId);
                                                        }

                                                    }

                                                    // The right span mirrors the left one. If it starts
                                                    // at this node, its start-connection parameter
                                                    // points back at the left span; otherwise its
                                                    // end-connection parameter does.
                                                    if (myProjecct.Floor[j].BeamComp[beamSpanIndexRight.beamCompIndex].BeamSpanList[beamSpanIndexRight.beamSpanIndex].StJdNum == myProjecct.Floor[j].BeamComp[n].BeamNodeList[i1].NodeNum)
                                                    {
                                                        if (myProjecct.Floor[j].BeamComp[beamSpanIndexRight.beamCompIndex].BeamSpanList[beamSpanIndexRight.beamSpanIndex].BeamSpanElement != null && myProjecct.Floor[j].BeamComp[beamSpanIndexLeft.beamCompIndex].BeamSpanList[beamSpanIndexLeft.beamSpanIndex].BeamSpanElement != null)
                                                        {
                                                            myProjecct.Floor[j].BeamComp[beamSpanIndexRight.beamCompIndex].BeamSpanList[beamSpanIndexRight.beamSpanIndex].BeamSpanElement.GetParameters("起点连接_TORBELOR").First().Set(myProjecct.Floor[j].BeamComp[beamSpanIndexLeft.beamCompIndex].BeamSpanList[beamSpanIndexLeft.beamSpanIndex].BeamSpanElement.UniqueId);
                                                        }

                                                    }
                                                    else
                                                    {
                                                        if (myProjecct.Floor[j].BeamComp[beamSpanIndexRight.beamCompIndex].BeamSpanList[beamSpanIndexRight.beamSpanIndex].BeamSpanElement != null && myProjecct.Floor[j].BeamComp[beamSpanIndexLeft.beamCompIndex].BeamSpanList[beamSpanIndexLeft.beamSpanIndex].BeamSpanElement != null)
                                                        {
                                                            myProjecct.Floor[j].BeamComp[beamSpanIndexRight.beamCompIndex].BeamSpanList[beamSpanIndexRight.beamSpanIndex].BeamSpanElement.GetParameters("终点连接_TORBELOR").First().Set(myProjecct.Floor[j].BeamComp[beamSpanIndexLeft.beamCompIndex].BeamSpanList[beamSpanIndexLeft.beamSpanIndex].BeamSpanElement.UniqueId);
                                                        }

                                                    }
                                                }
                                            }

                                        }
                                        // Beam progress counts components, not spans, against
                                        // BeamCompNum.
                                        bartext = "正在创建第" + ChoosedFloor.ToString() + "层梁 " + (n).ToString() + "/" + myProjecct.Floor[j].BeamCompNum.ToString() + ")";
                                        myProjecct.MyWinPro.ProSet(Math.Max(100 * ChoosedFloor / projectInfo.BeChooseFloors.Count, 1), true, bartext);
                                        System.Windows.Forms.Application.DoEvents();
                                    }
                                    // A second pass creates each Beam entry whose BeamType is 0
                                    // through the other CreateBeam_Rev overload and skips all
                                    // other types. A failure here is dropped without an error
                                    // entry.
                                    for (int n = 1; n <= myProjecct.Floor[j].BeamNum; n++)
                                    {
                                        if (myProjecct.Floor[j].Beam[n].BeamType != 0) continue;
                                        {
                                            try
                                            {
                                                myProjecct.CreateBeam_Rev(MyDoc, j, n);
                                            }
                                            catch
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                    bartext = "正在进行梁的裁剪及重生成,请勿在视图中频繁点击鼠标(" + ChoosedFloor.ToString() + "/" + projectInfo.BeChooseFloors.Count.ToString() + ")......";
                                    myProjecct.MyWinPro.ProSet(100, true, bartext);
                                    System.Windows.Forms.Application.DoEvents();
                                    tran.Commit();
                                    UIactiveview.ZoomToFit();
                                }
                            }
                            if (projectInfo.IfPlate)
                            {
                                //创建构件(板)
                                using (Transaction tran = new Transaction(MyDoc, "创建板"))
                                {
                                    FailureHandlingOptions options = tran.GetFailureHandlingOptions();
                                    MyFailuresPreProcessor preproccessor = new MyFailuresPreProcessor();
                                    options.SetFailuresPreprocessor(preproccessor);
                                    options.SetClearAfterRollback(true);
                                    tran.SetFailureHandlingOptions(options);
                                    tran.Start();
                                    // Plates are counted from 0 to PlateNum - 1. Columns, walls
                                    // and beam components start at 1.
                                    for (int n = 0; n < myProjecct.Floor[j].PlateNum; n++)
                                    {
                                        try
                                        {
                                            myProjecct.CreatePlate_Rev(MyDoc, j, n);
                                            // CreatePlate_Rev can return normally yet leave
                                            // CanbeCreate false. That case and a thrown exception
                                            // both log an error at the centre from GetCenterP1. If
                                            // logging also throws inside the catch, the plate is
                                            // skipped silently.
                                            if (myProjecct.Floor[j].Plate[n].CanbeCreate == false)
                                            {
                                                myProjecct.Floor[j].Plate[n].GetCenterP1();
                                                ErrorOrWarningInfo errorInfo1 = new ErrorOrWarningInfo(j, j.ToString() + "层-板", "未识别的板类型",
                                                                                                        new XYZ(myProjecct.Floor[j].Plate[n].CenterP.x, myProjecct.Floor[j].Plate[n].CenterP.y, 0),
                                                                                                        MyDoc, 3.2808398950131235);
                                                myProjecct.ImportErrorInfo.Add(errorInfo1);
                                            }
                                        }
                                        catch
                                        {
                                            try
                                            {
                                                myProjecct.Floor[j].Plate[n].GetCenterP1();
                                                ErrorOrWarningInfo errorInfo1 = new ErrorOrWarningInfo(j, j.ToString() + "层-板", "未识别的板类型",
                                                                                                        new XYZ(myProjecct.Floor[j].Plate[n].CenterP.x, myProjecct.Floor[j].Plate[n].CenterP.y, 0),
                                                                                                        MyDoc, 3.2808398950131235);
                                                myProjecct.ImportErrorInfo.Add(errorInfo1);
                                            }
                                            catch { }
                                        }

                                        bartext = "正在创建第" + ChoosedFloor.ToString() + "层板 (" + (n + 1).ToString() + "/" + myProjecct.Floor[j].PlateNum.ToString() + ")";
                                        myProjecct.MyWinPro.ProSet(Math.Max(100 * ChoosedFloor / projectInfo.BeChooseFloors.Count, 1), true, bartext);
                                        System.Windows.Forms.Application.DoEvents();

                                    }
                                    bartext = "正在进行板的裁剪及重生成,请勿在视图中频繁点击鼠标(" + ChoosedFloor.ToString() + "/" + projectInfo.BeChooseFloors.Count.ToString() + ")......";
                                    myProjecct.MyWinPro.ProSet(100, true, bartext);
                                    System.Windows.Forms.Application.DoEvents();
                                    tran.Commit();
                                    UIactiveview.ZoomToFit();
                                }
                            }
                        }
                        /*******************加入梁关联板参数********************/
                        if (projectInfo.IfPlate && projectInfo.IfBeam)
                        {
                            // Beam-to-plate links are handled only after every chosen floor has
                            // both beams and plates. GetBeamSpanLinkPlate runs first, then each
                            // span's LinkPlateUid is written in one transaction.
                            myProjecct.GetBeamSpanLinkPlate(projectInfo);
                            using (Transaction tran = new Transaction(MyDoc, "写入梁段关联楼板数据"))
                            {
                                tran.Start();
                                for (int i1 = 1; i1 <= myProjecct.FloorNum; i1++)
                                {
                                    if (projectInfo.ModeFloorName[i1 - 1].IfChoose)
                                    {
                                        for (int j1 = 1; j1 <= myProjecct.Floor[i1].BeamCompNum; j1++)
                                        {
                                            for (int m1 = 0; m1 < myProjecct.Floor[i1].BeamComp[j1].BeamSpanList.Count; m1++)
                                            {
                                                try
                                                {
                                                    // A failure on one span, such as a span with no
                                                    // created element, is swallowed so the remaining
                                                    // spans are still written.
                                                    myProjecct.Floor[i1].BeamComp[j1].BeamSpanList[m1].BeamSpanElement.GetParameters("关联楼板_TORBELOR").First().Set(myProjecct.Floor[i1].BeamComp[j1].BeamSpanList[m1].LinkPlateUid);
                                                }
                                                catch { }
                                            }
                                        }
                                    }

                                }
                                tran.Commit();
                            }
                        }
                        /*******************加入墙关联板参数********************/
                        if (projectInfo.IfPlate && projectInfo.IfWall)
                        {
                            // Wall-to-plate links follow the same pattern: GetWallLinkPlate runs
                            // first, then every chosen floor is written in one transaction.
                            myProjecct.GetWallLinkPlate(projectInfo);
                            using (Transaction tran = new Transaction(MyDoc, "写入墙关联楼板数据"))
                            {
                                tran.Start();
                                for (int i1 = 1; i1 <= myProjecct.FloorNum; i1++)
                                {
                                    if (projectInfo.ModeFloorName[i1 - 1].IfChoose)
                                    {
                                        for (int j1 = 1; j1 <= myProjecct.Floor[i1].WallNum; j1++)
                                        {
                                            // WallType 0 and 3 write to the single WallElement.
                                            // WallType 4 writes the parent wall's LinkPlateUid
                                            // onto every element in SimpWalls. Other wall types
                                            // get no link.
                                            if (myProjecct.Floor[i1].Wall[j1].WallType == 0 || myProjecct.Floor[i1].Wall[j1].WallType == 3)
                                            {
                                                try
                                                {
                                                    myProjecct.Floor[i1].Wall[j1].WallElement.GetParameters("关联楼板_TORBELOR").First().Set(myProjecct.Floor[i1].Wall[j1].LinkPlateUid);
                                                }
                                                catch { }
                                            }
                                            else if (myProjecct.Floor[i1].Wall[j1].WallType == 4)
                                            {
                                                for (int m1 = 0; m1 < myProjecct.Floor[i1].Wall[j1].SimpWalls.Count; m1++)
                                                {
                                                    try
                                                    {
                                                        myProjecct.Floor[i1].Wall[j1].SimpWalls[m1].WallElement.GetParameters("关联楼板_TORBELOR").First().Set(myProjecct.Floor[i1].Wall[j1].LinkPlateUid);
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                    }

                                }
                                tran.Commit();
                            }
                        }
                        myProjecct.Exchange_Rev(MyDoc, projectInfo);




                        /**************************************生成视图***************************************/
                        using (Transaction tran = new Transaction(MyDoc, "创建视图"))
                        {
                            // All plan views are built in one transaction after every element
                            // exists. An exception inside is shown in a message box, and the
                            // transaction still commits whatever was made before it.
                            tran.Start();
                            FilteredElementCollector collector2 = new FilteredElementCollector(MyDoc);
                            var viewTypeFilter = new ElementClassFilter(typeof(ViewFamilyType));
                            collector2.WherePasses(viewTypeFilter);
                            ViewFamilyType viewType = null;
                            // The first FloorPlan view family type found is used for every new
                            // plan.
                            foreach (ViewFamilyType vpt in collector2)
                            {
                                if (vpt.ViewFamily == ViewFamily.FloorPlan)
                                {
                                    viewType = vpt;
                                    break;
                                }
                            }
                            FilteredElementCollector collector3 = new FilteredElementCollector(MyDoc);
                            List<Element> levelList = new List<Element>();
                            ElementId ViewPlan_S = null;
                            ElementId ViewPlan_B = null;
                            
                            // Plans named "模板平面" and "墙柱提资平面" supply the ids later written to each
                            // new view's "视图样板" parameter. The scan stops once both are found, and
                            // an id stays null if its name is not present.
                            IList<Element> allPlans = collector3.OfClass(typeof(Autodesk.Revit.DB.ViewPlan)).ToElements();
                            foreach (Element plan in allPlans)
                            {
                                if (plan.Name == "模板平面")
                                {
                                    ViewPlan_S = plan.Id;
                                }
                                if (plan.Name == "墙柱提资平面")
                                {
                                    ViewPlan_B = plan.Id;
                                }
                                if (ViewPlan_S!=null&& ViewPlan_B!=null) { break; }
                            }
                            FilteredElementCollector collector4 = new FilteredElementCollector(MyDoc);
                            // viewPlans is read once before any view is created here, so plans
                            // added in this transaction are not seen by the existence checks
                            // below.
                            IList<Element> viewPlans = collector4.OfClass(typeof(Autodesk.Revit.DB.ViewPlan)).ToElements();
                            
                            try
                            {
                                int chosenFloorNo = 1;
                                // The loop runs over levels 1 to FloorNum_Rev but reads Floor[j]
                                // and ModeFloorName[j - 1], so model floor j pairs with the j-th
                                // level above the lowest one.
                                for (int j = 1; j <= myProjecct.FloorNum_Rev; j++)
                                {
                                    if (projectInfo.ModeFloorName[j - 1].IfChoose)
                                    {
                                        myProjecct.MyWinPro.ProSet(Math.Max(100 * chosenFloorNo / projectInfo.BeChooseFloors.Count, 1), true, "正在创建各层视图(" + chosenFloorNo.ToString() + "/" + projectInfo.BeChooseFloors.Count.ToString() + ")......");
                                        System.Windows.Forms.Application.DoEvents();
                                        chosenFloorNo++;
                                        int ExistSPlan_Enter = 0;
                                        int ExistBPlan_Enter = 0;
                                        // An existing plan counts when its "子规程" value equals the
                                        // name of SeedRegulationList[4] or [2] and its GenLevel is
                                        // this floor's level. A [4] match is kept in views_Rev,
                                        // while a [2] match only prevents a new plan. The scan
                                        // stops once both are found.
                                        foreach (ViewPlan vpnew in viewPlans)
                                        {
                                            if (vpnew.GetParameters("子规程").First().AsString() == projectInfo_PAD.SeedRegulationList[4].GetName())
                                            {
                                                if (vpnew.GenLevel.Id == myProjecct.Floor_Rev[j].levelId_Rev)
                                                {
                                                    ExistSPlan_Enter = 1;
                                                    myProjecct.Floor_Rev[j].views_Rev.Add(vpnew);
                                                }
                                            }
                                            if (vpnew.GetParameters("子规程").First().AsString() == projectInfo_PAD.SeedRegulationList[2].GetName())
                                            {
                                                if (vpnew.GenLevel.Id == myProjecct.Floor_Rev[j].levelId_Rev)
                                                {
                                                    ExistBPlan_Enter = 1;
                                                }
                                            }
                                            if (ExistSPlan_Enter == 1 && ExistBPlan_Enter == 1)
                                            {
                                                break;
                                            }
                                        }
                                        // When no [4] plan exists, one is created. views_Rev is
                                        // empty for this floor at that point, so the new plan is
                                        // views_Rev[0]. Its name is the optional SeedRegulation_F
                                        // prefix plus the floor level in metres to three decimals,
                                        // so FloorLev 3600 gives "3.600" after the prefix.
                                        if (ExistSPlan_Enter == 0)
                                        {
                                            myProjecct.Floor_Rev[j].views_Rev.Add(ViewPlan.Create(MyDoc, viewType.Id, myProjecct.Floor_Rev[j].levelId_Rev));
                                            if (projectInfo_PAD.SeedRegulationList[4].SeedRegulation_F != null)
                                            {
                                                myProjecct.Floor_Rev[j].views_Rev[0].Name = projectInfo_PAD.SeedRegulationList[4].SeedRegulation_F + (myProjecct.Floor[j].FloorLev / 1000.0).ToString("f3");
                                            }
                                            else
                                            {
                                                myProjecct.Floor_Rev[j].views_Rev[0].Name = (myProjecct.Floor[j].FloorLev / 1000.0).ToString("f3");
                                            }
                                            myProjecct.Floor_Rev[j].views_Rev[0].GetParameters("子规程").First().Set(projectInfo_PAD.SeedRegulationList[4].GetName());
                                            myProjecct.Floor_Rev[j].views_Rev[0].GetParameters("视图样板").First().Set(ViewPlan_S);
                                        }
                                        // The [2] plan is created the same way but is not kept in
                                        // views_Rev, and it gets the other template id.
                                        if (ExistBPlan_Enter == 0)
                                        {
                                            View newView = ViewPlan.Create(MyDoc, viewType.Id, myProjecct.Floor_Rev[j].levelId_Rev);
                                            if (projectInfo_PAD.SeedRegulationList[2].SeedRegulation_F != null)
                                            {
                                                newView.Name = projectInfo_PAD.SeedRegulationList[2].SeedRegulation_F + (myProjecct.Floor[j].FloorLev / 1000.0).ToString("f3");
                                            }
                                            else
                                            {
                                                newView.Name = (myProjecct.Floor[j].FloorLev / 1000.0).ToString("f3");
                                            }
                                            newView.GetParameters("子规程").First().Set(projectInfo_PAD.SeedRegulationList[2].GetName());
                                            newView.GetParameters("视图样板").First().Set(ViewPlan_B);
                                        }
                                        // View range offsets are worked out in millimetres
                                        // relative to the floor level. Top is 600 above the
                                        // floor's highest point and cut is 300 below top. Bottom
                                        // and view depth are 1200 below the lowest point, and
                                        // underlay is 600 below that. With FloorLev 3000, MaxZ
                                        // 3000 and MinZ 2200 this gives top 600, cut 300, bottom
                                        // -2000 and underlay -2600, each divided by 304.8 for
                                        // feet. Only views_Rev[0] gets this range.
                                        double vfar = myProjecct.Floor[j].MaxZ - myProjecct.Floor[j].FloorLev + 600;
                                        double vnear = myProjecct.Floor[j].MinZ - myProjecct.Floor[j].FloorLev - 1200;
                                        ViewPlan viewpLan = myProjecct.Floor_Rev[j].views_Rev[0] as ViewPlan;
                                        PlanViewRange viewrange = viewpLan.GetViewRange();
                                        viewrange.SetOffset(PlanViewPlane.TopClipPlane, vfar / 304.8);
                                        viewrange.SetOffset(PlanViewPlane.CutPlane, (vfar - 300) / 304.8);
                                        viewrange.SetOffset(PlanViewPlane.BottomClipPlane, (vnear) / 304.8);
                                        viewrange.SetOffset(PlanViewPlane.ViewDepthPlane, (vnear) / 304.8);
                                        viewrange.SetOffset(PlanViewPlane.UnderlayBottom, (vnear - 600) / 304.8);
                                        viewpLan.SetViewRange(viewrange);
                                    }
                                }
                                
                                // When the first model floor is chosen, the lowest level
                                // Floor_Rev[0] is also checked for a [4] plan. A new one is named
                                // from Floor[0].FloorLev, and its view range is left unchanged.
                                if (projectInfo.ModeFloorName[0].IfChoose)
                                {
                                    int ExistTopS = 0;
                                    foreach (ViewPlan vpnew in viewPlans)
                                    {
                                        if (vpnew.GetParameters("子规程").First().AsString() == projectInfo_PAD.SeedRegulationList[4].GetName())
                                        {
                                            if (vpnew.GenLevel.Id == myProjecct.Floor_Rev[0].levelId_Rev)
                                            {
                                                ExistTopS = 1;
                                                break;
                                            }
                                        }          
                                    }
                                    //对于第一层,多创建一个模板图
                                    if (ExistTopS == 0)
                                    {
                                        myProjecct.Floor_Rev[0].views_Rev.Add(ViewPlan.Create(MyDoc, viewType.Id, myProjecct.Floor_Rev[0].levelId_Rev));
                                        if (projectInfo_PAD.SeedRegulationList[4].SeedRegulation_F != null)
                                        {
                                            myProjecct.Floor_Rev[0].views_Rev[0].Name = projectInfo_PAD.SeedRegulationList[4].SeedRegulation_F + (myProjecct.Floor[0].FloorLev / 1000.0).ToString("f3");
                                        }
                                        else
                                        {
                                            myProjecct.Floor_Rev[0].views_Rev[0].Name = (myProjecct.Floor[0].FloorLev / 1000.0).ToString("f3");
                                        }
                                        myProjecct.Floor_Rev[0].views_Rev[0].GetParameters("子规程").First().Set(projectInfo_PAD.SeedRegulationList[4].GetName());
                                        myProjecct.Floor_Rev[0].views_Rev[0].GetParameters("视图样板").First().Set(ViewPlan_S);
                                    }                            
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Windows.Forms.MessageBox.Show("创建视图时发生异常：" + ex.Message);
                            }
                            tran.Commit();
                        }
                        /**************************************************结束**************************************************/
                        if (projectInfo.IfColumn && projectInfo.IfWall && projectInfo.IfBeam && projectInfo.IfPlate)
                        {
                            // EnclosePlate runs only when all four element kinds were enabled for
                            // this run. The wall hole signs need only walls.
                            myProjecct.EnclosePlate(MyDoc, projectInfo, projectInfo.ModelRelate[i]);
                        }
                        if (projectInfo.IfWall) { myProjecct.DrawWallHoleSign(MyDoc, projectInfo); }

                        // Activates the [4] plan of the first chosen floor and zooms it, then
                        // forces j past FloorNum_Rev so no later floor is visited. If no floor in
                        // range is chosen, the view activated at the start stays active.
                        for (int j = 1; j <= myProjecct.FloorNum_Rev; j++)
                        {
                            if (projectInfo.ModeFloorName[j - 1].IfChoose)
                            {
                                MyuiDoc.ActiveView = myProjecct.Floor_Rev[j].views_Rev[0];
                                UIactiveview = MyuiDoc.GetOpenUIViews().First(v => v.ViewId == MyuiDoc.ActiveView.Id);
                                UIactiveview.ZoomToFit();//缩放到合适大小

                                UIactiveview.ZoomToFit();//缩放到合适大小

                                System.Windows.Forms.Application.DoEvents();//等待视图切换完成
                                // Sends the middle-button double click using the Revit window
                                // rectangle taken at the start.
                                MyFunction.MouseFlag.MouseMidDoubleClick(win, 0);
                                j = myProjecct.FloorNum_Rev + 2;
                            }
                        }

                        // The progress window closes before the error list opens. A failure while
                        // showing the list is reported in a message box, and the command still
                        // finishes.
                        myProjecct.MyWinPro.Close();
                        
                        try
                        {
                            myProjecct.ShowImportErrorInfo(MyDoc, "模型创建待解决问题列表", win,"平面模块标记");
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show("显示模型创建待解决问题列表时发生异常：" + ex.Message);
                        }

                        // Pushing i beyond Count ends the relation loop after this first active
                        // model.
                        i = projectInfo.ModelRelate.Count + 2;//跳出

                    }

                }

            }
            // With no saved path, the user can choose Save As. PostCommand only queues the
            // command, so it runs after this one returns.
            if (ifhaveModelDataPath == 0)
            {
                TaskDialog taskDialog = new TaskDialog("消息提醒");
                taskDialog.MainContent = "当前模型未设置保存路径，请先设置！";
                taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【保存当前项目】");
                taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【退出且不保存】");
                TaskDialogResult tResult = taskDialog.Show();
                if (TaskDialogResult.CommandLink1 == tResult)
                {
                    var revitCmdId = RevitCommandId.LookupPostableCommandId(PostableCommand.SaveAs);


                    MyuiApp.PostCommand(revitCmdId);
                }

            }
            else if (ifhaveModelDataPath == 1)
            {
                // With a path but no active relation, the first link runs the ModelRelate command
                // directly with this command's arguments, and its result is not used.
                TaskDialog taskDialog = new TaskDialog("消息提醒");
                taskDialog.MainContent = "当前未关联计算模型，请先进行计算模型关联设置：";
                taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【关联设置】");
                taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【取消并退出】");
                TaskDialogResult tResult = taskDialog.Show();
                if (TaskDialogResult.CommandLink1 == tResult)
                {
                    ModelRelate modelRelate = new ModelRelate();
                    modelRelate.Execute(commandData, ref message, elements);
                }
            }
            // Reached after the prompts or after a completed import; the result is Cancelled in
            // both cases.
            return Result.Cancelled;
        }
    }
}
