using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MyProjectInfo;

namespace PlaneDe_Rev
{
    /// <summary>
    /// 子规程设置.xaml 的交互逻辑
    /// </summary>
    public partial class PLANE002001_Wpf : Window
    {
        /// <summary>
        /// Plane002001 is created with the window, so the handlers below always have an instance
        /// even before the constructor body runs.
        /// </summary>
        public Document doc;
        private ExternalCommandData commandData;
        public PLANE002001 Plane002001 = new PLANE002001();
        public PLANE002001_Wpf(Document Doc, ExternalCommandData CommandData)
        {
            InitializeComponent();
            doc = Doc;
            commandData = CommandData;
            Plane002001.GetRevitModelPath(doc, commandData, true);
            Plane002001.LoadData();
            dataGrid.DataContext = Plane002001.SeedRegulationList;
        }

        /// <summary>
        /// Every way of closing saves the list, both the close button and the title bar.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Plane002001.SaveData();
        }

        private void button11_Click(object sender, RoutedEventArgs e)
        {
            Plane002001.SeedRegulationList.Add(new CSimSeedRegulation());
            // Selects the row just appended so it can be edited at once.
            dataGrid.SelectedIndex = Plane002001.SeedRegulationList.Count - 1;
            dataGrid.Focus();
        }

        private void button12_Click(object sender, RoutedEventArgs e)
        {
            int index = dataGrid.SelectedIndex;
            if (index >= 0)
            {
                Plane002001.SeedRegulationList.RemoveAt(index);
                // Keeps the selection at the removed row's position, or on the new last row. When
                // the list becomes empty, Count - 1 is -1, which clears the selection.
                dataGrid.SelectedIndex = System.Math.Min(index, Plane002001.SeedRegulationList.Count - 1);
                dataGrid.Focus();
            }
            else
            {
                MessageBox.Show("请先选中需要删除的项!");
            }
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
