using System;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace MyWindows
{
    /// <summary>
    /// 进度条窗口
    /// </summary>
    public class TheWindows : Form
    {
        public TheWindows(Rectangle rect)
        {
            throw new NotImplementedException("issue 3");
        }

        /// <summary>
        /// 设置进度及提示文字
        /// </summary>
        public void ProSet(int value, bool visible, string text)
        {
            throw new NotImplementedException("issue 3");
        }
    }
}
