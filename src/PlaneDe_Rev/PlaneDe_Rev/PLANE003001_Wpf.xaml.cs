/*
 * Keeps a grid of family file paths that the user can add to, delete from, browse for and place in
 * the model. Plane003001.LoadData fills the list when the window opens, and SaveData writes it
 * back when the window closes, so grid edits are kept only through that closing step.
 */
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using MyProjectInfo;

namespace PlaneDe_Rev
{
    /// <summary>
    /// 文注加载.xaml 的交互逻辑
    /// </summary>
    public partial class PLANE003001_Wpf : Window
    {
        public Document doc;
        public UIDocument uidoc;
        private ExternalCommandData commandData;
        public PLANE003001_Wpf(Document Doc, UIDocument Uidoc, ExternalCommandData CommandData)
        {
            InitializeComponent();
            doc = Doc;
            uidoc = Uidoc;
            commandData = CommandData;
            // LoadData runs before the grid is bound to TextInfoList, so the grid receives the
            // list as loaded.
            Plane003001.LoadData(commandData);
            dataGrid.DataContext = Plane003001.TextInfoList;
        }


        public PLANE003001 Plane003001 = new PLANE003001();
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Plane003001.SaveData(commandData);
            //把本窗口集合里暂存的参数数据写入扩展存储
        }



        private void mybutton_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, and the click then does nothing.
            int index = dataGrid.SelectedIndex;
            if (index >= 0)
            {
                var FileDig = new System.Windows.Forms.OpenFileDialog //打开文件
                {
                    Title = "指定族文件路径",
                    Filter = "rfa文件|*.rfa",
                    FileName = "请选择族文件！",
                };
                if (FileDig.ShowDialog().ToString() == "OK")
                {
                    //参数 = 窗口 -> 文本框.Text （注意修改相应的数据）
                    Plane003001.TextInfoList[index].TextPath = FileDig.FileName;
                }
            }
        }

        private void mybutton_Click_1(object sender, RoutedEventArgs e)
        {
            int index = dataGrid.SelectedIndex;
            if (index >= 0)
            {
                // Closing first raises Window_Closing, which saves the list, including a path just
                // browsed, before PlaceText runs with the selected row's path.
                this.Close();
                MyFunction.Function.PlaceText(doc, uidoc, Plane003001.TextInfoList[index].TextPath);
            }
        }

        private void button11_Click(object sender, RoutedEventArgs e)
        {
            // New rows start with null values; selecting the new last row and focusing the grid
            // lets the user fill it in at once.
            Plane003001.TextInfoList.Add(new CSimTextInfo(null, null));
            dataGrid.SelectedIndex = Plane003001.TextInfoList.Count - 1;
            dataGrid.Focus();
        }

        private void button12_Click(object sender, RoutedEventArgs e)
        {
            int index = dataGrid.SelectedIndex;
            if (index >= 0)
            {
                Plane003001.TextInfoList.RemoveAt(index);
                // The selection moves to the row that slid into the deleted one's place, or to the
                // new last row. For example, deleting index 2 of 3 rows selects index 1, while
                // deleting index 0 selects the former second row, now at index 0. Deleting the
                // only row leaves nothing selected.
                if (index > Plane003001.TextInfoList.Count - 1)
                {
                    if (Plane003001.TextInfoList.Count - 1 >= 0)
                        dataGrid.SelectedIndex = Plane003001.TextInfoList.Count - 1;
                    dataGrid.Focus();
                }
                else
                {
                    dataGrid.SelectedIndex = index;
                    dataGrid.Focus();
                }
            }
            else
            {
                MessageBox.Show("请先选中需要删除的项!");
            }

        }

        private void button13_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
