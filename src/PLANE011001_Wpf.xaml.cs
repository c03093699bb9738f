/*
 * Code-behind for a warning window that only loads its XAML; ModelRelate shows it modally.
 */
using System.Windows;
using System.Windows.Controls;

namespace PlaneDe_Rev
{
    /// <summary>
    /// PLANE011001_Wpf.xaml 的交互逻辑
    /// </summary>
    public partial class PLANE011001_Wpf : System.Windows.Window
    {
        public PLANE011001_Wpf()
        {
            InitializeComponent();
        }
    }
}
