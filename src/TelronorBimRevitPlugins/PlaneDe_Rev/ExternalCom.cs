/*
 * Two Revit commands, both in manual transaction mode, that start no transaction and change
 * nothing in the model. ExternalCom reads the active document and returns success, and keeps a
 * list that its change handler fills with the ids of added elements. The test command only shows a
 * fixed notice dialog.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Events;

namespace MyExternalCom
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class ExternalCom : IExternalCommand
    {
        /// <summary>
        /// This list lives as long as this command instance. Ids from successive change events are
        /// appended in arrival order and are not de-duplicated.
        /// </summary>
        List<ElementId> Ids = new List<ElementId>();
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            Autodesk.Revit.UI.UIApplication uiapp = commandData.Application;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            
            return Result.Succeeded;
        }
        // 事件实现
        private void DocumentChangedForSomething(object sender, DocumentChangedEventArgs e)
        {

            //工程文件发生变化则往List后添加内容
            foreach (ElementId Id in e.GetAddedElementIds())
            {
                Ids.Add(Id);
            }

        }
    }
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class test : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            Autodesk.Revit.UI.UIApplication uiapp = commandData.Application;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            TaskDialog.Show("消息提醒", "模块完善中......");
            return Result.Succeeded;
        }
    }

}
