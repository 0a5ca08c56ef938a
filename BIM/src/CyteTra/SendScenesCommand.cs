/*
 * Sends every perspective 3D view of the current document to D5 as a scene named after the view,
 * along with its camera data. Execute records the UI application and an analytics event, then
 * calls DoSendScenes. DoSendScenes is public and static and reads its document and model from
 * PluginStatus rather than the command data. It checks the D5 connection, adds one scene per
 * perspective view, restores the camera helper's view and sends the collected scenes with the
 * document path.
 */
#region Using Directives
using System.Linq;
using System.Resources;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
#endregion

namespace BIM.CyteTra
{
    /// <summary>
    /// Sends the perspective 3D views of the current document as scenes.
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class SendScenesCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            PluginStatus.CurrentUIApplication = commandData.Application;
            GoogleAnalysisReporter.ReportEvent(GAString.CategorySync, GAString.ActionScene);
            return DoSendScenes();
        }

        public static unsafe Autodesk.Revit.UI.Result DoSendScenes()
        {
            // The first check passes false; after a two-second pause the retry passes true, and
            // only a second failure cancels.
            if (!ConnectionResultHandler.CheckD5Status(false))
            {
                System.Threading.Thread.Sleep(2000);
                if (!ConnectionResultHandler.CheckD5Status(true)) { return Result.Cancelled; }
            }
            Document doc = PluginStatus.CurrentDocument;
            var all3DViews = AppRevit.GetAll3DView(doc);

            PluginStatus.RequestLaterSyncEnd(GA4SyncType.scenes);
            int sceneCount = 0;
            foreach (var v in all3DViews)
            {
                if (v.IsPerspective)
                {
                    ExportContextGetCameraInfo.ActiveView = v;
                    // ActiveView is set first because GetCameraStatus takes no view argument, and
                    // the array's last element is also passed to AddScene as its own argument.
                    float[] cameraInfo = ExportContextGetCameraInfo.GetCameraStatus(true);
                    D5Plugin.AddScene(PluginStatus.GetModelPtr(false), v.Name, v.Name, cameraInfo, cameraInfo.Last());
                    sceneCount++;
                }
            }
            // After the loop the helper points back at the current 3D view instead of the last
            // perspective view visited.
            ExportContextGetCameraInfo.ActiveView = PluginStatus.Current3DView;
            D5Plugin.SendScenes(PluginStatus.GetModelPtr(false), doc.PathName);
            // With no perspective views, SendScenes still runs but no scene count or sync-end
            // report is sent, and the flag is cleared either way.
            if (sceneCount > 0)
            {
                GoogleAnalysisReporter.P_revit_send_scenes(sceneCount);
                PluginStatus.ReportSyncEndIfRequire();
            }
            PluginStatus.RequiresSyncEndReport = false;
            return Result.Succeeded;
        }
    }
}
