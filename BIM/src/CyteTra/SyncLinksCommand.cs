#region Using Directives
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
#endregion

namespace BIM.CyteTra
{
    /// <summary>
    /// Sync Links: sends the linked models of the active 3D view that changed since their last sync.
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class SyncLinksCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return SyncCommand.Execute(commandData, ref message, true);
        }
    }
}
