using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using BIM.CyteTra.Model;
using BIM.CyteTra.Utils;

namespace BIM.CyteTra
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for this command, so any model edit
    /// made from the dialog has to start its own.
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class SettingCommand : IExternalCommand
    {
        /// <summary>
        /// External Command Interface
        /// </summary>
        /// <param name="commandData">Reference of the Cmoponent</param>
        /// <param name="message">Error message can be returned by this method</param>
        /// <param name="elements">Loaded Element delivered when Exception is occurred</param>
        /// <returns>Return Revit Result</returns>
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // The update prompt comes first, and if the user accepts it the command stops without
            // opening settings. The flag is cleared so the next run is not cancelled again.
            PluginStatus.ShowUpdateMenu();
            if (PluginStatus.UserWantsUpdate)
            {
                PluginStatus.SetUserWantsUpdate(false);
                return Result.Cancelled;
            }

            // Stored before the version check so later code can reach the running UI application.
            PluginStatus.CurrentUIApplication = commandData.Application;

            if (false == RevitVersionHandler.CheckRevit20182(commandData.Application.Application))
            {
                WarningFormWpf.Toggle(StringRes.BadRevit2018Version);
                return Result.Cancelled;
            }

            SettingFormWpf f = new SettingFormWpf(PluginStatus.CurrentServiceApplication, commandData.Application.ActiveUIDocument);
            // ShowDialog returns a nullable bool, so both false and null count as a cancel.
            if (true != f.ShowDialog())
            {
                return Result.Cancelled;
            }

            return Result.Succeeded;
        }
    }
}
