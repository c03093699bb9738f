/*
 * Revit command that loads a family symbol from a folder under the path returned by GetBIMIPath,
 * inside its own committed transaction. It then lets the user place instances of that symbol until
 * they end placement.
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

namespace PlaneDe_Rev
{
    /// <summary>
    /// 创建标高折断
    /// </summary>
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CreatBreakline : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            string path = MyFunction.Function.GetBIMIPath(commandData);

            FamilySymbol breakFamily = null;
            using (Transaction trans1 = new Transaction(doc,"载入折断线族"))
            {
                trans1.Start();
                // The folder is the base path plus \Familys_Rev\ and a module subfolder;
                // LoadFamilySym is also given the family name and the symbol name.
                breakFamily = MyFunction.Function.LoadFamilySym(doc, path + @"\Familys_Rev" + "\\" + "通用模块", "折断线", "折断线");
                trans1.Commit();
            }
            try
            {
                // Placement only starts after the load transaction has committed. Ending placement
                // surfaces as the exception caught below, so the command still reports Succeeded.
                uidoc.PromptForFamilyInstancePlacement(breakFamily);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                //Esc结束放置
            }

            return Result.Succeeded;
        }
    }
}
