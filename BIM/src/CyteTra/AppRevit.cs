#region Using Directives
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
#endregion

namespace BIM.CyteTra
{
    /// <summary>
    /// The add-in's start: the shell creates one instance with the host application and the three
    /// paths, and calls Close() when the host shuts down. Everything else is static state and the
    /// helpers the commands call. The live-link part is in AppRevitLink.cs.
    /// </summary>
    public partial class AppRevit
    {
        /// <summary>
        /// Filled by the update check, which must set it before PluginStatus.SetNeedsUpdateNotify(true).
        /// </summary>
        public struct VersionInfo
        {
            public string VersionNumber;
        }
        public static VersionInfo? updateinfo = null;

        /// <summary>
        /// The folder of the add-in (…\CyteTra): the settings file and marker files live there.
        /// </summary>
        public static string DirectoryName { get; private set; }
        /// <summary>
        /// CyteTra.dll, where the ribbon's command classes live.
        /// </summary>
        internal static string ConverterPath { get; private set; }
        /// <summary>
        /// The version folder above DirectoryName, where the shell looks for the update package.
        /// </summary>
        internal static string AddinFolderPath { get; private set; }
        /// <summary>
        /// Set from the host UI language before StringRes is first read; StringRes fixes its
        /// language once, in its static constructor.
        /// </summary>
        public static bool IsChinese { get; private set; } = false;
        public static RibbonPanel UIPanel { get; private set; }
        /// <summary>
        /// The analytics hash of the document title, computed once by PluginStatus.GetDocGA4Hash.
        /// </summary>
        public static string StartDocGA4Hash { get; set; }

        private readonly UIControlledApplication application;

        public AppRevit(UIControlledApplication application, string directoryName, string converterPath, string addinFolderPath)
        {
            this.application = application;
            DirectoryName = directoryName;
            ConverterPath = converterPath;
            AddinFolderPath = addinFolderPath;

            LanguageType language = application.ControlledApplication.Language;
            IsChinese = language == LanguageType.Chinese_Simplified || language == LanguageType.Chinese_Traditional;

            Setting.LoadFromFile();
            if (!string.IsNullOrEmpty(Setting.D5RenderPath))
            {
                D5Plugin.SetD5RenderPath(Setting.D5RenderPath);
            }

            // Analytics are no part of the add-in's work, so a missing native library only
            // leaves them off.
            try
            {
                PluginStatus.GetMacCID();
                string clientId = string.IsNullOrEmpty(PluginStatus.cidMACstring) ? Setting.UserGUID : PluginStatus.cidMACstring;
                CommonUtilsHandleResult gaResult = CommonUtilsResultHandler.Handle(common_utils.InitGA(IsChinese ? GAENV.ga_env_cn : GAENV.ga_env_usa, clientId, "Revit"));
                if (gaResult != CommonUtilsHandleResult.None)
                {
                    Trace.WriteLine("InitGA: " + gaResult);
                }
            }
            catch (DllNotFoundException ex)
            {
                Trace.WriteLine(ex.Message);
            }

            application.CreateRibbonTab(StringRes.RevitTabName);
            UIPanel = application.CreateRibbonPanel(StringRes.RevitTabName, StringRes.RevitPanelTitle);
            AddPushButton(StringRes.StartD5ButtonText, StringRes.StartD5ButtonTooltip, "BIM.CyteTra.StartD5Command", StringRes.StartD5ButtonImage);
            AddPushButton(StringRes.StopD5ButtonText, StringRes.StopD5ButtonTooltip, "BIM.CyteTra.StopCommand", StringRes.StopD5ButtonImage);
            AddPushButton(StringRes.SyncButtonText, StringRes.SyncButtonTooltip, "BIM.CyteTra.SyncCommand", StringRes.SyncButtonImage);
            AddPushButton(StringRes.SyncLinksButtonText, StringRes.SyncLinksButtonTooltip, "BIM.CyteTra.SyncLinksCommand", StringRes.SyncLinkButtonImage);
            CameraButton = AddPushButton(StringRes.ViewOnButtonText, StringRes.ViewOnButtonTooltip, "BIM.CyteTra.ViewSwitchCommand", StringRes.ViewOnButtonImage);
            AddPushButton(StringRes.SendScenesButtonText, StringRes.SendScenesButtonTooltip, "BIM.CyteTra.SendScenesCommand", StringRes.SendSceneButtonImage);
            AddPushButton(StringRes.SettingButtonText, StringRes.SettingButtonTooltip, "BIM.CyteTra.SettingCommand", StringRes.SettingButtonImage);
            AddPushButton(StringRes.ExportButtonText, StringRes.ExportButtonTooltip, "BIM.CyteTra.ExportCommand", StringRes.ExportButtonImage);
            AddPushButton(StringRes.ExportSeparatedButtonText, StringRes.ExportSeparatedButtonTooltip, "BIM.CyteTra.ExportSeparatedCommand", StringRes.ExportSeparatedButtonImage);
            // Last, because switching the beta tools off hides the panel's last item.
            if (Setting.BetaTools)
            {
                AddPushButton(StringRes.ExportBetaButtonText, StringRes.ExportBetaButtonTooltip, "BIM.CyteTra.ExportBetaCommand", StringRes.ExportBetaButtonImage);
            }

            application.ControlledApplication.DocumentChanged += OnDocumentChanged;
            application.ControlledApplication.DocumentClosing += OnDocumentClosing;
            application.Idling += OnIdling;
            application.ViewActivated += OnViewActivated;
        }

