/*
 * Keeps a Revit model and a DWG drawing linked into the active document and reconciles the
 * document's grids against them. The two text boxes hold the .rvt and .dwg paths. They are read
 * from Axis.dat on construction and written back in Window_Closing, which runs first in every
 * handler that calls this.Close(). The Revit handlers find the link instance whose absolute path
 * equals the text and reload it. They then read the linked and host grids into two project
 * objects, move the linked coordinates into host space and pair the grids by geometry. The
 * "change" handlers only list renamed, deleted and new grids; the "create" handlers rename, delete
 * and add grids in one transaction, and the DWG handlers do the same with curves picked by layer
 * from the CAD link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.ApplicationServices;

namespace PlaneDe_Rev
{
    /// <summary>
    /// PLANE005001_Wpf.xaml 的交互逻辑
    /// </summary>
    public partial class PLANE005001_Wpf : Window
    {
        /// <summary>
        /// Held for the life of the window; the handlers that touch Revit reach the active
        /// document, the add-in folder and Revit's window rectangle through it.
        /// </summary>
        private ExternalCommandData commandData;
        private UIApplication uiApp;
        //构造函数
        public PLANE005001_Wpf(ExternalCommandData CommandData, UIApplication uiAPP)
        {
            // InitializeComponent must run first, because the lines below write into textBox and
            // textBox1, which it creates from the XAML.
            InitializeComponent();
            commandData = CommandData;
            this.uiApp = uiAPP;
            try
            {

                // Axis.dat is kept in the folder that GetBIMIPath returns. Window_Closing resolves
                // the same folder, so both sides must agree for the saved paths to come back on
                // the next open.
                string MPath = MyFunction.Function.GetBIMIPath(commandData);


                // Line one holds the .rvt path and line two the .dwg path, in the order
                // Window_Closing writes them. Encoding.Default is used on both sides, so the
                // reader and writer agree on the code page for non-ASCII paths. If the file is
                // missing or unreadable, the empty catch leaves both boxes as the XAML set them.
                System.IO.StreamReader mystreamR = new System.IO.StreamReader(MPath + "\\Axis.dat", System.Text.Encoding.Default);
                this.textBox.Text = mystreamR.ReadLine();
                this.textBox1.Text = mystreamR.ReadLine();
                // Closing the reader releases the file handle, so Window_Closing can recreate the
                // file when the window closes.
                mystreamR.Close();
            }
            catch
            {

            }
        }

        //关闭对话框
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close, including the this.Close() at the start of most action buttons,
            // so the current paths are saved before those handlers do any Revit work. There is no
            // try/catch here, so an I/O error propagates to whoever called Close().
            string MPath = MyFunction.Function.GetBIMIPath(commandData);

            // File.Create truncates any existing file, so the previous pair of paths is replaced
            // as a whole rather than appended to.
            System.IO.FileStream mystreamW = System.IO.File.Create(MPath + "\\Axis.dat");
            System.IO.StreamWriter mywr = new System.IO.StreamWriter(mystreamW, System.Text.Encoding.Default);
            // The "\r\n" goes only after the first path, so the file holds exactly two lines, for
            // example C:\m\a.rvt then C:\m\b.dwg, which the two ReadLine calls in the constructor
            // split apart.
            mywr.Write(this.textBox.Text + "\r\n");
            mywr.Write(this.textBox1.Text);
            // Closing the writer flushes its buffered text into the stream before the stream
            // itself is closed.
            mywr.Close();
            mystreamW.Close();

        }
        //载入Revit链接
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Closing first fires Window_Closing and saves both paths. textBox.Text stays readable
            // after the window closes, and the rest of the handler relies on that.
            this.Close();

            try
            {
                // The active document at click time is the host that receives or reloads the link.
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Document doc = uidoc.Document;

                // The path is compared as an exact string with each link's user-visible absolute
                // path. A difference in letter case, a relative form or forward slashes therefore
                // counts as no match.
                string LnkPath = this.textBox.Text;
                string LnkName = LnkPath.Substring(LnkPath.LastIndexOf("\\") + 1);
                if (LnkName.Contains(".rvt"))
                {
                    LnkName = LnkName.Replace(".rvt", "");
                }

                RevitLinkType revitLinkType = null;

                // Walks every RevitLinkInstance in the host. The type of each instance carries the
                // external file reference whose absolute path is compared with the text box.
                FilteredElementCollector filterT = new FilteredElementCollector(doc);
                filterT = filterT.OfClass(typeof(RevitLinkInstance));
                foreach (Element e1 in filterT)
                {

                    // revitLinkType is overwritten on every pass and set back to null on a
                    // mismatch, so after the loop it is non-null only when some instance matched.
                    // Example: with links A.rvt and B.rvt and B selected, the A pass leaves it
                    // null and the B pass keeps B's type and breaks.
                    revitLinkType = doc.GetElement(e1.GetTypeId()) as RevitLinkType;
                    // ConvertModelPathToUserVisiblePath turns the stored ModelPath into an
                    // ordinary file-system string that can be compared with the text box.
                    string strAPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(revitLinkType.GetExternalFileReference().GetAbsolutePath());
                    if (strAPath == LnkPath)
                    {
                        ElementId eid = e1.GetTypeId();
                        revitLinkType = doc.GetElement(eid) as RevitLinkType;
                        break;
                    }
                    else
                    {
                        revitLinkType = null;
                    }
                }

                // With no matching instance, a new link type is created from the path and one
                // instance of it is placed. Both calls need an open transaction, so they share
                // one. If either throws, disposing the uncommitted transaction rolls back both.
                if (revitLinkType == null)
                {
                    //创建Revit链接
                    using (Transaction trans = new Transaction(doc, "载入Revit链接"))
                    {
                        trans.Start();

                        ModelPath revitLinkPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(LnkPath);

                        // The true argument asks Revit to store the link path as relative.
                        RevitLinkOptions revitLinkOptions = new RevitLinkOptions(true);

                        // The LinkLoadResult's ElementId is the new RevitLinkType, and the
                        // instance is placed from that type.
                        LinkLoadResult linkloadResult = RevitLinkType.Create(doc, revitLinkPath, revitLinkOptions);
                        RevitLinkInstance revitLinkInstance = RevitLinkInstance.Create(doc, linkloadResult.ElementId);

                        trans.Commit();
                    }
                }
                else
                {
                    //重新加载Revit链接
                    ModelPath revitLinkPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(LnkPath);
                    // An existing link is reloaded from the same path instead of adding a second
                    // instance. No transaction of this handler is open around this call.
                    revitLinkType.LoadFrom(revitLinkPath, null);
                }


            }
            catch
            {
                // Any exception from the lookup, creation or reload ends here with a single
                // message, and the handler returns normally.
                System.Windows.Forms.MessageBox.Show("载入Revit链接失败，请检查Revit链接路径是否正确！");

            }




        }

        //同步Revit链接轴网（变更）
        private void button4_Click(object sender, RoutedEventArgs e)
        {
            // Lists the differences between the host grids and the grids of the linked Revit
            // model, without changing the host. Closing first saves the paths through
            // Window_Closing.
            this.Close();
            try
            {
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Document doc = uidoc.Document;

                // app.Documents is the set of documents open in the session, including loaded
                // links; the linked model's grids are read from it below.
                Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;


                string LnkPath = this.textBox.Text;
                string LnkName = LnkPath.Substring(LnkPath.LastIndexOf("\\") + 1);
                if (LnkName.Contains(".rvt"))
                {
                    LnkName = LnkName.Replace(".rvt", "");
                }

                // Uses the same lookup as the link-loading handler, but also keeps the matching
                // instance, because its transform is needed to move linked coordinates into host
                // space.
                RevitLinkType revitLinkType = null;
                RevitLinkInstance revitLinkInstance = null;
                FilteredElementCollector filterT = new FilteredElementCollector(doc);
                filterT = filterT.OfClass(typeof(RevitLinkInstance));
                foreach (Element e1 in filterT)
                {

                    revitLinkType = doc.GetElement(e1.GetTypeId()) as RevitLinkType;
                    string strAPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(revitLinkType.GetExternalFileReference().GetAbsolutePath());
                    if (strAPath == LnkPath)
                    {
                        revitLinkInstance = e1 as RevitLinkInstance;
                        ElementId eid = e1.GetTypeId();
                        revitLinkType = doc.GetElement(eid) as RevitLinkType;
                        break;
                    }
                    else
                    {
                        revitLinkType = null;
                    }
                }

                // Only a link already loaded into this document can be compared. Otherwise the
                // else branch offers to create the link and then stops.
                if (revitLinkType != null)
                {
                    ModelPath revitLinkPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(LnkPath);
                    // Reloading first makes the linked document in app.Documents reflect the
                    // current file before its grids are read.
                    revitLinkType.LoadFrom(revitLinkPath, null);

                    // The instance transform maps points from the linked model's coordinates into
                    // the host's, including any move or rotation the user applied to the link.
                    Transform transArr = revitLinkInstance.GetTransform();


                    // OProject collects the linked model's grids and tProject, below, collects the
                    // host's. Both are indexed from 1 to AxisNum_Rev, as every loop in this
                    // handler assumes.
                    MyProjectInfo.CSimProject_Rev OProject = new MyProjectInfo.CSimProject_Rev(commandData);

                    // A linked document is chosen when its title without ".rvt" equals the file
                    // name from the text box without ".rvt". This works whether or not the title
                    // shows the extension. Each match is passed to GetAxisInfo_Rev.
                    foreach (Document document in app.Documents)
                    {
                        if (document.IsLinked == true)
                        {
                            if (document.Title.Replace(".rvt", "") == LnkName)
                            {
                                OProject.GetAxisInfo_Rev(document);
                            }
                        }

                    }

                    // Moves every linked grid into host coordinates. The start point, end point
                    // and stored point on the arc pass through the link transform, and X and Y are
                    // written back times 304.8, converting Revit's internal feet to millimetres.
                    // Example: a start at X = 10 ft becomes Stx = 3048. Z is not written back.
                    for (int i = 1; i <= OProject.AxisNum_Rev; i++)
                    {
                        XYZ newStp = transArr.OfPoint(OProject.Axis_Rev[i].Axis.GetPoint(true).ToXYZ());
                        XYZ newEndp = transArr.OfPoint(OProject.Axis_Rev[i].Axis.GetPoint(false).ToXYZ());
                        XYZ newArcP = transArr.OfPoint(OProject.Axis_Rev[i].PtOnArc.ToXYZ());
                        OProject.Axis_Rev[i].Axis.Stx = newStp.X * 304.8; OProject.Axis_Rev[i].Axis.Sty = newStp.Y * 304.8;
                        OProject.Axis_Rev[i].Axis.Endx = newEndp.X * 304.8; OProject.Axis_Rev[i].Axis.Endy = newEndp.Y * 304.8;
                        OProject.Axis_Rev[i].PtOnArc.x = newArcP.X * 304.8; OProject.Axis_Rev[i].PtOnArc.y = newArcP.Y * 304.8;
                    }


                    // The host grids are read with the same GetAxisInfo_Rev call used for the
                    // link, so both sets are compared through the same CSimProject_Rev structures.
                    MyProjectInfo.CSimProject_Rev tProject = new MyProjectInfo.CSimProject_Rev(commandData);
                    tProject.GetAxisInfo_Rev(doc);

                    // With no host grids there is nothing to compare, so only a message is shown.
                    // The create handler instead copies every linked grid in this case.
                    if (tProject.AxisNum_Rev == 0)
                    {
                        System.Windows.Forms.MessageBox.Show("当前项目中无轴线！");
                    }
                    else
                    {
                        // dCont is the pool of linked grid indices that are not yet paired. The
                        // first argument is 1 here and 0 in the CAD handlers, matching where
                        // Axis_Rev and the zero-based AxL list start. Each pairing removes one
                        // index, and whatever remains afterwards is reported as new.
                        MyClass.CDataContainer dCont = new MyClass.CDataContainer(1, OProject.AxisNum_Rev);

                        // Greedy pairing: each host grid, in Axis_Rev order, takes the first
                        // still-unpaired linked grid of the same kind (straight or curved) that
                        // NextData yields and that matches. An earlier host grid therefore wins
                        // when two host grids could claim the same linked grid.
                        for (int i = 1; i <= tProject.AxisNum_Rev; i++)
                        {
                            if(tProject.Axis_Rev[i].IsCurved==false)
                            {
                                for (int j = 0; j < dCont.Count; j++)
                                {
                                    // NextData is called once per pass, Count times in all, so the
                                    // loop walks the pool through NextData. j only counts the
                                    // passes and never indexes anything.
                                    int dId = dCont.NextData();
                                    if (OProject.Axis_Rev[dId].IsCurved == false)
                                    {
                                        // Straight grids pair when IfParallel accepts the two
                                        // lines at tolerance 0.01 and CalDist between them, called
                                        // with 0.001, is below 0.01.
                                        if (MyMath.MathCal.IfParallel(tProject.Axis_Rev[i].Axis, OProject.Axis_Rev[dId].Axis, 0.01))
                                        {
                                            //判断坐标是否相近
                                            if (MyMath.MathCal.CalDist(tProject.Axis_Rev[i].Axis, OProject.Axis_Rev[dId].Axis, 0.001) < 0.01)
                                            {
                                                // A hit copies the linked grid's name into
                                                // newAxisName. A name that differs from the host's
                                                // AxisName therefore means the grid was renamed in
                                                // the link.
                                                tProject.Axis_Rev[i].newAxisName = OProject.Axis_Rev[dId].AxisName;
                                                // DataDecrease removes the index so no later host
                                                // grid can pair with it. Setting j past Count then
                                                // ends the loop. Example: with Count 5 before the
                                                // hit, Count drops to 4, j becomes 6 and then 7
                                                // after j++, and 7 < 4 fails.
                                                dCont.DataDecrease(dId);
                                                j = dCont.Count + 2;
                                            }
                                        }
                                    }
                                }

                            }
                            else
                            {
                                // Curved grids are compared only with curved linked grids, on
                                // radius and centre.
                                for (int j = 0; j < dCont.Count; j++)
                                {
                                    int dId = dCont.NextData();
                                    if(OProject.Axis_Rev[dId].IsCurved==true)
                                    {
                                        // GetRadiusAndCenter is called on both grids before their
                                        // Radius and Center are read. Start and end points are not
                                        // compared, so two arcs on the same circle pair even if
                                        // they span different angles.
                                        tProject.Axis_Rev[i].GetRadiusAndCenter();
                                        OProject.Axis_Rev[dId].GetRadiusAndCenter();
                                        // The radii must agree within 0.01 by IsNumAlmostEqual,
                                        // and the centres must lie closer than 0.01 by CalDist.
                                        if (MyMath.MathCal.IsNumAlmostEqual(tProject.Axis_Rev[i].Radius, OProject.Axis_Rev[dId].Radius, 0.01) && MyMath.MathCal.CalDist(tProject.Axis_Rev[i].Center, OProject.Axis_Rev[dId].Center) < 0.01)
                                        {
                                            tProject.Axis_Rev[i].newAxisName = OProject.Axis_Rev[dId].AxisName;
                                            dCont.DataDecrease(dId);
                                            j = dCont.Count + 2;
                                        }
                                    }
                                }
                            }

                        }

                        // Classifies the host grids after pairing. A null newAxisName means no
                        // linked grid matched, and the grid is reported as deleted. A non-null
                        // name that differs from AxisName is reported as a rename. Example: host
                        // grid "3" paired with linked grid "5" gives a rename entry at grid 3's
                        // start point.
                        for (int i = 1; i <= tProject.AxisNum_Rev; i++)
                        {
                            if (tProject.Axis_Rev[i].newAxisName != null)
                            {
                                if (tProject.Axis_Rev[i].newAxisName != tProject.Axis_Rev[i].AxisName)
                                {
                                    MyProjectInfo.ErrorOrWarningInfo errorInfo = new MyProjectInfo.ErrorOrWarningInfo("同步轴网", "轴线名称变更"
                                           , tProject.Axis_Rev[i].Axis.GetPoint(true).ToXYZ(), doc.ActiveView, 2.5);
                                    tProject.ImportErrorInfo.Add(errorInfo);
                                }
                            }
                            else
                            {
                                MyProjectInfo.ErrorOrWarningInfo errorInfo = new MyProjectInfo.ErrorOrWarningInfo("同步轴网", "轴线已删除"
                                      , tProject.Axis_Rev[i].Axis.GetPoint(true).ToXYZ(), doc.ActiveView, 2.5);
                                tProject.ImportErrorInfo.Add(errorInfo);

                            }
                        }

                        // Linked indices still in dCont had no host partner, so each is reported
                        // as a new grid at its start point. The remaining indices are read from
                        // Data[0] through Data[Count - 1].
                        for (int i = 0; i < dCont.Count; i++)
                        {
                            int dataI = dCont.Data[i];
                            MyProjectInfo.ErrorOrWarningInfo errorInfo = new MyProjectInfo.ErrorOrWarningInfo("同步轴网", "新增轴线"
                                        , OProject.Axis_Rev[dataI].Axis.GetPoint(true).ToXYZ(), doc.ActiveView, 2.5);
                            tProject.ImportErrorInfo.Add(errorInfo);

                        }


                        // The results window is sized from Revit's window rectangle and shown with
                        // Revit's main window handle, wrapped by WindowWrapper, as its owner.
                        Autodesk.Revit.DB.Rectangle rect = MyFunction.Function.GetWindowRectangle(commandData);
                        tProject.MyWinPro = new MyWindows.TheWindows(rect);
                        //设置父窗口
                        IntPtr pwin = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

                        MyClass.WindowWrapper wrapper = new MyClass.WindowWrapper(pwin);
                        tProject.MyWinPro.Show(wrapper);

                        // ShowImportErrorInfo presents tProject.ImportErrorInfo. MyWinPro is
                        // closed on both the normal path and the exception path, and an exception
                        // here is shown with its own message instead of reaching the outer catch.
                        try
                        {
                            tProject.ShowImportErrorInfo(doc, "轴网变更列表", rect, "");
                            tProject.MyWinPro.Close();
                        }
                        catch (Exception ex)
                        {
                            tProject.MyWinPro.Close();
                            System.Windows.Forms.MessageBox.Show("显示轴网变更列表时发生异常：" + ex.Message);
                        }


                        // The no-change message appears only when no rename, deletion or new entry
                        // was added above.
                        if (tProject.ImportErrorInfo.Count == 0)
                        {
                            System.Windows.Forms.MessageBox.Show("已对全部轴线进行检查，未发现轴线变化！");
                        }
                    }
                }
                else
                {
                    // Without a matching loaded link, the user may create it from this dialog. The
                    // handler then ends without comparing, leaving the user to position the link
                    // and run the command again.
                    TaskDialog td = new TaskDialog("消息提醒");
                    td.MainContent = "Revit链接未载入，请先载入链接并调整好位置后再执行该操作";
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【载入Revit链接】");
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【取消并退出】");
                    TaskDialogResult res = td.Show();

                    switch (res)
                    {
                        case TaskDialogResult.CommandLink1:

                            //创建Revit链接
                            using (Transaction trans = new Transaction(doc, "载入Revit链接"))
                            {
                                // Creates the link type and places one instance in a single
                                // transaction, the same way the link-loading handler does.
                                trans.Start();

                                ModelPath revitLinkPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(LnkPath);

                                RevitLinkOptions revitLinkOptions = new RevitLinkOptions(true);

                                LinkLoadResult linkloadResult = RevitLinkType.Create(doc, revitLinkPath, revitLinkOptions);
                                RevitLinkInstance revitLinkInstance1 = RevitLinkInstance.Create(doc, linkloadResult.ElementId);

                                trans.Commit();
                            }

                            break;
                        case TaskDialogResult.CommandLink2:
                            break;
                    }
                }
            }
            catch
            {
                // Any exception in the lookup, reload, pairing or link creation ends here with one
                // generic message.
                System.Windows.Forms.MessageBox.Show("同步轴网失败，请检查Revit链接路径是否正确！");
            }
        }

        //同步Revit链接轴网（新建）
        private void button5_Click(object sender, RoutedEventArgs e)
        {
            // Pairs grids exactly as the change handler does, then edits the host to match the
            // link. It renames paired grids, deletes unpaired host grids and creates grids for
            // unpaired linked ones, all in one transaction.
            this.Close();
            
            try
            {
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Document doc = uidoc.Document;

                Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;

                string LnkPath = this.textBox.Text;
                string LnkName = LnkPath.Substring(LnkPath.LastIndexOf("\\") + 1);
                if (LnkName.Contains(".rvt"))
                {
                    LnkName = LnkName.Replace(".rvt", "");
                }

                RevitLinkType revitLinkType = null;
                RevitLinkInstance revitLinkInstance = null;
                FilteredElementCollector filterT = new FilteredElementCollector(doc);
                filterT = filterT.OfClass(typeof(RevitLinkInstance));
                foreach (Element e1 in filterT)
                {

                    revitLinkType = doc.GetElement(e1.GetTypeId()) as RevitLinkType;
                    string strAPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(revitLinkType.GetExternalFileReference().GetAbsolutePath());
                    if (strAPath == LnkPath)
                    {
                        revitLinkInstance = e1 as RevitLinkInstance;
                        ElementId eid = e1.GetTypeId();
                        revitLinkType = doc.GetElement(eid) as RevitLinkType;
                        break;
                    }
                    else
                    {
                        revitLinkType = null;
                    }
                }

                if (revitLinkType != null)
                {
                    ModelPath revitLinkPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(LnkPath);
                    revitLinkType.LoadFrom(revitLinkPath, null);

                    // The transform of the matched instance is applied below, so grids created in
                    // the host land where the link currently sits.
                    Transform transArr = revitLinkInstance.GetTransform();


                    MyProjectInfo.CSimProject_Rev OProject = new MyProjectInfo.CSimProject_Rev(commandData);

                    foreach (Document document in app.Documents)
                    {
                        if (document.IsLinked == true)
                        {
                            if (document.Title.Replace(".rvt", "") == LnkName)
                            {
                                OProject.GetAxisInfo_Rev(document);
                            }
                        }

                    }

                    // Moves the linked grids into host space in millimetres, as in the change
                    // handler. The grids created later are built from these transformed values.
                    for (int i = 1; i <= OProject.AxisNum_Rev; i++)
                    {
                        XYZ newStp = transArr.OfPoint(OProject.Axis_Rev[i].Axis.GetPoint(true).ToXYZ());
                        XYZ newEndp = transArr.OfPoint(OProject.Axis_Rev[i].Axis.GetPoint(false).ToXYZ());
                        XYZ newArcP = transArr.OfPoint(OProject.Axis_Rev[i].PtOnArc.ToXYZ());
                        OProject.Axis_Rev[i].Axis.Stx = newStp.X * 304.8; OProject.Axis_Rev[i].Axis.Sty = newStp.Y * 304.8;
                        OProject.Axis_Rev[i].Axis.Endx = newEndp.X * 304.8; OProject.Axis_Rev[i].Axis.Endy = newEndp.Y * 304.8;
                        OProject.Axis_Rev[i].PtOnArc.x = newArcP.X * 304.8; OProject.Axis_Rev[i].PtOnArc.y = newArcP.Y * 304.8;
                    }


                    MyProjectInfo.CSimProject_Rev tProject = new MyProjectInfo.CSimProject_Rev(commandData);
                    tProject.GetAxisInfo_Rev(doc);

                    // A host with no grids skips pairing, and every linked grid is passed to
                    // CreateAxis_Rev.
                    if (tProject.AxisNum_Rev == 0)
                    {
                        tProject.CreateAxis_Rev(doc, OProject.Axis_Rev, true);
                    }
                    else
                    {
                        // The pool of unpaired linked indices starts at 1, matching the Axis_Rev
                        // indexing of OProject.
                        MyClass.CDataContainer dCont = new MyClass.CDataContainer(1, OProject.AxisNum_Rev);

                        // Uses the same greedy pairing as the change handler. Its results,
                        // newAxisName and the indices left in dCont, drive the edits below.
                        for (int i = 1; i <= tProject.AxisNum_Rev; i++)
                        {
                            if (tProject.Axis_Rev[i].IsCurved == false)
                            {
                                for (int j = 0; j < dCont.Count; j++)
                                {
                                    int dId = dCont.NextData();
                                    if (OProject.Axis_Rev[dId].IsCurved == false)
                                    {
                                        if (MyMath.MathCal.IfParallel(tProject.Axis_Rev[i].Axis, OProject.Axis_Rev[dId].Axis, 0.01))
                                        {
                                            //判断坐标是否相近
                                            if (MyMath.MathCal.CalDist(tProject.Axis_Rev[i].Axis, OProject.Axis_Rev[dId].Axis, 0.001) < 0.01)
                                            {
                                                tProject.Axis_Rev[i].newAxisName = OProject.Axis_Rev[dId].AxisName;
                                                dCont.DataDecrease(dId);
                                                // Pushing j past Count ends the scan for this host
                                                // grid once it has a partner.
                                                j = dCont.Count + 2;
                                            }
                                        }
                                    }
                                }

                            }
                            else
                            {
                                for (int j = 0; j < dCont.Count; j++)
                                {
                                    int dId = dCont.NextData();
                                    if (OProject.Axis_Rev[dId].IsCurved == true)
                                    {
                                        tProject.Axis_Rev[i].GetRadiusAndCenter();
                                        OProject.Axis_Rev[dId].GetRadiusAndCenter();
                                        if (MyMath.MathCal.IsNumAlmostEqual(tProject.Axis_Rev[i].Radius, OProject.Axis_Rev[dId].Radius, 0.01) && MyMath.MathCal.CalDist(tProject.Axis_Rev[i].Center, OProject.Axis_Rev[dId].Center) < 0.01)
                                        {
                                            tProject.Axis_Rev[i].newAxisName = OProject.Axis_Rev[dId].AxisName;
                                            dCont.DataDecrease(dId);
                                            j = dCont.Count + 2;
                                        }
                                    }
                                }
                            }

                        }
                        // All edits run in one transaction, with a failures preprocessor attached
                        // and failures cleared after a rollback. If any step throws, disposing the
                        // uncommitted transaction undoes every rename, deletion and creation.
                        using (Transaction trans = new Transaction(doc, "同步轴网"))
                        {
                            FailureHandlingOptions fhoption = trans.GetFailureHandlingOptions();
                            MyClass.MyFailuresPreProcessor myPreProcessor = new MyClass.MyFailuresPreProcessor();

                            fhoption.SetFailuresPreprocessor(myPreProcessor);
                            fhoption.SetClearAfterRollback(true);
                            trans.SetFailureHandlingOptions(fhoption);

                            trans.Start();

                            // First pass: each renamed grid gets a temporary name, its new name
                            // plus "BIMI", and each unpaired host grid is deleted. Grid names must
                            // be unique, so renaming straight to the final name could collide with
                            // a grid that still holds it. Example: if grids 1 and 2 swapped names
                            // in the link, they become "2BIMI" and "1BIMI" here and "2" and "1" in
                            // the second pass.
                            for (int i = 1; i <= tProject.AxisNum_Rev; i++)
                            {
                                if (tProject.Axis_Rev[i].newAxisName != null)
                                {
                                    if (tProject.Axis_Rev[i].newAxisName != tProject.Axis_Rev[i].AxisName)
                                    {
                                        tProject.Axis_Rev[i].grid.Name = tProject.Axis_Rev[i].newAxisName + "BIMI";
                                    }
                                }
                                else
                                {
                                    // Deleting in the first pass frees the names of removed grids
                                    // before the second pass assigns final names.
                                    doc.Delete(tProject.Axis_Rev[i].AxisId);
                                }
                            }

                            // Second pass: each renamed grid gets its final name, now that the old
                            // holders of those names carry the suffix or have been deleted.
                            for (int i = 1; i <= tProject.AxisNum_Rev; i++)
                            {
                                if (tProject.Axis_Rev[i].newAxisName != null)
                                {
                                    if (tProject.Axis_Rev[i].newAxisName!=tProject.Axis_Rev[i].AxisName)
                                    {
                                        tProject.Axis_Rev[i].grid.Name = tProject.Axis_Rev[i].newAxisName;
                                    }
                                }
                            }

                            // Linked grids left in dCont have no host partner and are created in
                            // the host. Their vertical extent is taken from the document's levels.
                            if (dCont.Count > 0)
                            {
                                //求标高
                                List<Level> viewLevelList = new List<Level>();
                                FilteredElementCollector filter_Level = new FilteredElementCollector(doc);
                                IList<Element> levels = filter_Level.OfClass(typeof(Autodesk.Revit.DB.Level)).ToElements();
                                foreach (var l in levels)
                                {
                                    viewLevelList.Add(l as Autodesk.Revit.DB.Level);
                                }
                                // Sorting by elevation makes First() the lowest level and Last()
                                // the highest.
                                viewLevelList.Sort((a, b) => a.Elevation.CompareTo(b.Elevation));

                                for (int i = 0; i < dCont.Count; i++)
                                {
                                    int dataI = dCont.Data[i];

                                    // A straight grid is built from ToLine(0). A curved grid is
                                    // built as a three-point arc through the start point, the end
                                    // point and PtOnArc. All of these come from the transformed
                                    // linked data.
                                    if (OProject.Axis_Rev[dataI].IsCurved == false)
                                    {
                                        Grid newAxis = Grid.Create(doc, OProject.Axis_Rev[dataI].Axis.ToLine(0));
                                        // Each new grid takes the name of the linked grid it was
                                        // copied from.
                                        newAxis.Name = OProject.Axis_Rev[dataI].AxisName;
                                        // With several levels the grid spans from the lowest to
                                        // the highest. With one level it spans from that level to
                                        // 1 foot above, since elevations are in feet. With no
                                        // levels First() throws, the transaction rolls back and
                                        // the outer catch reports failure.
                                        if (viewLevelList.Count > 1)
                                        {
                                            newAxis.SetVerticalExtents(viewLevelList.First().Elevation, viewLevelList.Last().Elevation);
                                        }
                                        else
                                        {
                                            newAxis.SetVerticalExtents(viewLevelList.First().Elevation, viewLevelList.First().Elevation + 1);
                                        }
                                    }
                                    else
                                    {
                                        // Arc.Create takes the two end points and a point on the
                                        // arc, so PtOnArc fixes which side the arc bulges toward.
                                        Arc arc = Arc.Create(OProject.Axis_Rev[dataI].Axis.GetPoint(true).ToXYZ(), OProject.Axis_Rev[dataI].Axis.GetPoint(false).ToXYZ(), OProject.Axis_Rev[dataI].PtOnArc.ToXYZ());
                                        Grid newAxis = Grid.Create(doc, arc);
                                        newAxis.Name = OProject.Axis_Rev[dataI].AxisName;
                                        if (viewLevelList.Count > 1)
                                        {
                                            newAxis.SetVerticalExtents(viewLevelList.First().Elevation, viewLevelList.Last().Elevation);
                                        }
                                        else
                                        {
                                            newAxis.SetVerticalExtents(viewLevelList.First().Elevation, viewLevelList.First().Elevation + 1);
                                        }
                                    }

                                }

                            }

                            // Commit applies the renames, deletions and new grids together.
                            // Failures posted by these changes are processed here through the
                            // preprocessor set above.
                            trans.Commit();
                        }
                    }

                }
                else
                {
                    // Offers to create the missing link, as in the change handler. No grids are
                    // synchronised on this path.
                    TaskDialog td = new TaskDialog("消息提醒");
                    td.MainContent = "Revit链接未载入，请先载入链接并调整好位置后再执行该操作";
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【载入Revit链接】");
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【取消并退出】");
                    TaskDialogResult res = td.Show();

                    switch (res)
                    {
                        case TaskDialogResult.CommandLink1:

                            //创建Revit链接
                            using (Transaction trans = new Transaction(doc, "载入Revit链接"))
                            {
                                trans.Start();

                                ModelPath revitLinkPath = ModelPathUtils.ConvertUserVisiblePathToModelPath(LnkPath);

                                RevitLinkOptions revitLinkOptions = new RevitLinkOptions(true);

                                LinkLoadResult linkloadResult = RevitLinkType.Create(doc, revitLinkPath, revitLinkOptions);
                                RevitLinkInstance revitLinkInstance1 = RevitLinkInstance.Create(doc, linkloadResult.ElementId);

                                trans.Commit();
                            }

                            break;
                        case TaskDialogResult.CommandLink2:
                            break;
                    }
                }
            }
            catch
            {
                // Any exception in the lookup, reload, pairing or edits ends here. An exception
                // inside the transaction has already rolled back its edits.
                System.Windows.Forms.MessageBox.Show("同步轴网失败，请检查Revit链接路径是否正确！");
            }
        }

        //********CAD链接部分*************************************
        //载入CAD链接
        private void button6_Click(object sender, RoutedEventArgs e)
        {
            // Hands the DWG path to LinkCAD. Unlike the other action buttons, this one does not
            // close the window, so this click does not rewrite Axis.dat.
            MyFunction.Function.LinkCAD(commandData, this.textBox1.Text);
        }

        //同步CAD链接轴网（变更）
        private void button8_Click(object sender, RoutedEventArgs e)
        {
            // Compares the host grids with curves picked by layer from the linked DWG and lists
            // deleted and new grids. DWG curves carry no grid names, so renames are never
            // reported.
            this.Close();
            try
            {
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Document doc = uidoc.Document;

                // The DWG path is matched exactly against the path of each ImportInstance's CAD
                // link type, the same way the Revit handlers match .rvt paths.
                string CadPath = this.textBox1.Text;
                string CadName = CadPath.Substring(CadPath.LastIndexOf("\\") + 1);
                if (CadName.Contains(".dwg"))
                {
                    CadName = CadName.Replace(".dwg", "");
                }

                // bCad only records that a matching CAD link exists. The geometry itself is
                // reached through the user's pick below, not through this loop.
                bool bCad = false;
                CADLinkType cADLinkType = null;
                FilteredElementCollector filterT = new FilteredElementCollector(doc);
                filterT = filterT.OfClass(typeof(ImportInstance));
                foreach (Element e1 in filterT)
                {

                    // Each ImportInstance's type is read as a CADLinkType, whose external file
                    // reference gives the absolute path to compare.
                    cADLinkType = doc.GetElement(e1.GetTypeId()) as CADLinkType;
                    string strAPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(cADLinkType.GetExternalFileReference().GetAbsolutePath());
                    if (CadPath == strAPath)
                    {
                        bCad = true;
                        break;
                    }
                }

                if (bCad)
                {
                    // The user confirms that the CAD link is in place first, because its current
                    // position decides where the copied curves land in the host.
                    TaskDialog td = new TaskDialog("消息提醒");
                    td.MainContent = "          请确定CAD链接已放置到正确位置";
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【拾取CAD链接文件中的轴线开始复制】");
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【取消并退出】");
                    TaskDialogResult res = td.Show();
                    switch (res)
                    {
                        case TaskDialogResult.CommandLink1:

                            // AxL collects one CSimAxis_Rev for each qualifying DWG curve, in host
                            // coordinates and millimetres, and is indexed from 0.
                            List<MyProjectInfo.CSimAxis_Rev> AxL = new List<MyProjectInfo.CSimAxis_Rev>();
                            ////---------讲原有的轴网写入新的轴网------------     
                            Reference refer = uidoc.Selection.PickObject(ObjectType.PointOnElement, "选择轴线所在图层");
                            String GId = refer.ConvertToStableRepresentation(doc);
                            // The pick is a point on a CAD curve. The element is the import
                            // instance, and the geometry object below is the single curve under
                            // the cursor.
                            Element pickElem = doc.GetElement(refer);
                            //拾取成功
                            GeometryElement gel = pickElem.get_Geometry(new Options());
                            // The picked curve's graphics style identifies its DWG layer. Every
                            // curve sharing that style id is collected below, so picking one grid
                            // line gathers the whole layer.
                            GeometryObject selgo = pickElem.GetGeometryObjectFromReference(refer);
                            //拾取出来的图形项
                            Category selCate = null;
                            ElementId selGraphicStylesId = null;
                            // If the picked curve has no graphics style, selGraphicStylesId stays
                            // null, the IntegerValue read below throws, and the outer catch shows
                            // its message.
                            if (selgo.GraphicsStyleId != ElementId.InvalidElementId)
                            {
                                selGraphicStylesId = selgo.GraphicsStyleId;
                                GraphicsStyle gs = doc.GetElement(selgo.GraphicsStyleId) as GraphicsStyle;
                                if (gs != null)
                                {
                                    selCate = gs.GraphicsStyleCategory;
                                }
                            }

                            // The CAD import's geometry holds GeometryInstance objects. Their
                            // SymbolGeometry is in the drawing's own coordinates, so each point is
                            // mapped through that instance's Transform before use.
                            foreach (GeometryObject gObj in gel)
                            {
                                //寻找实例的图元集合
                                GeometryInstance gIns = gObj as GeometryInstance; Transform trf = gIns.Transform;
                                if (null != gIns)
                                {
                                    foreach (GeometryObject gobj in gIns.SymbolGeometry)
                                    {
                                        // Only curves on the picked layer pass this check. Type
                                        // names are compared as exact strings, so only Line, Arc
                                        // and PolyLine produce entries.
                                        if (gobj.GraphicsStyleId.IntegerValue == selGraphicStylesId.IntegerValue)
                                        {
                                            if (gobj.GetType().ToString() == "Autodesk.Revit.DB.NurbSpline")
                                            {
                                            }
                                            else if (gobj.GetType().ToString() == "Autodesk.Revit.DB.Line")
                                            {
                                                Line line = gobj as Line;
                                                MyProjectInfo.CSimAxis_Rev cadAxis = new MyProjectInfo.CSimAxis_Rev();
                                                // Endpoints are transformed into host space and
                                                // scaled to millimetres (304.8 per foot), like the
                                                // linked Revit grids. Only X and Y are kept.
                                                XYZ p1 = trf.OfPoint(line.GetEndPoint(0));
                                                XYZ p2 = trf.OfPoint(line.GetEndPoint(1));

                                                cadAxis.Axis.Stx = p1.X * 304.8;
                                                cadAxis.Axis.Sty = p1.Y * 304.8;
                                                cadAxis.Axis.Endx = p2.X * 304.8;
                                                cadAxis.Axis.Endy = p2.Y * 304.8;
                                                cadAxis.IsCurved = false;

                                                AxL.Add(cadAxis);
                                            }
                                            else if (gobj.GetType().ToString() == "Autodesk.Revit.DB.Arc")
                                            {
                                                Arc arc = gobj as Arc;
                                                MyProjectInfo.CSimAxis_Rev cadAxis = new MyProjectInfo.CSimAxis_Rev();
                                                XYZ p1 = trf.OfPoint(arc.GetEndPoint(0));
                                                XYZ p2 = trf.OfPoint(arc.GetEndPoint(1));
                                                // Evaluate with 0.5 on the normalized parameter
                                                // gives the arc's midpoint, which together with the
                                                // two ends fixes the arc for Arc.Create later.
                                                // Example: a half circle from (0,0) to (2,0) bulging
                                                // upward yields (1,1) before scaling.
                                                XYZ p3 = trf.OfPoint(arc.Evaluate(0.5, true));

                                                cadAxis.Axis.Stx = p1.X * 304.8;
                                                cadAxis.Axis.Sty = p1.Y * 304.8;
                                                cadAxis.Axis.Endx = p2.X * 304.8;
                                                cadAxis.Axis.Endy = p2.Y * 304.8;


                                                cadAxis.PtOnArc.x = p3.X * 304.8;
                                                cadAxis.PtOnArc.y = p3.Y * 304.8;
                                                cadAxis.IsCurved = true;
                                                AxL.Add(cadAxis);

                                            }
                                            else if (gobj.GetType().ToString() == "Autodesk.Revit.DB.PolyLine")
                                            {
                                                PolyLine polyLine = gobj as PolyLine;
                                                // A polyline is reduced to its first and last
                                                // vertices and treated as straight. Intermediate
                                                // vertices are dropped, so a bent polyline becomes
                                                // its chord.
                                                IList<XYZ> iPoly = polyLine.GetCoordinates();
                                                MyProjectInfo.CSimAxis_Rev cadAxis = new MyProjectInfo.CSimAxis_Rev();
                                                XYZ p1 = trf.OfPoint(iPoly.First());
                                                XYZ p2 = trf.OfPoint(iPoly.Last());

                                                cadAxis.Axis.Stx = p1.X * 304.8;
                                                cadAxis.Axis.Sty = p1.Y * 304.8;
                                                cadAxis.Axis.Endx = p2.X * 304.8;
                                                cadAxis.Axis.Endy = p2.Y * 304.8;
                                                cadAxis.IsCurved = false;

                                                AxL.Add(cadAxis);
                                            }
                                        }
                                    }
                                }
                            }

                            // The host grids are read after the DWG curves are collected. Pairing
                            // compares these two sets.
                            MyProjectInfo.CSimProject_Rev tProject = new MyProjectInfo.CSimProject_Rev(commandData);
                            tProject.GetAxisInfo_Rev(doc);

                            // With no host grids there is nothing to compare, so only a message is
                            // shown.
                            if (tProject.AxisNum_Rev == 0)
                            {
                                System.Windows.Forms.MessageBox.Show("当前项目中无轴线！");

                            }
                            else
                            {
                                // The pool starts at 0 because AxL is a zero-based List.
                                MyClass.CDataContainer dCont = new MyClass.CDataContainer(0, AxL.Count);

                                for (int i = 1; i <= tProject.AxisNum_Rev; i++)
                                {
                                    if (tProject.Axis_Rev[i].IsCurved == false)
                                    {
                                        for (int j = 0; j < dCont.Count; j++)
                                        {
                                            int dId = dCont.NextData();
                                            if (AxL[dId].IsCurved == false)
                                            {
                                                if (MyMath.MathCal.IfParallel(tProject.Axis_Rev[i].Axis, AxL[dId].Axis, 0.01))
                                                {
                                                    //判断坐标是否相近
                                                    if (MyMath.MathCal.CalDist(tProject.Axis_Rev[i].Axis, AxL[dId].Axis, 0.001) < 0.01)
                                                    {
                                                        // A matched host grid keeps its own name as
                                                        // newAxisName, which marks it as present.
                                                        // newAxisName stays null for host grids with no DWG
                                                        // counterpart.
                                                        tProject.Axis_Rev[i].newAxisName = tProject.Axis_Rev[i].AxisName;
                                                        dCont.DataDecrease(dId);
                                                        // Pushing j past Count ends the scan for this host
                                                        // grid after its first match.
                                                        j = dCont.Count + 2;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int j = 0; j < dCont.Count; j++)
                                        {
                                            int dId = dCont.NextData();
                                            if (AxL[dId].IsCurved == true)
                                            {
                                                tProject.Axis_Rev[i].GetRadiusAndCenter();
                                                AxL[dId].GetRadiusAndCenter();
                                                // Curved pairing uses the same radius and centre
                                                // test as the Revit handlers, applied to the DWG
                                                // arcs.
                                                if (MyMath.MathCal.IsNumAlmostEqual(tProject.Axis_Rev[i].Radius, AxL[dId].Radius, 0.01) && MyMath.MathCal.CalDist(tProject.Axis_Rev[i].Center, AxL[dId].Center) < 0.01)
                                                {
                                                    tProject.Axis_Rev[i].newAxisName = tProject.Axis_Rev[i].AxisName;
                                                    dCont.DataDecrease(dId);
                                                    j = dCont.Count + 2;
                                                }
                                            }
                                        }
                                    }
                                }

                                // Only deletions are reported from the host side, because every
                                // match sets newAxisName equal to AxisName.
                                for (int i = 1; i <= tProject.AxisNum_Rev; i++)
                                {
                                    if (tProject.Axis_Rev[i].newAxisName == null)
                                    {
                                        MyProjectInfo.ErrorOrWarningInfo errorInfo = new MyProjectInfo.ErrorOrWarningInfo("同步轴网", "轴线已删除"
                                              , tProject.Axis_Rev[i].Axis.GetPoint(true).ToXYZ(), doc.ActiveView, 2.5);
                                        tProject.ImportErrorInfo.Add(errorInfo);
                                    }


                                }

                                // DWG curves left in the pool had no host partner and are reported
                                // as new grids at their start point.
                                if (dCont.Count > 0)
                                {
                                    for (int i = 0; i < dCont.Count; i++)
                                    {
                                        int dataI = dCont.Data[i];
                                        MyProjectInfo.ErrorOrWarningInfo errorInfo = new MyProjectInfo.ErrorOrWarningInfo("同步轴网", "新增轴线"
                                                    , AxL[dataI].Axis.GetPoint(true).ToXYZ(), doc.ActiveView, 2.5);
                                        tProject.ImportErrorInfo.Add(errorInfo);

                                    }
                                }

                                // Shows the results in a window owned by Revit's main window,
                                // exactly as the Revit change handler does.
                                Autodesk.Revit.DB.Rectangle rect = MyFunction.Function.GetWindowRectangle(commandData);
                                tProject.MyWinPro = new MyWindows.TheWindows(rect);
                                //设置父窗口
                                IntPtr pwin = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

                                MyClass.WindowWrapper wrapper = new MyClass.WindowWrapper(pwin);
                                tProject.MyWinPro.Show(wrapper);
                                try
                                {
                                    tProject.ShowImportErrorInfo(doc, "轴网变更列表", rect, "");
                                    tProject.MyWinPro.Close();
                                }
                                catch (Exception ex)
                                {
                                    tProject.MyWinPro.Close();
                                    System.Windows.Forms.MessageBox.Show("显示轴网变更列表时发生异常：" + ex.Message);
                                }


                                // The no-change message appears only when no deleted or new entry
                                // was added.
                                if (tProject.ImportErrorInfo.Count == 0)
                                {
                                    System.Windows.Forms.MessageBox.Show("已对全部轴线进行检查，未发现轴线变化！");
                                }
                            }



                            break;
                        case TaskDialogResult.CommandLink2:
                            break;
                    }
                }
                else
                {
                    // Without a matching CAD link, the user may create it here. The handler then
                    // ends so the link can be positioned before lines are picked.
                    TaskDialog td = new TaskDialog("消息提醒");
                    td.MainContent = "CAD链接未载入，请先载入链接并调整好位置后再执行该操作";
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【载入CAD链接】");
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【取消并退出】");
                    TaskDialogResult res = td.Show();

                    switch (res)
                    {
                        case TaskDialogResult.CommandLink1:


                            //创建CAD链接
                            using (Transaction trans = new Transaction(doc, "载入CAD链接"))
                            {
                                trans.Start();
                                String CADLinkPath = this.textBox1.Text;

                                DWGImportOptions dwgImportOption = new DWGImportOptions();
                                // AutoCorrectAlmostVHLines lets Revit straighten imported lines
                                // that are almost horizontal or vertical.
                                dwgImportOption.AutoCorrectAlmostVHLines = true;

                                ElementId eid;
                                // doc.Link places the DWG in the active view and returns the new
                                // ImportInstance's id through eid.
                                doc.Link(CADLinkPath, dwgImportOption, doc.ActiveView, out eid);

                                ImportInstance ImportInst = doc.GetElement(eid) as ImportInstance;
                                // The new link is unpinned so the user can move it into position
                                // before picking lines.
                                ImportInst.Pinned = false;


                                trans.Commit();

                            }

                            break;
                        case TaskDialogResult.CommandLink2:
                            break;
                    }
                }
            }
            catch
            {
                // Any exception lands here, including cancelling the pick, an invalid path or a
                // failed link in a view that cannot take it. The message lists the likely causes.
                System.Windows.Forms.MessageBox.Show("同步轴网失败，可能的原因包括：\n 1:CAD链接文件路径错误\n 2:未正确拾取CAD链接文件的图元\n 3:需要载入图形的视图不是当前活动视图");
            }
        }

        //同步CAD链接轴网（新建）
        private void button9_Click(object sender, RoutedEventArgs e)
        {
            // Pairs host grids with curves picked from the DWG layer, then deletes host grids
            // without a partner and creates grids for unpaired curves in one transaction.
            this.Close();
            try
            {
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Document doc = uidoc.Document;

                string CadPath = this.textBox1.Text;
                string CadName = CadPath.Substring(CadPath.LastIndexOf("\\") + 1);
                if (CadName.Contains(".dwg"))
                {
                    CadName = CadName.Replace(".dwg", "");
                }

                bool bCad = false;
                CADLinkType cADLinkType = null;
                FilteredElementCollector filterT = new FilteredElementCollector(doc);
                filterT = filterT.OfClass(typeof(ImportInstance));
                foreach (Element e1 in filterT)
                {

                    cADLinkType = doc.GetElement(e1.GetTypeId()) as CADLinkType;
                    string strAPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(cADLinkType.GetExternalFileReference().GetAbsolutePath());
                    if (CadPath == strAPath)
                    {
                        bCad = true;
                        break;
                    }
                }

                // Only an existing CAD link with the matching path allows picking. Otherwise the
                // user is offered to create the link.
                if (bCad)
                {
                    TaskDialog td = new TaskDialog("消息提醒");
                    td.MainContent = "          请确定CAD链接已放置到正确位置";
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【拾取CAD链接文件中的轴线开始复制】");
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【取消并退出】");
                    TaskDialogResult res = td.Show();
                    switch (res)
                    {
                        case TaskDialogResult.CommandLink1:

                            List<MyProjectInfo.CSimAxis_Rev> AxL = new List<MyProjectInfo.CSimAxis_Rev>();
                            ////---------讲原有的轴网写入新的轴网------------     
                            Reference refer = uidoc.Selection.PickObject(ObjectType.PointOnElement, "选择轴线所在图层");
                            String GId = refer.ConvertToStableRepresentation(doc);
                            Element pickElem = doc.GetElement(refer);
                            //拾取成功
                            GeometryElement gel = pickElem.get_Geometry(new Options());
                            // The picked curve's graphics style selects the layer, as in the CAD
                            // change handler.
                            GeometryObject selgo = pickElem.GetGeometryObjectFromReference(refer);
                            //拾取出来的图形项
                            Category selCate = null;
                            ElementId selGraphicStylesId = null;
                            if (selgo.GraphicsStyleId != ElementId.InvalidElementId)
                            {
                                selGraphicStylesId = selgo.GraphicsStyleId;
                                GraphicsStyle gs = doc.GetElement(selgo.GraphicsStyleId) as GraphicsStyle;
                                if (gs != null)
                                {
                                    selCate = gs.GraphicsStyleCategory;
                                }
                            }

                            // Each point of the symbol geometry is mapped through the Transform of
                            // its GeometryInstance, so the new grids follow the link's current
                            // placement.
                            foreach (GeometryObject gObj in gel)
                            {
                                //寻找实例的图元集合
                                GeometryInstance gIns = gObj as GeometryInstance; Transform trf = gIns.Transform;
                                if (null != gIns)
                                {
                                    foreach (GeometryObject gobj in gIns.SymbolGeometry)
                                    {
                                        if (gobj.GraphicsStyleId.IntegerValue == selGraphicStylesId.IntegerValue)
                                        {
                                            if (gobj.GetType().ToString() == "Autodesk.Revit.DB.NurbSpline")
                                            {
                                            }
                                            else if (gobj.GetType().ToString() == "Autodesk.Revit.DB.Line")
                                            {
                                                Line line = gobj as Line;
                                                MyProjectInfo.CSimAxis_Rev cadAxis = new MyProjectInfo.CSimAxis_Rev();
                                                XYZ p1 = trf.OfPoint(line.GetEndPoint(0));
                                                XYZ p2 = trf.OfPoint(line.GetEndPoint(1));

                                                cadAxis.Axis.Stx = p1.X * 304.8;
                                                cadAxis.Axis.Sty = p1.Y * 304.8;
                                                cadAxis.Axis.Endx = p2.X * 304.8;
                                                cadAxis.Axis.Endy = p2.Y * 304.8;
                                                cadAxis.IsCurved = false;

                                                AxL.Add(cadAxis);
                                            }
                                            else if (gobj.GetType().ToString() == "Autodesk.Revit.DB.Arc")
                                            {
                                                Arc arc = gobj as Arc;
                                                MyProjectInfo.CSimAxis_Rev cadAxis = new MyProjectInfo.CSimAxis_Rev();
                                                XYZ p1 = trf.OfPoint(arc.GetEndPoint(0));
                                                XYZ p2 = trf.OfPoint(arc.GetEndPoint(1));
                                                XYZ p3 = trf.OfPoint(arc.Evaluate(0.5, true));

                                                cadAxis.Axis.Stx = p1.X * 304.8;
                                                cadAxis.Axis.Sty = p1.Y * 304.8;
                                                cadAxis.Axis.Endx = p2.X * 304.8;
                                                cadAxis.Axis.Endy = p2.Y * 304.8;


                                                cadAxis.PtOnArc.x = p3.X * 304.8;
                                                cadAxis.PtOnArc.y = p3.Y * 304.8;
                                                cadAxis.IsCurved = true;
                                                AxL.Add(cadAxis);

                                            }
                                            else if (gobj.GetType().ToString() == "Autodesk.Revit.DB.PolyLine")
                                            {
                                                PolyLine polyLine = gobj as PolyLine;
                                                IList<XYZ> iPoly = polyLine.GetCoordinates();


                                                MyProjectInfo.CSimAxis_Rev cadAxis = new MyProjectInfo.CSimAxis_Rev();
                                                // Only the first and last polyline vertices become
                                                // the grid's endpoints.
                                                XYZ p1 = trf.OfPoint(iPoly.First());
                                                XYZ p2 = trf.OfPoint(iPoly.Last());

                                                cadAxis.Axis.Stx = p1.X * 304.8;
                                                cadAxis.Axis.Sty = p1.Y * 304.8;
                                                cadAxis.Axis.Endx = p2.X * 304.8;
                                                cadAxis.Axis.Endy = p2.Y * 304.8;
                                                cadAxis.IsCurved = false;

                                                AxL.Add(cadAxis);
                                            }
                                        }
                                    }
                                }
                            }

                            MyProjectInfo.CSimProject_Rev tProject = new MyProjectInfo.CSimProject_Rev(commandData);
                            tProject.GetAxisInfo_Rev(doc);

                            // A host with no grids gets every collected DWG curve through
                            // CreateAxis_Rev with false as the last argument, where the Revit
                            // create handler passes true.
                            if (tProject.AxisNum_Rev == 0)
                            {
                                tProject.CreateAxis_Rev(doc, AxL, false);
                            }
                            else
                            {
                                // The pool of unpaired DWG curve indices starts at 0, matching
                                // AxL.
                                MyClass.CDataContainer dCont = new MyClass.CDataContainer(0, AxL.Count);

                                for (int i = 1; i <= tProject.AxisNum_Rev; i++)
                                {
                                    if (tProject.Axis_Rev[i].IsCurved == false)
                                    {
                                        for (int j = 0; j < dCont.Count; j++)
                                        {
                                            int dId = dCont.NextData();
                                            if (AxL[dId].IsCurved == false)
                                            {
                                                if (MyMath.MathCal.IfParallel(tProject.Axis_Rev[i].Axis, AxL[dId].Axis, 0.01))
                                                {
                                                    //判断坐标是否相近
                                                    if (MyMath.MathCal.CalDist(tProject.Axis_Rev[i].Axis, AxL[dId].Axis, 0.001) < 0.01)
                                                    {
                                                        // A matched host grid keeps its own name, so no
                                                        // renaming arises later in this handler.
                                                        tProject.Axis_Rev[i].newAxisName = tProject.Axis_Rev[i].AxisName;
                                                        dCont.DataDecrease(dId);
                                                        j = dCont.Count + 2;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int j = 0; j < dCont.Count; j++)
                                        {
                                            int dId = dCont.NextData();
                                            if (AxL[dId].IsCurved == true)
                                            {
                                                tProject.Axis_Rev[i].GetRadiusAndCenter();
                                                AxL[dId].GetRadiusAndCenter();
                                                if (MyMath.MathCal.IsNumAlmostEqual(tProject.Axis_Rev[i].Radius, AxL[dId].Radius, 0.01) && MyMath.MathCal.CalDist(tProject.Axis_Rev[i].Center, AxL[dId].Center) < 0.01)
                                                {
                                                    tProject.Axis_Rev[i].newAxisName = tProject.Axis_Rev[i].AxisName;
                                                    dCont.DataDecrease(dId);
                                                    j = dCont.Count + 2;
                                                }
                                            }
                                        }
                                    }
                                }


                                // The edits run in one transaction with the same failure handling
                                // as the Revit create handler. An exception anywhere inside rolls
                                // everything back.
                                using (Transaction trans = new Transaction(doc, "同步轴网"))
                                {
                                    FailureHandlingOptions fhoption = trans.GetFailureHandlingOptions();
                                    MyClass.MyFailuresPreProcessor myPreProcessor = new MyClass.MyFailuresPreProcessor();

                                    fhoption.SetFailuresPreprocessor(myPreProcessor);
                                    fhoption.SetClearAfterRollback(true);
                                    trans.SetFailureHandlingOptions(fhoption);

                                    trans.Start();

                                    // Host grids with no DWG counterpart are deleted. No rename
                                    // pass is needed, because matched grids keep their names.
                                    for (int i = 1; i <= tProject.AxisNum_Rev; i++)
                                    {
                                        if (tProject.Axis_Rev[i].newAxisName == null)
                                        {
                                            doc.Delete(tProject.Axis_Rev[i].AxisId);
                                        }
                                    }

                                    // Unpaired DWG curves become new host grids spanning the
                                    // sorted level range.
                                    if (dCont.Count > 0)
                                    {
                                        //求标高
                                        List<Level> viewLevelList = new List<Level>();
                                        FilteredElementCollector filter_Level = new FilteredElementCollector(doc);
                                        IList<Element> levels = filter_Level.OfClass(typeof(Autodesk.Revit.DB.Level)).ToElements();
                                        foreach (var l in levels)
                                        {
                                            viewLevelList.Add(l as Autodesk.Revit.DB.Level);
                                        }
                                        viewLevelList.Sort((a, b) => a.Elevation.CompareTo(b.Elevation));


                                        for (int i = 0; i < dCont.Count; i++)
                                        {
                                            int dataI = dCont.Data[i];

                                            if (AxL[dataI].IsCurved == false)
                                            {
                                                // Grids from DWG curves are not named here, so they
                                                // keep the name Revit gives them on creation.
                                                Grid newAxis = Grid.Create(doc, AxL[dataI].Axis.ToLine(0));
                                                // Extents follow the same rule as in the Revit
                                                // create handler: lowest to highest level, or one
                                                // level plus 1 foot. With no levels the transaction
                                                // rolls back.
                                                if (viewLevelList.Count > 1)
                                                {
                                                    newAxis.SetVerticalExtents(viewLevelList.First().Elevation, viewLevelList.Last().Elevation);
                                                }
                                                else
                                                {
                                                    newAxis.SetVerticalExtents(viewLevelList.First().Elevation, viewLevelList.First().Elevation + 1);
                                                }
                                            }
                                            else
                                            {
                                                // Curved entries become three-point arcs built from
                                                // their ends and midpoint, all in the transformed
                                                // millimetre data.
                                                Arc arc = Arc.Create(AxL[dataI].Axis.GetPoint(true).ToXYZ(), AxL[dataI].Axis.GetPoint(false).ToXYZ(), AxL[dataI].PtOnArc.ToXYZ());
                                                Grid newAxis = Grid.Create(doc, arc);
                                                if (viewLevelList.Count > 1)
                                                {
                                                    newAxis.SetVerticalExtents(viewLevelList.First().Elevation, viewLevelList.Last().Elevation);
                                                }
                                                else
                                                {
                                                    newAxis.SetVerticalExtents(viewLevelList.First().Elevation, viewLevelList.First().Elevation + 1);
                                                }




                                            }

                                        }








                                    }

                                    // Commit applies the deletions and new grids together, and
                                    // failures are processed through the preprocessor set above.
                                    trans.Commit();
                                }

                            }



                            break;
                        case TaskDialogResult.CommandLink2:
                            break;
                    }
                }
                else
                {
                    // Offers to link the DWG when no matching CAD link exists, as in the CAD
                    // change handler.
                    TaskDialog td = new TaskDialog("消息提醒");
                    td.MainContent = "CAD链接未载入，请先载入链接并调整好位置后再执行该操作";
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【载入CAD链接】");
                    td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【取消并退出】");
                    TaskDialogResult res = td.Show();

                    switch (res)
                    {
                        case TaskDialogResult.CommandLink1:

                            //创建CAD链接
                            using (Transaction trans = new Transaction(doc, "载入CAD链接"))
                            {
                                trans.Start();
                                String CADLinkPath = this.textBox1.Text;

                                DWGImportOptions dwgImportOption = new DWGImportOptions();
                                dwgImportOption.AutoCorrectAlmostVHLines = true;

                                ElementId eid;
                                doc.Link(CADLinkPath, dwgImportOption, doc.ActiveView, out eid);

                                ImportInstance ImportInst = doc.GetElement(eid) as ImportInstance;
                                // Unpinning lets the user position the drawing before running the
                                // synchronisation again.
                                ImportInst.Pinned = false;


                                trans.Commit();

                            }

                            break;
                        case TaskDialogResult.CommandLink2:
                            break;
                    }
                }
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("同步轴网失败，可能的原因包括：\n 1:CAD链接文件路径错误\n 2:未正确拾取CAD链接文件的图元\n 3:需要载入图形的视图不是当前活动视图");
            }
        }

        //**********************************************************


        /// <summary>
        /// "选择Revit链接地址(rvt文件）"按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Sets only the .rvt text box. The path is saved to Axis.dat the next time the window
            // closes.
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            openFileDialog1.Title = "确定链接文件路径";

            // The filter limits the dialog to .rvt files. FileName is preset to a prompt string,
            // which shows as the initial text in the name field.
            openFileDialog1.Filter = "rvt文件|*.rvt";
            openFileDialog1.FileName = "请选择链接文件！";


            // The box changes only when the dialog result's name is "OK". A cancel leaves the
            // previous path in place.
            if (openFileDialog1.ShowDialog().ToString() == "OK")
            {
                this.textBox.Text = openFileDialog1.FileName;
            }
        }

        /// <summary>
        /// "选择CAD链接地址(dwg文件）"按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Sets only the .dwg text box, the mirror of the .rvt chooser.
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            openFileDialog1.Title = "确定链接文件路径";

            openFileDialog1.Filter = "dwg文件|*.dwg";
            openFileDialog1.FileName = "请选择链接文件！";

            // As with the .rvt chooser, cancelling leaves the previous DWG path unchanged.
            if (openFileDialog1.ShowDialog().ToString() == "OK")
            {
                this.textBox1.Text = openFileDialog1.FileName;
            }
        }

        /// <summary>
        /// Removes the Revit link instance whose path matches textBox. Closing first saves the
        /// paths through Window_Closing.
        /// </summary>
        private void button3_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

            try
            {
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                Document doc = uidoc.Document;

                string LnkPath = this.textBox.Text;
                string LnkName = LnkPath.Substring(LnkPath.LastIndexOf("\\") + 1);
                if (LnkName.Contains(".rvt"))
                {
                    LnkName = LnkName.Replace(".rvt", "");
                }

                RevitLinkType revitLinkType = null;
                RevitLinkInstance revitLinkInstance = null;
                FilteredElementCollector filterT = new FilteredElementCollector(doc);
                filterT = filterT.OfClass(typeof(RevitLinkInstance));
                // This lookup keys on revitLinkInstance, which is set only on a match. The last
                // value of revitLinkType after the loop does not matter here.
                foreach (Element e1 in filterT)
                {

                    revitLinkType = doc.GetElement(e1.GetTypeId()) as RevitLinkType;
                    string strAPath = ModelPathUtils.ConvertModelPathToUserVisiblePath(revitLinkType.GetExternalFileReference().GetAbsolutePath());
                    if (strAPath == LnkPath)
                    {
                        revitLinkInstance = e1 as RevitLinkInstance;
                        break;
                    }
                }

                // A null instance means no link with this exact path exists in the host, and the
                // user is told so.
                if (revitLinkInstance != null)
                {
                    using (Transaction trans = new Transaction(doc, "移除Revit链接"))
                    {
                        trans.Start();

                        // Only the matched instance is deleted, inside its own transaction. The
                        // success message follows the commit.
                        doc.Delete(revitLinkInstance.Id);

                        trans.Commit();
                    }
                    System.Windows.Forms.MessageBox.Show("Reivit链接已成功移除！");
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Revit链接不存在或已被移除！");
                }


            }
            catch
            {
                // Any exception in the lookup or the deletion ends here with one message.
                System.Windows.Forms.MessageBox.Show("操作失败，请检查Revit链接路径是否有误！");

            }
        }

        private void button7_Click(object sender, RoutedEventArgs e)
        {
            // Closing first saves both paths, then the DWG path is handed to ReMoveCAD.
            this.Close();
            MyFunction.Function.ReMoveCAD(commandData, this.textBox1.Text);
        }

    }
}
