/*
 * Revit command that updates the Revit model from a related calculation model and lists where the
 * two differ. When ifPart is true, the user first drags an enclosing box, whose corners converted
 * to millimetres become the rectangle passed to MemberMerge1. For the first active relation the
 * command checks the model has been exported and runs DATAInterface.Main. EasyBIM models are then
 * handed to EbToRvt.Renew; other types run a fixed CSimProject_Rev sequence: loading, merging,
 * type creation, position correction, slab links, MemberMerge1, and writing linked slab ids into
 * element parameters. PartRenew and diffTag reuse this class by setting ifPart or CreatOrTag
 * before calling Execute.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
using MyClass;
using MyDataInterface;
using MyWindows;
using MyFunction;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using Application = System.Windows.Forms.Application;
using WF = System.Windows.Forms;
using System.Windows.Interop;
using System.Windows;
using MyProjectInfo;

namespace PlaneDe_Rev
{
    // 模型更新
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class ModelRenew : IExternalCommand
    {
        //成文标记
        public bool CreatOrTag = true;
        //是否局部更新
        public bool ifPart = false;
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            CMyRectangle myrectangle = null;
            // In partial mode the box is picked before any data work; cancelling or any other
            // failure while picking returns Succeeded with nothing changed.
            if (ifPart)
            {
                try
                {
                    Selection curSel = uiapp.ActiveUIDocument.Selection;
                    PickedBox box = curSel.PickBox(Autodesk.Revit.UI.Selection.PickBoxStyle.Enclosing, "请选择需要局部更新的区域：");

                    var min = box.Min;
                    var max = box.Max;
                    myrectangle = new CMyRectangle();
                    // Box coordinates come in feet and are multiplied by 304.8 to get millimetres,
                    // so X = 10 ft becomes 3048 mm. Z is set to 0, so only the plan extent counts.
                    myrectangle.bottomPt_L = new CMyPoint(min.X * 304.8, min.Y * 304.8, 0);
                    myrectangle.bottomPt_R = new CMyPoint(max.X * 304.8, min.Y * 304.8, 0);
                    myrectangle.topPt_L = new CMyPoint(min.X * 304.8, max.Y * 304.8, 0);
                    myrectangle.topPt_R = new CMyPoint(max.X * 304.8, max.Y * 304.8, 0);

                }
                catch
                {
                    return Result.Succeeded;
                }
            }
            int HavePro = 0;
            PLANE001001 bas = new PLANE001001();
            PLANE002001 regulSet = new PLANE002001();
            // regulSet loads its guide data whatever GetRevitModelPath returns; it is used only on
            // the EasyBIM path below.
            regulSet.GetRevitModelPath(doc, commandData, false);
            regulSet.LoadData();//加载引导数据

            if (bas.GetRevitModelPath(doc, commandData, false))
            {
                HavePro = 1;
                bas.LoadModelRelateData();
                for (int q = 0; q < bas.ModelRelate.Count; q++)
                {
                    // Relations whose IfActiv is false are skipped; if none is active, HavePro
                    // stays 1.
                    if (bas.ModelRelate[q].IfActiv)
                    {
                        // If the model is reported as not exported, the user may run ModelUpdate.
                        // Either choice ends this command without updating.
                        if (!EBimToRevit.Function2.ifmodelexist(doc))
                        {
                            TaskDialog mDialog = new TaskDialog("消息提醒");
                            mDialog.MainContent = "检测到模型未导出，请选择需要进行的操作：";
                            mDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【模型导出】");
                            mDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【取消并退出】");
                            TaskDialogResult tResult = mDialog.Show();
                            if (tResult == TaskDialogResult.CommandLink1)
                            {
                                ModelUpdate upmodel = new ModelUpdate();
                                upmodel.Execute(commandData, ref message, elements);
                                return Result.Succeeded;
                            }
                            else { return Result.Succeeded; }
                        }
                        HavePro = 2;

                        CSimProject_Rev proR = new CSimProject_Rev(commandData);
                        CSimProject_Rev proR2 = new CSimProject_Rev(commandData);
                        Rectangle MyRectangle1 = MyFunction.Function.GetWindowRectangle(commandData);

                        proR.MyWinPro = new TheWindows(MyRectangle1);//生成进度条
                        IntPtr mHwnd = Process.GetCurrentProcess().MainWindowHandle;
                        WindowWrapper mWpfHwnd = new WindowWrapper(mHwnd);//将windows窗体指针传递给base程序集，是想出来的黑科技
                        // The progress window is owned by the Revit main window through the
                        // wrapped process handle.
                        proR.MyWinPro.Show(mWpfHwnd);

                        //创建共享参数
                        MyFunction.Function.CreatShareParameters(commandData, doc);
                        proR.MyWinPro.ProSet(100, true, "正在整理模型数据......");
                        int Umess = 0;
                        // Same .pro path layout as the floor table command:
                        // RevitModelPath\RevitProName[ProData]\ID<ModelId>.pro.
                        Umess = DATAInterface.Main(bas.ModelRelate[q], bas.RevitModelPath + "\\" + bas.RevitProName + "[ProData]\\ID" + bas.ModelRelate[q].ModelId.ToString() + ".pro", proR.SoftPath);
                        // Umess of zero or less ends silently, 404 reports a network problem, and
                        // above 10000 reports an invalid or expired licence; other values
                        // continue. Each of these cases closes the progress window and ends the
                        // command.
                        if (Umess <= 0)
                        {
                            proR.MyWinPro.Close();
                            return Result.Succeeded;
                        }
                        if (Umess == 404)
                        {
                            proR.MyWinPro.Close();
                            System.Windows.Forms.MessageBox.Show("网络连接异常，请检查网络连接后重试！");
                            return Result.Succeeded;
                        }
                        if (Umess > 10000)
                        {
                            proR.MyWinPro.Close();
                            MyProjectInfo.Info_Wpf info_ = new MyProjectInfo.Info_Wpf("请获取新的授权！", "授权文件无效或已过期！");
                            info_.ShowDialog();
                            return Result.Succeeded;
                        }
                        // EasyBIM models are handled entirely by Renew, which receives the
                        // progress window, model path, bas and guide data, and none of the steps
                        // below run. For PKPM models an error text file under SoftPath is cleared
                        // first, then they follow the general path.
                        if (bas.ModelRelate[q].ModelType == "EasyBIM")
                        {
                            EBimToRevit.EbToRvt eBimToRevit = new EBimToRevit.EbToRvt();
                            eBimToRevit.Renew(commandData, doc, proR.MyWinPro, bas.ModelRelate[q].ModelPath, bas, regulSet, uidoc);
                            proR.MyWinPro.Close();
                            return Result.Succeeded;
                        }
                        else if (bas.ModelRelate[q].ModelType == "PKPM")
                        {
                            MyFunction.Function.ClearPKPMErrorTxt(proR.SoftPath);
                        }

                        proR.DataLoading_Rev(bas.RevitModelPath + "\\" + bas.RevitProName + "[ProData]\\ID" + bas.ModelRelate[q].ModelId.ToString() + ".pro", bas, bas.ModelRelate[q], bas.ModelRelate[q].ModelType);
                        // ModelId_Rev is set only after DataLoading_Rev has run.
                        proR.ModelId_Rev = bas.ModelRelate[q].ModelId;
                        proR.WallEleMerge_Rev();//合并墙构件
                        proR.GetFloorInfo_Rev(doc);//获取楼板信息
                        // Floors are numbered from 1 while ModeFloorName is indexed from 0, so
                        // floor i reads entry i - 1. With FloorNum 3 and only the second entry
                        // chosen, BeChooseFloors gains 2.
                        for (int i = 1; i <= proR.FloorNum; i++)
                        {
                            if (bas.ModeFloorName[i - 1].IfChoose)
                            {
                                bas.BeChooseFloors.Add(i);
                            }
                        }
                        proR.LevelMerge(doc);//层合并                             
                        proR.GetRigid(bas);//判断是否有刚性板
                        //梁段网格化
                        proR.PackageBeamData_Rev(bas, proR.BeamSection);
                        //创建构建类型
                        if (bas.IfColumn)
                        {
                            // Column, wall, beam and slab types are each created only when the
                            // matching bas flag is set, and all of this happens before any
                            // position is corrected.
                            proR.CreateColumnTypes_Rev(doc);
                        }
                        if (bas.IfWall)
                        {
                            proR.CreateWallTypes_Rev(doc);
                        }
                        if (bas.IfBeam)
                        {
                            proR.CreateBeamTypes_Rev(doc);
                        }
                        if (bas.IfPlate)
                        {
                            proR.CreatePlateTypes_Rev(doc);
                        }
                        // These corrections run after the types exist and before MemberMerge1
                        // receives the data.
                        proR.CorClomunAng();//校正柱的中心线
                        proR.AngCorrect(bas.RevitModelPath, bas.RevitProName, true);//校正斜墙的定位线
                        proR.CorWallandBeam(bas);//更改位置
                        if (bas.IfBeam)
                        {
                            proR.CorSteelBeamL(bas, proR.BeamSection);
                        }
                        proR.CorrectWallElePosi_Rev();//尝试修改墙构件的位置                   
                        proR.DifferWall(doc, 40);//筛选出高墙
                        //梁板相交关系处理
                        if (bas.IfPlate || bas.IfWall)
                        {
                            // Wall and beam joint fixes and slab changes run when either slabs or
                            // walls are selected, not only when both are.
                            proR.CorWallandBeamJd(bas);
                            proR.CorBeamAndWallEle(bas);
                            proR.ModifyPlate(doc, bas);
                        }
                        if (bas.IfPlate && bas.IfBeam)
                        {
                            // Slab links are computed here before MemberMerge1 and again after it;
                            // the values written below come from the second, later call.
                            proR.GetBeamSpanLinkPlate(bas);
                        }
                        if (bas.IfPlate && bas.IfWall)
                        {
                            proR.GetWallLinkPlate(bas);
                        }
                        // The rectangle is null for a full update and holds the picked box in
                        // partial mode; CreatOrTag is passed through unchanged.
                        proR.MemberMerge1(commandData, doc, uidoc, bas, bas.ModelRelate[q], myrectangle, CreatOrTag);
                        if (bas.IfPlate && bas.IfBeam)
                        {
                            proR.GetBeamSpanLinkPlate(bas);
                            // All beam span link writes share one transaction. An exception on any
                            // single span is swallowed, so the remaining spans are still written.
                            using (Transaction trans = new Transaction(doc, "写入梁段关联楼板数据"))
                            {
                                trans.Start();
                                // Only chosen floors are written. BeamComp is indexed from 1 to
                                // BeamCompNum, while BeamSpanList is indexed from 0.
                                for (int flr = 1; flr <= proR.FloorNum; flr++)
                                {
                                    if (bas.ModeFloorName[flr - 1].IfChoose)
                                    {
                                        for (int beamcmp = 1; beamcmp <= proR.Floor[flr].BeamCompNum; beamcmp++)
                                        {
                                            for (int span = 0; span < proR.Floor[flr].BeamComp[beamcmp].BeamSpanList.Count; span++)
                                            {
                                                try
                                                {
                                                    proR.Floor[flr].BeamComp[beamcmp].BeamSpanList[span].BeamSpanElement.GetParameters("关联楼板_TORBELOR").First().Set(proR.Floor[flr].BeamComp[beamcmp].BeamSpanList[span].LinkPlateUid);
                                                }
                                                catch { }
                                            }
                                        }
                                    }
                                }
                                trans.Commit();
                            }

                        }
                        if (bas.IfPlate && bas.IfWall)
                        {
                            proR.GetWallLinkPlate(bas);
                            using (Transaction trans = new Transaction(doc, "写入墙关联楼板数据"))
                            {
                                trans.Start();
                                for (int flr = 1; flr <= proR.FloorNum; flr++)
                                {
                                    if (bas.ModeFloorName[flr - 1].IfChoose)
                                    {
                                        for (int comp = 1; comp <= proR.Floor[flr].WallNum; comp++)
                                        {
                                            // Wall types 0 and 3 write to the wall's own element,
                                            // and type 4 writes the wall's LinkPlateUid to every
                                            // element in SimpWalls. Other wall types get nothing.
                                            if (proR.Floor[flr].Wall[comp].WallType == 0 || proR.Floor[flr].Wall[comp].WallType == 3)
                                            {
                                                try
                                                {
                                                    proR.Floor[flr].Wall[comp].WallElement.GetParameters("关联楼板_TORBELOR").First().Set(proR.Floor[flr].Wall[comp].LinkPlateUid);
                                                }
                                                catch { }
                                            }
                                            else if (proR.Floor[flr].Wall[comp].WallType == 4)
                                            {
                                                for (int simp = 0; simp < proR.Floor[flr].Wall[comp].SimpWalls.Count; simp++)
                                                {
                                                    try
                                                    {
                                                        proR.Floor[flr].Wall[comp].SimpWalls[simp].WallElement.GetParameters("关联楼板_TORBELOR").First().Set(proR.Floor[flr].Wall[comp].LinkPlateUid);
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                    }
                                }
                                trans.Commit();
                            }

                        }

                        // The progress window closes before the difference list or the message is
                        // shown.
                        proR.MyWinPro.Close();
                        try
                        {
                            // A non-empty ImportErrorInfo shows the difference list in either
                            // mode; the no-difference message appears only when CreatOrTag is
                            // false.
                            if (proR.ImportErrorInfo.Count > 0)
                            {
                                //显示导入错误
                                proR.ShowImportErrorInfo(doc, "计算模型与Revit模型差异列表", MyRectangle1, "平面模块标记");
                            }
                            else
                            {
                                if (!CreatOrTag)
                                {
                                    WF.MessageBox.Show("Revit模型与计算模型比对完成，未发现差异！");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while showing the list is reported with its message rather
                            // than leaving the command by an exception.
                            WF.MessageBox.Show("显示计算模型与Revit模型差异列表时发生异常：" + ex.Message);
                        }
                        // Pushes q past the loop bound, so only the first active relation is ever
                        // processed.
                        q = bas.ModelRelate.Count + 2;
                    }
                }
            }
            // 0 means GetRevitModelPath failed; 1 means a path exists but no active relation was
            // found.
            if (HavePro == 0)
            {
                TaskDialog mDialog = new TaskDialog("消息提醒");
                mDialog.MainContent = "当前模型未设置保存路径，请先设置！";
                mDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【保存当前项目】");
                mDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【退出且不保存】");
                TaskDialogResult tResult = mDialog.Show();
                if (tResult == TaskDialogResult.CommandLink1)
                {
                    RevitCommandId saveItId = RevitCommandId.LookupPostableCommandId(PostableCommand.Save);
                    // PostCommand queues Save to run after this command returns.
                    uiapp.PostCommand(saveItId);
                }
            }
            else if (HavePro == 1)
            {
                TaskDialog mDialog = new TaskDialog("消息提醒");
                mDialog.MainContent = "当前未关联计算模型，请先进行计算模型关联设置：";
                mDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【关联设置】");
                mDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【取消并退出】");
                TaskDialogResult tResult = mDialog.Show();
                if (tResult == TaskDialogResult.CommandLink1)
                {
                    ModelRelate rproject1 = new ModelRelate();
                    // ModelRelate's Execute is called directly with the same command data, message
                    // and element set.
                    rproject1.Execute(commandData, ref message, elements);

                }
            }
            return Result.Succeeded;
        }
    }
}
