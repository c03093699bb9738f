using System;
using System.IO;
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
            using (Transaction t = new Transaction(Doc, "准备"))
            {
                t.Start();
                change();
                t.Commit();
            }
        }

        public void Dispose() => Host.Shutdown();
    }
}
