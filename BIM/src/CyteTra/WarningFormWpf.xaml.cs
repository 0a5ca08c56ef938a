/*
 * Shows a modal warning with a message and one OK button. Toggle blocks until the window closes
 * and ignores the dialog result. The constructor loads the XAML, then sets the icon, title,
 * message and button caption.
 */
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace BIM.CyteTra
{
    /// <summary>
    /// WarningFormWpf.xaml 的交互逻辑
    /// </summary>
    public partial class WarningFormWpf : System.Windows.Window, IComponentConnector
    {
        /// <summary>
        /// 窗体显示
        /// </summary>
        /// <param name="msg"></param>
        public static void Toggle(string msg)
        {
            new WarningFormWpf(msg).ShowDialog();
        }

        public WarningFormWpf(string msg)
        {
            /* 防止Win7系统强制显示中文字符 */
            try
            {
                // For a Chinese UI culture, en-US is used only while InitializeComponent runs, and
                // the saved culture is restored afterwards; exceptions here are swallowed.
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
            this.okBut.Content = StringRes.WarnFormOkButtonText;
        }

        /// <summary>
        /// Setting DialogResult on a window shown with ShowDialog also closes it, so the Close call
        /// comes after the result is already fixed.
        /// </summary>
        private void okBut_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }
    }
}
