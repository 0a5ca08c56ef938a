/*
 * Revit external command that shows the export dialog and, once the user confirms, exports a 3D
 * view to the chosen path. It first offers the update menu and cancels if the user opted to
 * update, clearing that choice so the next run proceeds. It then records the application, reports
 * a dialog event, picks a 3D view (the active one first) and makes it active, warning and
 * cancelling if there is none or the Revit version check fails. Any exception is returned through
 * message as Result.Failed.
 */
#region Namespaces
using Autodesk.Revit.Attributes;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using BIM.CyteTra.Forms;

using BIM.CyteTra;
#endregion

namespace BIM.CyteTra
{
  [Transaction( TransactionMode.Manual )]
  [Regeneration( RegenerationOption.Manual )]
  public class ExportCommand : IExternalCommand
  {
    Result IExternalCommand.Execute( ExternalCommandData commandData, ref string message, ElementSet elements )
    {
      PluginStatus.ShowUpdateMenu();
      if (PluginStatus.UserWantsUpdate)
      {
        PluginStatus.SetUserWantsUpdate( false );
        return Result.Cancelled; // Cancel MELVONIA plugin executing
      }
      else
      {
        PluginStatus.CurrentUIApplication = commandData.Application;
        GoogleAnalysisReporter.ReportEvent( GAString.CategoryExport, GAString.ActionDialog );
      }

      try 
      { 
        UIApplication uiApplication = commandData.Application;
        View3D view = AppRevit.Get3DViewActiveFirst( uiApplication.ActiveUIDocument.Document );
        if (view == null) 
        {
          WarningFormWpf.Toggle( StringRes.ViewIsNot3DView ); // A warning message
          return Result.Cancelled;
        }

        if (!RevitVersionHandler.CheckRevit20182( commandData.Application.Application ))
        {
          WarningFormWpf.Toggle( StringRes.BadRevit2018Version ); // A warning message
          return Result.Cancelled;
        }

        // Making the chosen view active means later reads of the document's active view see this
        // 3D view.
        AppRevit.SetActiveView( uiApplication.ActiveUIDocument, view );

        ExportFormWpf formWpf = new ExportFormWpf( PluginStatus.CurrentServiceApplication, uiApplication.ActiveUIDocument );
        // ShowDialog returns a nullable bool, so both false and null count as cancel and nothing
        // is exported.
        if (true == formWpf.ShowDialog())
        {
          GoogleAnalysisReporter.ReportEvent( GAString.CategoryExport, GAString.ActionExport );
          GoogleAnalysisReporter.ReportFileSize( GAString.CategoryExport, view.Document );

          PluginStatus.RequestLaterSyncEnd( GA4SyncType.export );
          ExportContextMain.ExecuteExport( view, formWpf.ExportPath ); // Synchronizing
          // Runs only after ExecuteExport returns normally; an exception skips it and goes to the
          // catch.
          PluginStatus.RequiresSyncEndReport = false;
        }
      }
      catch (Exception ex) { message = ex.Message; return Result.Failed; }

      return Result.Succeeded;
    }
  }
}
