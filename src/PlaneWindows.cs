/*
 * Two WPF windows whose constructors only set the title and put the window's top-left corner at
 * the top-left of the given rectangle, so nothing else is built into them.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PlaneDe_Rev
{
    /// <summary>
    /// 非正常构件上传(内容未知，仅按调用处定位窗口)
    /// </summary>
    public partial class PLANE001002_Wpf : System.Windows.Window
    {
        public PLANE001002_Wpf(Document Doc, ExternalCommandData CommandData, Rectangle Rec)
        {
            Title = "非正常构件上传";
            this.Top = Rec.Top;
            this.Left = Rec.Left;
        }
    }

    /// <summary>
    /// 平面快捷(内容未知，仅按调用处定位窗口)
    /// </summary>
    public partial class PLANE007001_Wpf : System.Windows.Window
    {
        public PLANE007001_Wpf(Document Doc, ExternalCommandData CommandData, Rectangle Rec)
        {
            Title = "平面快捷";
            this.Top = Rec.Top;
            this.Left = Rec.Left;
        }
    }
}
