/*
 * A WPF window of beta options for the Revit add-in. It has toggles for light types, proxy
 * randomization and material V2, and buttons that export lights or selected groups. The
 * constructor builds the XAML under a temporarily switched UI culture, then fills labels from
 * StringRes and control states from Setting. Each toggle handler writes its value straight into
 * Setting as the user clicks. The export buttons call ExportContextLight or PluginStatus, and on
 * success saveLightFunction copies the light toggles into Setting, persists Setting to file and
 * closes the window.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Linq;
using System.Windows;

namespace BIM.CyteTra
{
  /// <summary>
  /// BetaFormWpf.xaml 的交互逻辑
  /// </summary>
  public partial class BetaFormWpf: Window
  {
    /// <summary>
    /// Stored from the constructor argument; the handlers in this class do not read it.
    /// </summary>
    private Autodesk.Revit.ApplicationServices.Application revitApp;
    private UIDocument uiDoc;

    public BetaFormWpf(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument uidoc)
    {
      try
      {
        var switchedToEn = false;

        var oldLanguage = System.Globalization.CultureInfo.CurrentUICulture;

        // Lower-casing the culture's English name makes any Chinese culture match, such as zh-CN
        // or zh-TW, whose English names begin with "Chinese".
        if (oldLanguage.EnglishName.ToLower().Contains("chinese"))
        {
          // Only the current thread's UI culture changes, so InitializeComponent runs under en-US
          // when the user's culture is Chinese.
          System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
          switchedToEn = true;
        }


        this.InitializeComponent();


        if (switchedToEn)
        {
          // Puts the saved culture back right after the XAML is loaded, so later code on this
          // thread sees the user's own culture again.
          System.Threading.Thread.CurrentThread.CurrentUICulture = oldLanguage;
        }

        this.revitApp = revitApp;

        this.Icon = AppRevit.LoadPNGImageFromResource(StringRes.FormLogoImage);

        uiDoc = uidoc;

        //窗口标题
        this.Title = StringRes.BetaFormTitle;

        //灯光部分
        //点灯光
        pointLightsLabel.Content = StringRes.PointLights;
        // Every toggle starts from the value held in Setting, so the window shows what the
        // handlers below last wrote.
        pointLightsToggle.IsChecked = Setting.PointLights;
        //聚光灯
        spotLightsLabel.Content = StringRes.SpotLights;
        spotLightsToggle.IsChecked = Setting.SpotLights;
        //线灯光
        lineLightsLabel.Content = StringRes.LineLights;
        lineLightsToggle.IsChecked = Setting.LineLights;
        //矩形灯光
        rectangularLightsLabel.Content = StringRes.RectangularLights;
        rectangularLightsToggle.IsChecked = Setting.RectangularLights;


        //两个按钮 灯光
        lightAllBut.Content = StringRes.AllLightExport;
        lightBut.Content = StringRes.SelectedLightExport;

        //按钮 外部组
        exportTypeBut.Content = StringRes.SelectedFamilyTypeExport;
        exportCatBut.Content = StringRes.SelectedCategoryExport;

        //随机
        randomizeSizeToggle.IsChecked = Setting.ProxyRandomizeSize;
        randomizeRotationToggle.IsChecked = Setting.ProxyRandomizeRotation;
        // The slider shows the stored rotation as a double; adjustRotationSlider_DragCompleted
        // writes it back as an int.
        adjustRotationSlider.Value = Setting.ProxyAdjustRotation;

        //MaterialV2
        useMateriaLV2sLabelToggle.IsChecked = Setting.UseMaterialV2;
        // While AppRevit.LinkOn is true the material V2 toggle still shows its stored value but
        // cannot be changed.
        useMateriaLV2sLabelToggle.IsEnabled = !AppRevit.LinkOn;

        //测试按钮组
        exportSinBut.Content = StringRes.SelectedFamilyInstancesExport;
        exportTypeBut.Content = StringRes.SelectedFamilyTypeExport;
        exportCatBut.Content = StringRes.SelectedCategoryExport;

        adjustRotation.Content = StringRes.AdjustRotation;
        //开关
        randomizeTitle.Content = StringRes.Randomization;
        randomizeSizeLabel.Content = StringRes.RandomizeSize;
        randomizeRotationLabel.Content = StringRes.RandomizeRotation;
        useMateriaLV2sLabel.Content = StringRes.UseMateriaLV2;
      }
      catch (Exception e)
      {
        // If any step above throws, the user gets a warning and the window is closed instead of
        // showing half-initialised controls.
        WarningFormWpf.Toggle(StringRes.FailedToInitWpfWindow);
        this.Close();
      }
    }

    /// <summary>
    /// Light flags are read from the toggles again before SaveToFile, so the saved file matches
    /// what is on screen. The other options are already in Setting through their handlers. The
    /// casts need each IsChecked to be true or false.
    /// </summary>
    private void saveLightFunction()
    {
      Setting.PointLights = (bool)pointLightsToggle.IsChecked;
      Setting.SpotLights = (bool)spotLightsToggle.IsChecked;
      Setting.LineLights = (bool)lineLightsToggle.IsChecked;
      Setting.RectangularLights = (bool)rectangularLightsToggle.IsChecked;
      Setting.SaveToFile();
      this.Close();
    }

    /// <summary>
    /// Exports every light: SendLight gets false here, while lightBut_Click passes true only after
    /// checking the selection.
    /// </summary>
    private void lightAllBut_Click(object sender, RoutedEventArgs e)
    {
      ExportContextLight.SendLight(false);
      saveLightFunction();
    }

    private void lightBut_Click(object sender, RoutedEventArgs e)
    {
      // When DetectSelection(true, false) fails, a warning is shown and the window stays open so
      // the user can select lights and try again.
      if (PluginStatus.DetectSelection(true, false))
      {
        ExportContextLight.SendLight(true);
        saveLightFunction();
      }
      else
      {
        WarningFormWpf.Toggle(StringRes.NoLightSelected);
      }
    }

    /// <summary>
    /// The three group-export buttons differ only in the first argument to D5AGroupExportFunction:
    /// 3 here, 1 for family types, 2 for categories. Settings are saved only when the export
    /// returns true, but the window closes either way.
    /// </summary>
    private void exportSinBut_Click(object sender, RoutedEventArgs e)
    {
      if (PluginStatus.D5AGroupExportFunction(3, true, PluginStatus.UseExportProxyGlobal))
      {
        saveLightFunction();
      }
      this.Close();
    }

    private void exportTypeBut_Click(object sender, RoutedEventArgs e)
    {
      if (PluginStatus.D5AGroupExportFunction(1, true, PluginStatus.UseExportProxyGlobal))
      {
        saveLightFunction();
      }
      this.Close();
    }

    private void exportCatBut_Click(object sender, RoutedEventArgs e)
    {
      if (PluginStatus.D5AGroupExportFunction(2, true, PluginStatus.UseExportProxyGlobal))
      {
        saveLightFunction();
      }
      this.Close();
    }

    private void pointLightsToggle_Checked(object sender, RoutedEventArgs e)
    {
      Setting.PointLights = true;
    }

    private void pointLightsToggle_Unchecked(object sender, RoutedEventArgs e)
    {
      Setting.PointLights = false;
    }

    private void spotLightsToggle_Checked(object sender, RoutedEventArgs e)
    {
      Setting.SpotLights = true;
    }

    private void spotLightsToggle_Unchecked(object sender, RoutedEventArgs e)
    {
      Setting.SpotLights = false;
    }

    private void lineLightsToggle_Checked(object sender, RoutedEventArgs e)
    {
      Setting.LineLights = true;
    }

    private void lineLightsToggle_Unchecked(object sender, RoutedEventArgs e)
    {
      Setting.LineLights = false;
    }

    private void rectangularLightsToggle_Checked(object sender, RoutedEventArgs e)
    {
      Setting.RectangularLights = true;
    }

    private void rectangularLightsToggle_Unchecked(object sender, RoutedEventArgs e)
    {
      Setting.RectangularLights = false;
    }

    private void randomizeSizeToggle_Checked(object sender, RoutedEventArgs e)
    {
      Setting.ProxyRandomizeSize = true;
    }

    private void randomizeSizeToggle_Unchecked(object sender, RoutedEventArgs e)
    {
      Setting.ProxyRandomizeSize = false;
    }

    /// <summary>
    /// Random rotation and a fixed rotation angle exclude each other, so the slider is disabled
    /// while randomization is on and enabled again when it is turned off.
    /// </summary>
    private void randomizeRotationToggle_Checked(object sender, RoutedEventArgs e)
    {
      Setting.ProxyRandomizeRotation = true;
      adjustRotationSlider.IsEnabled = false;
    }

    private void randomizeRotationToggle_Unchecked(object sender, RoutedEventArgs e)
    {
      Setting.ProxyRandomizeRotation = false;
      adjustRotationSlider.IsEnabled = true;
    }

    private void adjustRotationSlider_DragCompleted(object sender, RoutedEventArgs e)
    {
      // The cast truncates, so a slider value of 37.8 is stored as 37.
      Setting.ProxyAdjustRotation = (int)adjustRotationSlider.Value;
    }

    private void useMateriaLV2sLabelToggle_Checked(object sender, RoutedEventArgs e)
    {
      Setting.UseMaterialV2 = true;
    }

    private void useMateriaLV2sLabelToggle_Unchecked(object sender, RoutedEventArgs e)
    {
      Setting.UseMaterialV2 = false;
    }
  }
}
