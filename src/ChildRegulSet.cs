/*
 * Revit command that opens the PLANE002001_Wpf window modally for the active document and reports
 * success once it closes. Under TransactionMode.Manual, any model change must open its own
 * transaction.
 */
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PlaneDe_Rev
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class ChildRegulSet : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            PLANE002001_Wpf window = new PLANE002001_Wpf(doc, commandData);
            window.ShowDialog();
            return Result.Succeeded;
        }
    }
}
