#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
#endregion

namespace BIM.CyteTra
{
    /// <summary>
    /// Sync Model: sends what changed in the active 3D view since the last sync. DoSync is also the
    /// sync of the links (Sync Links) and of the grouped export (D5AGroupExportFunction).
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class SyncCommand : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return Execute(commandData, ref message, false);
        }

        /// <summary>
        /// Sync Model and Sync Links: the model through the main session, or the links through the extra one.
        /// </summary>
        internal static Result Execute(ExternalCommandData commandData, ref string message, bool isLink)
        {
            PluginStatus.CurrentUIApplication = commandData.Application;
            #region catch
            try
            {
                #endregion //catch
                PluginStatus.RequestLaterSyncEnd(isLink ? GA4SyncType.links : GA4SyncType.sync);
                Result result = DoSync(isLink, 0, false, null);
                // The sync reports its end itself; a sync that did not run leaves nothing pending.
                PluginStatus.RequiresSyncEndReport = false;
                return result;
                #region catch
            }
            catch (Exception ex)
            {
                PluginStatus.RequiresSyncEndReport = false;
                message = ex.Message;
                return Result.Failed;
            }
            #endregion //catch
        }

        /// <summary>
        /// isLink: the link instances of the view through the extra session, else the host model
        /// through the main one. mode 1, 2 or 3: the group export of the selected family types,
        /// categories or instances (PluginStatus.D5AfilteredElementIds), into selectedFile's group
        /// folder when it is given, else to the renderer. fullSync resends the whole view.
        /// </summary>
        public static unsafe Result DoSync(bool isLink, int mode, bool fullSync, string selectedFile)
        {
            Document doc = PluginStatus.CurrentDocument;
            View3D view3d = PluginStatus.Current3DView;
            if (view3d == null)
            {
                ShowWarning(StringRes.ActiveViewIsNot3DView);
                return Result.Cancelled;
            }
            // The group export works on explicit ids, so the sync's hide/isolate check is not its.
            if (mode != 0)
            {
                return DoGroupSync(doc, view3d, mode, selectedFile);
            }
            if (view3d.IsTemporaryHideIsolateActive())
            {
                ShowWarning(StringRes.DisabledDueTemporaryHideIsolate);
                return Result.Cancelled;
            }
            void* model = PluginStatus.GetModelPtr(isLink);
            Result connected = Connect(doc, model);
            if (connected != Result.Succeeded)
            {
                return connected;
            }

            #region full resend decision
            // The trigger is read first, so a pending request is taken whatever else decides.
            bool fullChange = isLink ? PluginStatus.LinkTriggerFullChange(false) : PluginStatus.ModelTriggerFullChange(false);
            fullChange = fullChange || fullSync
                || PluginStatus.DetailLevelChanged(view3d, isLink)
                || PluginStatus.SettingsHashChanged(isLink)
                || PluginStatus.SectionBoxBoundingChanged(view3d, isLink)
                || PluginStatus.Source3DViewId != view3d.Id;
            // A phase change alone asks first; true from the question means the user declined.
            if (!fullChange && PluginStatus.PhaseDataChanged(view3d, isLink, false))
            {
                if (PluginStatus.PhaseDataChanged(view3d, isLink, true))
                {
                    D5Plugin.DisConnect(model);
                    return Result.Cancelled;
                }
                fullChange = true;
            }
            #endregion

            IList<Element> elementsInView = GetElementsInView(doc, view3d);
            List<ElementId> visibleIds = elementsInView.Where(e => (e is RevitLinkInstance) == isLink).Select(e => e.Id).ToList();
            HashSet<ElementId> visibleSet = new HashSet<ElementId>(visibleIds);
            List<ElementId> allowed;
            if (!isLink)
            {
                PluginStatus.ElementDisplacementHandle(view3d);
                PluginStatus.ColorFilterElementsHandle(view3d, false);
                // Everything in the view on a full resend, else what is new in it (another view,
                // a larger section box, another phase) besides what changed.
                PluginStatus.ElementCacheAdd(fullChange ? visibleIds : visibleIds.Where(id => !PluginStatus.LiveElementIds.Contains(id)).ToList());
                // Sent before and not in the view now: hidden, deleted, or out of the section box or phase.
                PluginStatus.ElementHiddenConfirm(doc, elementsInView, PluginStatus.LiveElementIds.Where(id => !visibleSet.Contains(id)).ToList(), true);
                PluginStatus.AugmentCachedElements();
                RemoveDeletedElements(model, false);
                // Material, view and other ids that are no element in the view are dropped here.
                allowed = PluginStatus.AllowedElements.Where(visibleSet.Contains).ToList();
            }
            else
            {
                PluginStatus.StoredLinksHandle(doc);
                PluginStatus.ColorFilterElementsHandle(view3d, true);
                RemoveDeletedElements(model, true);
                // Links sent before and out of the view now leave the renderer.
                foreach (ElementId linkId in PluginStatus.StoredLinks.Where(id => !visibleSet.Contains(id) && PluginStatus.IsLink(id)).ToList())
                {
                    RemoveLinkElements(model, linkId);
                }
                // A link is sent when it changed, when its type changed (reloaded, or another of
                // its instances removed) or when nothing of it is in the renderer.
                allowed = visibleIds.Where(id => fullChange || !PluginStatus.IsLink(id) || PluginStatus.AllowedElements.Contains(id) || PluginStatus.AllowedElements.Contains(doc.GetElement(id).GetTypeId())).ToList();
                foreach (ElementId linkId in allowed.Where(PluginStatus.IsLink).ToList())
                {
                    RemoveLinkElements(model, linkId);
                }
            }

            ExportContextMain.ExecuteSync(model, view3d, allowed, ActivateLinks: isLink);

            #region store the snapshots
            PluginStatus.DetailLevelStore(view3d, isLink);
            PluginStatus.SettingsHashStore(isLink);
            PluginStatus.PhaseDataStore(view3d, isLink);
            PluginStatus.SectionBoxBoundingBoxStore(view3d, isLink);
            PluginStatus.Source3DViewStore(view3d);
            if (!isLink)
            {
                PluginStatus.LiveElementIdsCacheAdd(visibleIds);
                PluginStatus.LiveElementIdsDifference();
                PluginStatus.StoreTopoLiveMaterialId(doc, elementsInView);
            }
            else
            {
                foreach (ElementId linkId in visibleIds)
                {
                    PluginStatus.LinkStore(doc, linkId);
                }
                // The model sync keeps link ids for this one; they are sent now.
                PluginStatus.AllowedElements.RemoveWhere(id => doc.GetElement(id) is RevitLinkInstance || doc.GetElement(id) is RevitLinkType);
            }
            #endregion

            if (!isLink)
            {
                // The camera can only follow a perspective view.
                if (Setting.SyncViewWithModel && view3d.IsPerspective)
                {
                    ExportContextGetCameraInfo.ActiveView = view3d;
                    ExportContextGetCameraInfo.SyncCameraStatus(true);
                }
                if (Setting.SyncSceneListWithModel)
                {
                    SendScenesCommand.DoSendScenes();
                }
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Group export: with selectedFile, each element is exported on its own into the group
        /// folder (a model folder and position.json each); without it, all go to the renderer at
        /// once as proxies through the extra session.
        /// </summary>
        static unsafe Result DoGroupSync(Document doc, View3D view3d, int mode, string selectedFile)
        {
            PluginStatus.UseExportProxy = selectedFile != null;
            List<ElementId> groupIds = GetGroupElementIds(doc, view3d, mode);
            if (PluginStatus.UseExportProxy)
            {
                foreach (ElementId id in groupIds)
                {
                    ExportContextMain.ExecuteSync(PluginStatus.GetModelPtr(false), view3d, new List<ElementId> { id }, ActivateProxy: true, selectedFile: selectedFile);
                }
                return Result.Succeeded;
            }
            void* model = PluginStatus.GetModelPtr(true);
            Result connected = Connect(doc, model);
            if (connected != Result.Succeeded)
            {
                return connected;
            }
            ExportContextMain.ExecuteSync(model, view3d, groupIds, ActivateProxy: true);
            return Result.Succeeded;
        }

        /// <summary>
        /// Only on a running link, whose sessions exist (the reason is shown when not). The connection
        /// must be open before ExecuteSync: Finish sends only over it.
        /// </summary>
        static unsafe Result Connect(Document doc, void* model)
        {
            if (!ConnectionResultHandler.CheckD5Status(true))
            {
                return Result.Cancelled;
            }
            D5Plugin.SetModelFilePath(model, doc.PathName);
            return ConnectionResultHandler.Handle(D5Plugin.D5ProcessedSyncConnect(model)) == ConnectionHandleResult.Success ? Result.Succeeded : Result.Failed;
        }

        /// <summary>
        /// 3: the selected instances; 1: the instances in the view of the selected types; 2: the
        /// elements in the view of the selected categories. While D5AcalculateLocalOrigin is set,
        /// 1 and 2 keep only what DetectSelection lets through for a proxy (PluginStatus.CanBeProxy).
        /// </summary>
        static List<ElementId> GetGroupElementIds(Document doc, View3D view3d, int mode)
        {
            if (mode == 3)
            {
                return PluginStatus.D5AfilteredElementIds.ToList();
            }
            IEnumerable<Element> elementsInView = new FilteredElementCollector(doc, view3d.Id).WhereElementIsNotElementType().ToElements();
            if (PluginStatus.D5AcalculateLocalOrigin)
            {
                elementsInView = elementsInView.Where(PluginStatus.CanBeProxy);
            }
            if (mode == 1)
            {
                HashSet<ElementId> typeIds = new HashSet<ElementId>(PluginStatus.D5AfilteredElementIds.Select(id => doc.GetElement(id).GetTypeId()));
                return elementsInView.Where(e => typeIds.Contains(e.GetTypeId())).Select(e => e.Id).ToList();
            }
            HashSet<ElementId> categoryIds = new HashSet<ElementId>(PluginStatus.D5AfilteredElementIds.Select(id => doc.GetElement(id).Category.Id));
            return elementsInView.Where(e => e.Category != null && categoryIds.Contains(e.Category.Id)).Select(e => e.Id).ToList();
        }

        /// <summary>
        /// The model elements of the view, without the categories excluded from sync in the
        /// settings.
        /// </summary>
        static IList<Element> GetElementsInView(Document doc, View3D view3d)
        {
            return new FilteredElementCollector(doc, view3d.Id).WhereElementIsNotElementType().WhereElementIsViewIndependent()
                .Where(e => e.Category == null || !Setting.ShouldExcludeCategory(Setting.Config.Sync, e.Category.Name)).ToList();
        }

        /// <summary>
        /// Removes from the renderer what was deleted or hidden since the last sync: a link with
        /// all the elements sent for it, any other element by its id. The links' sync removes
        /// only links; the model's sync, whose end clears the list, removes both.
        /// </summary>
        internal static unsafe void RemoveDeletedElements(void* model, bool linksOnly)
        {
            foreach (ElementId id in PluginStatus.DeletedElements.ToList())
            {
                if (PluginStatus.IsLink(id))
                {
                    RemoveLinkElements(model, id);
                }
                else if (!linksOnly)
                {
                    D5Plugin.D5DeleteElement(model, id.IntegerValue.ToString());
                }
            }
        }

        static unsafe void RemoveLinkElements(void* model, ElementId linkId)
        {
            foreach (string name in PluginStatus.GetLinkedElements(linkId))
            {
                D5Plugin.D5DeleteElement(model, name);
            }
            PluginStatus.RemoveLink(linkId);
        }

        static void ShowWarning(string msg)
        {
            WarningFormWpf.Toggle(msg);
        }

        /// <summary>
        /// A box solid over bb in model coordinates: its bottom rectangle through bb.Transform,
        /// extruded along the transform's Z by the box's height.
        /// </summary>
        public static Solid GetBoundingBoxSolid(BoundingBoxXYZ bb)
        {
            Transform t = bb.Transform;
            XYZ p0 = t.OfPoint(bb.Min);
            XYZ p1 = t.OfPoint(new XYZ(bb.Max.X, bb.Min.Y, bb.Min.Z));
            XYZ p2 = t.OfPoint(new XYZ(bb.Max.X, bb.Max.Y, bb.Min.Z));
            XYZ p3 = t.OfPoint(new XYZ(bb.Min.X, bb.Max.Y, bb.Min.Z));
            CurveLoop profile = CurveLoop.Create(new List<Curve> { Line.CreateBound(p0, p1), Line.CreateBound(p1, p2), Line.CreateBound(p2, p3), Line.CreateBound(p3, p0) });
            return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { profile }, t.BasisZ, bb.Max.Z - bb.Min.Z);
        }

        public static BoundingBoxXYZ GetViewSectionBoxBounding(View3D view3d)
        {
            return view3d.GetSectionBox();
        }

        public static XYZ GetBoxBoundingCenter(BoundingBoxXYZ bb)
        {
            return bb.Transform.OfPoint((bb.Min + bb.Max) / 2);
        }
    }
}
