/*
 * Shows an error message in a Revit TaskDialog built from an instruction line and two optional
 * lists of text lines, with a footer and two command links. If the user picks the first link, the
 * upload window also used by the UserBack command opens modally with the given command data and
 * project object. Any other choice just closes the dialog.
 */
using Autodesk.Revit.UI;
namespace PlaneDe_Rev
{
    public static class PlaneFunc
    {
        /// <summary>
        /// 错误提示
        /// </summary>
        /// <param name="MainInstruction">主页消息</param>
        /// <param name="MainContent">第一行报错消息</param>
        /// <param name="ErrorDescribe">第二行报错消息</param>
        /// <param name="ModuleName">模块名称</param>
        public static void ErrorRemind(ExternalCommandData commandData, MyProjectInfo.PLANE001001 PLANE_001001, string MainInstruction, System.Collections.Generic.List<string> MainContent = null, System.Collections.Generic.List<string> ErrorDescribe = null, string ModuleName = "BIMI平面")
        {
            Autodesk.Revit.UI.TaskDialog AlertWin = new Autodesk.Revit.UI.TaskDialog("消息提醒");
            AlertWin.MainInstruction = MainInstruction;
            if (MainContent != null)
            {
                // Lines are joined with "\n\r" except after the last one; for example ["a","b"]
                // gives "a\n\rb". String concatenation treats an unset MainContent as empty.
                for (int i = 0; i < MainContent.Count; i++)
                {
                    if (i != MainContent.Count - 1)
                    {
                        AlertWin.MainContent = AlertWin.MainContent + MainContent[i] + "\n\r";
                    }
                    else
                    {
                        AlertWin.MainContent = AlertWin.MainContent + MainContent[i];
                    }
                }
            }
            if (ErrorDescribe != null)
            {
                // Error lines follow one more separator and are joined with the same separator.
                AlertWin.MainContent = AlertWin.MainContent + "\n\r" + string.Join("\n\r", ErrorDescribe);
            }
            AlertWin.FooterText = "上传报错模型可以让BIMI团队更快的完善程序，BIMI团队承诺将对您上传的所有数据进行保密！对于程序bug给您带来的不便我们在此深表歉意！";
            AlertWin.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "【上传报错模型】");
            AlertWin.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "【退出】");
            // Show blocks until the user chooses, and only CommandLink1 leads to further action.
            TaskDialogResult tResult = AlertWin.Show();
            switch (tResult)
            {
                case TaskDialogResult.CommandLink1:
                    PLANE001001sub003_Wpf window = new PLANE001001sub003_Wpf(commandData, PLANE_001001);
                    window.ShowDialog();
                    break;

            }
        }



    }
}
