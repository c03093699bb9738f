/*
 * Code-behind for a WPF window that only builds its XAML-declared layout when constructed.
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
    /// 引线加载.xaml 的交互逻辑
    /// </summary>
    public partial class PLANE004001_Wpf : Window
    {
        public PLANE004001_Wpf()
        {
            // Named XAML elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
