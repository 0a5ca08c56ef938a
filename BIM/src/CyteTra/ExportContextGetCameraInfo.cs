/*
 * Reads the camera of the active Revit 3D view and returns it as ten floats: eye position, forward
 * direction, up vector and field of view. GetCameraStatus runs a custom export with this class as
 * the context only so that OnViewBegin can set the cached FOV. A repeating timer raises a flag so
 * that FOV is read again every Setting.FOVInterval seconds instead of on every call.
 * SyncCameraStatus forwards a new array only when some value differs from the last one sent.
 * ActiveView must be set before any camera can be read.
 */
using Autodesk.Revit.DB;
using System;
using System.Timers;

namespace BIM.CyteTra
{
    class ExportContextGetCameraInfo : IExportContext
    {
        private static Timer fovTimer = new Timer();
        /// <summary>
        /// Starts true, so the first GetCameraStatus call runs an export even before the timer has
        /// fired.
        /// </summary>
        private static bool shouldDetectFOV = true;
        public static void StartFOVTimer()
        {
            // Setting.FOVInterval is in seconds and the timer takes milliseconds, so 2 becomes
            // 2000.
            fovTimer.Interval = Setting.FOVInterval * 1000;
            fovTimer.AutoReset = true;
            fovTimer.Elapsed += FovTimer_Elapsed;
            fovTimer.Start();
        }

        private static void FovTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The setting is read again on each tick, so a changed interval takes effect from the
            // next period without restarting the timer.
            fovTimer.Interval = Setting.FOVInterval * 1000;
            shouldDetectFOV = true;
        }

        private static Document activeDocument = null;
        private static View3D activeView = null;
        public static CameraInfo ViewCameraInfo
        {
            set
            {
                var info = value;
                // Orthographic or invalid camera info leaves FOV as it was, so an earlier
                // perspective value stays in use.
                if ((info != null) && (info.IsValidObject))
                {
                    // Gives the full horizontal angle in degrees: an extent of 2 at a target
                    // distance of 1 gives 2 × atan(1) = 90.
                    if (info.IsPerspective)
                        FOV = (float)(
                          2 * Math.Atan(info.HorizontalExtent / (2 * info.TargetDistance)) / Math.PI * 180);

                }
            }
        }
        public static View3D ActiveView
        {
            get { return activeView; }
            set {
                // Document and view are always set or cleared together, so GetCameraStatus can
                // test either one.
                if (value == null)
                {
                    activeDocument = null;
                    activeView = null;
                }
                else
                {
                    activeDocument = value.Document;
                    activeView = value;
                }
            }
        }
        private static float? FOV { get; set; }
        private static float CropBoxToFOV(BoundingBoxXYZ cropBox)
        {
            // Gives a half-angle in degrees from the crop box's maximum corner: X 1 and Z 1 give
            // atan(1) = 45.
            return (float)(Math.Atan(Math.Abs(cropBox.Max.X) / Math.Abs(cropBox.Max.Z)) * 180 / Math.PI);
        }

        private static void UpdateCameraInfo()
        {
            // A new context is exported over the active view, and its OnViewBegin callback updates
            // FOV as a side effect.
            var context = new ExportContextGetCameraInfo();
            AppRevit.CustomExport(context, activeView, false);
        }

        private static float[] PrevCameraMat = null;
        public static unsafe void SyncCameraStatus(bool refreshFOV = false)
        {
            var mat = GetCameraStatus(refreshFOV);
            if (mat == null) return;

            if(PrevCameraMat != null)
            {
                var isSame = true;
                // Compares every element exactly. Both arrays come from GetCameraStatus and hold
                // ten values.
                for (int i = 0; i < mat.Length; i++)
                    if (mat[i] != PrevCameraMat[i])
                        isSame = false;
                if (isSame) return;
            }
            PrevCameraMat = mat;
            D5Plugin.SendCameraTransformFov(PluginStatus.GetModelPtr(false), mat, mat[9]);
        }

        public static float[] GetCameraStatus(bool refreshFOV = false)
        {
            if (activeView == null || activeDocument == null)
                return null;

            // An export runs when no FOV is cached, when the caller asks for one, or when the
            // timer has fired. The flag is cleared first, so one tick triggers one export.
            if (FOV == null || refreshFOV || shouldDetectFOV)
            {
                shouldDetectFOV = false;
                UpdateCameraInfo();
            }
            // No perspective view has given a FOV yet, so there is no camera to send.
            if (FOV == null)
                return null;

            var fov = FOV.Value;
            var viewOrientation = activeView.GetOrientation();
            // Only the sign of the view's up direction is kept, so the up vector is always world
            // +Z or -Z.
            var UpVec = viewOrientation.UpDirection.Z > 0 ? new XYZ(0, 0, 1) : new XYZ(0, 0, -1);
            var eyePosition = AppRevit.CurrentDocBaseInvTrans.OfPoint(viewOrientation.EyePosition);
            var forwardDirection = AppRevit.CurrentDocBaseInvTrans.OfVector(viewOrientation.ForwardDirection);

            // Elements 0–2 hold the eye position, 3–5 the forward direction and 6–8 the up vector,
            // each passed through the centimetre conversion, with Y negated for eye and forward.
            // Element 9 holds FOV in degrees.
            var mat = new float[10] {
                (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(eyePosition.X),
                (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(-eyePosition.Y),
                (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(eyePosition.Z),
                (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(forwardDirection.X),
                (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(-forwardDirection.Y),
                (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(forwardDirection.Z),
                (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(UpVec.X),
                (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(UpVec.Y),
                (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(UpVec.Z),
                fov
            };
            return mat;
        }

        public Autodesk.Revit.DB.RenderNodeAction OnViewBegin(ViewNode node)
        {
            // This is the only callback that does work: it hands the view's camera to
            // ViewCameraInfo, which may set FOV.
            ViewCameraInfo = node.GetCameraInfo();
            return Autodesk.Revit.DB.RenderNodeAction.Proceed;
        }
        /// <summary>
        /// Start returning true lets the export begin. The other callbacks do nothing and return
        /// Proceed where a result is needed, and IsCanceled never stops the run.
        /// </summary>
        public bool Start()
        {
            return true;
        }
        public void Finish()
        {
            return;
        }
        public bool IsCanceled()
        {
            return false;
        }
        public Autodesk.Revit.DB.RenderNodeAction OnElementBegin(
          ElementId elementId)
        {
            return RenderNodeAction.Proceed;
        }
        public void OnElementEnd(ElementId elementId)
        {
            return;
        }
        public Autodesk.Revit.DB.RenderNodeAction OnFaceBegin(
          FaceNode node)
        {
            return RenderNodeAction.Proceed;
        }
        public void OnFaceEnd(FaceNode node)
        {
            return;
        }
        public Autodesk.Revit.DB.RenderNodeAction OnInstanceBegin(
          InstanceNode node)
        {
            return RenderNodeAction.Proceed;
        }
        public void OnInstanceEnd(InstanceNode node)
        {
            return;
        }
        public void OnLight(LightNode node)
        {
            return;
        }
        public Autodesk.Revit.DB.RenderNodeAction OnLinkBegin(
          LinkNode node)
        {
            return RenderNodeAction.Proceed;
        }
        public void OnLinkEnd(LinkNode node)
        {
            return;
        }
        public void OnMaterial(MaterialNode node)
        {
            return;
        }
        public void OnPolymesh(PolymeshTopology node)
        {
            return;
        }
        public void OnRPC(RPCNode node)
        {
            return;
        }
        public void OnViewEnd(ElementId elementId)
        {
            return;
        }
    }
}
