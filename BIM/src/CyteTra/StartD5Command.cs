/*
 * Starts sync mode for the active document. After the shared update check, it refuses unsaved
 * documents, showing a family-specific warning for family documents and a project warning
 * otherwise, and then checks the Revit build. On success it sends the start analytics, marks a
 * pending first-sync end report, starts recording and reports the file size.
 */
#region Using Directives
using System.Resources;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
#endregion

namespace BIM.CyteTra
{
    /// <summary>
    /// Start Sync mode.
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class StartD5Command : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            PluginStatus.ShowUpdateMenu();
            if (PluginStatus.UserWantsUpdate)
            {
                PluginStatus.SetUserWantsUpdate(false);
                return Result.Cancelled;
            }
            PluginStatus.CurrentUIApplication = commandData.Application;
            #region Start
            // An empty PathName means the document has never been saved, and a null document also
            // lands here and gets the project warning.
            if (PluginStatus.CurrentDocument == null || string.IsNullOrEmpty(PluginStatus.CurrentDocument.PathName))
            {
                if (PluginStatus.CurrentDocument != null && PluginStatus.CurrentDocument.IsFamilyDocument)
                {
                    WarningFormWpf.Toggle(StringRes.PleaseSaveFamilyBeforeSync);
                }
                else
                {
                    WarningFormWpf.Toggle(StringRes.PleaseSaveProjectBeforeSync);
                }
                return Result.Cancelled;
            }


            if (!RevitVersionHandler.CheckRevit20182(commandData.Application.Application))
            {
                WarningFormWpf.Toggle(StringRes.BadRevit2018Version);
                return Result.Cancelled;
            }
            GoogleAnalysisReporter.P_revit_start();

            PluginStatus.RequestLaterSyncEnd(GA4SyncType.first);
            AppRevit.StartRecord();
            GoogleAnalysisReporter.ReportEvent(GAString.CategorySync, GAString.ActionStart);
            // A failure while reporting the file size is swallowed, so the command still returns
            // Succeeded after recording has started.
            try
            {
                GoogleAnalysisReporter.ReportFileSize(GAString.CategorySync, PluginStatus.CurrentDocument);
            }
            catch { }
            return Result.Succeeded;
            #endregion
        }
    }
}
