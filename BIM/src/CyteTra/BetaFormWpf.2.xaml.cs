/*
 * Builds a WPF window that shows the saved light and proxy options with localized labels, lets the
 * user change them, and starts light or family exports. Each toggle or slider handler writes
 * straight into the shared Setting values. saveLightFunction re-reads the four light toggles,
 * writes Setting to file and closes the window. Export buttons run the export first and save only
 * when it succeeds. The window then closes either way, except for the selected-light button, which
 * warns and stays open when its selection check fails.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;
using MessageBox = System.Windows.MessageBox;

namespace BIM.CyteTra
{
    /// <summary>
    /// BetaFormWpf.xaml 的交互逻辑
    /// </summary>
    public partial class BetaFormWpf : Window
    {
        Application revitApp;
        UIDocument uiDoc;

        public BetaFormWpf(Application revitApp, UIDocument uidoc)
        {
            try
            {
                // The XAML loads under en-US whenever the current UI culture's English name
                // contains "chinese". The original culture is restored straight after, so only
                // InitializeComponent sees the switch, and the visible text is then set explicitly
                // from StringRes below.
                bool revertCul = false;
                CultureInfo originalCul = CultureInfo.CurrentUICulture;
                if (originalCul.EnglishName.ToLower().Contains("chinese"))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    revertCul = true;
                }
                InitializeComponent();
                if (revertCul)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = originalCul;
                }

                this.revitApp = revitApp;

                this.Icon = AppRevit.LoadPNGImageFromResource(StringRes.FormLogoImage);
       
                uiDoc = uidoc;

                #region localization
                // Each label gets its text from StringRes and each control starts from the current
                // Setting value, so reopening the window shows the last choices held in memory.
                this.Title = StringRes.BetaFormTitle;

                pointLightsLabel.Content = StringRes.PointLights;
                pointLightsToggle.IsChecked = Setting.PointLights;

                spotLightsLabel.Content = StringRes.SpotLights;
                spotLightsToggle.IsChecked = Setting.SpotLights;

                lineLightsLabel.Content = StringRes.LineLights;
                lineLightsToggle.IsChecked = Setting.LineLights;

                rectangularLightsLabel.Content = StringRes.RectangularLights;
                rectangularLightsToggle.IsChecked = Setting.RectangularLights;

			
                lightAllBut.Content = StringRes.AllLightExport;
                lightBut.Content = StringRes.SelectedLightExport;
                

                exportTypeBut.Content = StringRes.SelectedFamilyTypeExport;
                exportCatBut.Content = StringRes.SelectedCategoryExport;

                
                randomizeSizeToggle.IsChecked = Setting.ProxyRandomizeSize;

           

                randomizeRotationToggle.IsChecked = Setting.ProxyRandomizeRotation;

                adjustRotationSlider.Value = Setting.ProxyAdjustRotation;

                useMateriaLV2sLabelToggle.IsChecked = Setting.UseMaterialV2;
                // While AppRevit.LinkOn is true the Material V2 toggle still shows the stored
                // value but cannot be changed.
                useMateriaLV2sLabelToggle.IsEnabled = !AppRevit.LinkOn;

                
              

                exportSinBut.Content = StringRes.SelectedFamilyInstancesExport;
                exportTypeBut.Content = StringRes.SelectedFamilyTypeExport;
                exportCatBut.Content = StringRes.SelectedCategoryExport;

                adjustRotation.Content = StringRes.AdjustRotation;
  
                randomizeTitle.Content = StringRes.Randomization;
                randomizeSizeLabel.Content = StringRes.RandomizeSize;
                randomizeRotationLabel.Content = StringRes.RandomizeRotation;
                useMateriaLV2sLabel.Content = StringRes.UseMateriaLV2;
                #endregion
			
            }
            catch
            {
                // Any exception during setup, whether from loading the XAML, the icon or a
                // resource string, ends in a warning and a closed window rather than reaching the
                // caller.
                WarningFormWpf.Toggle(StringRes.FailedToInitWpfWindow);
                Close();
            }
        }

        /// <summary>
        /// Called only after an export has been started, and it always ends by closing the window,
        /// so callers return or stop after it.
        /// </summary>
        private void saveLightFunction() 
        {
            // IsChecked is a nullable bool, so each toggle must be checked or unchecked, not
            // indeterminate, or the cast throws before anything is saved.
            Setting.PointLights = (bool)pointLightsToggle.IsChecked;
            Setting.SpotLights = (bool)spotLightsToggle.IsChecked;
            Setting.LineLights = (bool)lineLightsToggle.IsChecked;
            Setting.RectangularLights = (bool)rectangularLightsToggle.IsChecked;

            // The handlers below only change Setting in memory, and this is the only place in the
            // window that writes Setting to disk.
            Setting.SaveToFile();
            this.Close();
        }

        private void lightAllBut_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sends with false here, while lightBut_Click passes true and only does so once
            // PluginStatus.DetectSelection(true, false) has passed.
            ExportContextLight.SendLight(false);
            saveLightFunction();
        }

        private void lightBut_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (PluginStatus.DetectSelection(true, false))
            {
                ExportContextLight.SendLight(true);
                saveLightFunction();
                return;
            }

            // The window stays open here so the user can change the selection and try again.
            WarningFormWpf.Toggle(StringRes.NoLightSelected);
        }

      

        private void exportSinBut_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The three export buttons differ only in the first argument (3 here, 1 for type, 2
            // for category) and share PluginStatus.UseExportProxyGlobal.
            if (PluginStatus.D5AGroupExportFunction(3, true, PluginStatus.UseExportProxyGlobal))
                saveLightFunction();
            // Closes even when the export reports failure. In that case nothing is written to
            // file, but toggle changes already made to Setting stay in memory.
            Close();
        }

        private void exportTypeBut_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (PluginStatus.D5AGroupExportFunction(1, true, PluginStatus.UseExportProxyGlobal))
                saveLightFunction();
            Close();
        }

        private void exportCatBut_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (PluginStatus.D5AGroupExportFunction(2,true, PluginStatus.UseExportProxyGlobal))
                saveLightFunction();
            Close();
        }

        /// <summary>
        /// Setting changes the moment the box is ticked, not when the window closes.
        /// </summary>
        private void pointLightsToggle_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Setting.PointLights = true;
        }

        private void pointLightsToggle_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Setting.PointLights = false;
        }

        private void spotLightsToggle_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Setting.SpotLights = true;
        }

        private void spotLightsToggle_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Setting.SpotLights = false;
        }

        private void lineLightsToggle_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Setting.LineLights = true;
        }

        private void lineLightsToggle_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Setting.LineLights = false;
        }

        private void rectangularLightsToggle_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Setting.RectangularLights = true;
        }

        private void rectangularLightsToggle_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Setting.RectangularLights = false;
        }

        private void randomizeSizeToggle_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Setting.ProxyRandomizeSize = true;
        }

        private void randomizeSizeToggle_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Setting.ProxyRandomizeSize = false;
        }

        private void randomizeRotationToggle_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Setting.ProxyRandomizeRotation = true;
            // Random rotation takes over from the manual angle, so the slider is disabled while it
            // is on and re-enabled when it is turned off.
            adjustRotationSlider.IsEnabled = false;
        }

        private void randomizeRotationToggle_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Setting.ProxyRandomizeRotation = false;
            adjustRotationSlider.IsEnabled = true;
        }

        private void adjustRotationSlider_DragCompleted(object sender, System.Windows.RoutedEventArgs e)
        {
            // Runs only when a thumb drag ends. The cast truncates toward zero, so 12.7 is stored
            // as 12 and -3.9 as -3.
            Setting.ProxyAdjustRotation = (int)adjustRotationSlider.Value;
        }

        private void useMateriaLV2sLabelToggle_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            Setting.UseMaterialV2 = true;
        }

        private void useMateriaLV2sLabelToggle_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            Setting.UseMaterialV2 = false;
        }

            
        
    }
    
  
}
