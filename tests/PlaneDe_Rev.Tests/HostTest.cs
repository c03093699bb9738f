using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlaneDe_Rev.Tests
{
    /// <summary>A new project in the host, as Revit opens it with the add-in's manifest.</summary>
    public abstract class HostTest : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own host and project, shut
        /// down in Dispose. Tests run one at a time because console input and open forms belong to
        /// the whole process.
        /// </summary>
        protected readonly Host Host = new Host(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PlaneDe_Rev.addin"));
        protected Document Doc => Host.Doc;
        protected ExternalCommandData CommandData => new ExternalCommandData(Host.UIApp);

        /// <summary>What the user answers to the prompts, a line each; after them comes Esc.</summary>
        protected static void Answer(params string[] lines) => Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));

        protected Result Run(string command)
        {
            return Host.Run(command, out string message);
        }

        protected void Change(Action change)
        {
            // The document can only be changed inside a transaction.
            using (Transaction t = new Transaction(Doc, "准备"))
            {
                t.Start();
                change();
                t.Commit();
            }
        }

        /// <summary>Runs the code while a timer closes the message boxes it shows (Mono keeps them in Application.OpenForms); returns how many it showed.</summary>
        protected static int ClosingMessageBoxes(Action run)
        {
            HashSet<Form> boxes = new HashSet<Form>();
            // Checks every 100 ms from a thread-pool thread, so closing goes through BeginInvoke
            // on the form's own thread. The set counts a box once even if it is still open on a
            // later tick.
            using (new System.Threading.Timer(_ =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    if (boxes.Add(f)) f.BeginInvoke(new Action(f.Close));
            }, null, 100, 100))
            {
                // Returns only when the code does, so any modal box it shows has to be closed by
                // the timer.
                run();
            }
            return boxes.Count;
        }

        public void Dispose() => Host.Shutdown();
    }
}
