/*
 * Revit command that runs ModelRenew in partial mode. Setting ifPart makes ModelRenew ask for an
 * enclosing box first and pass that area on to MemberMerge1. Succeeded is reported whatever
 * ModelRenew returned.
 */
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
using Document = Autodesk.Revit.DB.Document;

namespace PlaneDe_Rev
{
    // 模型更新
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class PartRenew : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            ModelRenew modelRenew = new ModelRenew();
            // Must be set before Execute, which reads ifPart at its start.
            modelRenew.ifPart = true;
            modelRenew.Execute(commandData, ref message, elements);
            return Result.Succeeded;
        }
    }
}
