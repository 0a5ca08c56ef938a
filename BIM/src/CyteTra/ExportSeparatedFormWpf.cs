/*
 * A WPF dialog that collects export settings for the open Revit document: which categories to
 * exclude, a mesh smoothness from 1 to 15, grouping, colour and base point options, and whether to
 * export only the selection. The constructor fills the controls from the static Setting values and
 * turns the category names from CategoryScanner.ScanLinked into items shown through a filterable
 * collection view. saveBut_Click writes the controls back to Setting, saves it to file, then asks
 * for a target path, and sets ExportPath and DialogResult only when a name comes back. The three
 * export buttons instead pass control to PluginStatus.D5AGroupExportFunction and close the window.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using BIM.CyteTra.Common;
using BIM.CyteTra.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Globalization;
using System.Threading;

namespace BIM.CyteTra
{
    /// <summary>
    /// Interaction logic for ExportSeparatedFormWpf.xaml
    /// </summary>
    public partial class ExportSeparatedFormWpf : Window
    {
        private Autodesk.Revit.ApplicationServices.Application revitApp = null;
        private UIDocument uiDoc = null;

        /// <summary>
        /// Backing list for the category checkboxes; the list control shows it through catItemsView
        /// rather than directly, so filtering never changes its contents.
        /// </summary>
        new private ObservableCollection<CategoryItem> catItems = new ObservableCollection<CategoryItem>();
        private ICollectionView catItemsView = null;

        /// <summary>
        /// Exact strings accepted by meshSmoothnessText_PreviewTextInput, matching the slider's top
        /// value of 15 checked in meshSmoothnessSlider_DragCompleted.
        /// </summary>
        private static HashSet<string> allowedSmoothnessValue = new HashSet<string> { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13", "14", "15" };

        /// <summary>
        /// Set only when the save dialog returns a non-empty name, together with DialogResult true;
        /// otherwise it keeps its default.
        /// </summary>
        public string ExportPath;

        public ExportSeparatedFormWpf(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument uidoc)
        {
            try
            {
                // The XAML is loaded under en-US when the UI culture's English name contains
                // "chinese", and the original culture is put back right after InitializeComponent,
                // so later code sees the user's culture again.
                bool isChinese = false;
                CultureInfo originCulture = CultureInfo.CurrentUICulture;
                if (originCulture.EnglishName.ToLower().Contains("chinese"))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    isChinese = true;
                }
                InitializeComponent();
                if (isChinese)
                {
                    Thread.CurrentThread.CurrentUICulture = originCulture;
                }
                
                this.revitApp = revitApp;
                this.Icon = AppRevit.LoadPNGImageFromResource(StringRes.FormLogoImage);

                this.uiDoc = uidoc;

                rangeToggle.IsChecked = Setting.IsExportSelected;

                // Each scanned category name becomes one CategoryItem.
                List<string> cates = CategoryScanner.ScanLinked(revitApp, uidoc, uiDoc.Document);

                foreach (string cat in cates)
                {
                    // ShouldExport is seeded from ShouldExcludeCategory for Setting.Config.Sync,
                    // and saveBut_Click adds checked items to that exclusion list, so a checked
                    // box and an excluded category are kept in step.
                    catItems.Add(new CategoryItem()
                    {
                        Name = cat,
                        ShouldExport = Setting.ShouldExcludeCategory(Setting.Config.Sync, cat)
                    });
                }

                rangeToggleLabel.Content = (string)StringRes.SettingExportSelectedText;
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
                baseTypeToggle.IsChecked = Setting.BasePointType == BaseType.Survey;

                exportSinBut.Content = (string)StringRes.SelectedFamilyInstancesExport;
                exportTypeBut.Content = (string)StringRes.SelectedFamilyTypeExport;
                exportCatBut.Content = (string)StringRes.SelectedCategoryExport;

                // allBut_Click, noneBut_Click and filterText_TextChanged all act on this view, not
                // on catItems.
                catItemsView = CollectionViewSource.GetDefaultView(catItems);
                catList.ItemsSource = catItemsView;

                Title = StringRes.ExportSeparatedFormTitle;

            }catch
            {
                // Any exception during setup shows a warning and closes the window instead of
                // leaving it half built.
                WarningFormWpf.Toggle(StringRes.FailedToInitWpfWindow);
                Close();
            }
        }

        private void meshSmoothnessSlider_DragCompleted(object sender, RoutedEventArgs e)
        {
            // Only the top value, 15, shows the warning; lower values pass silently.
            if(meshSmoothnessSlider.Value == 15)
            {
                WarningFormWpf.Toggle(StringRes.RefinedMeshLabelWarning);
            }
        }

        private void allBut_Click(object sender, RoutedEventArgs e)
        {
            // Only the items that pass the current filter are changed; hidden categories keep
            // their state. The list is refreshed afterwards to redraw the checkboxes.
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

        private void exportSinBut_Click(object sender, RoutedEventArgs e)
        {
            // The first argument differs per button: 3 for instances, 1 for types and 2 for
            // categories, matching the captions set in the constructor.
            PluginStatus.D5AGroupExportFunction(3, false, true);
            Close();
        }

        private void exportTypeBut_Click(object sender, RoutedEventArgs e)
        {
            PluginStatus.D5AGroupExportFunction(1, false, true);
            Close();
        }

        private void exportCatBut_Click(object sender, RoutedEventArgs e)
        {
            PluginStatus.D5AGroupExportFunction(2, false, true);
            Close();
        }

        private void saveBut_Click(object sender, RoutedEventArgs e)
        {
            // When AppRevit.LinkOn is true the values go to the Record properties; otherwise to
            // the plain properties the constructor reads.
            if (AppRevit.LinkOn)
            {
                Setting.GroupByAssetRecord = groupByAssetToggle.IsChecked.Value;
                Setting.CaptureColorFiltersRecord = captureColorFiltersToggle.IsChecked.Value;
                Setting.ConsistentColorsRecord = consistentColorsToggle.IsChecked.Value;
                // A checked toggle stores Survey, an unchecked one ProjectBase, the reverse of the
                // test in the constructor.
                Setting.BasePointTypeRecord = baseTypeToggle.IsChecked.Value ? BaseType.Survey : BaseType.ProjectBase;
            }
            else
            {
                Setting.GroupByAsset = groupByAssetToggle.IsChecked.Value;
                Setting.CaptureColorFilters = captureColorFiltersToggle.IsChecked.Value;
                Setting.ConsistentColors = consistentColorsToggle.IsChecked.Value;
                Setting.BasePointType = baseTypeToggle.IsChecked.Value ? BaseType.Survey : BaseType.ProjectBase;
            }

            // Walks the full collection, not the view, so categories hidden by the filter are
            // saved too.
            foreach (CategoryItem item in catItems)
            {
                if (item.ShouldExport)
                {
                    Setting.AddExcludeCategory(Setting.Config.Sync, item.Name);
                }
                else
                {
                    Setting.RemoveExcludeCategory(Setting.Config.Sync, item.Name);
                }
                    
            }
            
            // GetValueOrDefault treats an indeterminate toggle as unchecked, which leads to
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
                // The cast to int truncates, so a slider value of 7.6 would be stored as 7; any
                // exception here is swallowed so saving carries on.
                double smoothness = meshSmoothnessSlider.Value;

                if (AppRevit.LinkOn)
                {
                    Setting.MeshSmoothnessRecord = (int)smoothness;
                }
                else
                {
                    Setting.MeshSmoothness = (int)smoothness;
                }
            }catch { }

            // Settings are written before the path is asked for, so they persist even when no file
            // is chosen.
            Setting.SaveToFile();

            string filename = DialogManager.SaveDialog();

            // A null or empty name shows a warning and leaves the window open for another try.
            if (!string.IsNullOrEmpty(filename))
            {
                ExportPath = filename;

                this.DialogResult = true;
                Close();
            }
            else
            {
                WarningFormWpf.Toggle(StringRes.FileNotSavedText);
            }

            // The settings report is sent whether or not a file name was chosen.
            GoogleAnalysisReporter.P_revit_settings(
                isRibbon: true,
                baseType: baseTypeToggle.IsChecked.Value,
                consistentColors: consistentColorsToggle.IsChecked.Value,
                groupByAsset: groupByAssetToggle.IsChecked.Value,
                captureColorFilters: captureColorFiltersToggle.IsChecked.Value,
                refinedMesh: (int)meshSmoothnessSlider.Value
            );
        }

        private void cancelBut_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void rangeToggle_Checked(object sender, RoutedEventArgs e)
        {
            // While the selection-only export is on, the category controls are disabled; their
            // values are still saved.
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
            // Case-insensitive substring match: "pipe" keeps "Pipe Fittings", and empty text keeps
            // every item because any string contains "".
            catItemsView.Filter = item => ((CategoryItem)item).Name.ToLower().Contains(filterText.Text.ToLower());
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
            // Turning on consistent colours locks the grouping toggle, but its current value is
            // still saved.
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
            // Input is accepted only if the current text with the typed text in place of the
            // selection at the caret is one of "1" to "15". For example, "1" then "5" gives "15"
            // and is kept, while "1" then "6" gives "16" and is rejected. A leading "0" is always
            // rejected.
            var box = sender as System.Windows.Controls.TextBox;
            e.Handled = !allowedSmoothnessValue.Contains(box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, e.Text));
        }
    }
}
