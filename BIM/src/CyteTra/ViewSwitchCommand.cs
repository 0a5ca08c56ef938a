#region Using Directives
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
#endregion

namespace BIM.CyteTra
{
    /// <summary>
    /// Camera On/Off: switches the renderer's camera following the active perspective 3D view.
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class ViewSwitchCommand : IExternalCommand
    {
        /// <summary>
        /// The FOV timer is started once; it keeps running, and only the camera flag goes on and off.
        /// </summary>
        private static bool fovTimerStarted = false;

        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            PluginStatus.CurrentUIApplication = commandData.Application;
            if (!AppRevit.CameraOn)
            {
                if (!ConnectionResultHandler.CheckD5Status(true))
                {
                    return Result.Cancelled;
                }
                // The FOV is read from a perspective view; the camera cannot follow without it.
                View3D view3d = PluginStatus.Current3DView;
                if (view3d == null)
                {
                    WarningFormWpf.Toggle(StringRes.ActiveViewIsNot3DView);
                    return Result.Cancelled;
                }
                if (!view3d.IsPerspective)
                {
                    WarningFormWpf.Toggle(StringRes.NotInPerspectiveView);
                    return Result.Cancelled;
                }
                ExportContextGetCameraInfo.ActiveView = view3d;
                if (!fovTimerStarted)
                {
                    ExportContextGetCameraInfo.StartFOVTimer();
                    fovTimerStarted = true;
                }
                AppRevit.CameraOn = true;
            }
            else
            {
                AppRevit.CameraOn = false;
            }
            if (AppRevit.CameraButton != null)
            {
                AppRevit.ShowCameraState();
            }
            return Result.Succeeded;
        }
    }
}