        public Result Close()
        {
            if (LinkOn)
            {
                StopRecord();
            }
            application.ControlledApplication.DocumentChanged -= OnDocumentChanged;
            application.ControlledApplication.DocumentClosing -= OnDocumentClosing;
            application.Idling -= OnIdling;
            application.ViewActivated -= OnViewActivated;
            try
            {
                common_utils.FlushGA();
                common_utils.DestroyGA();
            }
            catch (DllNotFoundException ex)
            {
                Trace.WriteLine(ex.Message);
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// The one way a ribbon button is made, at the start and at run time (the beta tools).
        /// The name is unique on the panel, since a hidden button keeps its place.
        /// </summary>
        public static PushButton AddPushButton(string text, string tooltip, string className, string image)
        {
            PushButtonData data = new PushButtonData(className + UIPanel.GetItems().Count, text, ConverterPath, className);
            data.ToolTip = tooltip;
            data.LargeImage = LoadPNGImageFromResource(image);
            return UIPanel.AddItem(data) as PushButton;
        }

        /// <summary>
        /// Decodes an embedded PNG of this assembly anew on each call; null when there is no such
        /// resource.
        /// </summary>
        public static System.Windows.Media.ImageSource LoadPNGImageFromResource(string imageResourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(imageResourceName))
            {
                if (stream == null)
                {
                    return null;
                }
                var decoder = new System.Windows.Media.Imaging.PngBitmapDecoder(stream, System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                return decoder.Frames[0];
            }
        }

        /// <summary>
        /// The active view when it is a 3D view, otherwise the first 3D view; null when there is none.
        /// </summary>
        public static View3D Get3DViewActiveFirst(Document doc)
        {
            View3D view = doc.ActiveView as View3D;
            if (view != null && !view.IsTemplate)
            {
                return view;
            }
            return GetAll3DView(doc).FirstOrDefault();
        }

        public static void SetActiveView(UIDocument uidoc, View3D view)
        {
            uidoc.ActiveView = view;
        }

        /// <summary>
        /// Templates are left out: they have no camera.
        /// </summary>
        public static IEnumerable<View3D> GetAll3DView(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(View3D)).Cast<View3D>().Where(v => !v.IsTemplate).ToList();
        }

        /// <summary>
        /// Runs the context over the view; without geometric objects only the view and element
        /// callbacks come (the camera pass).
        /// </summary>
        public static void CustomExport(IExportContext context, View3D view, bool includeGeometricObjects)
        {
            CustomExporter exporter = new CustomExporter(view.Document, context);
            exporter.IncludeGeometricObjects = includeGeometricObjects;
            exporter.ShouldStopOnError = false;
            exporter.Export(view);
        }

        private static Transform baseInvTrans = null;
        private static Document baseInvTransDocument = null;
        /// <summary>
        /// Maps the camera into the exported geometry's base-point space: the reverse base-point
        /// transform of the current document, with no extra angle. Identity when there is no document.
        /// </summary>
        public static Transform CurrentDocBaseInvTrans
        {
            get
            {
                Document doc = PluginStatus.CurrentDocument;
                if (doc == null)
                {
                    return Transform.Identity;
                }
                if (baseInvTrans == null || !doc.Equals(baseInvTransDocument))
                {
                    baseInvTrans = BasePointHelper.GetReverseBasePointTransform(BasePointHelper.GetBasePoint(Setting.BasePointType, doc), 0);
                    baseInvTransDocument = doc;
                }
                return baseInvTrans;
            }
        }

        /// <summary>
        /// Called after Setting.BasePointType changes; the next read recomputes the transform.
        /// </summary>
        public static void ResetViewBasePoint()
        {
            baseInvTrans = null;
        }

        /// <summary>
        /// Clears read-only flags below the folder, so that a recursive delete can succeed.
        /// </summary>
        public static void SetAttributesNormal(DirectoryInfo dir)
        {
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                SetAttributesNormal(subDir);
            }
            foreach (FileInfo file in dir.GetFiles())
            {
                file.Attributes = FileAttributes.Normal;
            }
            dir.Attributes = FileAttributes.Normal;
        }

        /// <summary>
        /// The named property of the asset, or null.
        /// </summary>
        public static AssetProperty GetAssetProperty(Asset asset, string name)
        {
            return asset.FindByName(name);
        }

        /// <summary>
        /// SHA-256 as lower-case hex, so a document title is never sent as it is.
        /// </summary>
        public static string GetHashString(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder builder = new StringBuilder();
                foreach (byte b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
