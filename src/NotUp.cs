/*
 * Revit command that opens the PLANE001002_Wpf window modelessly, owned by the Revit main window,
 * when the active view has an associated level. Otherwise it shows a message asking the user to
 * activate a plan view.
 */
using System;
using System.Diagnostics;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
using MyClass;
using MyDataInterface;
using MyWindows;
using MyFunction;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using Application = System.Windows.Forms.Application;
using WF = System.Windows.Forms;
using System.Windows.Interop;
using System.Windows;
using MyProjectInfo;

namespace PlaneDe_Rev
{
    // 非正常构件上传
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class NotUp : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            // GenLevel is null for views without an associated level, so only level-based views
            // open the window.
            if(doc.ActiveView.GenLevel != null)
            {
                Autodesk.Revit.DB.Rectangle MyRectangle1 = MyFunction.Function.GetWindowRectangle(commandData);
                PLANE001002_Wpf window = new PLANE001002_Wpf(doc, commandData, MyRectangle1);
                IntPtr mHwnd = Process.GetCurrentProcess().MainWindowHandle;
                WindowInteropHelper helper = new WindowInteropHelper(window);
                helper.Owner = mHwnd; //通过Owner属性设置父wpf窗口，获取父窗口句柄
                // Show returns at once, so the command reports Succeeded while the window is still
                // open.
                window.Show();
            }
            else
            {
                WF.MessageBox.Show("当前视图未激活(或不是可用视图)，请在平面视图中央点击以激活当前视图！");
            }
            return Result.Succeeded;
        }
    }
}
