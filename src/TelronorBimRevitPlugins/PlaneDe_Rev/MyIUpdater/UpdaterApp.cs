/*
 * Registers a WallIUpdater at startup, triggered by Element.GetChangeTypeAny changes to family
 * instances; shutdown unregisters by the id of a new instance, which matches only if that id
 * depends on the add-in id alone.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace MyIUpdater
{
    /// <summary>
    /// 启动时注册边缘构件更新程序
    /// </summary>
    public class UpdaterApp : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            WallIUpdater updater = new WallIUpdater(application.ActiveAddInId);
            UpdaterRegistry.RegisterUpdater(updater);
            UpdaterRegistry.AddTrigger(updater.GetUpdaterId(), new ElementClassFilter(typeof(FamilyInstance)), Element.GetChangeTypeAny());
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            UpdaterRegistry.UnregisterUpdater(new WallIUpdater(application.ActiveAddInId).GetUpdaterId());
            return Result.Succeeded;
        }
    }
}
