// The start example: a console program that does the host's part of loading the add-in and no more. It builds a
// stand-in UIControlledApplication (language from the optional first argument, a LanguageType name such as
// Chinese_Simplified; English_USA by default), creates the shell D5ShellApp from this output folder, where
// D5_Shell.dll, CyteTra.dll and the native stand-ins lie, calls its OnStartup, prints the Result and the ribbon it
// got (each button's text and command class), then calls OnShutdown.
// Under Mono there is no WPF, so the start stops at the ribbon's first image; the shell then shows its failure box
// through WinForms, which throws without a display. This program prints what happened instead of stopping there.
using System;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using BIM.CyteTra;

namespace RevitHost
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            LanguageType language = args.Length > 0 ? (LanguageType)Enum.Parse(typeof(LanguageType), args[0]) : LanguageType.English_USA;
            UIControlledApplication application = new UIControlledApplication(language);
            IExternalApplication shell = new D5ShellApp();

            Console.WriteLine("OnStartup (" + language + ")");
            try
            {
                Console.WriteLine("Result: " + shell.OnStartup(application));
            }
            catch (Exception ex)
            {
                Console.WriteLine("OnStartup threw: " + Describe(ex));
            }

            foreach (string tab in application.GetRibbonTabNames())
            {
                foreach (RibbonPanel panel in application.GetRibbonPanels(tab))
                {
                    Console.WriteLine("Tab \"" + tab + "\", panel \"" + panel.Title + "\": " + panel.GetItems().Count + " buttons");
                    foreach (RibbonItem item in panel.GetItems())
                    {
                        Console.WriteLine("  " + item.ItemText + "  ->  " + (item as PushButton)?.ClassName + (item.Visible ? "" : " (hidden)"));
                    }
                }
            }

            Console.WriteLine("OnShutdown");
            try
            {
                Console.WriteLine("Result: " + shell.OnShutdown(application));
            }
            catch (Exception ex)
            {
                Console.WriteLine("OnShutdown threw: " + Describe(ex));
            }
        }

        private static string Describe(Exception ex)
        {
            string text = ex.GetType().Name + ": " + ex.Message;
            return ex.InnerException == null ? text : text + " <- " + Describe(ex.InnerException);
        }
    }
}
