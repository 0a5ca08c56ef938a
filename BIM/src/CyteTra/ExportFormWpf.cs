/*
 * Shows the Revit export settings dialog and writes the user's choices back to the shared Setting
 * store. The constructor loads saved values and the scanned category names into the controls. The
 * user edits them. saveBut_Click then stores the values, saves the settings file, asks for an
 * output path and closes with DialogResult true once a path is chosen. The category list is bound
 * through its default collection view, so the search filter and the select all/none buttons act
 * only on the visible categories. Some toggles enable or disable other controls when they change.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using BIM.CyteTra.Common;
using BIM.CyteTra.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Point = System.Windows.Point;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace BIM.CyteTra
{
    /// <summary>
    /// Interaction logic for ExportFormWpf.xaml
    /// </summary>
    public partial class ExportFormWpf : Window
    {
        private Application revitApp;
        private UIDocument uiDoc;

        /// <summary>
        /// These are the only smoothness box texts that typing can produce: the whole numbers 1 to
        /// 15 written without leading zeros.
        /// </summary>
        private static HashSet<string> allowedSmoothnessValue = new HashSet<string> {
        "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13", "14", "15" };

        /// <summary>
        /// Holds one CategoryItem per scanned category name. catItemsView is the default view over
        /// it and is the object the list shows and filters.
        /// </summary>
        private ObservableCollection<CategoryItem> catItems = new ObservableCollection<CategoryItem>();
        private ICollectionView catItemsView;

        /// <summary>
        /// Set only when the save dialog returns a non-empty path, together with DialogResult true.
        /// Otherwise it stays null.
        /// </summary>
        public string ExportPath;

        public ExportFormWpf(
            Application revitApp,
            UIDocument uidoc)
        {
            try
            {
                // If the UI culture's English name contains "chinese", it is switched to en-US
                // only while InitializeComponent loads the window. The original culture is
                // restored right after, so later code on this thread sees the user's culture
                // again.
                var switchToEn = false;
                var uiCultureTemp = System.Globalization.CultureInfo.CurrentUICulture;
                if(uiCultureTemp.EnglishName.ToLower().Contains("chinese"))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    switchToEn = true;
                }

                InitializeComponent();

                if(switchToEn)
                {
                    Thread.CurrentThread.CurrentUICulture = uiCultureTemp;
                }
                this.revitApp = revitApp;
                Icon = AppRevit.LoadPNGImageFromResource(StringRes.FormLogoImage);

                uiDoc = uidoc;

                rangeToggle.IsChecked = Setting.IsExportSelected;
                // Category names come from CategoryScanner.ScanLinked with both the app and the
                // active document. Each name becomes one list entry.
                var cats = CategoryScanner.ScanLinked(revitApp, uidoc, this.uiDoc.Document);
                foreach (var cat in cats)
                {
                    // ShouldExport starts from ShouldExcludeCategory for the Sync config, and on
                    // save a checked item is added to that exclude list. So a check mark tracks
                    // membership in the exclude list.
                    catItems.Add(new CategoryItem() { Name = cat, ShouldExport = Setting.ShouldExcludeCategory(Setting.Config.Sync, cat) });
                }

                //localizable
                rangeToggleLabel.Content = (string)StringRes.SettingExportSelectedText;
                saveBut.Content = (string)StringRes.ExportFormSaveButtonText;
                allCheck.Content = (string)StringRes.SettingSelectAllText;
                filterText.WaterMark = (string)StringRes.SearchText;
                excludeLabel.Content = (string)StringRes.ExcludeCategoryLabelText;

                meshSmoothnessLabel.Content = (string)StringRes.RefinedMeshLabelText;
                meshSmoothnessText.Text = Setting.MeshSmoothness.ToString();
                meshSmoothnessSlider.Value = Setting.MeshSmoothness;
                groupByAssetLabel.Content = (string)StringRes.GroupByAssetToggleText;
                groupByAssetToggle.IsChecked = Setting.GroupByAsset;
                captureColorFiltersLabel.Content = (string)StringRes.CaptureColorFiltersToggleText;
                captureColorFiltersToggle.IsChecked = Setting.CaptureColorFilters;
                consistentColorsLabel.Content = (string)StringRes.ConsistentColorsToggleText;
                consistentColorsToggle.IsChecked = Setting.ConsistentColors;
                baseTypeLabel.Content = (string)StringRes.BaseTypeToggleText;
                // Checked means the Survey base point and unchecked means Project, matching the
                // mapping used on save.
                baseTypeToggle.IsChecked = Setting.BasePointType == BaseType.Survey;

                // The list binds to the view rather than the collection so that the Filter set in
                // filterText_TextChanged hides entries without removing them from catItems.
                catItemsView = CollectionViewSource.GetDefaultView(catItems);
                catList.ItemsSource = catItemsView;
                Title = StringRes.ExportFormTitle as string;
            }
            catch
            {
                // Any exception during setup shows a warning and closes the window instead of
                // leaving a half-filled form.
                WarningFormWpf.Toggle(StringRes.FailedToInitWpfWindow as string);
                Close();
            }
        }

        private void meshSmoothnessSlider_DragCompleted(object sender, RoutedEventArgs e)
        {
            // Only the top value, 15, triggers the warning, and only when a drag finishes.
            if(meshSmoothnessSlider.Value == 15)
            {
                WarningFormWpf.Toggle(StringRes.RefinedMeshLabelWarning as string);
            }
        }

        private void allBut_Click(object sender, RoutedEventArgs e)
        {
            // Iterates the filtered view, so categories hidden by the current search text keep
            // their state. Refresh redraws the list so the new check states appear.
            foreach(CategoryItem item in catItemsView)
            {
                item.ShouldExport = true;
            }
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
            // With AppRevit.LinkOn the toggles go to the *Record properties instead of the main
            // ones. Mesh smoothness follows the same split below.
            if (AppRevit.LinkOn)
            {
                Setting.GroupByAssetRecord = groupByAssetToggle.IsChecked.Value;
                Setting.CaptureColorFiltersRecord = captureColorFiltersToggle.IsChecked.Value;
                Setting.ConsistentColorsRecord = consistentColorsToggle.IsChecked.Value;
                Setting.BasePointTypeRecord = baseTypeToggle.IsChecked.Value ? BaseType.Survey : BaseType.Project;
            }
            else
            {
                Setting.GroupByAsset = groupByAssetToggle.IsChecked.Value;
                Setting.CaptureColorFilters = captureColorFiltersToggle.IsChecked.Value;
                Setting.ConsistentColors = consistentColorsToggle.IsChecked.Value;
                Setting.BasePointType = baseTypeToggle.IsChecked.Value ? BaseType.Survey : BaseType.Project;
            }

            // Walks catItems, not the view, so categories hidden by the search filter are still
            // added to or removed from the exclude list.
            foreach (CategoryItem item in catItems)
            {
                if (item.ShouldExport)
                    Setting.AddExcludeCategory(Setting.Config.Sync, item.Name);
                else
                    Setting.RemoveExcludeCategory(Setting.Config.Sync, item.Name);
            }

            // GetValueOrDefault treats an indeterminate (null) toggle as unchecked, which selects
            // ExportAll.
            if (rangeToggle.IsChecked.GetValueOrDefault())
            {
                Setting.ExportSelected();
            }
            else
            {
                Setting.ExportAll();
            }
            try
            {
                // Smoothness is read from the slider, not the text box, and is truncated to an
                // int, for example 7.6 becomes 7. Any exception here is swallowed so the save can
                // continue.
                var smoothness = meshSmoothnessSlider.Value;
                if (AppRevit.LinkOn)
                {
                    Setting.MeshSmoothnessRecord = (int)smoothness;
                }
                else
                {
                    Setting.MeshSmoothness = (int)smoothness;
                }
            }
            catch
            {

            }

            // The settings file is written before the path dialog, so the choices persist even if
            // the user then cancels it.
            Setting.SaveToFile();

            var path = DialogManager.SaveDialog();
            // A null or empty path leaves the window open with a warning, so the user can try
            // again or cancel.
            if (!string.IsNullOrEmpty(path))
            {
                ExportPath = path;

                DialogResult = true;
                Close();
            }
            else
            {
                WarningFormWpf.Toggle(StringRes.FileNotSavedText as string);
            }
            // Sent whether or not a path was chosen, with the toggle states and the slider value
            // as they stand at this point.
            GoogleAnalysisReporter.P_revit_settings(true
                    , baseTypeToggle.IsChecked.Value
                    , consistentColorsToggle.IsChecked.Value
                    , groupByAssetToggle.IsChecked.Value
                    , captureColorFiltersToggle.IsChecked.Value
                    , (int)meshSmoothnessSlider.Value);
        }

        private void cancelBut_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void rangeToggle_Checked(object sender, RoutedEventArgs e)
        {
            // Exporting only the selection makes category exclusion irrelevant, so the select-all
            // box, search box, list and label are disabled. Unchecking re-enables them.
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
            // The filter is replaced on every keystroke and matches case-insensitively by
            // substring. For example, "wall" keeps "Walls", and empty text keeps every item
            // because Contains("") is true.
            catItemsView.Filter = (item) =>
            {
                return ((item as CategoryItem).Name.ToLower().Contains(filterText.Text.ToLower()));
            };
            catList.Items.Refresh();
            return;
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
            // While consistent colors is on, the group-by-asset toggle cannot be changed, but its
            // current value is still saved.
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
            // The typed text takes the place of the selection at the caret, and the result is
            // checked as a whole. For example, "1" then "5" gives "15", which is accepted, but "1"
            // then "6" gives "16", which is rejected.
            var box = sender as TextBox;
            // Setting Handled to true cancels the typed input, so text outside the set cannot be
            // typed. For example, "0" alone or "05" is refused.
            e.Handled = !allowedSmoothnessValue.Contains(box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, e.Text));
        }

    }
}
