/*
 * Revit command that loads a family symbol, lets the user place instances of it, and then writes
 * half of each placed line's length into a parameter. While placement runs, a DocumentChanged
 * handler records every added element id in the Ids field. The handler is attached just before the
 * placement prompt and detached right after it, so only elements added during placement are
 * collected. A second transaction then walks those ids and adjusts only instances whose type name
 * matches the loaded family's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
using MyClass;
using MyDataInterface;
using MyWindows;
using MyFunction;
using Autodesk.Revit.DB.Structure;
using LeadToCAD;


namespace PlaneDe_Rev
{
    /// <summary>
    /// 注释线
    /// </summary>
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CreatNoteline : IExternalCommand
    {
        /// <summary>
        /// Filled by DocumentChangedForSomething while the handler is attached, then read by the
        /// adjustment transaction.
        /// </summary>
        List<ElementId> Ids = new List<ElementId>();
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            string path = MyFunction.Function.GetBIMIPath(commandData);
            FamilySymbol notelineFamily = null;
            using (Transaction trans1 = new Transaction(doc, "载入注释线族"))
            {
                trans1.Start();
                notelineFamily = MyFunction.Function.LoadFamilySym(doc, path + @"\Familys_Rev" + "\\" + "通用模块", "注释线", "注释线");
                trans1.Commit();
            }
            // Attached before prompting so that each instance the user places arrives here as an
            // added element.
            uiapp.Application.DocumentChanged += new EventHandler<DocumentChangedEventArgs>(DocumentChangedForSomething);
            try
            {
                uidoc.PromptForFamilyInstancePlacement(notelineFamily);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                //Esc结束放置
            }
            // Detached so that later changes in the document are not added to Ids.
            uiapp.Application.DocumentChanged -= new EventHandler<DocumentChangedEventArgs>(DocumentChangedForSomething);
            using (Transaction trans2 = new Transaction(doc, "注释线调整"))
            {
                trans2.Start();
                for (int i = 0; i < Ids.Count; i++)
                {
                    FamilyInstance note = doc.GetElement(Ids[i]) as FamilyInstance;
                    // Added elements of other types are skipped.
                    if (note.Name == "注释线")
                    {
                        LocationCurve localc = note.Location as LocationCurve;
                        CMyLine line1 = new CMyLine();
                        line1.Stx = localc.Curve.GetEndPoint(0).X;
                        line1.Sty = localc.Curve.GetEndPoint(0).Y;
                        line1.Endx = localc.Curve.GetEndPoint(1).X;
                        line1.Endy = localc.Curve.GetEndPoint(1).Y;
                        // Only the X and Y of the two curve end points go into CMyLine. Half of
                        // GetLineLong's result is written to the first parameter with that name.
                        note.GetParameters("文字定位").First().Set(line1.GetLineLong() / 2);
                    }
                }
                trans2.Commit();
            }

            return Result.Succeeded;
        }
        void DocumentChangedForSomething(object sender, DocumentChangedEventArgs e)
        {
            foreach (var eId in e.GetAddedElementIds())
            {
                Ids.Add(eId);
            }
        }
    }
}
