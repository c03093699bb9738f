/*
 * Message window that shows the given text in its text block under the given caption, and closes
 * when its button is clicked.
 */
using System.Windows;

namespace MyProjectInfo
{
    /// <summary>
    /// 消息提示窗口
    /// </summary>
    public partial class Info_Wpf : System.Windows.Window
    {
        public Info_Wpf(string text, string caption)
        {
            // Must run before textBlock is used, because it creates the named controls.
            InitializeComponent();
            Title = caption;
            textBlock.Text = text;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
