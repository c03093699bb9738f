// Stand-in for Autodesk Revit's UI API (RevitAPIUI.dll). What a user would do in Revit's window is read
// from standard input, one line a step, and each prompt is written to standard output:
//   an element pick:                <id>
//   a point pick:                   <x> <y> [z]            (feet, Revit's internal unit)
//   a point on an element:          <id> <x> <y>           (the element's curve nearest the point)
//   a rectangle of elements:        <id> <id> ...
//   a box:                          <x1> <y1> <x2> <y2>
//   a TaskDialog command link:      1 to 4
//   a family instance placement:    <x> <y>  or  <x1> <y1> <x2> <y2> (line-based), one per line
// An empty line or the end of the input is Esc: Autodesk.Revit.Exceptions.OperationCanceledException
// (a TaskDialog answers Cancel).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class UIControlledApplication
    {
        public UIControlledApplication(Autodesk.Revit.ApplicationServices.Application app, AddInId addInId) { ControlledApplication = app; ActiveAddInId = addInId; }
        public Autodesk.Revit.ApplicationServices.Application ControlledApplication { get; }
        public AddInId ActiveAddInId { get; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
        public IDictionary<string, string> JournalData { get; } = new Dictionary<string, string>();
    }

    public enum PostableCommand { Component, Save, SaveAs, DetailComponent, Text }

    public class RevitCommandId
    {
        private RevitCommandId(PostableCommand command) { Command = command; }
        public PostableCommand Command { get; }
        public string Name => "ID_" + Command.ToString().ToUpperInvariant();
        public static RevitCommandId LookupPostableCommandId(PostableCommand postableCommand) => new RevitCommandId(postableCommand);
    }

    public class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application app) { Application = app; }
        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }
        /// <summary>Stand-in: the commands posted, that Revit runs when the current command has returned.</summary>
        public List<RevitCommandId> PostedCommands { get; } = new List<RevitCommandId>();
        public void PostCommand(RevitCommandId commandId) { PostedCommands.Add(commandId); }
        /// <summary>
        /// A fixed rectangle; Revit gives the extents of its main window on the screen.
        /// </summary>
        public Rectangle MainWindowExtents => new Rectangle(0, 0, 1920, 1040);
    }

    public class UIView
    {
        internal UIView(ElementId viewId) { ViewId = viewId; }
        public ElementId ViewId { get; }
        /// <summary>Stand-in: the corners the view was last zoomed to, null after ZoomToFit.</summary>
        public XYZ[] Zoom { get; private set; }
        /// <summary>
        /// Also fixed, and the same for every view; Revit gives the rectangle of this view's own
        /// window.
        /// </summary>
        public Rectangle GetWindowRectangle() => new Rectangle(0, 80, 1920, 1040);
        public void ZoomToFit() { Zoom = null; }
        public void ZoomAndCenterRectangle(XYZ viewCorner1, XYZ viewCorner2) { Zoom = new[] { viewCorner1, viewCorner2 }; }
    }

    public class UIDocument
    {
        private readonly List<UIView> views = new List<UIView>();
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(this);
            if (document.ActiveView != null) views.Add(new UIView(document.ActiveView.Id));
        }
        public Document Document { get; }
        public Selection.Selection Selection { get; }
        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                if (Document.OpenTransaction != null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("事务打开时不能切换视图。");
                Document.ActiveView = value;
                if (!views.Any(v => v.ViewId == value.Id)) views.Add(new UIView(value.Id));
            }
        }
        public IList<UIView> GetOpenUIViews() => views.Where(v => Document.GetElement(v.ViewId) != null).ToList();
        /// <summary>
        /// Does nothing here; Revit redraws the active view.
        /// </summary>
        public void RefreshActiveView() { }

        /// <summary>Places instances of the symbol, one a line of input, until Esc, which ends it with OperationCanceledException as in Revit; each placement is its own transaction.</summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            if (Document.OpenTransaction != null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("事务打开时不能放置。");
            while (true)
            {
                double[] v = UserInput.Numbers("放置 " + familySymbol.Name + " [Esc退出]：", 2, 4);
                double z = ActiveView?.GenLevel?.Elevation ?? 0;
                using (Transaction t = new Transaction(Document, "放置 " + familySymbol.Name))
                {
                    t.Start();
                    if (!familySymbol.IsActive) familySymbol.Activate();
                    if (v.Length == 4) Document.Create.NewFamilyInstance(Line.CreateBound(new XYZ(v[0], v[1], z), new XYZ(v[2], v[3], z)), familySymbol, ActiveView);
                    else Document.Create.NewFamilyInstance(new XYZ(v[0], v[1], z), familySymbol, ActiveView);
                    t.Commit();
                }
            }
        }
    }

    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2, CommandLink3, CommandLink4 }
    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001, CommandLink2, CommandLink3, CommandLink4 }

    public class TaskDialog
    {
        private readonly SortedDictionary<TaskDialogCommandLinkId, string> links = new SortedDictionary<TaskDialogCommandLinkId, string>();
        public TaskDialog(string title) { Title = title; }
        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string FooterText { get; set; }
        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) { links[id] = mainContent; }

        public TaskDialogResult Show()
        {
            Console.Out.WriteLine("[" + Title + "]");
            foreach (string s in new[] { MainInstruction, MainContent, FooterText }) if (!string.IsNullOrEmpty(s)) Console.Out.WriteLine(s);
            if (links.Count == 0) return TaskDialogResult.Close;
            foreach (var l in links) Console.Out.WriteLine("  " + ((int)l.Key - 1000) + ". " + l.Value);
            while (true)
            {
                string line;
                try { line = UserInput.Line("选择："); }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException) { return TaskDialogResult.Cancel; }
                if (int.TryParse(line, out int n) && links.ContainsKey((TaskDialogCommandLinkId)(n + 1000))) return (TaskDialogResult)(n + 1000);
            }
        }
        public static TaskDialogResult Show(string title, string mainInstruction) => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    /// <summary>Raise queues the handler; Revit calls it when idle: here, when the host calls RunPending.</summary>
    public class ExternalEvent
    {
        private static readonly List<ExternalEvent> pending = new List<ExternalEvent>();
        private readonly IExternalEventHandler handler;
        private ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }
        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);
        public ExternalEventRequest Raise()
        {
            if (pending.Contains(this)) return ExternalEventRequest.Pending;
            pending.Add(this);
            return ExternalEventRequest.Accepted;
        }
        public bool IsPending => pending.Contains(this);
        public static void RunPending(UIApplication app)
        {
            while (pending.Count > 0)
            {
                ExternalEvent e = pending[0];
                pending.RemoveAt(0);
                e.handler.Execute(app);
            }
        }
    }

    /// <summary>Stand-in: the user's side of Revit's window, read from standard input.</summary>
    public static class UserInput
    {
        public static string Line(string prompt)
        {
            Console.Out.WriteLine(prompt);
            string line = Console.In.ReadLine();
            if (string.IsNullOrWhiteSpace(line)) throw new Autodesk.Revit.Exceptions.OperationCanceledException("用户取消了操作。");
            return line.Trim();
        }
        public static double[] Numbers(string prompt, params int[] counts)
        {
            while (true)
            {
                string[] parts = Line(prompt).Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                double[] v = new double[parts.Length];
                bool ok = counts.Contains(parts.Length);
                for (int i = 0; ok && i < parts.Length; i++) ok = double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]);
                if (ok) return v;
            }
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement, Subelement }
    public enum PickBoxStyle { Crossing, Enclosing, Directional }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class PickedBox
    {
        internal PickedBox(XYZ min, XYZ max) { Min = min; Max = max; }
        public XYZ Min { get; }
        public XYZ Max { get; }
    }

    public class Selection
    {
        private readonly UIDocument uidoc;
        private List<ElementId> selected = new List<ElementId>();
        internal Selection(UIDocument uidoc) { this.uidoc = uidoc; }
        private Document Doc => uidoc.Document;
        private double PlaneZ => uidoc.ActiveView?.GenLevel?.Elevation ?? 0;

        public ICollection<ElementId> GetElementIds() => selected.ToList();
        public void SetElementIds(ICollection<ElementId> elementIds) { selected = elementIds.ToList(); }

        public Reference PickObject(ObjectType objectType, string statusPrompt) => PickObject(objectType, null, statusPrompt);
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (true)
            {
                // Only PointOnElement is told apart: any other object type, such as Edge or Face,
                // is picked as a whole element here, and a point pick gives the nearest curve,
                // never a face or edge as Revit may.
                double[] v = UserInput.Numbers(statusPrompt, objectType == ObjectType.PointOnElement ? new[] { 3 } : new[] { 1 });
                Element e = Doc.GetElement(new ElementId((int)v[0]));
                if (e == null || (selectionFilter != null && !selectionFilter.AllowElement(e))) continue;
                if (objectType != ObjectType.PointOnElement) return new Reference(e);
                XYZ p = new XYZ(v[1], v[2], PlaneZ);
                var near = Curves(e.get_Geometry(new Options()), Transform.Identity).OrderBy(c => Distance(c.Placed, p)).FirstOrDefault();
                if (near.Symbol == null) continue;
                return new Reference(e, near.Symbol, p);
            }
        }
        private static IEnumerable<(GeometryObject Symbol, Curve Placed)> Curves(GeometryElement geometry, Transform t)
        {
            foreach (GeometryObject o in geometry)
            {
                if (o is GeometryInstance gi) foreach (var c in Curves(gi.SymbolGeometry, t.Multiply(gi.Transform))) yield return c;
                else if (o is Curve c) yield return (c, c.CreateTransformed(t));
            }
        }
        private static double Distance(Curve c, XYZ p)
        {
            double best = double.MaxValue;
            for (int i = 0; i <= 100; i++)
            {
                XYZ q = c.Evaluate(i / 100.0, true);
                best = Math.Min(best, Math.Sqrt((q.X - p.X) * (q.X - p.X) + (q.Y - p.Y) * (q.Y - p.Y)));
            }
            return best;
        }

        public XYZ PickPoint(string statusPrompt)
        {
            double[] v = UserInput.Numbers(statusPrompt, 2, 3);
            return new XYZ(v[0], v[1], v.Length == 3 ? v[2] : PlaneZ);
        }

        public IList<Element> PickElementsByRectangle(string statusPrompt)
        {
            while (true)
            {
                string[] parts = UserInput.Line(statusPrompt).Split(new[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                List<Element> picked = new List<Element>();
                foreach (string s in parts) if (int.TryParse(s, out int id) && Doc.GetElement(new ElementId(id)) is Element e) picked.Add(e);
                if (picked.Count == parts.Length) return picked;
            }
        }

        /// <summary>
        /// The style is not read here; in Revit it only sets how the rubber band is drawn.
        /// </summary>
        public PickedBox PickBox(PickBoxStyle style, string statusPrompt)
        {
            double[] v = UserInput.Numbers(statusPrompt, 4);
            return new PickedBox(new XYZ(Math.Min(v[0], v[2]), Math.Min(v[1], v[3]), PlaneZ), new XYZ(Math.Max(v[0], v[2]), Math.Max(v[1], v[3]), PlaneZ));
        }
    }
}
