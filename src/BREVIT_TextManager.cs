/*
 * Revit command that takes the active UI document and its document and opens the PLANE003001_Wpf
 * window modally with them and the command data.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
using MyFunction;

namespace PlaneDe_Rev
{
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class TextManager : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            PLANE003001_Wpf PlaneTextKitWindow = new PLANE003001_Wpf(doc, uidoc, commandData);
            // ShowDialog blocks, so Succeeded is reported only after the window closes, whatever
            // it changed.
            PlaneTextKitWindow.ShowDialog();
            return Result.Succeeded;
        }
    }
}
