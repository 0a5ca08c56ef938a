#region Using Directives
using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
#endregion

namespace BIM.CyteTra
{
    /// <summary>
    /// Sync Links: sends the linked models of the active 3D view that changed since their last sync.
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class SyncLinksCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            PluginStatus.CurrentUIApplication = commandData.Application;
            #region catch
            try
            {
                #endregion //catch
                PluginStatus.RequestLaterSyncEnd(GA4SyncType.links);
                Result result = SyncCommand.DoSync(true, 0, false, null);
                // The sync reports its end itself; a sync that did not run leaves nothing pending.
                PluginStatus.RequiresSyncEndReport = false;
                return result;
                #region catch
            }
            catch (Exception ex)
            {
                PluginStatus.RequiresSyncEndReport = false;
                message = ex.Message;
                return Result.Failed;
            }
            #endregion //catch
        }
    }
}
