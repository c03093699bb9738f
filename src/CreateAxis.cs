/*
 * Revit command that builds axes for the active document from its walls and columns, with a
 * progress window owned by the Revit main window. The CSimProject_Rev calls run in a fixed order:
 * level, wall and column information is gathered before CreateAxis_Rev runs. Any exception closes
 * the progress window and shows a message, and the command still reports Succeeded.
 */
using System;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
using MyClass;
using MyDataInterface;
using MyWindows;
using MyFunction;
using Autodesk.Revit.DB.Structure;
using System.Diagnostics;
using System.Drawing;
using Point = System.Drawing.Point;
using Rectangle = Autodesk.Revit.DB.Rectangle;

using Form = System.Windows.Forms.Form;
using MyProjectInfo;
using Application = System.Windows.Forms.Application;
using LeadToCAD;

namespace PlaneDe_Rev
{
    //自动轴网
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CreateAxis : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            CSimProject_Rev proR = new CSimProject_Rev(commandData);
            Rectangle MyRectangle1 = Function.GetWindowRectangle(commandData);
            proR.MyWinPro = new TheWindows(MyRectangle1);//生成进度条
            // The main window handle of the current process is wrapped so the progress window can
            // be shown with Revit as its owner.
            IntPtr mHwnd = Process.GetCurrentProcess().MainWindowHandle;
            WindowWrapper mWpfHwnd = new WindowWrapper(mHwnd);//将windows窗体指针传递给base程序集，是想出来的黑科技
            proR.MyWinPro.Show(mWpfHwnd);

            try
            {
                proR.GetActiveFloorInfo_Rev(doc);//获取与选定标高相邻的下层标高
                proR.GetWallInfo_Rev(doc);//获取墙信息
                proR.GetColumnInfo_Rev(doc, null, "");//获取柱信息
                proR.CreateAxis_Rev(doc);
                proR.MyWinPro.Close();
            }
            catch
            {
                proR.MyWinPro.Close();
                MessageBox.Show("自动创建轴网时发生异常，程序已终止！");
            }
            return Result.Succeeded;
        }
    }
}
