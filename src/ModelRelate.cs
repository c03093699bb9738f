/*
 * Revit command that first checks every plan view for a "子规程" parameter. If the lookup fails for
 * any view, it shows the PLANE011001_Wpf warning and stops there. Otherwise it builds
 * PLANE001001_Wpf and shows it only when GetRevitModelPath on its plane_001001 member returns
 * true. Every path reports Result.Succeeded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace PlaneDe_Rev
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class ModelRelate : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            // 得到平面视图集合
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IList<Element> viewPlan = collector.OfClass(typeof(ViewPlan)).ToElements();
            foreach (ViewPlan view in viewPlan)
            {
                try
                {
                    // First() throws on an empty result, so a view lacking the parameter lands in
                    // the catch. A parameter that exists with an empty or null string still
                    // passes.
                    string subjectName = view.GetParameters("子规程").First().AsString();
                }
                catch
                {
                    PLANE011001_Wpf warnWindow = new PLANE011001_Wpf();
                    warnWindow.ShowDialog();
                    return Result.Succeeded;
                }
            }
            PLANE001001_Wpf relateWindow = new PLANE001001_Wpf(doc, commandData);
            if (relateWindow.plane_001001.GetRevitModelPath(doc, commandData, false))
            {
                relateWindow.ShowDialog();
            }
            return Result.Succeeded;
        }
    }


}
