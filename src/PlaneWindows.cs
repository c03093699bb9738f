using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PlaneDe_Rev
{
    /// <summary>
    /// 子规程设置
    /// </summary>
    public partial class PLANE002001_Wpf : System.Windows.Window
    {
        public PLANE002001_Wpf(Document Doc, ExternalCommandData CommandData)
        {
            throw new NotImplementedException("issue 7");
        }
    }

    /// <summary>
    /// 非正常构件上传
    /// </summary>
    public partial class PLANE001002_Wpf : System.Windows.Window
    {
        public PLANE001002_Wpf(Document Doc, ExternalCommandData CommandData, Rectangle Rec)
        {
            throw new NotImplementedException("issue 7");
        }
    }

    /// <summary>
    /// 平面快捷
    /// </summary>
    public partial class PLANE007001_Wpf : System.Windows.Window
    {
        public PLANE007001_Wpf(Document Doc, ExternalCommandData CommandData, Rectangle Rec)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
