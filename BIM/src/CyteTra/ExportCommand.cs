/*
 * Runs the main export command. After the update check and an analytics event, it finds a 3D view,
 * checks the Revit build, makes that view active and opens the export dialog. Only when the dialog
 * returns true does it report the export and the document's file size, mark a pending sync-end
 * report, export the view to the path the dialog chose, and then clear the pending flag. A
 * dismissed dialog still returns Succeeded, and an exception anywhere in the try block returns
 * Failed with its message.
 */
#region Using Directives
using System;
using System.Collections.Generic;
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
    /// Dialog to start the export of the current Revit view.
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class ExportCommand : IExternalCommand
    {
        Result IExternalCommand.Execute(
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            PluginStatus.ShowUpdateMenu();
            if (PluginStatus.UserWantsUpdate)
            {
                PluginStatus.SetUserWantsUpdate(false);
                return Result.Cancelled;
            }
            PluginStatus.CurrentUIApplication = commandData.Application;
            GoogleAnalysisReporter.ReportEvent(GAString.CategoryExport, GAString.ActionDialog);
            #region catch
            try
            {
                #endregion //catch

                UIApplication uiapp = commandData.Application;
                View3D activeView = AppRevit.Get3DViewActiveFirst(uiapp.ActiveUIDocument.Document);
                if (activeView == null)
                {
                    WarningFormWpf.Toggle(StringRes.ViewIsNot3DView);
                    return Result.Cancelled;
                }
                if (!RevitVersionHandler.CheckRevit20182(commandData.Application.Application))
                {
                    WarningFormWpf.Toggle(StringRes.BadRevit2018Version);
                    return Result.Cancelled;
                }
                // The view found above is made active before the dialog opens, and the same view
                // object is the one passed to the export below.
                AppRevit.SetActiveView(uiapp.ActiveUIDocument, activeView);


                ExportFormWpf EFW = new ExportFormWpf(PluginStatus.CurrentServiceApplication, uiapp.ActiveUIDocument);
                if (EFW.ShowDialog().GetValueOrDefault())
                {
                    GoogleAnalysisReporter.ReportEvent(GAString.CategoryExport, GAString.ActionExport);
                    GoogleAnalysisReporter.ReportFileSize(GAString.CategoryExport, activeView.Document);
                    PluginStatus.RequestLaterSyncEnd(GA4SyncType.export);
                    // If the export throws, the flag reset below is skipped and the catch returns
                    // Failed, leaving RequiresSyncEndReport as RequestLaterSyncEnd set it.
                    ExportContextMain.ExecuteExport(activeView, EFW.ExportPath);
                    PluginStatus.RequiresSyncEndReport = false;
                }
                return Result.Succeeded;

                #region catch
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Result.Failed;
            }
            #endregion //catch
        }
    }
}
