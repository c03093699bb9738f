/*
 * Revit command that opens the PLANE005001_Wpf window modally, passing it the command data and the
 * UI application, and finishes only when that window closes.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
using WF = System.Windows.Forms;
using MyProjectInfo;
using Document = Autodesk.Revit.DB.Document;
using Application = System.Windows.Forms.Application;

namespace PlaneDe_Rev
{
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class AxisfromRev : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            PLANE005001_Wpf aForm = new PLANE005001_Wpf(commandData, commandData.Application);
            aForm.ShowDialog();
            // Succeeded is returned whatever happened inside the window.
            return Result.Succeeded;
        }
    }
}
