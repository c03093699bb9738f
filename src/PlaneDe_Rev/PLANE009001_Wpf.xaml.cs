/*
 * A WPF window for editing a list of text style rows and applying them to the open Revit document.
 * The constructor loads the rows through PLANE009001.LoadData and binds the grid to its
 * TextTypeList, which both buttons and the closing handler then read and write. The confirm button
 * parses each row's size and scale into numbers, runs the two document-wide Function routines,
 * then visits a fixed set of annotation, tag and title block family symbols with a per-symbol
 * routine while driving a progress bar. Closing parses the rows again, marks the edited ones, and
 * saves them through SaveData; while a confirm run is in progress, the window refuses to close.
 */
namespace PlaneDe_Rev
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using MyProjectInfo;
    using MyFunction;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// plane009001_Wpf.xaml 的交互逻辑
    /// </summary>
    public partial class PLANE009001_Wpf : Window
    {
        /// <summary>
        /// 当前打开的文档
        /// </summary>
        public Document doc;

        /// <summary>
        /// 当前打开的UI文档
        /// </summary>
        public UIDocument uidoc;

        /// <summary>
        /// 外部命令数据对象,包含应用程序和已选元素等信息
        /// </summary>
        private ExternalCommandData commandData;
        /// <summary>
        /// 自定义的绘制对象
        /// </summary>
        public PLANE009001 Plane009001 = new PLANE009001();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="Doc">当前文档</param>
        /// <param name="Uidoc">当前UI文档</param>
        /// <param name="CommandData">外部命令数据</param>
        public PLANE009001_Wpf(Document Doc, UIDocument Uidoc, ExternalCommandData CommandData)
        {
            // InitializeComponent must run first, because dataGrid only exists once the XAML is
            // loaded.
            InitializeComponent();
            this.doc = Doc;
            this.uidoc = Uidoc;
            this.commandData = CommandData;
            // LoadData fills TextTypeList before the grid is bound, so the grid shows the loaded
            // rows as soon as it opens.
            this.Plane009001.LoadData(this.commandData);
            this.dataGrid.DataContext = this.Plane009001.TextTypeList;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button13_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 窗口关闭后的执行事件
        /// </summary>
        /// <param name="sender">参数1</param>
        /// <param name="e">参数2</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // button2_Click disables the window and calls DoEvents in its loop, so a close request
            // can arrive mid-run; cancelling it here keeps the window open until the style changes
            // finish.
            if (!this.IsEnabled)
            {
                //正在修改文字样式
                e.Cancel = true;
                return;
            }
            // Any failure while parsing or saving cancels the close, so invalid input is never
            // saved and the user stays in the window to correct it.
            try
            {
                for (int i = 0; i < this.Plane009001.TextTypeList.Count; i++)
                {
                    // theSize and theScal are the numeric forms of the editable TextSize and
                    // TextScale columns, and they are refreshed from the grid values before
                    // saving.
                    this.Plane009001.TextTypeList[i].theSize = Convert.ToDouble(this.Plane009001.TextTypeList[i].TextSize);
                    this.Plane009001.TextTypeList[i].theScal = Convert.ToDouble(this.Plane009001.TextTypeList[i].TextScale);
                    // A row counts as changed if its type, size or scale differs from the Old
                    // value it was loaded with; ifChange is only ever set here, never cleared, so
                    // a row flagged earlier stays flagged.
                    if ((this.Plane009001.TextTypeList[i].TextType != this.Plane009001.TextTypeList[i].OldTextType) || (this.Plane009001.TextTypeList[i].TextSize != this.Plane009001.TextTypeList[i].OldTextSize) || (this.Plane009001.TextTypeList[i].TextScale != this.Plane009001.TextTypeList[i].OldTextScale))
                    {
                        this.Plane009001.TextTypeList[i].ifChange = true;
                    }
                }
                // SaveData runs only after every row has parsed, because a parse failure jumps
                // straight to the catch block.
                this.Plane009001.SaveData(this.commandData);
            }
            catch
            {
                // Cancelling keeps the window open so the bad entry can be fixed and the close
                // tried again.
                e.Cancel = true;
                MessageBox.Show("数据格式有误，请检查!");
            }
        }
        //确定
        /// <summary>
        /// 确认
        /// </summary>
        /// <param name="sender">参数1</param>
        /// <param name="e">参数2</param>
        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the window blocks further input and makes Window_Closing cancel any close
            // request until the finally block enables it again.
            this.IsEnabled = false;
            try
            {
                // Numeric values must be refreshed before the Function calls, because those calls
                // receive the whole Plane009001 object rather than the grid text.
                for (int i = 0; i < this.Plane009001.TextTypeList.Count; i++)
                {
                    this.Plane009001.TextTypeList[i].theSize = Convert.ToDouble(this.Plane009001.TextTypeList[i].TextSize);
                    this.Plane009001.TextTypeList[i].theScal = Convert.ToDouble(this.Plane009001.TextTypeList[i].TextScale);
                }
                Function.ChangFontType1(this.doc, this.Plane009001);    //这里是修改全局文字样式  
                Function.ChangFontType2(this.doc, this.Plane009001);
                // The collector gathers FamilySymbol types whose category is one of six
                // annotation, tag or title block categories; the OR chain is built up pairwise
                // because each LogicalOrFilter here takes two filters.
                FilteredElementCollector collector = new FilteredElementCollector(this.doc);
                ElementClassFilter symbolFilter = new ElementClassFilter(typeof(FamilySymbol));
                ElementCategoryFilter annotationFilter = new ElementCategoryFilter(BuiltInCategory.OST_AnnotationSymbols);
                ElementCategoryFilter genericAnnotationFilter = new ElementCategoryFilter(BuiltInCategory.OST_GenericAnnotation);
                ElementCategoryFilter titleBlockFilter = new ElementCategoryFilter(BuiltInCategory.OST_TitleBlocks);
                ElementCategoryFilter beamTagFilter = new ElementCategoryFilter(BuiltInCategory.OST_BeamTags);
                ElementCategoryFilter columnTagFilter = new ElementCategoryFilter(BuiltInCategory.OST_ColumnTags);
                ElementCategoryFilter framingTagFilter = new ElementCategoryFilter(BuiltInCategory.OST_StructuralFramingTags);
                LogicalOrFilter orFilter = new LogicalOrFilter(annotationFilter, genericAnnotationFilter);
                orFilter = new LogicalOrFilter(orFilter, titleBlockFilter);
                orFilter = new LogicalOrFilter(orFilter, beamTagFilter);
                orFilter = new LogicalOrFilter(orFilter, columnTagFilter);
                orFilter = new LogicalOrFilter(orFilter, framingTagFilter);
                // The AND with the class filter limits matches to family types, so every element
                // cast to FamilySymbol below comes from that class.
                LogicalAndFilter LandF = new LogicalAndFilter(symbolFilter, orFilter);
                IList<Element> FamilySymbolList = collector.WherePasses(LandF).ToElements();
                int count = 0;
                // The bar shows progress across all collected symbols, not only the ones whose
                // names match.
                progressBar.Visibility = System.Windows.Visibility.Visible;
                foreach (Element element in FamilySymbolList)
                {
                    FamilySymbol FS = element as FamilySymbol;
                    // Only symbols with one of these exact type names, or whose family name
                    // contains either of two substrings, get the per-symbol text update; all other
                    // symbols are still counted for progress.
                    if ((FS.Name == "梁集中标注(3mm)") || (FS.Name == "梁原位分段标注(3mm)") ||
                        (FS.Name == "梁原位上部钢筋(3mm)") ||//文字更新
                        (FS.Name == "梁原位下部钢筋(3mm)") ||
                        (FS.Name == "小跨梁配筋表_表头") ||
                        (FS.Name == "吊筋+附加箍筋") ||
                        (FS.Name == "简洁显示_标高(局部)") ||
                        (FS.Name == "简洁显示_标高(整体)") ||
                        (FS.Name == "小跨梁配筋表_表头") ||
                        (FS.Name == "小跨梁配筋表_内容") ||
                        (FS.Name == "文字_正文") ||
                        (FS.Name == "文字_表格文字") ||
                        (FS.Name == "文字_详图名") ||
                        (FS.Name == "文字_图纸名称") ||
                        (FS.Name == "附注_结构平面") ||
                        (FS.Name == "附注_通用") ||
                        (FS.Name == "S_柱类型标记") ||
                        (FS.Name == "S_梁类型标记") ||
                        (FS.Name == "S_墙类型标记") ||
                        (FS.Name == "S_板类型标记") ||
                        (FS.Name == "S_柱类型标记_无引线") ||
                        (FS.Name == "S_柱编号标记") ||
                        (FS.Name == "注释线") ||
                        (FS.Name == "层高表_内容") ||
                        (FS.Name == "层高表_表头") ||
                        (FS.Name == "板负筋_常规") ||
                        (FS.Name == "板负筋_右侧通长") ||
                        (FS.Name == "板负筋_左侧通长") ||
                        (FS.Name == "板正筋_常规") ||
                        (FS.Name == "附注_楼板配筋图") ||
                        (FS.Name == "注释_局部通长") ||
                        (FS.Name == "柱编号") ||
                        (FS.Name == "柱集中标注") ||
                        (FS.Name == "矩形柱详图组件0") ||
                        (FS.Name == "矩形柱详图组件1") ||
                        (FS.Name == "矩形柱详图组件2") ||
                        (FS.Name == "矩形柱详图组件3") ||
                        (FS.Name == "矩形柱详图组件4") ||
                        (FS.Name == "矩形柱详图组件5") ||
                        (FS.Name == "矩形柱详图组件6") ||
                        (FS.Name == "矩形柱详图组件7") ||
                        (FS.Name == "矩形柱表_表头") ||
                        (FS.Name == "矩形柱表_内容") ||
                        (FS.Name == "梯形柱表_表头") ||
                        (FS.Name == "梯形柱表_内容") ||
                        (FS.Name == "异形柱表_表头") ||
                        (FS.Name == "异形柱表_内容") ||
                        (FS.Name == "圆形柱表_表头") ||
                        (FS.Name == "圆形柱表_内容") ||
                        (FS.Name == "柱表_编号") ||
                        (FS.Name == "L型柱详图") ||
                        (FS.Name == "T型柱详图") ||
                        (FS.Name == "十字型柱详图") ||
                        (FS.Name == "圆柱详图6") ||
                        (FS.Name == "圆柱详图8") ||
                        (FS.Name == "圆柱详图10") ||
                        (FS.Name == "圆柱详图12") ||
                        (FS.Name == "圆柱详图16") ||
                        (FS.Name == "圆柱详图20") ||
                        (FS.Name == "圆柱详图24") ||
                        (FS.Name == "圆柱详图28") ||
                        (FS.Name == "圆柱详图32") ||
                        (FS.Family.Name.Contains("配筋范围框")) || //名称包含【配筋范围框】
                        (FS.Family.Name.Contains("箍筋引线")) ||     //名称包含【箍筋引线】
                        (FS.Name == "边缘构件编号_截面注写") ||
                        (FS.Name == "边缘构件编号_列表注写") ||
                        (FS.Name == "普通墙身编号_平面") ||
                        (FS.Name == "墙身配筋表_表头") ||
                        (FS.Name == "墙身配筋表_内容") ||
                        (FS.Name == "表格注释内容") ||
                        (FS.Name == "详图_图框") ||
                        (FS.Name == "附注_剪力墙平法施工图"))
                    {
                        // This three-argument overload applies the chosen styles to one symbol,
                        // unlike the document-wide call made earlier.
                        Function.ChangFontType2(this.doc, FS, this.Plane009001);    //这里加入文字调整                          
                    }
                    count++;
                    // Integer percentage, rounded down; for example, the 3rd of 7 symbols gives
                    // 300 / 7 = 42. An empty list never enters the loop, so there is no division
                    // by zero.
                    progressBar.Value = (100 * count) / FamilySymbolList.Count;
                    // DoEvents lets the window repaint the progress bar during this long
                    // synchronous loop; it also processes other messages, which is why
                    // Window_Closing checks IsEnabled.
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            catch (FormatException)
            {
                // A FormatException is reported with the same message Window_Closing uses; any
                // other exception shows its own message.
                MessageBox.Show("数据格式有误，请检查!");
            }
            catch (Exception ex)
            {
                MessageBox.Show("修改文字样式时发生异常：" + ex.Message);
            }
            finally
            {
                // The finally block hides the bar and enables the window again on success and on
                // every caught error, so closing becomes possible once more.
                progressBar.Visibility = System.Windows.Visibility.Hidden;
                this.IsEnabled = true;
            }
        }
    }
}
