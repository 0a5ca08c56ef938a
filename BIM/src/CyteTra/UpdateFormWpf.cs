/*
 * Shows an always-on-top update prompt that compares the new version in AppRevit.VersionInfo with
 * the current plug-in version. Update reports the choice, opens StringRes.UpdateLink through the
 * shell, records that the user wants the update and closes. Later reports, records the opposite
 * and closes. Further helpers swap the buttons for a progress bar and label, and show either a
 * finished message or a no-network label.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;

namespace BIM.CyteTra
{

    public partial class UpdateFormWpf : Window
    {
        private AppRevit.VersionInfo versionInfo;

        /// <summary>
        /// Unlike the other forms, this constructor has no try/catch, so a setup exception reaches
        /// the caller.
        /// </summary>
        public UpdateFormWpf(AppRevit.VersionInfo info)
        {
            #region FORCE ENGLISH
            bool cultureOverride = false;
            var crntCulture = CultureInfo.CurrentUICulture;
            if (crntCulture.EnglishName.ToLower().Contains("chinese"))   // force EN if in CN
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                cultureOverride = true;
            }
            #endregion

            InitializeComponent();

            #region FORCE CN BACK
            if (cultureOverride)
            {
                Thread.CurrentThread.CurrentUICulture = crntCulture;
            }
            #endregion

            this.versionInfo = info;

            #region RESOURCE
            this.Icon = AppRevit.LoadPNGImageFromResource(StringRes.FormLogoImage);
            this.Topmost = true;
            this.Title = StringRes.UpdateFormTitle;
            this.newVerLabel.Content = StringRes.NewVersionText + " " + info.VersionNumber;
            this.oldVerLabel.Content = StringRes.CurrentVersionText + " " + PluginVersion.CurrentVersion;
            this.updateBut.Content = StringRes.UpdateFormUpdateButtonText;
            this.laterBut.Content = StringRes.UpdateFormCancelButtonText;
            this.noNetLabel.Content = StringRes.NoNetWorkWhenDownload;
            #endregion
            updateImg.Source = AppRevit.LoadPNGImageFromResource("BIM.CyteTra.Resources.img_2.png");
        }

        private void updateBut_Click(object sender, RoutedEventArgs e)
        {
            #region report
            GoogleAnalysisReporter.P_revit_update(true, false, false);
            #endregion

            #region open update link
            // UseShellExecute lets the operating system open the link with its default handler
            // instead of starting it as an executable.
            var startInfo = new ProcessStartInfo
            {
                FileName = StringRes.UpdateLink,
                UseShellExecute = true
            };
            Process.Start(startInfo);
            #endregion

            PluginStatus.SetUserWantsUpdate(true);
            this.Close();
        }

        private void laterBut_Click(object sender, RoutedEventArgs e)
        {
            #region report
            GoogleAnalysisReporter.P_revit_update(false, true, false);
            #endregion

            PluginStatus.SetUserWantsUpdate(false);
            this.Close();
        }

        private void DisplayDownloadFinish()
        {
            progLabel.Content = StringRes.UpdateDownloadfinished;
        }

        private void DisplayDownloadFailed()
        {
            // On failure the progress controls are hidden and only the no-network label stays
            // visible.
            progbar.Visibility = Visibility.Hidden;
            progLabel.Visibility = Visibility.Hidden;
            noNetLabel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides both buttons so no choice can be made during the download. It must run on the UI
        /// thread, because Progress&lt;int&gt; captures the current synchronization context when it
        /// is created. Reports sent from a worker thread therefore run on the UI thread; for
        /// example, Report(42) sets the bar to 42 and the label to "42%".
        /// </summary>
        private IProgress<int> PrepareUIAndGetProgressReporter()
        {
            updateBut.Visibility = Visibility.Hidden;
            laterBut.Visibility = Visibility.Hidden;

            progbar.Visibility = Visibility.Visible;
            progLabel.Visibility = Visibility.Visible;

            return new Progress<int>((int percent) =>
                                 {
                                     progbar.Value = percent;
                                     progLabel.Content = $"{percent}%";
                                 });
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Takes focus back whenever the window loses it; together with Topmost, this keeps the
            // prompt in front until a button closes it.
            this.Activate();
        }
    }
}
