/*
 * Revit external commands for plane drawing work: one deletes detail-component family instances
 * whose name carries a marker text, three open modeless WPF windows owned by Revit's main window,
 * one repeatedly unjoins the geometry of rectangle-picked elements, and three hand off to
 * model-data or plate-alignment helpers. The last command walks the first selected element's
 * parameters and passes matching ones to SetVisibility. That extension gets the parameter's
 * internal definition pointer by reflection through ToParamDef and ToIntPtr.
 * NativeCore.InvokeMoudle then uses NativeMoudle to find a non-public static method by name in the
 * Revit API module and invokes it with that pointer.
 */
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;

namespace PlaneDe_Rev
{
    [Transaction(TransactionMode.Manual)]
    public class TagClear: IExternalCommand
    {
        /// <summary>
        /// Deletes every detail-component family instance whose Name contains the marker text and
        /// returns Succeeded whether or not any were found.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            Autodesk.Revit.UI.UIDocument UIDoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.DB.Document Doc = UIDoc.Document;

            MyProjectInfo.PubMathMethod.DeleteColud(Doc, "平面模块标记");
            Autodesk.Revit.DB.FilteredElementCollector collector = new Autodesk.Revit.DB.FilteredElementCollector(Doc);
            Autodesk.Revit.DB.ElementClassFilter typeFilter_GD = new Autodesk.Revit.DB.ElementClassFilter(typeof(Autodesk.Revit.DB.FamilyInstance));
            Autodesk.Revit.DB.ElementCategoryFilter filterCategory = new Autodesk.Revit.DB.ElementCategoryFilter(Autodesk.Revit.DB.BuiltInCategory.OST_DetailComponents);
            // Both filters must pass, so an element is kept only if it is a FamilyInstance and in
            // the Detail Components category.
            Autodesk.Revit.DB.LogicalAndFilter filter = new Autodesk.Revit.DB.LogicalAndFilter(typeFilter_GD, filterCategory);
            // ToElements builds the whole list before the transaction starts, so deleting elements
            // inside the loop does not disturb a live collector iteration.
            System.Collections.Generic.IList<Autodesk.Revit.DB.Element> ColectorLists = collector.WherePasses(filter).ToElements();
            using (Autodesk.Revit.DB.Transaction TransClear = new Autodesk.Revit.DB.Transaction(Doc, "清除差异标记"))
            {
                // The command uses Manual transaction mode, so deletion needs this explicit
                // transaction; all deletions commit together as one undo step.
                TransClear.Start();
                foreach (Autodesk.Revit.DB.Element e in ColectorLists)
                {
                    // A plain case-sensitive substring test: a name containing the marker
                    // anywhere, not only at the start, is deleted.
                    if (e.Name.Contains("差异标记_"))
                    {
                        Doc.Delete(e.Id);
                    }
                }
                TransClear.Commit();
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class PlaneQuick : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            Autodesk.Revit.UI.UIDocument UIDoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.DB.Document Doc = UIDoc.Document;

            // The Revit window rectangle is passed to the window constructor together with the
            // document and command data.
            Autodesk.Revit.DB.Rectangle window_rectangle = MyFunction.Function.GetWindowRectangle(commandData);

            PLANE007001_Wpf window = new PLANE007001_Wpf(Doc, commandData, window_rectangle);
            System.IntPtr pt = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(window);
            // Setting the owner to Revit's main window handle ties the WPF window to Revit, so it
            // stays above Revit and is minimised with it.
            helper.Owner = pt;
            // Show is modeless, so Execute returns Succeeded at once while the window stays open.
            window.Show();

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class FrameSelect : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            Autodesk.Revit.UI.UIDocument UIDoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.DB.Document Doc = UIDoc.Document;

            // Same owned, modeless window pattern as PlaneQuick; only the window class differs.
            Autodesk.Revit.DB.Rectangle window_rectangle = MyFunction.Function.GetWindowRectangle(commandData);

            PLANE010001_Wpf window = new PLANE010001_Wpf(Doc, commandData, window_rectangle);
            System.IntPtr pt = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(window);
            helper.Owner = pt;
            window.Show();

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class MatchCAD : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            Autodesk.Revit.UI.UIDocument UIDoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.DB.Document Doc = UIDoc.Document;

            // Same owned, modeless window pattern as PlaneQuick; only the window class differs.
            Autodesk.Revit.DB.Rectangle window_rectangle = MyFunction.Function.GetWindowRectangle(commandData);

            PLANE003002_Wpf window = new PLANE003002_Wpf(Doc, commandData, window_rectangle);
            System.IntPtr pt = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(window);
            helper.Owner = pt;
            window.Show();

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class LinkBreak : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            Autodesk.Revit.UI.UIDocument UIDoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.DB.Document Doc = UIDoc.Document;
            // The loop runs until an exception escapes one pick-and-unjoin pass; cancelling the
            // rectangle pick with Esc throws in Revit, which is how the user leaves.
            bool circle = true;
            while (circle)
            {
                try
                {
                    // Each pass asks for a fresh rectangle selection, and the result is cast to
                    // List<Element>.
                    System.Collections.Generic.List<Autodesk.Revit.DB.Element> SelectedElements = UIDoc.Selection.PickElementsByRectangle("请框选需要解除连接的构件[Esc退出]：") as System.Collections.Generic.List<Autodesk.Revit.DB.Element>;
                    // One transaction per rectangle, so each pick becomes its own undo step.
                    using (Autodesk.Revit.DB.Transaction TransBreak = new Autodesk.Revit.DB.Transaction(Doc, "解除连接"))
                    {
                        TransBreak.Start();
                        foreach (Autodesk.Revit.DB.Element elem in SelectedElements)
                        {
                            // Ids of the elements whose geometry is joined to elem, read at the
                            // point this element is reached in the loop.
                            System.Collections.Generic.ICollection<Autodesk.Revit.DB.ElementId> JoinedIds = Autodesk.Revit.DB.JoinGeometryUtils.GetJoinedElements(Doc, elem);
                            foreach (Autodesk.Revit.DB.ElementId elemId in JoinedIds)
                            {
                                // A failure on one pair is swallowed here, so the remaining pairs
                                // and elements in the same transaction are still processed.
                                try
                                {
                                    Autodesk.Revit.DB.Element otherElem = Doc.GetElement(elemId);
                                    if (Autodesk.Revit.DB.JoinGeometryUtils.AreElementsJoined(Doc, elem, otherElem))
                                    {
                                        Autodesk.Revit.DB.JoinGeometryUtils.UnjoinGeometry(Doc, elem, otherElem);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                        TransBreak.Commit();
                    }
                }
                catch
                {
                    // Any exception at this level, including a cancelled pick, ends the loop; if
                    // it is thrown after Start, the using block disposes the transaction
                    // uncommitted and that pass is rolled back.
                    circle = false;
                }

            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }



    [Transaction(TransactionMode.Manual)]
    public class UserBack : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            Autodesk.Revit.UI.UIDocument UIDoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.DB.Document Doc = UIDoc.Document;

            MyProjectInfo.PLANE001001 bas = new MyProjectInfo.PLANE001001();
            // Data loading and the modal window run only when GetRevitModelPath returns true;
            // otherwise the command still returns Succeeded.
            if (bas.GetRevitModelPath(Doc, commandData, false))
            {
                // Loading runs before the window is built, so the window receives bas with its
                // model data already loaded.
                bas.LoadModelRelateData();
                PLANE001001sub003_Wpf window = new PLANE001001sub003_Wpf(commandData, bas);
                // ShowDialog is modal, so Execute blocks until the window closes.
                window.ShowDialog();
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class AlignToBeam : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            Autodesk.Revit.UI.UIDocument UIDoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.DB.Document Doc = UIDoc.Document;

            // Plate alignment runs only when CheckIfModelSave returns true; either way the command
            // reports Succeeded.
            if (MyFunction.Function.CheckIfModelSave(commandData, Doc))
            {
                PlatePlugIn WallUtils = new PlatePlugIn();
                WallUtils.TryAlignPlateToBeamWall(commandData);
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class AlignToBeamOut : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            Autodesk.Revit.UI.UIDocument UIDoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.DB.Document Doc = UIDoc.Document;

            // Same gate as AlignToBeam; only the PlatePlugIn method that is called differs.
            if (MyFunction.Function.CheckIfModelSave(commandData, Doc))
            {
                PlatePlugIn WallUtils = new PlatePlugIn();
                WallUtils.TryAlignPlateToBeamWallOut(commandData);
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }



    [Transaction(TransactionMode.Manual)]
    public class tttttttttt : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            Autodesk.Revit.UI.UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = uidoc.Document;


            System.Collections.Generic.ICollection<Autodesk.Revit.DB.ElementId> ids = uidoc.Selection.GetElementIds();

            // With nothing selected, the user gets a message box and the command returns Failed.
            if (ids.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show("Please select an element....!");
                return Autodesk.Revit.UI.Result.Failed;
            }
            else
            {
                // Only the first id of the selection is used, and the other selected elements are
                // ignored.
                Autodesk.Revit.DB.Element elem = doc.GetElement(ids.First());

                // Parameters is walked with a non-generic enumerator, so each item is cast to
                // Parameter.
                System.Collections.IEnumerator ie = elem.Parameters.GetEnumerator();
                while (ie.MoveNext())
                {
                    Autodesk.Revit.DB.Parameter p = ie.Current as Autodesk.Revit.DB.Parameter;
                    // A parameter is picked when its definition name contains an uppercase B or H
                    // anywhere; for example "Base Offset" matches and "Width" does not, and the
                    // bool returned by SetVisibility is not checked.
                    if ((p.Definition.Name.Contains("B") || p.Definition.Name.Contains("H")) || p.Definition.Name.Contains("H1"))
                        p.SetVisibility(false);
                }

                return Autodesk.Revit.UI.Result.Succeeded;
            }
        }
    }




    public class NativeCore
    {
        /// <summary>
        /// Finds a non-public static method by exact name in the Revit API module (apiMoudle true)
        /// or the Revit UI module (false) and invokes it with the given arguments. It returns true
        /// only when the call completes. If no name matches, Method stays null and Invoke throws;
        /// that exception, and any thrown by the invoked method, is caught and becomes false.
        /// </summary>
        public static bool InvokeMoudle(string mName, object[] paramters, bool apiMoudle = true)
        {
            try
            {
                System.Reflection.MethodInfo Method = null;
                if (apiMoudle)
                    Method = NativeMoudle.GetAPIMoudlerMethod(mName);
                else
                    Method = NativeMoudle.GetUIMoudlerMethod(mName);
                // The target is null because only static methods are searched.
                Method.Invoke(null, paramters);

                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }

    public class NativeMoudle
    {
        /// <summary>
        /// Module.GetMethods returns only global, module-level methods, not methods declared on
        /// types in the module; the flags limit these to non-public static ones.
        /// </summary>
        public static System.Reflection.MethodInfo GetAPIMoudlerMethod(string name)
        {
            System.Reflection.Module Moudle = getAPIMoudle();
            System.Collections.Generic.IEnumerable<System.Reflection.MethodInfo> Menthods = Moudle.GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Where(m => m.Name == name);

            // Returns null when no name matches; if several overloads share the name, the first
            // one enumerated is used.
            return Menthods.Count() == 0 ? null : Menthods.First();
        }

        /// <summary>
        /// Same lookup as GetAPIMoudlerMethod, but in the module of the Revit UI assembly.
        /// </summary>
        public static System.Reflection.MethodInfo GetUIMoudlerMethod(string name)
        {
            System.Reflection.Module Moudle = getUIMoudle();
            System.Collections.Generic.IEnumerable<System.Reflection.MethodInfo> Menthods = Moudle.GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Where(m => m.Name == name);

            return Menthods.Count() == 0 ? null : Menthods.First();
        }

        internal static System.Reflection.Module getAPIMoudle()
        {
            // The first module of the assembly that defines Document, which is the Revit API
            // assembly.
            return typeof(Autodesk.Revit.DB.Document).Assembly.Modules.First();
        }

        internal static System.Reflection.Module getUIMoudle()
        {
            // The first module of the assembly that defines UIDocument, which is the Revit UI
            // assembly.
            return typeof(Autodesk.Revit.UI.UIDocument).Assembly.Modules.First();
        }
    }
    public static class ParameterExtension
    {
        /// <summary>
        /// Returns false without invoking anything when no definition pointer can be obtained;
        /// otherwise it returns InvokeMoudle's result, which is false if the named method is
        /// missing or throws.
        /// </summary>
        public static bool SetVisibility(this Autodesk.Revit.DB.Parameter parameter, bool visible)
        {
            System.IntPtr ptr = parameter.ToParamDef();
            if (ptr == System.IntPtr.Zero)
                return false;

            // The pointer is passed boxed as IntPtr as the first argument, and the flag as the
            // second.
            return NativeCore.InvokeMoudle("ParamDef.setUserVisible", new object[] { ptr, visible }, apiMoudle: true);
        }

        /// <summary>
        /// Calls Parameter's non-public instance method getParamDef by reflection; a returned
        /// native pointer arrives boxed as System.Reflection.Pointer. A missing method (null
        /// MethodInfo), an invocation error or a null result all throw inside the try and yield
        /// IntPtr.Zero.
        /// </summary>
        public static System.IntPtr ToParamDef(this Autodesk.Revit.DB.Parameter parameter)
        {
            try
            {
                System.Reflection.MethodInfo method = (typeof(Autodesk.Revit.DB.Parameter)).GetMethod("getParamDef", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                return ((System.Reflection.Pointer)method.Invoke(parameter, null)).ToIntPtr();
            }
            catch
            {
                return System.IntPtr.Zero;
            }
        }
    }

    public static class PointerExtension
    {
        /// <summary>
        /// Reads the raw value through Pointer's non-public instance method GetPointerValue;
        /// nothing is caught here, and ToParamDef's catch covers the call it makes.
        /// </summary>
        public static System.IntPtr ToIntPtr(this System.Reflection.Pointer p)
        {
            return (System.IntPtr)p.GetType()
                .GetMethod("GetPointerValue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(p, null);
        }
    }

}
