/*
 * Shows a modal yes/no question with a message. Toggle returns the dialog result: true for Yes and
 * false for No. The constructor loads the XAML under a temporary culture, then sets the icon,
 * title, message and button captions.
 */
using System.Globalization;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;

namespace BIM.CyteTra
{
    /// <summary>
    /// WarningFormYesNo.xaml 的交互逻辑
    /// </summary>
    public partial class WarningFormYesNo : System.Windows.Window, IComponentConnector
    {
        /// <summary>
        /// 窗体显示
        /// </summary>
        /// <param name="msg"></param>
        public static bool? Toggle(string msg)
        {
            return new WarningFormYesNo(msg).ShowDialog();
        }

        public WarningFormYesNo(string msg)
        {
            /* 防止Win7系统强制显示中文字符 */
            try
            {
                // When the UI culture's English name contains "chinese", en-US is applied only for
                // InitializeComponent and the original culture is then restored; any exception is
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
            this.yes.Content = StringRes.Yes;
            this.no.Content = StringRes.No;
        }

        /// <summary>
        /// Yes sets true and No sets false, so a caller can branch on the nullable result that
        /// Toggle returns.
        /// </summary>
        private void yes_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void no_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
