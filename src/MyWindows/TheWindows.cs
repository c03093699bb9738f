/*
 * A fixed-size, topmost tool window with a label above a progress bar, centred on a given screen
 * rectangle; callers show it through the Show overload below, then call ProSet for each step.
 */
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
        private ProgressBar bar = new ProgressBar();
        private Label label = new Label();

        public TheWindows(Rectangle rect)
        {
            Text = "TORBELOR";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new System.Drawing.Size(400, 60);
            label.SetBounds(10, 8, 380, 18);
            bar.SetBounds(10, 30, 380, 20);
            Controls.Add(label);
            Controls.Add(bar);
            //位于视图窗口中部
            StartPosition = FormStartPosition.Manual;
            // Centres the outer size: with Left 0, Right 1000 and a form 420 wide, x is 290.
            Location = new System.Drawing.Point((rect.Left + rect.Right - Width) / 2, (rect.Top + rect.Bottom - Height) / 2);
        }

        /// <summary>
        /// 以Revit主窗口为父窗口显示(无主窗口句柄时单独显示)
        /// </summary>
        public new void Show(IWin32Window owner)
        {
            if (owner.Handle == IntPtr.Zero)
            {
                Show();
            }
            else
            {
                base.Show(owner);
            }
        }

        /// <summary>
        /// 设置进度及提示文字
        /// </summary>
        public void ProSet(int value, bool visible, string text)
        {
            // A value outside the bar's range (0 to 100 unless changed) throws; Refresh repaints
            // at once so progress shows while the caller keeps the UI thread busy.
            bar.Value = value;
            bar.Visible = visible;
            label.Text = text;
            Refresh();
        }
    }
}
