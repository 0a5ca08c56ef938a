/*
 * Builds the settings window from the static Setting store, lets the user edit it, and writes
 * everything back on Save. The constructor merges the categories found by scanning linked models
 * with saved excluded names that the scan no longer reports. It shows them in a filterable list
 * and loads each toggle and the mesh smoothness slider from Setting. Select-all, none and the
 * search box all work through one shared collection view, while Save walks the full category
 * collection, updates Setting and saves it to file. When AppRevit.LinkOn is set and a settings
 * hash changed, Save also starts a full change for the model or the link. Cancel closes without
 * writing anything.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Application = System.Windows.Application;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Autodesk.Revit.Attributes;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Autodesk.Revit.DB;
using BIM.CyteTra.Common;

namespace BIM.CyteTra
{
    /// <summary>
    /// Interaction logic for SettingFormWpf.xaml
    /// </summary>
    public partial class SettingFormWpf : Window
    {
        /// <summary>
        /// Backing list for catList. Save turns each item's ShouldExport flag into an excluded
        /// category when it is true and removes the name from the excluded list when it is false.
        /// </summary>
        private ObservableCollection<CategoryItem> catItems = new ObservableCollection<CategoryItem>();
        /// <summary>
        /// Accepted contents of the smoothness text box: the whole numbers 1 to 15 written without
        /// leading zeros. Each one is compared against the full text that the typed input would
        /// produce, not against single keystrokes.
        /// </summary>
        static HashSet<string> allowedSmoothnessValue = new HashSet<string>()
        {
            "1", "2", "3", "4", "5", "6", "7", "8", "9",
            "10", "11", "12", "13", "14", "15"
        };

        private Autodesk.Revit.ApplicationServices.Application revitApp;
        private UIDocument uiDoc;
        /// <summary>
        /// Default view over catItems. The search filter is set on this view, and the select-all
        /// and none handlers enumerate it, so they only touch rows that pass the current filter.
        /// </summary>
        ICollectionView catItemsView;
        public SettingFormWpf(Autodesk.Revit.ApplicationServices.Application revitApp, UIDocument uidoc)
        {
            try
            {
                // When the UI culture's English name mentions Chinese, InitializeComponent runs
                // under en-US and the original culture is put back right after, so only the XAML
                // load sees en-US.
                bool switchToEn = false;
                var currCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                if (currCulture.EnglishName.ToLower().Contains("chinese"))
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture =
                        new System.Globalization.CultureInfo("en-US");
                    switchToEn = true;
                }

                InitializeComponent();

                if (switchToEn)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = currCulture;
                }

                this.revitApp = revitApp;
                this.uiDoc = uidoc;

                // Category names collected by scanning the linked models. These go first in the
                // list, in the order the scanner returns them.
                List<string> allLinkCategoryNames = CategoryScanner.ScanLinked(revitApp, uidoc, uiDoc.Document);

                // Saved excluded names are gathered in a set, and each one the scan also found is
                // removed, leaving only names that no link reports any more.
                var savedExcludedCats = Setting.GetExcludedCategories(Setting.Config.Sync).ToHashSet();
                foreach (var catName in allLinkCategoryNames)
                {
                    catItems.Add(new CategoryItem
                    {
                        Name = catName,
                        ShouldExport = Setting.ShouldExcludeCategory(Setting.Config.Sync, catName)
                    });
                    if (savedExcludedCats.Contains(catName))
                    {
                        savedExcludedCats.Remove(catName);
                    }
                }
                // Leftover excluded names are appended after the scanned ones in sorted order, so
                // they stay visible and can be unchecked. For example, a scan of [Walls, Doors]
                // with saved {Roofs, Doors, Floors} gives Walls, Doors, Floors, Roofs.
                var sortedList = new SortedSet<string>();
                foreach (var catName in savedExcludedCats)
                {
                    sortedList.Add(catName);
                }

                foreach (var catName in sortedList)
                {
                    catItems.Add(new CategoryItem
                    {
                        Name = catName,
                        ShouldExport = Setting.ShouldExcludeCategory(Setting.Config.Sync, catName)
                    });
                }
                this.Icon = AppRevit.LoadPNGImageFromResource(StringRes.FormLogoImage);
                this.Title = StringRes.SettingFormTitle;
                saveBut.Content = StringRes.SettingFormSaveButtonText;
                cancelBut.Content = StringRes.SettingFormCancelButtonText;
                allCheck.Content = StringRes.SettingSelectAllText;
                filterText.WaterMark = StringRes.SearchText;
                excludeLabel.Content = StringRes.ExcludeCategoryLabelText;

                // While AppRevit.LinkOn is true, the category list, select-all, search box and
                // color-filter controls start disabled.
                allCheck.IsEnabled = !AppRevit.LinkOn;
                filterText.IsEnabled = !AppRevit.LinkOn;
                excludeLabel.IsEnabled = !AppRevit.LinkOn;

                meshSmoothnessLabel.Content = StringRes.RefinedMeshLabelText;
                // The text box and the slider are both loaded from the same stored value.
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
                // Checked means the survey point; Save maps unchecked back to the project point.
                baseTypeToggle.IsChecked = Setting.BasePointType == BaseType.Survey;

                catItemsView = CollectionViewSource.GetDefaultView(catItems);
                catList.ItemsSource = catItemsView;
                catList.IsEnabled = !AppRevit.LinkOn;
            }
            catch
            {
                // Any failure while building the window shows a warning and closes it, so a partly
                // built form is not left open.
                WarningFormWpf.Toggle(StringRes.FailedToInitWpfWindow);
                Close();
            }
        }

        private void meshSmoothnessSlider_DragCompleted(object sender, RoutedEventArgs e)
        {
            // 15 is the highest value the text box accepts. Releasing the slider there only shows
            // a warning and keeps the value.
            if (meshSmoothnessSlider.Value == 15)
            {
                WarningFormWpf.Toggle(StringRes.RefinedMeshLabelWarning);
            }
        }

        private void allBut_Click(object sender, RoutedEventArgs e)
        {
            // Only rows visible under the current filter are changed; rows hidden by the search
            // box keep their flags.
            foreach (CategoryItem catItem in catItemsView)
            {
                catItem.ShouldExport = true;
            }
            // Refresh re-renders the rows from the changed items.
            catList.Items.Refresh();
        }

        private void noneBut_Click(object sender, RoutedEventArgs e)
        {
            foreach (CategoryItem catItem in catItemsView)
            {
                // Same as select-all, but clears the flag on the visible rows.
                catItem.ShouldExport = false;
            }
            catList.Items.Refresh();
        }

        private void saveBut_Click(object sender, RoutedEventArgs e)
        {
            // Each toggle is read straight into Setting. Nothing reaches disk until SaveToFile
            // below, which runs after the categories are updated.
            Setting.SyncViewWithModel = syncViewToggle.IsChecked.Value;
            Setting.SyncSceneListWithModel = syncSceneListToggle.IsChecked.Value;

            Setting.GroupByAsset = groupByAssetToggle.IsChecked.Value;
            Setting.CaptureColorFilters = captureColorFiltersToggle.IsChecked.Value;
            Setting.ConsistentColors = consistentColorsToggle.IsChecked.Value;

            Setting.BasePointType = baseTypeToggle.IsChecked.Value ? BaseType.Survey : BaseType.Project;
            // A failure while storing the smoothness is ignored, so the rest of the save still
            // runs.
            try
            {
                Setting.MeshSmoothness = (int)meshSmoothnessSlider.Value;
            }
            catch
            {
            }
            // The view base point is reset after the new base point type has been stored above.
            AppRevit.ResetViewBasePoint();
            // Walks every item, not the filtered view, so rows hidden by the search box are saved
            // too. A true flag adds the name to the excluded list and a false flag removes it.
            foreach (CategoryItem catItem in catItems)
            {
                if (catItem.ShouldExport)
                {
                    Setting.AddExcludeCategory(Setting.Config.Sync, catItem.Name);
                }
                else
                { 
                    Setting.RemoveExcludeCategory(Setting.Config.Sync, catItem.Name);
                }
            }
            Setting.SaveToFile();

            // Reports the values just chosen to the analytics reporter, using the same toggles and
            // slider that were stored.
            GoogleAnalysisReporter.P_revit_settings(
                false,
                baseTypeToggle.IsChecked.Value,
                consistentColorsToggle.IsChecked.Value,
                groupByAssetToggle.IsChecked.Value,
                captureColorFiltersToggle.IsChecked.Value,
                (int)meshSmoothnessSlider.Value);

            // These two checks apply only while linking is on. A changed model settings hash or a
            // changed link settings hash each starts a full change for its own side, and because
            // the checks are independent, both can fire on one save.
            if (AppRevit.LinkOn && PluginStatus.SettingsHashChanged(forLink: false))
            {
                PluginStatus.ModelTriggerFullChange(true);
            }
            if (AppRevit.LinkOn && PluginStatus.SettingsHashChanged(forLink: true))
            {
                PluginStatus.LinkTriggerFullChange(true);
            }
            Close();
        }

        private void cancelBut_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Disables the category controls while checked; the unchecked handler enables them again.
        /// </summary>
        private void rangeToggle_Checked(object sender, RoutedEventArgs e)
        {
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
            // Replaces the filter on every keystroke with a case-insensitive substring match, and
            // an empty box matches every name. For example, "wa" keeps both "Walls" and "Drywall".
            catItemsView.Filter = delegate (object item)
            {
                return ((CategoryItem)item).Name.ToLower().Contains(filterText.Text.ToLower());
            };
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
            // While consistent colors is checked, the group-by-asset toggle cannot be changed. Its
            // value is kept and is still saved.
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

        private void meshSmoothnessText_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // The new input takes the place of the selection at the caret. For example, "1" then
            // "5" gives "15", which is accepted, but "16", or a leading "0", is rejected.
            var box = sender as System.Windows.Controls.TextBox;
            e.Handled = !allowedSmoothnessValue.Contains(box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, e.Text));
        }


        /// <summary>
        /// Static, so the count survives closing and reopening the window and is shared by both
        /// label double-click handlers below. Whichever handler receives the second counted
        /// double-click acts and then resets it to 0.
        /// </summary>
        static int betaToolsClickCounter = 0;
        private void baseTypeLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            betaToolsClickCounter++;
            if (betaToolsClickCounter >= 2)
            {
                // Turning beta tools on saves the flag at once, without the Save button, and adds
                // the beta export button to the ribbon. If beta tools are already on, only the
                // counter resets.
                if (!Setting.BetaTools)
                {
                    WarningFormWpf.Toggle(StringRes.BetaToolsActivated);
                    Setting.BetaTools = true;
                    Setting.SaveToFile();
                    AppRevit.AddPushButton(
                        StringRes.ExportBetaButtonText,
                        StringRes.ExportBetaButtonTooltip,
                        "BIM.CyteTra.ExportBetaCommand",
                        StringRes.ExportBetaButtonImage);
                }
                betaToolsClickCounter = 0;
            }
        }

        private void consistentColorsLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            betaToolsClickCounter++;
            if (betaToolsClickCounter >= 2)
            {
                if (Setting.BetaTools)
                {
                    WarningFormWpf.Toggle(StringRes.BetaToolsDeActivated);
                    // One chained assignment clears Setting.BetaTools and hides the last item on
                    // the plugin panel, and the setting is saved at once.
                    AppRevit.UIPanel.GetItems().Last().Visible = Setting.BetaTools = false;
                    Setting.SaveToFile();
                }
                betaToolsClickCounter = 0;
            }
        }
    }
}
