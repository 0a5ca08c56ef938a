/*
 * Stops sync mode by recording the UI application, sending the stop analytics, stopping the
 * recording and sending the sync stop event, in that order. It skips the update check that the
 * other commands run, and it returns Succeeded unless one of these calls throws.
 */
using System.Resources;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace BIM.CyteTra
{
    /// <summary>
    /// Stop Sync mode.
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class StopCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            PluginStatus.CurrentUIApplication = commandData.Application;
            #region Stop
            GoogleAnalysisReporter.P_revit_stop();
            AppRevit.StopRecord();
            GoogleAnalysisReporter.ReportEvent(GAString.CategorySync, GAString.ActionStop);
            return Result.Succeeded;
            #endregion
        }
    }
}
