using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

using Microsoft.Win32;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;


namespace PlaneDe_Rev
{
    /// <summary>
    /// Interaction logic for plane001001sub001_Wpf.xaml
    /// </summary>
    public partial class PLANE001001sub001_Wpf : Window
    {
        public Document doc = null;
        public ExternalCommandData commandData = null;
        MyProjectInfo.PLANE001001 plane001001 = new MyProjectInfo.PLANE001001();
        PlaneDe_Rev.PLANE001001_Wpf plane001001_Wpf = new PLANE001001_Wpf();


        /// <summary>
        /// Index into plane001001.ModelRelate. Every handler reads and writes this one entry.
        /// </summary>
        int index = -1;
        double mid_X = 0;
        double mid_Y = 0;
        /// <summary>
        /// Edits the offset of one related model entry. Offsets are in millimetres and Revit
        /// lengths are in feet, so the code converts with 304.8 throughout.
        /// </summary>
        public PLANE001001sub001_Wpf(Document Doc, ExternalCommandData CommandData,ref MyProjectInfo.PLANE001001 Plane001001, PLANE001001_Wpf Plane001001_Wpf, int Index)
        {
            InitializeComponent();

            doc = Doc;
            commandData = CommandData;
            plane001001 = Plane001001;
            plane001001_Wpf = Plane001001_Wpf;
            index = Index;

            // Once the model is already in the document, the three offset boxes and all three
            // buttons are locked, so the offset can only be viewed.
            if(MyFunction.Function.IfModelExist(doc, plane001001.ModelRelate[index].ModelId))
            {
                textBox.IsEnabled = false;
                textBox1.IsEnabled = false;
                textBox2.IsEnabled = false;
                button.IsEnabled = false;
                button1.IsEnabled = false;
                button2.IsEnabled = false;
            }


            // 在串联宣告物件-相对坐标值:
            this.DataContext = plane001001.ModelRelate[index];
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Every close passes through here, including the Close calls in button_Click. Text that is
        /// not a number cancels the close and keeps the window open.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                plane001001.ModelRelate[index].Off_X = Convert.ToDouble(this.textBox.Text);
                plane001001.ModelRelate[index].Off_Y = Convert.ToDouble(this.textBox1.Text);
                plane001001.ModelRelate[index].Off_Z = Convert.ToDouble(this.textBox2.Text);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("偏移量须为数字!");
                e.Cancel = true;
                return;
            }

            // Whole-number format, so offsets 1234.6, -20.2 and 0 give "(1235,-20,0)".
            plane001001.ModelRelate[index].DevVector = "(" + plane001001.ModelRelate[index].Off_X.ToString("f0") + "," + plane001001.ModelRelate[index].Off_Y.ToString("f0") + "," + plane001001.ModelRelate[index].Off_Z.ToString("f0") + ")";
        }

        /// <summary>
        /// Hides this window and its parent, then draws a temporary first-floor plan. The user
        /// picks two points, and their difference is added to the offset. The temporary level is
        /// deleted afterwards whether or not the picking succeeds.
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Hidden;
            plane001001_Wpf.Visibility = Visibility.Hidden;


            TaskDialog mainDialog = new TaskDialog("消息提醒");

            //主要的描述和建议执行的操作
            mainDialog.MainContent = "BIMI将为您生成首层平面简图以方便您拾取偏移量，请选择需要进行的操作";


            mainDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【生成简图以拾取偏移量】");
            mainDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【取消并退出】");
            TaskDialogResult tResult = mainDialog.Show();
            if (tResult == TaskDialogResult.CommandLink1)
            {

                MyProjectInfo.CSimProject_Rev simProject_Rev = new MyProjectInfo.CSimProject_Rev(commandData);
              
                Autodesk.Revit.DB.Rectangle Rec = MyFunction.Function.GetWindowRectangle(commandData);             
                simProject_Rev.MyWinPro = new MyWindows.TheWindows(Rec);
                IntPtr mHwnd=System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                MyClass.WindowWrapper revit_hwnd = new MyClass.WindowWrapper(mHwnd);
                simProject_Rev.MyWinPro.Show(revit_hwnd);

                
                try
                {     
                    simProject_Rev.MyWinPro.ProSet(100, true, "正在整理模型数据......");
                    System.Windows.Forms.Application.DoEvents();                   
                    int A = -3;
              
                    // Data file path is <RevitModelPath>\<RevitProName>[ProData]\ID<ModelId>.pro.
                    // For example, project "P" with id 3 gives "...\P[ProData]\ID3.pro".
                    // DataLoading_Rev below rebuilds the same path.
                    A = MyDataInterface.DATAInterface.Main(plane001001.ModelRelate[index], plane001001.RevitModelPath + "\\" + plane001001.RevitProName + "[ProData]\\ID" + plane001001.ModelRelate[index].ModelId.ToString() + ".pro", simProject_Rev.SoftPath);

                    // Zero or below ends quietly, 404 means a network failure, and above 10000
                    // means an authorization failure. Any other positive value continues.
                    if (A <= 0)
                    {
                        simProject_Rev.MyWinPro.Close();
                        return;
                    }
                    else if (A == 404)
                    {
                        simProject_Rev.MyWinPro.Close();
                        System.Windows.Forms.MessageBox.Show("网络连接异常，请检查网络连接后重试！");
                        return;
                    }
                    else if (A > 10000)
                    {
                        simProject_Rev.MyWinPro.Close();
                        MyProjectInfo.Info_Wpf info_Wpf = new MyProjectInfo.Info_Wpf("请登录笔木智绘官网购买新的授权！", "授权文件无效或已过期！");
                        info_Wpf.ShowDialog();
                        return;
                    }

                    ////清理PKPM未知杆件报错信息
                    if (plane001001.ModelRelate[index].ModelType == "PKPM")
                    {
                        MyFunction.Function.ClearPKPMErrorTxt(simProject_Rev.SoftPath);
                    }

                    // From here on only Floor[1] is used. Floor and element arrays in
                    // simProject_Rev are indexed from 1.
                    simProject_Rev.DataLoading_Rev(plane001001.RevitModelPath + "\\" + plane001001.RevitProName + "[ProData]\\ID" + plane001001.ModelRelate[index].ModelId.ToString() + ".pro", plane001001, plane001001.ModelRelate[index], plane001001.ModelRelate[index].ModelType);
                    simProject_Rev.ModelId_Rev = plane001001.ModelRelate[index].ModelId;
                 
                  
                    ///构件修正
                    simProject_Rev.WallEleMerge_Rev();

                    //梁纠偏贴文字
                    simProject_Rev.PackageBeamData_Rev(plane001001, simProject_Rev.BeamSection);

                    simProject_Rev.CorClomunAng();
                    simProject_Rev.AngCorrect(plane001001.RevitModelPath, plane001001.RevitProName, true);
                    simProject_Rev.CorWallandBeam(plane001001);
                    simProject_Rev.CorrectWallElePosi_Rev();

                    //创建临时标高及视图
                    using (Transaction tran = new Transaction(doc, "创建临时标高及视图"))
                    {
                        tran.Start();

                        FilteredElementCollector viewCollector = new FilteredElementCollector(doc);
                        IList<Element> viewList = viewCollector.OfClass(typeof(ViewPlan)).ToElements();
                        bool ifView = false;
                        // The view name is a fixed prefix plus the floor level in metres to three
                        // decimals, so FloorLev 3600 gives "-3.600". A rerun at the same level
                        // reuses the existing view and its level instead of creating duplicates.
                        string viewName = "#$临_时#简_图#$-" + (Convert.ToDouble(simProject_Rev.Floor[1].FloorLev) / 1000).ToString("F3");

                        foreach (ViewPlan item in viewList)
                        {
                            if (item.Name == viewName)
                            {
                                simProject_Rev.Floor[1].view_Rev = item;
                                simProject_Rev.Floor[1].levelId_Rev = item.GenLevel.Id;
                                ifView = true;
                                break;
                            }
                        }
                        if (!ifView)
                        {
                            // FloorLev is in millimetres but Level.Create takes feet, so 3600
                            // becomes about 11.811.
                            Level aLevel = Level.Create(doc, simProject_Rev.Floor[1].FloorLev / 304.8);
                            aLevel.Name = viewName;
                            simProject_Rev.Floor[1].levelId_Rev = aLevel.Id;

                            //创建楼层平面
                            FilteredElementCollector viewTypeCollector = new FilteredElementCollector(doc);
                            ElementClassFilter viewTypeFilter = new ElementClassFilter(typeof(ViewFamilyType));
                            viewTypeCollector.WherePasses(viewTypeFilter);
                            ViewFamilyType viewFamilyType = null;
                            // The first floor-plan view type found is used. If the document has
                            // none, viewFamilyType stays null and the create call throws into the
                            // outer catch.
                            foreach (ViewFamilyType item in viewTypeCollector)
                            {
                                if (item.ViewFamily == ViewFamily.FloorPlan)
                                {
                                    viewFamilyType = item;
                                    break;
                                }
                            }
                            simProject_Rev.Floor[1].view_Rev = ViewPlan.Create(doc, viewFamilyType.Id, simProject_Rev.Floor[1].levelId_Rev);
                        }
                        tran.Commit();
                    }

                    simProject_Rev.MyWinPro.ProSet(90, true, "正在绘制首层构件简图......");
                    System.Windows.Forms.Application.DoEvents();
                    using (Transaction tran = new Transaction(doc, "创建构件简图"))
                    {
                        tran.Start();

                        ElementId SimWallId = (MyFunction.Function.LoadFamilySym(doc, simProject_Rev.SoftPath + "\\Familys_Rev\\通用模块", "结构墙_简图", "结构墙_简图")).Id;
                        FamilySymbol SimWallSymbol = doc.GetElement(SimWallId) as FamilySymbol;

                        ElementId SimBeamId = (MyFunction.Function.LoadFamilySym(doc, simProject_Rev.SoftPath + "\\Familys_Rev\\通用模块", "结构梁_简图", "结构梁_简图")).Id;
                        FamilySymbol SimBeamSymbol = doc.GetElement(SimBeamId) as FamilySymbol;

                        ElementId SimColumnId = (MyFunction.Function.LoadFamilySym(doc, simProject_Rev.SoftPath + "\\Familys_Rev\\通用模块", "结构柱_简图", "结构柱_简图")).Id;
                        FamilySymbol SimColumnSymbol = doc.GetElement(SimColumnId) as FamilySymbol;

                        //创建墙
                        for (int j = 1; j <= simProject_Rev.Floor[1].WallNum; j++)
                        {
                            simProject_Rev.Floor[1].MaxX = Math.Max(simProject_Rev.Floor[1].Wall[j].Stx, simProject_Rev.Floor[1].MaxX);
                            simProject_Rev.Floor[1].MaxX = Math.Max(simProject_Rev.Floor[1].Wall[j].Endx, simProject_Rev.Floor[1].MaxX);

                            simProject_Rev.Floor[1].MinX = Math.Min(simProject_Rev.Floor[1].Wall[j].Stx, simProject_Rev.Floor[1].MinX);
                            simProject_Rev.Floor[1].MinX = Math.Min(simProject_Rev.Floor[1].Wall[j].Endx, simProject_Rev.Floor[1].MinX);

                            simProject_Rev.Floor[1].MaxY = Math.Max(simProject_Rev.Floor[1].Wall[j].Sty, simProject_Rev.Floor[1].MaxY);
                            simProject_Rev.Floor[1].MaxY = Math.Max(simProject_Rev.Floor[1].Wall[j].Endy, simProject_Rev.Floor[1].MaxY);

                            simProject_Rev.Floor[1].MinY = Math.Min(simProject_Rev.Floor[1].Wall[j].Sty, simProject_Rev.Floor[1].MinY);
                            simProject_Rev.Floor[1].MinY = Math.Min(simProject_Rev.Floor[1].Wall[j].Endy, simProject_Rev.Floor[1].MinY);


                            try
                            {
                                simProject_Rev.CreateWallSimp(doc, 1, j, SimWallSymbol);
                            }
                            catch
                            {
                                continue;
                            }

                        }
                        //创建梁
                        for (int j = 1; j <= simProject_Rev.Floor[1].BeamCompNum; j++)
                        {
                            // Beam groups are drawn span by span, and both ends of each span widen
                            // the extents.
                            for (int k = 0; k < simProject_Rev.Floor[1].BeamComp[j].BeamSpanList.Count; k++)
                            {
                                simProject_Rev.Floor[1].MaxX = Math.Max(simProject_Rev.Floor[1].BeamComp[j].BeamSpanList[k].Stx, simProject_Rev.Floor[1].MaxX);
                                simProject_Rev.Floor[1].MaxX = Math.Max(simProject_Rev.Floor[1].BeamComp[j].BeamSpanList[k].Endx, simProject_Rev.Floor[1].MaxX);

                                simProject_Rev.Floor[1].MinX = Math.Min(simProject_Rev.Floor[1].BeamComp[j].BeamSpanList[k].Stx, simProject_Rev.Floor[1].MinX);
                                simProject_Rev.Floor[1].MinX = Math.Min(simProject_Rev.Floor[1].BeamComp[j].BeamSpanList[k].Endx, simProject_Rev.Floor[1].MinX);

                                simProject_Rev.Floor[1].MaxY = Math.Max(simProject_Rev.Floor[1].BeamComp[j].BeamSpanList[k].Sty, simProject_Rev.Floor[1].MaxY);
                                simProject_Rev.Floor[1].MaxY = Math.Max(simProject_Rev.Floor[1].BeamComp[j].BeamSpanList[k].Endy, simProject_Rev.Floor[1].MaxY);

                                simProject_Rev.Floor[1].MinY = Math.Min(simProject_Rev.Floor[1].BeamComp[j].BeamSpanList[k].Sty, simProject_Rev.Floor[1].MinY);
                                simProject_Rev.Floor[1].MinY = Math.Min(simProject_Rev.Floor[1].BeamComp[j].BeamSpanList[k].Endy, simProject_Rev.Floor[1].MinY);

                                try
                                {
                                    simProject_Rev.CreateBeamSimp(doc, 1, j, k, SimBeamSymbol);
                                }
                                catch
                                {
                                    continue;
                                }


                            }


                        }


                        //创建柱
                        for (int j = 1; j <= simProject_Rev.Floor[1].ColumnNum; j++)
                        {
                            // Columns add only their start point to the extents.
                            simProject_Rev.Floor[1].MaxX = Math.Max(simProject_Rev.Floor[1].Column[j].Stx, simProject_Rev.Floor[1].MaxX);


                            simProject_Rev.Floor[1].MinX = Math.Min(simProject_Rev.Floor[1].Column[j].Stx, simProject_Rev.Floor[1].MinX);


                            simProject_Rev.Floor[1].MaxY = Math.Max(simProject_Rev.Floor[1].Column[j].Sty, simProject_Rev.Floor[1].MaxY);


                            simProject_Rev.Floor[1].MinY = Math.Min(simProject_Rev.Floor[1].Column[j].Sty, simProject_Rev.Floor[1].MinY);

                            try
                            {
                                simProject_Rev.CreateColumnSimp(doc, 1, j, SimColumnSymbol);
                            }
                            catch
                            {
                                continue;
                            }



                        }

                        // MinX, MaxX, MinY and MaxY accumulate onto whatever values Floor[1]
                        // already held.
                        tran.Commit();
                    }
                    simProject_Rev.MyWinPro.Close();
                }
                catch
                {
                    simProject_Rev.MyWinPro.Close();
                    System.Windows.Forms.MessageBox.Show("生成首层平面简图出错!");
                    // After a failure the progress window closes and this window is shown again
                    // modally.
                    this.ShowDialog();
                    return;
                }

                //调整试图适应当前窗口
                UIDocument uidoc = commandData.Application.ActiveUIDocument;

                // The UIView is looked up after the switch, so it matches the temporary plan. If
                // no open UIView matches, uiview stays null.
                uidoc.ActiveView = simProject_Rev.Floor[1].view_Rev;
                IList<UIView> uiviews = uidoc.GetOpenUIViews();
                UIView uiview = null;
                foreach (UIView item in uiviews)
                {
                    if (item.ViewId == doc.ActiveView.Id)
                    {
                        uiview = item;
                        break;
                    }
                }
                // The zoom box pads the drawn extents by 5000 mm on each side. MinX 0 and MaxX
                // 20000 give X from about -16.40 ft to 82.02 ft. Z is the level elevation, which
                // is already in feet.
                XYZ twoCorners1 = new XYZ((simProject_Rev.Floor[1].MinX - 5000) / 304.8, (simProject_Rev.Floor[1].MinY - 5000) / 304.8, simProject_Rev.Floor[1].view_Rev.GenLevel.Elevation);
                XYZ twoCorners2 = new XYZ((simProject_Rev.Floor[1].MaxX + 5000) / 304.8, (simProject_Rev.Floor[1].MaxY + 5000) / 304.8, simProject_Rev.Floor[1].view_Rev.GenLevel.Elevation);

                uiview.ZoomAndCenterRectangle(twoCorners1, twoCorners2);



                // Pressing Esc in either PickPoint throws into the catch below. That path restores
                // the 3D view and deletes the temporary level, leaving the offset unchanged.
                try
                {
                    //开始点
                    XYZ newPoint1 = uidoc.Selection.PickPoint("指定偏移起点[Esc退出]：");
                    XYZ newPoint2 = uidoc.Selection.PickPoint("指定偏移终点[Esc退出]：");

                   
                     
                    // Picked points are in feet. The difference is converted to millimetres and
                    // added to the current offset, so a 1 ft move in X adds 304.8. Picking never
                    // changes Off_Z.
                    plane001001.ModelRelate[index].Off_X = plane001001.ModelRelate[index].Off_X + (newPoint2.X - newPoint1.X) * 304.8;
                    plane001001.ModelRelate[index].Off_Y = plane001001.ModelRelate[index].Off_Y + (newPoint2.Y - newPoint1.Y) * 304.8;
                    // One decimal here, e.g. "(304.8,0.0,0.0)". The Close below runs
                    // Window_Closing, which rebuilds this string with whole numbers.
                    plane001001.ModelRelate[index].DevVector = "(" + plane001001.ModelRelate[index].Off_X.ToString("f1") + "," + plane001001.ModelRelate[index].Off_Y.ToString("f1") + "," + plane001001.ModelRelate[index].Off_Z.ToString("f1") + ")";
               
                    FilteredElementCollector viewlist = new FilteredElementCollector(doc);
                    IList<Element> view3list = viewlist.OfClass(typeof(View3D)).ToElements();
                    View3D view3d = null;

                    foreach (Element item in view3list)
                    {
                        // The match is by exact name. If no such view exists, the active view
                        // stays on the temporary plan.
                        if (item.Name == "{三维}")
                        {
                            view3d = item as View3D;
                            break;
                        }
                    }
                    if (view3d != null)
                    {
                        uidoc.ActiveView = view3d;
                    }
                  
                    // Lets the view switch be processed before the delete transaction.
                    System.Windows.Forms.Application.DoEvents();

                    using (Transaction tran = new Transaction(doc, "清理简图"))
                    {
                        tran.Start();
                        // Deleting the temporary level also removes the plan view generated on it,
                        // which is why the active view is moved off that plan first.
                        doc.Delete(simProject_Rev.Floor[1].levelId_Rev);
                        tran.Commit();
                    }



                    // Close goes through Window_Closing, which parses the text boxes into the
                    // offsets again before the parent reopens.
                    this.Close();
                    plane001001_Wpf.ShowDialog();
                }
                catch
                {
                    //返回三维
                  
                    FilteredElementCollector viewlist = new FilteredElementCollector(doc);
                    IList<Element> view3list = viewlist.OfClass(typeof(View3D)).ToElements();
                    View3D view3d = null;

                    foreach (Element item in view3list)
                    {
                        if (item.Name == "{三维}")
                        {
                            view3d = item as View3D;
                            break;
                        }
                    }
                    if (view3d != null)
                    {
                        uidoc.ActiveView = view3d;
                    }
                
                    System.Windows.Forms.Application.DoEvents();

                    using (Transaction tran = new Transaction(doc, "清理简图"))
                    {
                        tran.Start();
                        doc.Delete(simProject_Rev.Floor[1].levelId_Rev);
                        tran.Commit();
                    }

                    this.ShowDialog();
                }
            }
            else
            {
                this.Close();
                plane001001_Wpf.ShowDialog();
            }
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Only the plan offsets are cleared, and Off_Z keeps its value.
            plane001001.ModelRelate[index].Off_X = 0;
            plane001001.ModelRelate[index].Off_Y = 0;
           
            plane001001.ModelRelate[index].DevVector = "(0,0,0)";
        }
    }
}
