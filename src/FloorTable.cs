/*
 * Revit command that places a floor height table at a point the user picks in the active view.
 * PLANE001001 supplies the model's save path and its relation data. For every related model marked
 * active, the command asks for a point and runs DATAInterface.Main on that model's .pro file. It
 * then loads the data with DataLoading_Rev, builds floor heights with GetFloorHeight and calls
 * CreateFloorTable. The local HavePro records progress: 0 means no save path, 1 means a path but
 * no active relation, 2 means an active relation was reached; afterwards 0 offers to post Save and
 * 1 offers to run ModelRelate.
 */
using System;
using System.Diagnostics;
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
using MyProjectInfo;

namespace PlaneDe_Rev
{
    // 层高表创建
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class FloorTable : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            try
            {
                int HavePro = 0;
                PLANE001001 bas = new PLANE001001();
                if (bas.GetRevitModelPath(doc, commandData, false))
                {
                    HavePro = 1;
                    bas.LoadModelRelateData();
                    // No break follows a processed entry, so every active relation is handled;
                    // with two active entries the user picks two points and gets two tables.
                    for (int q = 0; q < bas.ModelRelate.Count; q++)
                    {
                        if (bas.ModelRelate[q].IfActiv)
                        {                            
                            // The point is picked before the progress window exists. Cancelling
                            // throws OperationCanceledException, which the outer handler catches
                            // quietly, so no progress window is left open.
                            XYZ MyPoint = uidoc.Selection.PickPoint("请拾取层高表插入点：");
                            HavePro = 2;
                            CSimProject_Rev proR = new CSimProject_Rev(commandData);
                            Autodesk.Revit.DB.Rectangle MyRectangle1 = Function.GetWindowRectangle(commandData);
                            proR.MyWinPro = new TheWindows(MyRectangle1);//生成进度条
                            IntPtr mHwnd = Process.GetCurrentProcess().MainWindowHandle;
                            WindowWrapper mWpfHwnd = new WindowWrapper(mHwnd);//将windows窗体指针传递给base程序集，是想出来的黑科技
                            proR.MyWinPro.Show(mWpfHwnd);
                            try
                            {
                                proR.MyWinPro.ProSet(100, true, "正在整理模型数据......");
                                // DoEvents lets the progress window repaint with the new message
                                // before the blocking data call.
                                Application.DoEvents();
                                int Umess = 0;
                                // The .pro path is
                                // RevitModelPath\RevitProName[ProData]\ID<ModelId>.pro; for name P
                                // and ModelId 3 it ends in P[ProData]\ID3.pro.
                                Umess = DATAInterface.Main(bas.ModelRelate[q], bas.RevitModelPath +"\\" + bas.RevitProName + "[ProData]\\ID" + bas.ModelRelate[q].ModelId.ToString() + ".pro", proR.SoftPath);
                                // Umess of zero or less ends silently, 404 reports a network
                                // problem, and above 10000 reports an invalid or expired licence;
                                // any other value goes on to load data. Each early return closes
                                // the progress window first and also skips any later active
                                // relations.
                                if(Umess <= 0)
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
                                    MyProjectInfo.Info_Wpf info_ = new MyProjectInfo.Info_Wpf("请登录笔木智绘官网购买新的授权！", "授权文件无效或已过期！");
                                    info_.ShowDialog();
                                    return Result.Succeeded;
                                }
                                // Loads the same .pro file that DATAInterface.Main was given,
                                // together with the relation's model type.
                                proR.DataLoading_Rev(bas.RevitModelPath + "\\" + bas.RevitProName + "[ProData]\\ID" + bas.ModelRelate[q].ModelId.ToString() + ".pro", bas, bas.ModelRelate[q], bas.ModelRelate[q].ModelType);
                                CSimTotalFloorHeight floorHeight = Function.GetFloorHeight(proR,true,true,true,true);
                                // The table is drawn in the active view at the point picked
                                // earlier.
                                floorHeight.CreateFloorTable(doc, doc.ActiveView, proR.SoftPath, 100, 300, 0, null, 100, MyPoint);
                                proR.MyWinPro.Close();
                            }
                            catch
                            {
                                // Any other failure closes the progress window and shows a
                                // message; the loop then continues with the next relation.
                                proR.MyWinPro.Close();
                                System.Windows.Forms.MessageBox.Show("创建层高表时发生异常，程序已终止！");
                            }
                        }
                    }
                }
                // HavePro is still 0 only when GetRevitModelPath returned false, and 1 when a path
                // exists but no relation is active.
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
                        // ModelRelate's Execute is called directly with the same command data,
                        // message and element set.
                        rproject1.Execute(commandData, ref message, elements);

                    }
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
            }
            return Result.Succeeded;
        }
    }
}
