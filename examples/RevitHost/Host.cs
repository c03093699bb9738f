// RevitHost: does Revit's part for the add-in, with the Revit stand-in. It reads the manifest, opens a new
// project, starts the manifest's applications, runs the command named on its command line, and prints the
// result and the document's elements. Answers to the command's prompts come from standard input.
//   mono RevitHost.exe <command name> < answers.txt
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// Holds the manifest entries, the started applications and one new project document for a
    /// single run; the expected order is construct, Run, then Shutdown.
    /// </summary>
    public class Host
    {
        /// <summary>
        /// Both Application and Command entries of the manifest, in file order; the constructor
        /// starts the first kind and Run searches the second.
        /// </summary>
        private readonly List<XElement> addIns;
        /// <summary>
        /// The manifest's absolute directory, used as the base for each entry's Assembly path, so
        /// relative paths resolve against the manifest and not against the working directory.
        /// </summary>
        private readonly string folder;
        /// <summary>
        /// Each started application is paired with the UIControlledApplication it received, so
        /// Shutdown can hand every application back the same object.
        /// </summary>
        private readonly List<(IExternalApplication App, UIControlledApplication UI)> started = new List<(IExternalApplication, UIControlledApplication)>();

        public Application App { get; } = new Application();
        public UIApplication UIApp { get; }
        public Document Doc { get; }

        public Host(string manifestPath)
        {
            folder = Path.GetDirectoryName(Path.GetFullPath(manifestPath));
            addIns = XDocument.Load(manifestPath).Root.Elements("AddIn").ToList();
            App.SetFamilyParameter("注释线", "文字定位", StorageType.Double);  // 注释线族文件定义的实例参数
            Doc = App.NewProjectDocument("Structural Analysis-DefaultCHSCHS.rte");
            // The UI application's active document wraps Doc, so commands and external events
            // reach the new project through it.
            UIApp = new UIApplication(App) { ActiveUIDocument = new UIDocument(Doc) };
            // Applications start in manifest order; an exception from Create, the cast or
            // OnStartup leaves the constructor before any Shutdown can run.
            foreach (XElement a in addIns.Where(a => (string)a.Attribute("Type") == "Application"))
            {
                IExternalApplication app = (IExternalApplication)Create(a);
                // The AddInId text must parse as a GUID; new Guid throws otherwise.
                UIControlledApplication ui = new UIControlledApplication(App, new AddInId(new Guid((string)a.Element("AddInId"))));
                app.OnStartup(ui);
                started.Add((app, ui));
            }
        }

        /// <summary>
        /// CreateInstance matches the full class name case-sensitively and returns null when no
        /// such type exists, so the caller's cast also yields null and the first call on it throws.
        /// </summary>
        private object Create(XElement addIn)
        {
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, (string)addIn.Element("Assembly")));
            return assembly.CreateInstance((string)addIn.Element("FullClassName"), false);
        }

        /// <summary>Runs the command of this name (or full class name), then the external events it raised.</summary>
        public Result Run(string command, out string message)
        {
            // Only Type="Command" entries are searched, by Name or by FullClassName, and the first
            // match in manifest order wins.
            XElement addIn = addIns.FirstOrDefault(a => (string)a.Attribute("Type") == "Command" && ((string)a.Element("Name") == command || (string)a.Element("FullClassName") == command));
            if (addIn == null) throw new ArgumentException("清单中没有命令: " + command);
            message = "";
            // The command gets an empty ElementSet and an empty message that it may fill in.
            Result result = ((IExternalCommand)Create(addIn)).Execute(new ExternalCommandData(UIApp), ref message, new ElementSet());
            // External events raised while Execute ran are processed only here, after it returns,
            // so their changes are in Doc before Run returns.
            ExternalEvent.RunPending(UIApp);
            return result;
        }

        public void Shutdown()
        {
            // Clearing the list afterwards makes a second Shutdown call do nothing.
            foreach (var s in started) s.App.OnShutdown(s.UI);
            started.Clear();
        }

        /// <summary>
        /// Builds one line: id, runtime type name, quoted name, category if any, location, then the
        /// parameters that hold values; a point location prints as " @ point", and a curve location
        /// prints both endpoints joined by " - ".
        /// </summary>
        public static string Describe(Element e)
        {
            string where = e.Location is LocationPoint p ? " @ " + p.Point : e.Location is LocationCurve c ? " " + c.Curve.GetEndPoint(0) + " - " + c.Curve.GetEndPoint(1) : "";
            // Double parameters print their internal value with up to three decimals, and the
            // others print through AsValueString.
            string values = string.Join(", ", e.Parameters.Cast<Parameter>().Where(x => x.HasValue).Select(x => x.Definition.Name + "=" + (x.StorageType == StorageType.Double ? x.AsDouble().ToString("0.###") : x.AsValueString())));
            return e.Id + " " + e.GetType().Name + " \"" + e.Name + "\"" + (e.Category == null ? "" : " [" + e.Category.Name + "]") + where + (values == "" ? "" : " {" + values + "}");
        }

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("用法: RevitHost <命令名>");
                return 2;
            }
            // The manifest is looked up next to the executable, not in the current directory.
            Host host = new Host(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlaneDe_Rev.addin"));
            Result result = host.Run(args[0], out string message);
            Console.Out.WriteLine("结果: " + result + (string.IsNullOrEmpty(message) ? "" : " " + message));
            foreach (RevitCommandId posted in host.UIApp.PostedCommands) Console.Out.WriteLine("发布的命令: " + posted.Name);
            foreach (Element e in new FilteredElementCollector(host.Doc)) Console.Out.WriteLine(Describe(e));
            host.Shutdown();
            // Exit codes are 2 for wrong usage and 1 only when the command returned Failed;
            // Succeeded and Cancelled both give 0.
            return result == Result.Failed ? 1 : 0;
        }
    }
}
