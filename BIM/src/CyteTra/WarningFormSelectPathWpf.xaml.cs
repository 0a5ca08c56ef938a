/*
 * Shows a modal warning that asks the user to locate the D5 Render folder. Toggle builds the
 * window and blocks until it closes. It returns true only after a chosen folder is accepted by
 * D5Plugin and saved to Setting, and false when the user cancels. The constructor loads the XAML
 * and then fills in the icon, title, message and button captions.
 */
using System.Globalization;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Markup;

namespace BIM.CyteTra
{
    /// <summary>
    /// WarningFormSelectPathWpf.xaml 的交互逻辑
    /// </summary>
    public partial class WarningFormSelectPathWpf : System.Windows.Window, IComponentConnector
    {
        /// <summary>
        /// 窗体显示
        /// </summary>
        /// <param name="msg"></param>
        public static bool? Toggle(string msg)
        {
            return new WarningFormSelectPathWpf(msg).ShowDialog();
        }

        public WarningFormSelectPathWpf(string msg)
        {
            /* 防止Win7系统强制显示中文字符 */
            try
            {
                // On a Chinese UI culture, the thread switches to en-US only while the XAML loads
                // and is then set back to the saved culture; any exception in this block is
                // swallowed.
                var isSwitch = false;
                var culture = CultureInfo.CurrentUICulture;
                if (culture.EnglishName.ToLower().Contains("chinese"))
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                    isSwitch = true;
                }
                this.InitializeComponent();
                if (isSwitch)
                {
                    Thread.CurrentThread.CurrentUICulture = culture;
                }
            }
            catch { }

            this.Icon = AppRevit.LoadPNGImageFromResource(StringRes.FormLogoImage);
            this.Title = StringRes.WarningFormTitle;
            this.warningLabel.Text = msg;
            this.cancelBut.Content = StringRes.WarningFormCancelButtonText;
            this.selectBut.Content = StringRes.WarningFormSelectButtonText;
        }

        private void cancelBut_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void selectBut_Click(object sender, RoutedEventArgs e)
        {
            using var dialog = new FolderBrowserDialog();
            var ret = dialog.ShowDialog();
            // If the folder picker is cancelled or returns a blank path, nothing happens and this
            // window stays open with no result set.
            if (ret == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
            {
                // The path is saved only if D5Plugin accepts it; otherwise a nested warning is
                // shown and this dialog stays open so the user can pick again.
                if (D5Plugin.SetD5RenderPath(dialog.SelectedPath))
                {
                    Setting.D5RenderPath = dialog.SelectedPath;
                    Setting.SaveToFile();
                    this.DialogResult = true;
                    this.Close();
                }
                else
                {
                    WarningFormWpf.Toggle(StringRes.ConnRetNotInstalled);
                }
            }
        }
    }
}
