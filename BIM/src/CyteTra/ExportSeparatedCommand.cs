/*
 * Runs the separated export command. It uses the same update check, 3D view lookup, Revit build
 * check and view activation as the other export commands, then opens the separated export dialog.
 * A confirmed dialog leads to an export of the found view to the dialog's path. Unlike the plain
 * export command, no analytics event or sync-end flag is touched here.
 */
#region Using Directives
using System;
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
    public class ExportSeparatedCommand : IExternalCommand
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
                AppRevit.SetActiveView(uiapp.ActiveUIDocument, activeView);

                ExportSeparatedFormWpf ESW = new ExportSeparatedFormWpf(PluginStatus.CurrentServiceApplication, commandData.Application.ActiveUIDocument);
                // The export buttons run their own exports and close the dialog; a confirmed dialog
                // exports the view to the chosen file, as the Export command does.
                if (ESW.ShowDialog().GetValueOrDefault())
                {
                    ExportContextMain.ExecuteExport(activeView, ESW.ExportPath);
                }

                #region catch
                // This is reached whether or not the dialog was confirmed, so closing the dialog
                // without confirming is not reported to Revit as Cancelled.
                return Result.Succeeded;

            }
            catch (Exception ex)
            {
                // The exception's message goes back through the ref parameter so Revit can show it
                // alongside the Failed result.
                message = ex.Message;
                return Result.Failed;
            }
            #endregion //catch
        }
    }
}
