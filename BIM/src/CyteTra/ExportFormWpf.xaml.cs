/*
 * Shows and handles the export options dialog. The constructor fills the controls from the saved
 * `Setting` values and lists the categories found by `CategoryScanner.ScanLinked`. The click
 * handlers write the choices back to `Setting` and save it to file. The Save handler then asks for
 * a path and closes with `DialogResult` true only when a path is chosen, leaving it in
 * `ExportPath`. A filtered `ICollectionView` over `catItems` backs the category list, and the
 * select-all, select-none and search handlers work on that view.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using BIM.CyteTra.Forms;
using System.Windows.Controls;
using BIM.CyteTra.Common;
using Newtonsoft.Json;
using Autodesk.Revit.ApplicationServices;
using System.Globalization;
using System.Threading;
using System.Windows.Data;
using System.Windows.Input;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace BIM.CyteTra
{
    /// <summary>
    /// Interaction logic for ExportFormWpf.xaml
    /// </summary>
    public partial class ExportFormWpf : Window
    {
        private Autodesk.Revit.ApplicationServices.Application revitApp;
        private UIDocument uiDoc;
        /// <summary>
        /// Holds every text the smoothness box may contain, "1" through "15", so the preview
        /// handler can check a whole candidate string with one lookup.
        /// </summary>
        private static HashSet<string> allowedSmoothnessValue = new HashSet<string> { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13", "14", "15" };
        private ObservableCollection<CategoryItem> catItems = new ObservableCollection<CategoryItem>();
        /// <summary>
        /// Default view over `catItems`; its `Filter` hides items in the list, and the select-all
        /// and select-none buttons loop over this view, so they only touch the categories that
        /// match the search.
        /// </summary>
        private ICollectionView catItemsView;
        /// <summary>
        /// Set only when Save gets a non-empty path from the save dialog; callers should read it
        /// only after `DialogResult` is true.
        /// </summary>
        public string ExportPath;

        public ExportFormWpf(Application revitApp, UIDocument uidoc)
        {
            try
            {

                bool switchedToEn = false;
                var cultureInfo = CultureInfo.CurrentUICulture;
                // Matches on the culture's English name in lower case, so a name such as "Chinese
                // (Simplified, PRC)" triggers the switch.
                if (cultureInfo.EnglishName.ToLower().Contains("chinese"))
                {
                    // switch to en culture before init form
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    switchedToEn = true;
                }

                InitializeComponent();

                // switch back, because other modules still depends on culture text
                if (switchedToEn)
                {
                    Thread.CurrentThread.CurrentUICulture = cultureInfo;
                }

                this.revitApp = revitApp;
                this.Icon = AppRevit.LoadPNGImageFromResource(StringRes.FormLogoImage);
                uiDoc = uidoc;

                rangeToggle.IsChecked = Setting.IsExportSelected;

                // Each scanned category name becomes one list item.
                var linkedCatKeys = CategoryScanner.ScanLinked(revitApp, uidoc, uiDoc.Document);
                foreach (var item in linkedCatKeys)
                {
                    catItems.Add(new CategoryItem
                    {
                        Name = item,
                        ShouldExport = Setting.ShouldExcludeCategory(Setting.Config.Sync, item)
                    });
                }

                rangeToggleLabel.Content = StringRes.SettingExportSelectedText;
                saveBut.Content = StringRes.ExportFormSaveButtonText;
                allCheck.Content = StringRes.SettingSelectAllText;

                filterText.WaterMark = StringRes.SearchText;

                excludeLabel.Content = StringRes.ExcludeCategoryLabelText;

                meshSmoothnessLabel.Content = StringRes.RefinedMeshLabelText;
                meshSmoothnessText.Text = Setting.MeshSmoothness.ToString();
                meshSmoothnessSlider.Value = Setting.MeshSmoothness;

                groupByAssetLabel.Content = StringRes.GroupByAssetToggleText;
                groupByAssetToggle.IsChecked = Setting.GroupByAsset;

                captureColorFiltersLabel.Content = StringRes.CaptureColorFiltersToggleText;
                captureColorFiltersToggle.IsChecked = Setting.CaptureColorFilters;

                consistentColorsLabel.Content = StringRes.ConsistentColorsToggleText;
                consistentColorsToggle.IsChecked = Setting.ConsistentColors;

                baseTypeLabel.Content = StringRes.BaseTypeToggleText;
                // The toggle stands for the Survey base point; any other saved value leaves it
                // unticked.
                baseTypeToggle.IsChecked = Setting.BasePointType == BaseType.Survey;

                // Gives the list a filterable view instead of the raw collection, so searching
                // hides rows without removing items from `catItems`.
                catItemsView = CollectionViewSource.GetDefaultView(catItems);
                catList.ItemsSource = catItemsView;

                Title = StringRes.ExportFormTitle;

            }
            catch(Exception ex)
            {
                // Any failure during setup shows a warning and closes the window instead of
                // leaving a half-built form open.
                WarningFormWpf.Toggle(StringRes.FailedToInitWpfWindow);
                Close();
                return;
            }
        }

        private void meshSmoothnessSlider_DragCompleted(object sender, RoutedEventArgs e)
        {
            // Warns only when the drag ends at the maximum of 15.
            if (meshSmoothnessSlider.Value == 15)
            {
                WarningFormWpf.Toggle(StringRes.RefinedMeshLabelWarning);
            }
        }

        private void allBut_Click(object sender, RoutedEventArgs e)
        {
            foreach (CategoryItem item in catItemsView)
            {
                item.ShouldExport = true;
            }
            // `CategoryItem` raises no change notifications, so the list has to be refreshed to
            // show the new tick states.
            catList.Items.Refresh();
        }

        private void noneBut_Click(object sender, RoutedEventArgs e)
        {
            foreach (CategoryItem item in catItemsView)
            {
                item.ShouldExport = false;
            }
            catList.Items.Refresh();
        }

        private void saveBut_Click(object sender, RoutedEventArgs e)
        {
            // When `AppRevit.LinkOn` is set, the choices go into the `...Record` settings and the
            // main settings are left unchanged; otherwise they go into the main ones.
            if (AppRevit.LinkOn)
            {
                Setting.GroupByAssetRecord = groupByAssetToggle.IsChecked.Value;
                Setting.CaptureColorFiltersRecord = captureColorFiltersToggle.IsChecked.Value;
                Setting.ConsistentColorsRecord = consistentColorsToggle.IsChecked.Value;
                Setting.BasePointTypeRecord = baseTypeToggle.IsChecked.Value?BaseType.Survey:BaseType.ProjectBase;
            }
            else
            {
                Setting.GroupByAsset = groupByAssetToggle.IsChecked.Value;
                Setting.CaptureColorFilters = captureColorFiltersToggle.IsChecked.Value;
                Setting.ConsistentColors = consistentColorsToggle.IsChecked.Value;
                Setting.BasePointType = baseTypeToggle.IsChecked.Value ? BaseType.Survey : BaseType.ProjectBase;
            }

            // Walks `catItems` rather than the filtered view, so categories hidden by the current
            // search are also written back.
            foreach (var cat in catItems)
            {
                if(cat.ShouldExport)
                {
                    Setting.AddExcludeCategory(Setting.Config.Sync, cat.Name);
                }
                else
                {
                    Setting.RemoveExcludeCategory(Setting.Config.Sync, cat.Name);
                }
            }

            if (rangeToggle.IsChecked == true)
            {
                Setting.ExportSelected();
            }
            else
            {
                Setting.ExportAll();
            }

            // Any exception while storing the smoothness is swallowed, so saving carries on with
            // the earlier value.
            try
            {
                int smoothness = (int)meshSmoothnessSlider.Value;
                if (AppRevit.LinkOn)Setting.MeshSmoothnessRecord = smoothness;
                else Setting.MeshSmoothness = smoothness;
            }
            catch 
            {
            }


            // The settings are written to file before the path dialog, so they stay saved even if
            // the user then cancels it.
            Setting.SaveToFile();

            var path = DialogManager.SaveDialog();
            if (!String.IsNullOrEmpty(path))
            {
                ExportPath = path;
                DialogResult = true;
                Close();
            }
            else
            {
                // With no path the window stays open and `DialogResult` is not set, so the user
                // can press Save again.
                WarningFormWpf.Toggle(StringRes.FileNotSavedText);
            }

            // Runs whether or not a path was chosen, and reads the control values again, not the
            // stored settings.
            GoogleAnalysisReporter.P_revit_settings(true, baseTypeToggle.IsChecked.Value, consistentColorsToggle.IsChecked.Value, groupByAssetToggle.IsChecked.Value, captureColorFiltersToggle.IsChecked.Value, (int)meshSmoothnessSlider.Value);
        }

        private void cancelBut_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// While only the selection is exported, the category list, its search box and the
        /// select-all controls are disabled.
        /// </summary>
        private void rangeToggle_Checked(object sender, RoutedEventArgs e)
        {
            allCheck.IsEnabled = false;
            catList.IsEnabled = false;
            filterText.IsEnabled = false;
            excludeLabel.IsEnabled = false;
        }

        private void rangeToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            allCheck.IsEnabled = true;
            catList.IsEnabled = true;
            filterText.IsEnabled = true;
            excludeLabel.IsEnabled = true;
        }

        private void filterText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Replaces the filter on every keystroke. The match is a case-insensitive substring
            // test, so an empty box matches every item; for example, "wal" keeps "Walls".
            catItemsView.Filter = item =>
            {
                return (item as CategoryItem).Name.ToLower().Contains(filterText.Text.ToLower());
            };
            catList.Items.Refresh();
        }

        private void refinedMeshToggle_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void refinedMeshToggle_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void groupByAssetToggle_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void groupByAssetToggle_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void captureColorFiltersToggle_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void captureColorFiltersToggle_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void consistentColorsToggle_Checked(object sender, RoutedEventArgs e)
        {
            // While consistent colours is on, the group-by-asset toggle is locked, but its current
            // tick is still what Save stores.
            groupByAssetToggle.IsEnabled = false;
        }

        private void consistentColorsToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            groupByAssetToggle.IsEnabled = true;
        }

        private void baseTypeToggle_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void baseTypeToggle_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void meshSmoothnessText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts a keystroke only if the current text with the new characters in place of the
            // selection at the caret is a whole number from 1 to 15. For example, "1" then "5"
            // gives "15" and is accepted, but "1" then "6" gives "16" and is rejected.
            var box = sender as System.Windows.Controls.TextBox;
            e.Handled = !allowedSmoothnessValue.Contains(box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, e.Text));
        }
    }

    /// <summary>
    /// Plain list row with no change notification, which is why the form calls `Items.Refresh`
    /// after changing `ShouldExport` in code.
    /// </summary>
    public class CategoryItem
    {
        public string Name { get; set; }
        public bool ShouldExport { get; set; }
        public Action<object, RoutedEventArgs> OnChecked { get; set; }
        public Action<object, RoutedEventArgs> OnUnchecked { get; set; }
    }
}
