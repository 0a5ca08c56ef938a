/*
 * Builds the settings dialog for a Revit document. The constructor fills a filterable category
 * check list, several toggles and a smoothness slider from Setting. Save writes every control back
 * into Setting, persists it and, when linking is on, triggers a full model or link change if the
 * matching settings hash changed. The category list joins the categories found by
 * CategoryScanner.ScanLinked with names that exist only in the saved exclude list, so saved
 * exclusions stay editable even when the current model lacks them. Double-clicking two labels
 * switches beta tools on or off through one click counter that both handlers share.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BIM.CyteTra.Common;
namespace BIM.CyteTra
{

    public partial class SettingFormWpf : Window
    {
        private Autodesk.Revit.ApplicationServices.Application revitApp;
        private Autodesk.Revit.UI.UIDocument uiDoc;

        /// <summary>
        /// Exact strings the smoothness text box may hold after a keystroke: only the whole numbers
        /// 1 to 15 with no leading zero pass, so "01", "0" or "16" are refused.
        /// </summary>
        private static HashSet<string> allowedSmoothnessValue = new HashSet<string>() { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12", "13", "14", "15" };
        /// <summary>
        /// View over catItems that carries the search filter. The list binds to this view, and
        /// select all and select none walk it, so those two buttons change only the items that
        /// match the current filter.
        /// </summary>
        private System.ComponentModel.ICollectionView catItemsView;
        /// <summary>
        /// One entry per category. ShouldExport is filled from Setting.ShouldExcludeCategory and,
        /// on save, a true value adds the name to the exclude list.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<CategoryItem> catItems = new System.Collections.ObjectModel.ObservableCollection<CategoryItem>();

        public SettingFormWpf(Autodesk.Revit.ApplicationServices.Application revitApp, Autodesk.Revit.UI.UIDocument uidoc)
        {
            try
            {

                #region FORCE ENGLISH
                // When the UI culture's English name contains "chinese", the thread's UI culture
                // is set to en-US only around InitializeComponent, so the XAML loads under
                // English. It is then restored, so later code on this thread sees the user's
                // culture again.
                bool cultureOverride = false;
                var crntCulture = System.Globalization.CultureInfo.CurrentUICulture;
                if (crntCulture.EnglishName.ToLower().Contains("chinese"))   // force EN if in CN
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                    cultureOverride = true;
                }
                #endregion

                InitializeComponent();

                #region FORCE CN BACK
                if (cultureOverride)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = crntCulture;
                }
                #endregion

                this.revitApp = revitApp;
                uiDoc = uidoc;

                // Scanned categories go into the list first, in the order the scan returns them.
                List<string> categories = CategoryScanner.ScanLinked(revitApp, uidoc, uiDoc.Document);
                // Saved excluded names; the loop removes each one the scan also found, leaving
                // only names the current scan lacks.
                HashSet<string> catFromSetting = Setting.GetExcludedCategories(Setting.Config.Sync).ToHashSet();
                foreach (var c in categories)
                {
                    catItems.Add(new CategoryItem() { Name = c, ShouldExport = Setting.ShouldExcludeCategory(Setting.Config.Sync, c) });
                    if (catFromSetting.Contains(c))
                    {
                        catFromSetting.Remove(c);
                    }
                }
                // Saved-only names are sorted and appended after the scanned ones. For example, a
                // scan of [Walls, Doors] with saved excludes {Roofs, Doors, Ceilings} gives the
                // list Walls, Doors, Ceilings, Roofs.
                SortedSet<string> sortedCatFromSetting = new SortedSet<string>();
                foreach (var c in catFromSetting)
                {
                    sortedCatFromSetting.Add(c);
                }
                foreach (var c in sortedCatFromSetting)
                {
                    catItems.Add(new CategoryItem() { Name = c, ShouldExport = Setting.ShouldExcludeCategory(Setting.Config.Sync, c) });
                }

                #region RESOURCE
                this.Icon = AppRevit.LoadPNGImageFromResource(StringRes.FormLogoImage);
                this.Title = StringRes.SettingFormTitle;
                this.saveBut.Content = StringRes.SettingFormSaveButtonText;
                this.cancelBut.Content = StringRes.SettingFormCancelButtonText;
                this.allCheck.Content = StringRes.SettingSelectAllText;
                this.filterText.WaterMark = StringRes.SearchText;
                this.excludeLabel.Content = StringRes.ExcludeCategoryLabelText;
                // With linking on, the category controls start disabled, whatever state the range
                // toggle is in.
                allCheck.IsEnabled = !AppRevit.LinkOn;
                filterText.IsEnabled = !AppRevit.LinkOn;
                excludeLabel.IsEnabled = !AppRevit.LinkOn;
                #endregion

                #region RESOURCE

                meshSmoothnessLabel.Content = StringRes.RefinedMeshLabelText;
                // The text box and the slider both start from the same stored smoothness value.
                meshSmoothnessText.Text = Setting.MeshSmoothness.ToString();
                meshSmoothnessSlider.Value = Setting.MeshSmoothness;

                syncSceneListLabel.Content = StringRes.SyncSceneListToggleText;
                syncSceneListToggle.IsChecked = Setting.SyncSceneListWithModel;

                groupByAssetLabel.Content = StringRes.GroupByAssetToggleText;
                groupByAssetToggle.IsChecked = Setting.GroupByAsset;

                captureColorFiltersLabel.Content = StringRes.CaptureColorFiltersToggleText;
                captureColorFiltersToggle.IsChecked = Setting.CaptureColorFilters;
                captureColorFiltersLabel.IsEnabled = !AppRevit.LinkOn;
                captureColorFiltersToggle.IsEnabled = !AppRevit.LinkOn;

                consistentColorsLabel.Content = StringRes.ConsistentColorsToggleText;
                consistentColorsToggle.IsChecked = Setting.ConsistentColors;

                syncViewLabel.Content = StringRes.SyncViewToggleText;
                syncViewToggle.IsChecked = Setting.SyncViewWithModel;

                baseTypeLabel.Content = StringRes.BaseTypeToggleText;
                // Checked stands for the Survey base point; on save, unchecked maps to
                // ProjectBase.
                baseTypeToggle.IsChecked = Setting.BasePointType == BaseType.Survey;
                #endregion

                // The list shows the default view of catItems, so the Filter set in
                // filterText_TextChanged applies to what is displayed.
                catItemsView = System.Windows.Data.CollectionViewSource.GetDefaultView(catItems);
                catList.ItemsSource = catItemsView;
                catList.IsEnabled = !AppRevit.LinkOn;
            }
            catch
            {
                // Any exception during setup shows a warning and closes the window instead of
                // showing a half-built form.
                WarningFormWpf.Toggle(StringRes.FailedToInitWpfWindow);
                this.Close();
            }
        }

        private void meshSmoothnessSlider_DragCompleted(object sender, RoutedEventArgs e)
        {
            // Warns only when a drag ends exactly on the top value, 15.
            if (meshSmoothnessSlider.Value == 15)
            {
                WarningFormWpf.Toggle(StringRes.RefinedMeshLabelWarning);
            }
        }

        private void allBut_Click(object sender, RoutedEventArgs e)
        {
            // Enumerating the view visits only the items that pass the filter. Refresh redraws the
            // list so the check boxes show the new values.
            foreach (CategoryItem item in catItemsView)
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

        /// <summary>
        /// Save order: the toggles and smoothness go into Setting, the base point is reset, the
        /// category exclusions are written, and only then is everything persisted, reported and
        /// checked for hash changes.
        /// </summary>
        private void saveBut_Click(object sender, RoutedEventArgs e)
        {
            Setting.SyncViewWithModel = syncViewToggle.IsChecked.Value;
            Setting.SyncSceneListWithModel = syncSceneListToggle.IsChecked.Value;
            Setting.GroupByAsset = groupByAssetToggle.IsChecked.Value;
            Setting.CaptureColorFilters = captureColorFiltersToggle.IsChecked.Value;
            Setting.ConsistentColors = consistentColorsToggle.IsChecked.Value;
            Setting.BasePointType = baseTypeToggle.IsChecked.Value ? BaseType.Survey : BaseType.ProjectBase;
            try
            {
                // The cast drops the fraction, so a slider value of 7.8 is stored as 7. Any
                // exception from the setter is swallowed, so the rest of the save still runs.
                Setting.MeshSmoothness = (int)meshSmoothnessSlider.Value;
            }
            catch { }
            // Runs after the new BasePointType has been assigned above.
            AppRevit.ResetViewBasePoint();

            // Every item is written, including items hidden by the current filter: true adds the
            // name to the Sync exclude list and false removes it.
            foreach (var item in catItems)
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

            // Persists only after every value above has been assigned, so the file holds one
            // consistent set.
            Setting.SaveToFile();

            #region report
            // Sends the analytics reporter the first flag as false, plus the base point,
            // consistent colors, group by asset and color filter toggles and the smoothness cast
            // to int.
            GoogleAnalysisReporter.P_revit_settings(false,
                    baseTypeToggle.IsChecked.Value,
                    consistentColorsToggle.IsChecked.Value,
                    groupByAssetToggle.IsChecked.Value,
                    captureColorFiltersToggle.IsChecked.Value,
                    (int)meshSmoothnessSlider.Value);
            #endregion

            // Only with linking on: the false argument checks the model's settings hash and the
            // true argument checks the link's, and each change triggers its own full change.
            if (AppRevit.LinkOn && PluginStatus.SettingsHashChanged(false)) PluginStatus.ModelTriggerFullChange(true);
            if (AppRevit.LinkOn && PluginStatus.SettingsHashChanged(true)) PluginStatus.LinkTriggerFullChange(true);

            this.Close();
        }

        private void cancelBut_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void rangeToggle_Checked(object sender, RoutedEventArgs e)
        {
            // While the range toggle is checked, select all, the category list and the search box
            // are disabled; unchecking enables them again.
            allCheck.IsEnabled = false;
            catList.IsEnabled = false;
            filterText.IsEnabled = false;
        }

        private void rangeToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            allCheck.IsEnabled = true;
            catList.IsEnabled = true;
            filterText.IsEnabled = true;
        }

        private void filterText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Case-insensitive substring match, rebuilt on each text change. For example, "wa"
            // keeps "Walls" and "Curtain Wall" but hides "Doors".
            catItemsView.Filter = item => ((CategoryItem)item).Name.ToLower().Contains(this.filterText.Text.ToLower());
            catList.Items.Refresh();
        }

        private void syncViewToggle_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void syncViewToggle_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void syncSceneListToggle_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void syncSceneListToggle_Unchecked(object sender, RoutedEventArgs e)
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
            // Group by asset is greyed out while consistent colors is on, but its checked state is
            // still saved as it stands.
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
var box = sender as TextBox;
            // Builds the text as it would read after the keystroke: the selection is removed and
            // the typed text is inserted at the caret, and the key is blocked unless the result is
            // in the allowed set. With "1" and the caret at the end, typing "5" gives "15" and
            // passes, while typing "6" gives "16" and is blocked.
            e.Handled = !allowedSmoothnessValue.Contains(box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, e.Text));
        }

        /// <summary>
        /// Static, so it is shared by both label handlers and by every instance of the form. Two
        /// double-click events on either label, in any mix, fire whichever handler runs second, and
        /// the count then goes back to 0.
        /// </summary>
        private static int betaToolsClickCounter = 0;
        private void baseTypeLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            betaToolsClickCounter++;
            if (betaToolsClickCounter >= 2)
            {
                if (!Setting.BetaTools)
                {
                    WarningFormWpf.Toggle(StringRes.BetaToolsActivated);
                    Setting.BetaTools = true;
                    Setting.SaveToFile();
                    // Adds a ribbon button bound by its class name string to the beta export
                    // command.
                    AppRevit.AddPushButton(StringRes.ExportBetaButtonText,
                                               StringRes.ExportBetaButtonTooltip,
                                               "BIM.CyteTra.ExportBetaCommand",
                                               StringRes.ExportBetaButtonImage);
                }
                betaToolsClickCounter = 0;
            }
        }

        private void consistentColorsLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            betaToolsClickCounter++;
            if (betaToolsClickCounter >= 2)
            {
                if (Setting.BetaTools)
                {
                    WarningFormWpf.Toggle(StringRes.BetaToolsDeActivated);
                    // Hides the last item on the panel rather than removing it, then persists the
                    // disabled flag.
                    AppRevit.UIPanel.GetItems().Last().Visible = false;
                    Setting.BetaTools = false;
                    Setting.SaveToFile();
                }
                betaToolsClickCounter = 0;
            }
        }
    }
}
