/*
 * Shows a modal warning with Yes and No buttons and returns the answer. Toggle gives true for Yes
 * and false for No, and also false when the dialog is closed without either button, since
 * ShowDialog returns false when no DialogResult was set. The constructor loads the XAML under
 * en-US when the UI culture is Chinese, then fills the icon, title, message and button captions
 * from string resources.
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
    /// Interaction logic for WarningFormYesNo.xaml
    /// </summary>
    public partial class WarningFormYesNo : Window
    {
        public static bool? Toggle(string msg)
        {
            var diag = new WarningFormYesNo(msg);
            return diag.ShowDialog();
        }
        public WarningFormYesNo(string msg)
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
            }
            catch { }
            // Runs even when the block above failed, because its catch ignores the error.
            this.Icon = AppRevit.LoadPNGImageFromResource(StringRes.FormLogoImage);
            this.Title = StringRes.WarningFormTitle;
            this.warningLabel.Text = msg;
            this.yes.Content = StringRes.Yes;
            this.no.Content = StringRes.No;
        }

        private void yes_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog ends the dialog with that
            // value.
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
