#region Using Directives
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
#endregion

namespace BIM.CyteTra
{
    /// <summary>
    /// The live link: from a successful StartRecord until StopRecord, the linked document's
    /// changes are collected for the next sync, and with the camera on its view follows the
    /// renderer.
    /// </summary>
    public partial class AppRevit
    {
        /// <summary>
        /// The renderer must be able to tell its version; one older than this is refused.
        /// </summary>
        private const string MinimumD5Version = "2.0";

        public static bool LinkOn { get; private set; } = false;
        /// <summary>
        /// Camera follow (Camera On/Off): while on, the idle handler sends the view's camera.
        /// </summary>
        internal static bool CameraOn { get; set; } = false;
        /// <summary>
        /// The Camera On/Off button, set by the ribbon; null where there is no ribbon.
        /// </summary>
        internal static PushButton CameraButton { get; set; }
        /// <summary>
        /// The document the link was started on.
        /// </summary>
        private static Document linkDocument = null;

        /// <summary>
        /// Launches or links the renderer, checks that it is ready and new enough, opens the
        /// sessions and sends the whole view. A start that fails leaves no sync-end report pending.
        /// </summary>
        public static void StartRecord()
        {
            Document doc = PluginStatus.CurrentDocument;
            ConnectionHandleResult linkResult = ConnectionResultHandler.Handle(D5Plugin.StartLinkD5Render(PluginStatus.SanitizeDocumentTitle(doc)));
            if (linkResult == ConnectionHandleResult.NeedRetry)
            {
                linkResult = ConnectionResultHandler.Handle(D5Plugin.StartLinkD5Render(PluginStatus.SanitizeDocumentTitle(doc)));
            }
            // Like the scenes' check: once quietly, then after two seconds with the reason.
            bool ready = linkResult == ConnectionHandleResult.Success && ConnectionResultHandler.IsD5Ready(false);
            if (linkResult == ConnectionHandleResult.Success && !ready)
            {
                System.Threading.Thread.Sleep(2000);
                ready = ConnectionResultHandler.IsD5Ready(true);
            }
            if (!ready)
            {
                PluginStatus.RequiresSyncEndReport = false;
                return;
            }
            PluginStatus.ResetD5Version();
            if (!PluginStatus.IsMoreThanVersion(MinimumD5Version))
            {
                ShowBadD5Version();
                PluginStatus.RequiresSyncEndReport = false;
                return;
            }

            PluginStatus.InitSessions();
            linkDocument = doc;
            StartDocGA4Hash = null;
            // The base point may have changed in a dialog since the last link; the camera, scenes
            // and lights take the frame the geometry is sent in now.
            ResetViewBasePoint();
            LinkOn = true;
            SyncCommand.DoSync(false, 0, true, null);
            // The first sync reports its end itself; one that did not run leaves nothing pending.
            PluginStatus.RequiresSyncEndReport = false;
        }

        /// <summary>
        /// Frees the sessions while LinkOn still lets ResetModel do so, empties what ResetModel
        /// keeps, and stops the camera. The renderer itself keeps running.
        /// </summary>
        public static void StopRecord()
        {
            PluginStatus.ResetModel();
            PluginStatus.LiveElementIdsCacheClear();
            PluginStatus.LiveMaterialIdsCacheClear();
            PluginStatus.StoredSeparatedCategoriesCacheClear();
            CameraOn = false;
            if (CameraButton != null)
            {
                ShowCameraState();
            }
            linkDocument = null;
            LinkOn = false;
        }

        /// <summary>
        /// Shows on the Camera On/Off button what pressing it will do.
        /// </summary>
        internal static void ShowCameraState()
        {
            CameraButton.ItemText = CameraOn ? StringRes.ViewOffButtonText : StringRes.ViewOnButtonText;
            CameraButton.ToolTip = CameraOn ? StringRes.ViewOffButtonTooltip : StringRes.ViewOnButtonTooltip;
            CameraButton.LargeImage = LoadPNGImageFromResource(CameraOn ? StringRes.ViewOffButtonImage : StringRes.ViewOnButtonImage);
        }

        static void ShowBadD5Version()
        {
            WarningFormWpf.Toggle(StringRes.BadD5Version);
        }

        /// <summary>
        /// Collects the linked document's changes for the next sync; a link instance's type is
        /// stored while the link still exists.
        /// </summary>
        static void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            Document doc = e.GetDocument();
            if (!LinkOn || !doc.Equals(linkDocument))
            {
                return;
            }
            PluginStatus.ElementCacheAdd(e.GetAddedElementIds());
            PluginStatus.ElementCacheModify(e.GetModifiedElementIds());
            PluginStatus.ElementCacheDelete(e.GetDeletedElementIds());
            foreach (ElementId id in e.GetAddedElementIds().Concat(e.GetModifiedElementIds()))
            {
                if (doc.GetElement(id) is RevitLinkInstance)
                {
                    PluginStatus.LinkStore(doc, id);
                }
            }
        }

        static void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            if (LinkOn && e.Document.Equals(linkDocument))
            {
                StopRecord();
            }
        }

        static void OnIdling(object sender, IdlingEventArgs e)
        {
            if (LinkOn && CameraOn)
            {
                ExportContextGetCameraInfo.SyncCameraStatus();
            }
        }

        /// <summary>
        /// The camera follows the activated view; a view that is no 3D view sends nothing.
        /// </summary>
        static void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            if (CameraOn)
            {
                ExportContextGetCameraInfo.ActiveView = e.CurrentActiveView as View3D;
            }
        }
    }
}
