/*
 * Runs the beta export command from Revit. It first offers a pending plugin update and stops if
 * the user accepts it, then records an analytics event, finds a 3D view, checks the Revit build,
 * makes that view active and opens the beta export dialog for the active document. The dialog's
 * result alone decides between Cancelled and Succeeded, and nothing is exported here after the
 * dialog closes. Any exception inside the try block becomes a Failed result whose message is
 * handed back to Revit.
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
    public class ExportBetaCommand : IExternalCommand
    {
        Result IExternalCommand.Execute(
            ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
        {
            PluginStatus.ShowUpdateMenu();
            // When the user chose to update, the flag is cleared and the command ends before
            // touching the document.
            if (PluginStatus.UserWantsUpdate)
            {
                PluginStatus.SetUserWantsUpdate(false);
                return Result.Cancelled;
            }
            PluginStatus.CurrentUIApplication = commandData.Application;
            GoogleAnalysisReporter.ReportEvent(GAString.BetaExport, GAString.ActionDialog);
            #region catch
            try
            {
                #endregion //catch

                UIApplication uiapp = commandData.Application;
                View3D activeView = AppRevit.Get3DViewActiveFirst(uiapp.ActiveUIDocument.Document);
                // A null view leaves nothing to export, so the user is warned and Revit gets
                // Cancelled.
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
                AppRevit.SetActiveView(uiapp.ActiveUIDocument, activeView);

                BetaFormWpf BFW = new BetaFormWpf(PluginStatus.CurrentServiceApplication, commandData.Application.ActiveUIDocument);
                // A dismissed dialog yields false or null, which GetValueOrDefault turns into
                // false, so only an explicit true reaches Succeeded.
                if (!BFW.ShowDialog().GetValueOrDefault())
                {
                    return Result.Cancelled;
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
