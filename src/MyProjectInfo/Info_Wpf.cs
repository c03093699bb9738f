using System;

namespace MyProjectInfo
{
    /// <summary>
    /// 消息提示窗口
    /// </summary>
    public class Info_Wpf : System.Windows.Window
    {
        public Info_Wpf(string text, string caption)
        {
            throw new NotImplementedException("issue 7");
        }
    }
}
