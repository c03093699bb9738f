using System;
using System.Windows;
using System.Windows.Controls;

namespace MyProjectInfo
{
    /// <summary>
    /// 消息提示窗口
    /// </summary>
    public class Info_Wpf : System.Windows.Window
    {
        public Info_Wpf(string text, string caption)
        {
            Title = caption;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Button button = new Button { Content = "关闭", Width = 80, Margin = new Thickness(10), HorizontalAlignment = HorizontalAlignment.Right };
            button.Click += (sender, e) => Close();
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = text, Margin = new Thickness(20), TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(button);
            Content = panel;
        }
    }
}
