/*
 * Revit command that posts Revit's built-in Component placement command and returns at once. The
 * posted command runs only after this command has finished, so nothing here sees its outcome.
 */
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

namespace PlaneDe_Rev
{
    //平面构件创建
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CreatSpot : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            UIApplication uiapp = commandData.Application;
            RevitCommandId cid = RevitCommandId.LookupPostableCommandId(PostableCommand.Component);
            uiapp.PostCommand(cid);
            return Result.Succeeded;
        }
    }
}
