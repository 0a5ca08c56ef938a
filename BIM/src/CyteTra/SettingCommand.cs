/*
 * Opens the plugin settings dialog for the active document after the shared update check and the
 * Revit build check, either of which can end the command with Cancelled before the dialog appears.
 * The dialog's result maps directly to the command result: true gives Succeeded, and false or no
 * result gives Cancelled. Unlike the export commands, there is no try block, so an exception from
 * the dialog propagates out of Execute.
 */
#region Using Directives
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
    /// Dialog to edit the plugin settings.
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class SettingCommand : IExternalCommand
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
            #region Setting
            if (!RevitVersionHandler.CheckRevit20182(commandData.Application.Application))
            {
                WarningFormWpf.Toggle(StringRes.BadRevit2018Version);
                return Result.Cancelled;
            }
            SettingFormWpf SW = new SettingFormWpf(PluginStatus.CurrentServiceApplication, commandData.Application.ActiveUIDocument);
            if (!SW.ShowDialog().GetValueOrDefault())
            {
                return Result.Cancelled;
            }
            return Result.Succeeded;
            #endregion

        }
    }
}
