/*
 * Runs a non-modal progress window on its own background STA thread and keeps it in one static
 * instance shared by all the static methods. ShowSyncForm or ShowExportForm starts that thread,
 * which builds and shows the form and then sets formShownHandle. UpdateProgress waits on that
 * handle before passing text to the form's dispatcher, so it must follow a show call or it blocks.
 * CloseSyncExportForm resets the handle, closes the form through RealClose and shuts its
 * dispatcher down, and the window refuses any other close.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Application = System.Windows.Application;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Autodesk.Revit.Attributes;
using System.Threading;

namespace BIM.CyteTra
{
    /// <summary>
    /// Interaction logic for SyncFormWpf.xaml
    /// </summary>
    public partial class SyncFormWpf : Window
    {
        public enum TitleType { Sync, Export };
        /// <summary>
        /// Current form, or null when none is shown or it failed to build. It is written on the
        /// form's thread and read from the callers' threads.
        /// </summary>
        static SyncFormWpf syncFormInst = null;
        /// <summary>
        /// Starts unset, so UpdateProgress blocks until a form thread has signalled. As a
        /// manual-reset event it stays open for every later update until CloseSyncExportForm resets
        /// it.
        /// </summary>
        static EventWaitHandle formShownHandle = new ManualResetEvent(false);
        /// <summary>
        /// The window lives on its own STA thread. Dispatcher.Run keeps that thread pumping
        /// messages until its dispatcher shuts down, which CloseSyncExportForm asks for.
        /// </summary>
        static void ProgressFuncSync()
        {
            syncFormInst = new SyncFormWpf();
            // A form that failed to build has closed itself: nothing is shown, and updates find no form.
            if (syncFormInst.canBeClosed) { syncFormInst = null; formShownHandle.Set(); return; }
            // The window appears without taking focus from the caller's window.
            syncFormInst.ShowActivated = false;
            syncFormInst.Title = StringRes.SyncProgressTitle;
            syncFormInst.Show();
            formShownHandle.Set();
            System.Windows.Threading.Dispatcher.Run();
        }
        static void ProgressFuncExport()
        {
            syncFormInst = new SyncFormWpf();
            // A form that failed to build has closed itself: nothing is shown, and updates find no form.
            if (syncFormInst.canBeClosed) { syncFormInst = null; formShownHandle.Set(); return; }
            syncFormInst.ShowActivated = false;
            syncFormInst.Title = StringRes.ExportProgressTitle;
            syncFormInst.Show();
            formShownHandle.Set();
            System.Windows.Threading.Dispatcher.Run();
        }
        public static void ShowSyncForm()
        {
            var formThread = new Thread(ProgressFuncSync);
            formThread.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the process alive if the form is never
            // closed.
            formThread.IsBackground = true;
            formThread.Start();
        }
        public static void ShowExportForm()
        {
            var formThread = new Thread(ProgressFuncExport);
            formThread.SetApartmentState(ApartmentState.STA);
            formThread.IsBackground = true;
            formThread.Start();
        }
        public static void CloseSyncExportForm()
        {
            if (syncFormInst == null)
            {
                return;
            }
            // Reset first, so updates that arrive after this wait for the next form instead of
            // touching the one being closed.
            formShownHandle.Reset();
            // Invoke blocks the caller until the form's thread has run the close.
            syncFormInst.Dispatcher.Invoke(() =>
            {
                syncFormInst.RealClose();
                // Ends Dispatcher.Run, so the form's thread ends with it.
                syncFormInst.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                syncFormInst = null;
            });
        }
        public static void UpdateProgress(string msg)
        {
            formShownHandle.WaitOne();
            // Returns quietly when no form exists or its thread has already ended.
            if (syncFormInst == null || !syncFormInst.Dispatcher.Thread.IsAlive)
            {
                return;
            }
            syncFormInst.Dispatcher.Invoke(() =>
            {
                syncFormInst.progText.Text = StringRes.SyncProgLabelText + "  " + msg;
            });
        }
        public TextBlock ProgText;
        /// <summary>
        /// Set only by RealClose. Window_Closing cancels every close while it is false, including
        /// the title-bar close button.
        /// </summary>
        bool canBeClosed = false;
        public SyncFormWpf()
        {
            try
            {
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

                this.Icon = AppRevit.LoadPNGImageFromResource(StringRes.FormLogoImage);

                this.syncImg.Source = AppRevit.LoadPNGImageFromResource(StringRes.SyncImage);

                ProgText = this.progText;
                ProgText.Text = StringRes.SyncProgLabelTextLoad;
                ProgText.Text = "0 %";
            }
            catch
            {
                WarningFormWpf.Toggle(StringRes.FailedToInitWpfWindow);
                // RealClose marks the form as closable, which is how ProgressFuncSync and
                // ProgressFuncExport tell that construction failed.
                RealClose();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!this.canBeClosed)
            {
                e.Cancel = true;
                return;
            }
        }
        public void RealClose()
        {
            this.canBeClosed = true;
            this.Close();
        }
    }
}
