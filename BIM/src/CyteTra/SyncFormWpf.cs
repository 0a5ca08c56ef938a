/*
 * Runs a progress window on its own STA background thread, so it keeps repainting while sync or
 * export work runs on the caller's thread. ShowSyncForm or ShowExportForm starts that thread,
 * which creates the single static instance, shows it and sets formShownHandle before entering a
 * dispatcher loop. UpdateProgress waits for that signal and then marshals its text onto the
 * window's dispatcher. CloseSyncExportForm resets the signal and closes the window through
 * RealClose; the window cancels any other attempt to close it.
 */
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BIM.CyteTra
{

    public partial class SyncFormWpf : Window
    {
        public enum TitleType
        {
            Sync,
            Export,
        }

        /// <summary>
        /// The one live progress window; each Show call replaces it with a new instance.
        /// </summary>
        private static SyncFormWpf syncFormInst = null;

        /// <summary>
        /// Manual reset, so once set, every UpdateProgress call passes until CloseSyncExportForm
        /// resets it. After a close, UpdateProgress blocks until another form has been shown.
        /// </summary>
        private static System.Threading.EventWaitHandle formShownHandle = new ManualResetEvent(false);

        private static void ProgressFuncSync()
        {
            // in another thread
            syncFormInst = new SyncFormWpf();
            // The window is created on the new thread, so it belongs to that thread's dispatcher;
            // ShowActivated false keeps it from taking focus.
            syncFormInst.ShowActivated = false;
            syncFormInst.Title = StringRes.SyncProgressTitle;
            syncFormInst.Show();
            // Signals only after Show, so waiting updates never touch a window that is not yet
            // shown; Dispatcher.Run then blocks this thread and pumps its messages.
            formShownHandle.Set();
            // total sync proceed at another thread, add dispatcher to display form
            Dispatcher.Run();
        }

        private static void ProgressFuncExport()
        {
            // in another thread
            syncFormInst = new SyncFormWpf();
            syncFormInst.ShowActivated = false;
            syncFormInst.Title = StringRes.ExportProgressTitle;
            syncFormInst.Show();
            formShownHandle.Set();
            // total sync proceed at another thread, add dispatcher to display form
            Dispatcher.Run();
        }

        public static void ShowSyncForm()
        {
            Thread wpfThreadForm = new Thread(new ThreadStart(ProgressFuncSync));
            // WPF windows need an STA thread; marking it background stops it from keeping the
            // process alive.
            wpfThreadForm.SetApartmentState(ApartmentState.STA);
            wpfThreadForm.IsBackground = true;
            wpfThreadForm.Start();
        }

        public static void ShowExportForm()
        {
            Thread wpfThreadForm = new Thread(new ThreadStart(ProgressFuncExport));
            wpfThreadForm.SetApartmentState(ApartmentState.STA);
            wpfThreadForm.IsBackground = true;
            wpfThreadForm.Start();
        }

        public static void CloseSyncExportForm()
        {
            if (syncFormInst == null) return;

            // Reset before closing, so updates that arrive later wait for the next form instead of
            // using the closing one.
            formShownHandle.Reset();

            // close on the form's own dispatcher thread
            syncFormInst.Dispatcher.Invoke(new System.Action(() =>
            {
                syncFormInst.RealClose();
                syncFormInst = null;
            }));
        }

        public static void UpdateProgress(string msg)
        {
            // waiting til within window thread's form has initialized if exist
            formShownHandle.WaitOne();

            // Does nothing if no form exists or if its dispatcher thread has ended, because Invoke
            // needs a running dispatcher.
            if (syncFormInst == null || !syncFormInst.Dispatcher.Thread.IsAlive) return;

            syncFormInst.Dispatcher.Invoke(new System.Action(() =>
            {
                syncFormInst.progText.Text = (StringRes.SyncProgLabelText + "  " + msg);
            }));
        }

        public TextBlock ProgText;
        public SyncFormWpf()
        {
            try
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

                #region RESOURCE
                this.Icon = AppRevit.LoadPNGImageFromResource(StringRes.FormLogoImage);
                #endregion

                syncImg.Source = AppRevit.LoadPNGImageFromResource(StringRes.SyncImage);
                ProgText = progText;
                ProgText.Text = StringRes.SyncProgLabelTextLoad;
                ProgText.Text = "0 %";
            }
            catch
            {
                WarningFormWpf.Toggle(StringRes.FailedToInitWpfWindow);
                this.RealClose();
            }
        }

        /// <summary>
        /// Stays false until RealClose sets it, so the title bar close button and every other
        /// ordinary Close call are cancelled.
        /// </summary>
        private bool canBeClosed = false;
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!canBeClosed)
            {
                e.Cancel = true;
                return;
            }
        }

        public void RealClose()
        {
            canBeClosed = true;
            this.Close();
        }
    }
}
