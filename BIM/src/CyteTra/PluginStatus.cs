/*
 * Keeps static, process-wide state for a Revit plugin that syncs the model to native D5 sessions,
 * plus the helpers that decide what the next sync has to resend or remove. Revit change handlers
 * feed ids into AllowedElements (to resend) and DeletedElements (to remove). Paired Store/Changed
 * methods snapshot view state (section box, detail level, phase, settings) and later compare the
 * view against that snapshot. ElementCacheClear and the other *CacheClear methods reset the
 * per-sync state. InitSessions creates two native session handles, GetModelPtr hands them out and
 * ReleaseModel destroys them; other helpers gather view-filter colors, track host-to-decal links,
 * build zipped group exports and report sync timing. No member takes a lock.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using Material = Autodesk.Revit.DB.Material;

namespace BIM.CyteTra
{
    internal static class PluginStatus
    {
        #region VARIABLES
        /// <summary>
        /// Native handle of the main session, where zero means no session. InitSessions creates it
        /// together with modelExtra. ReleaseModel sets both back to zero, so a second release skips
        /// them.
        /// </summary>
        private static nint model = IntPtr.Zero;
        private static nint modelExtra = IntPtr.Zero;
        /// <summary>
        /// Key is a link element id and the value collects the names passed to AddLink for that
        /// link. Because the value is a set, adding the same name twice keeps one copy.
        /// </summary>
        private static Dictionary<ElementId, HashSet<string>> linkedElements = new Dictionary<ElementId, HashSet<string>>();

        /// <summary>
        /// The properties below are null-propagating chains. If no application is set, there is no
        /// active document, or the active view is not a View3D, they return null instead of
        /// throwing.
        /// </summary>
        public static UIApplication CurrentUIApplication { get; set; }
        public static Autodesk.Revit.ApplicationServices.Application CurrentServiceApplication { get { return CurrentUIApplication?.Application; } }
        public static UIDocument CurrentUIDocument { get { return CurrentUIApplication?.ActiveUIDocument; } }
        public static Document CurrentDocument { get { return CurrentUIDocument?.Document; } }
        public static View3D Current3DView { get { return CurrentDocument?.ActiveView as View3D; } }

        //Immutable
        public static DateTime CaptureNow { get; private set; } = DateTime.Now;
        /// <summary>
        /// Whole milliseconds between the last ManualTimerStart and ManualTimerEnd; it stays 0
        /// until ManualTimerEnd first runs.
        /// </summary>
        public static int TimeRequired { get; private set; } = 0;

        //GA4 Mutable

        public static bool RequiresSyncEndReport { get; set; } = false;
        /// <summary>
        /// RequestLaterSyncEnd sets this together with RequiresSyncEndReport, and
        /// ReportSyncEndIfRequire uses it as the sync type it reports.
        /// </summary>
        public static string RequiresSyncEndReportType { get; set; } = null;

        //Mutable
        public static HashSet<ElementId> DeletedElements { get; private set; } = new HashSet<ElementId>();
        /// <summary>
        /// Ids the next sync must send again. Add, modify, re-show, displacement, color-filter and
        /// decal logic all union into it. The removal-side DeletedElements above is kept disjoint
        /// from it by every method that adds to DeletedElements, except AugmentCachedElements.
        /// </summary>
        public static HashSet<ElementId> AllowedElements { get; private set; } = new HashSet<ElementId>();
        public static HashSet<ElementId> HiddenElements { get; private set; } = new HashSet<ElementId>();
        public static HashSet<ElementId> ColorFilteredElementIds { get; private set; } = new HashSet<ElementId>();
        public static HashSet<ElementId> ColorFilteredLinkedElementIds { get; private set; } = new HashSet<ElementId>();
        /// <summary>
        /// DisplacedElements and DisplacedElementsLocations are parallel lists. Index i of the
        /// locations holds the absolute displacement of the element at index i, so every insert or
        /// removal must touch both lists at the same position.
        /// </summary>
        public static IList<ElementId> DisplacedElements { get; private set; } = new List<ElementId>();
        public static IList<XYZ> DisplacedElementsLocations { get; private set; } = new List<XYZ>();
        public static ViewDetailLevel DetailLevel { get; private set; } = ViewDetailLevel.Undefined;
        public static ViewDetailLevel LinkDetailLevel { get; private set; } = ViewDetailLevel.Undefined;
        /// <summary>
        /// Built by SettingsHashStore as a plain concatenation of setting values. It is null until
        /// first stored, so SettingsHashChanged reports a change before any store.
        /// </summary>
        public static string SettingsHash { get; private set; } = null;
        public static string LinkSettingsHash { get; private set; } = null;
        public static ElementId StartPhaseId { get; private set; } = null;
        public static ElementId LinkStartPhaseId { get; private set; } = null;
        public static ElementId StartPhaseFilterId { get; private set; } = null;
        public static ElementId LinkStartPhaseFilterId { get; private set; } = null;
        public static ElementId Source3DViewId { get; private set; } = null; // to identify view change
        /// <summary>
        /// Stays a default-constructed box until SectionBoxBoundingBoxStore runs. The link variant
        /// below is kept separately so model and link syncs compare against their own snapshots.
        /// </summary>
        public static BoundingBoxXYZ SectionBoxBounding { get; private set; } = new BoundingBoxXYZ();
        public static BoundingBoxXYZ LinkSectionBoxBounding { get; private set; } = new BoundingBoxXYZ();
        /// <summary>
        /// Parallel to StoredLinksTypes: index i there holds the type id of the link at index i
        /// here, which LinkStore records while the link still exists.
        /// </summary>
        public static IList<ElementId> StoredLinks { get; private set; } = new List<ElementId>();
        public static IList<ElementId> StoredLinksTypes { get; private set; } = new List<ElementId>();
        /// <summary>
        /// Last value passed to LinkTriggerFullChange. That method returns the previous value
        /// before overwriting it.
        /// </summary>
        public static bool LinkTriggerBool { get; private set; } = false;
        public static bool ModelTriggerBool { get; private set; } = false;
        public static List<IGrouping<string, ElementId>> StoredSeparatedCategories { get; private set; } = new List<IGrouping<string, ElementId>>();
        public static HashSet<ElementId> LiveElementIds { get; private set; } = new HashSet<ElementId>();
        /// <summary>
        /// Ids hidden in the view that must still be dropped from LiveElementIds.
        /// ElementHiddenConfirm adds and withdraws them, and LiveElementIdsDifference applies and
        /// empties them.
        /// </summary>
        public static HashSet<ElementId> PostPonedRemovedIds { get; private set; } = new HashSet<ElementId>();
        /// <summary>
        /// Single slot managed by StoreMeshId, which swaps in a new id and hands back the one it
        /// held.
        /// </summary>
        public static ElementId ToDeleteMeshId { get; private set; } = null;
        public static HashSet<string> MeshDatabase { get; set; } = new HashSet<string>();
        public static HashSet<string> MeshDatabase_ElementIds { get; set; } = new HashSet<string>();
        public static HashSet<ElementId> LiveMaterialIds { get; private set; } = new HashSet<ElementId> { };

        /// <summary>
        /// Fixed 33-char buffer that D5GetCid fills; GetMacCID turns it into cidMACstring.
        /// </summary>
        public static char[] cidMAC { get; private set; } = new char[33];
        public static string cidMACstring { get; private set; } = null;

        public static bool UserWantsUpdate { get; private set; } = false;
        public static bool NeedsUpdateNotify { get; private set; } = false;

        /// <summary>
        /// Capacity 33, matching the length passed to D5GetRenderVersion. GetD5Version caches its
        /// text in D5VersionString.
        /// </summary>
        public static StringBuilder D5Version { get; private set; } = new StringBuilder(33);
        public static String D5VersionString { get; private set; } = null;

        public static D5MaterialVersion GlobalMATVersion { get; private set; } = D5MaterialVersion.MAT_V1;

        // D5Agroup global Mutable
        public static bool UseExportProxyGlobal { get; private set; } = true;
        public static bool UseMaterialV2 { get; private set; } = true;
        public static bool UseMaterialV2NameAsId { get; private set; } = true;

        #region D5Agroup
        public static bool UseLegacyMaterialId { get; private set; } = false; 
        public static bool UseExportProxy { get; set; } = false;

        public static string D5AgroupFolder { get; set; } = null;
        public static Dictionary<string, string> D5AgroupParents { get; private set; } = new Dictionary<string, string>(); // unique cates.family.type.instanceid + (randoms)
        /// <summary>
        /// Seven slots written together by AddToD5AgroupLocations: x, y, z, then rx, ry, rz, rw.
        /// Each call overwrites the previous values rather than appending.
        /// </summary>
        public static float[] D5AgroupLocations { get; private set; } = new float[7];
        public static float[] D5AgroupOrigin { get; private set; } = new float[3];
        public static HashSet<string> D5AmodelFolders { get; set; } = new HashSet<string>();
        public static HashSet<ElementId> D5AfilteredElementIds { get; set; } = new HashSet<ElementId>();
        public static bool D5AcalculateLocalOrigin { get; set; } = true;
        #endregion //D5Agroup

        /// <summary>
        /// Filled by GetForbiddenCategories. Keys are fixed English labels; values are the category
        /// names as the current document reports them.
        /// </summary>
        public static Dictionary<string, string> forbiddenCategories { get; private set; } = new Dictionary<string, string>(); // homologous to D5Plugin.exlusion_category[i]

        /// <summary>
        /// Threshold compared in LimitOrigin after the coordinate has been converted through
        /// UnitConvert.
        /// </summary>
        public static double skyBoxRadiusLimit { get; private set; } = 500000;

        public static Dictionary<int, string> colorFiltersNames = new Dictionary<int, string>(); // parsed version of the view name for displaying purposes
        public static Dictionary<int, ElementId> colorFiltersIds = new Dictionary<int, ElementId>(); // id of the view filters that we use for color; for debug purposes
        /// <summary>
        /// Keys are the counter values from ComputeColorFilters. A filter whose color is not valid
        /// gets -1 here and black in colorFiltersColors.
        /// </summary>
        public static Dictionary<int, int> colorFiltersPriorities = new Dictionary<int, int>(); // ascending order -> [0 -> n-1[ -> 0 is biggest priority; -1 is None
        public static Dictionary<int, IEnumerable<ElementId>> colorFiltersCategories = new Dictionary<int, IEnumerable<ElementId>>();
        public static Dictionary<int, ElementFilter> colorFiltersElementFilters = new Dictionary<int, ElementFilter>(); // parameters or selection filters, if parameters filter -> here we have it and not in the element rules
        public static Dictionary<int, IList<FilterRule>> colorFiltersElementRules = new Dictionary<int, IList<FilterRule>>(); // parameters filters are here, extract elements from this rules (in D5Plugin.dll)
        public static Dictionary<int, Color> colorFiltersColors = new Dictionary<int, Color>();
        public static Dictionary<int, IEnumerable<ElementId>> colorFiltersSelectionElementIds = new Dictionary<int, IEnumerable<ElementId>>(); // only if selection filter is stored here
        public static Dictionary<int, bool> colorFiltersIsForeGround = new Dictionary<int, bool>();
        private static Dictionary<ElementId, HashSet<ElementId>> MapElementToDecals = new Dictionary<ElementId, HashSet<ElementId>>(); // key: host element of these decal instances (can be hidden!); value: decal instances that are currently exported (only those are stored here) -> use this to reset the cache if the host element is hidden -> we must resend decal instances again at the next Sync; called byAddOn in the InvalidateCache step
        /// <summary>
        /// Reverse of MapElementToDecals, mapping each decal id to its host id.
        /// ResetElementToDecalsMap and AugmentCachedElements keep every decal listed here also
        /// listed in its host's set, which AugmentCachedElements relies on when it indexes
        /// MapElementToDecals[host].
        /// </summary>
        private static Dictionary<ElementId, ElementId> MapDecalToElement = new Dictionary<ElementId, ElementId>();

        /// <summary>
        /// One shared generator for every RandomString call, so ids made in quick succession don't
        /// repeat a time-based seed.
        /// </summary>
        private static Random random = new Random();
        #endregion //VARIABLES
        #region FUNCTIONS
        #region UTILITARY
        /// <summary>
        /// Creates both native sessions and overwrites the handles without destroying what they
        /// held. It belongs where both handles are zero, such as after ReleaseModel.
        /// </summary>
        public static void InitSessions()
        {
            unsafe {
                model = (System.IntPtr)D5Plugin.D5CreateSession();
                modelExtra = (System.IntPtr)D5Plugin.D5CreateSession();
            }
        }
        public static void ManualTimerStart()
        {
            CaptureNow = DateTime.Now;
        }
        public static void ManualTimerEnd()
        {
            // Rounds the elapsed time to whole milliseconds; for example, 1234.6 ms elapsed stores
            // 1235.
            TimeRequired =(int)Math.Round((DateTime.Now-CaptureNow).TotalMilliseconds);
        }
        /// <summary>
        /// Rebuilds only the extra session. The old handle is destroyed first when non-zero, then a
        /// fresh one is created even if none existed before.
        /// </summary>
        public static void ResetExtraModel()
        {
            unsafe { 
                if(modelExtra != IntPtr.Zero)
                    D5Plugin.DestroySession((void*)modelExtra);
                modelExtra = (System.IntPtr)D5Plugin.D5CreateSession();
            }
        }
        /// <summary>
        /// Releases the native sessions first, then forgets the cached D5 version and empties every
        /// tracking cache. Afterwards GetModelPtr yields zero handles until InitSessions runs
        /// again, if ReleaseModel actually released them.
        /// </summary>
        public static void ResetModel()
        {
            ReleaseModel();
            ResetD5Version();
            linkedElements.Clear();
            DeletedElements.Clear();
            AllowedElements.Clear();
            MapElementToDecals.Clear();
            MapDecalToElement.Clear();
            HiddenElements.Clear();
            DisplacedElements.Clear();
            DisplacedElementsLocations.Clear();
            StoredLinks.Clear();
            StoredLinksTypes.Clear();
            MeshDatabase.Clear();
            MeshDatabase_ElementIds.Clear();
            ColorFilteredElementIds.Clear();
            ColorFilteredLinkedElementIds.Clear();
        }

        /// <summary>
        /// The char buffer is copied to unmanaged memory and read back in the same platform
        /// encoding, and the temporary allocation is freed right away.
        /// </summary>
        public static void GetMacCID()
        {
            // D5GetCid writes into the 33-char buffer. Round-tripping it through unmanaged memory
            // makes cidMACstring end at the first null char, so unused trailing slots in the
            // buffer don't end up in the string.
            D5Plugin.D5GetCid(cidMAC, 33);
            IntPtr cidMacPtr = Marshal.StringToHGlobalAuto(new String(cidMAC));
            cidMACstring = Marshal.PtrToStringAuto(cidMacPtr);
            Marshal.FreeHGlobal(cidMacPtr);
        }
        /// <summary>
        /// Runs only while AppRevit.LinkOn is true. Each live session is disconnected if connected,
        /// then destroyed, and its handle is zeroed so a later call skips it.
        /// </summary>
        public static void ReleaseModel()
        {
            if (AppRevit.LinkOn)
            {
                unsafe {
                  if (model != System.IntPtr.Zero)
                  {
                      if (D5Plugin.HasConnected((void*)model))
                          D5Plugin.DisConnect((void*)model);
                      D5Plugin.DestroySession((void*)model);
                      model = System.IntPtr.Zero;
                  }
                  if (modelExtra != System.IntPtr.Zero)
                  {
                      if (D5Plugin.HasConnected((void*)modelExtra))
                          D5Plugin.DisConnect((void*)modelExtra);
                      D5Plugin.DestroySession((void*)modelExtra);
                      modelExtra = System.IntPtr.Zero;
                  }
                }
            }
        }

        /// <summary>
        /// Returns the raw handle without checking it, so a caller can receive a null pointer
        /// before InitSessions or after ReleaseModel.
        /// </summary>
        public static unsafe void* GetModelPtr(bool is_extra = false) {
          if (is_extra)
            return (void *)modelExtra;
          else
            return (void *)model;
        }
        #endregion //UTILITARY
        #region LINK_HANDLE

        public static bool IsLink(ElementId eid)
        {
            return linkedElements.ContainsKey(eid);
        }

        /// <summary>
        /// Creates the name set on first use of a link id, so callers need no separate registration
        /// step.
        /// </summary>
        public static void AddLink(ElementId linkId, string ename)
        {
            if (!linkedElements.ContainsKey(linkId))
            {
                linkedElements[linkId] = new HashSet<string>();
            }
            linkedElements[linkId].Add(ename);
        }

        public static void RemoveLink(ElementId eid)
        {
            linkedElements.Remove(eid);
        }

        /// <summary>
        /// Returns null, not an empty set, for an id that was never added or was removed.
        /// </summary>
        public static HashSet<string> GetLinkedElements(ElementId eid)
        {
            linkedElements.TryGetValue(eid, out HashSet<string> names);
            return names;
        }

        #endregion //LINK_HANDLE
        #region LIVE_ELEMENTS_HANDLE

        public static void ElementCacheAdd(IEnumerable<ElementId> affectedIds)
        {
            AllowedElements.UnionWith(affectedIds);
        }
        public static void ElementCacheModify(IEnumerable<ElementId> affectedIds)
        {
            AllowedElements.UnionWith(affectedIds);
        }
        /// <summary>
        /// Each id is recorded as deleted and withdrawn from AllowedElements, so one id is never
        /// both resent and removed by the same sync.
        /// </summary>
        public static void ElementCacheDelete(IEnumerable<ElementId> affectedIds)
        {
            
            foreach (var id in affectedIds)
            {
                DeletedElements.Add(id);
                if (AllowedElements.Contains(id)) { AllowedElements.Remove(id); }
            }
        }

        public static void ElementCacheDeleteSingle(ElementId eid)
        {
            DeletedElements.Add(eid);
            if (AllowedElements.Contains(eid)) { AllowedElements.Remove(eid); }
        }

        /// <summary>
        /// Replaces the whole allow set with the given ids instead of merging into it.
        /// </summary>
        public static void ElementCacheCopyFrom(IEnumerable<ElementId> affectedIds)
        {
            AllowedElements.Clear();
            AllowedElements.UnionWith(affectedIds);
        }
        public static bool LinksExist() // avoid use , is better to let us store after we remove
        {
            // Counts RevitLinkInstance elements in CurrentDocument, so it needs an open active
            // document.
            int LinkInstances = new FilteredElementCollector(CurrentDocument).OfClass(typeof(RevitLinkInstance)).GetElementCount();
            if (LinkInstances>0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The type id is read here because after removal GetElement returns null and the type can
        /// no longer be looked up. Dedupe on StoredLinks keeps each link at one index in both
        /// parallel lists.
        /// </summary>
        public static void LinkStore(Document doc, ElementId linkId) // before remove
        {
            if (!StoredLinks.Contains(linkId))
            {
                StoredLinks.Add(linkId);
                StoredLinksTypes.Add(doc.GetElement(linkId).GetTypeId());
            }
        }

        /// <summary>
        /// Walks backward so RemoveAt never shifts an index that has not been visited yet. For each
        /// stored link now gone from doc, its type id is allowed so the next sync revisits it, and
        /// both parallel entries are dropped.
        /// </summary>
        public static void StoredLinksHandle(Document doc) // on remove
        {
            for(int i= StoredLinks.Count-1; i >= 0; i--) // test for all the link that are missing now
            {
                ElementId storedLinkId = StoredLinks[i];
                if(doc.GetElement(storedLinkId) == null) // make sure it is missing
                {
                    // LinkStore dedupes, so IndexOf finds the entry at i itself.
                    int position = StoredLinks.IndexOf(storedLinkId);
                    ElementId typeId = StoredLinksTypes[position];
                    if (!AllowedElements.Contains(typeId)) { AllowedElements.Add(typeId); }
                    StoredLinks.RemoveAt(position);
                    StoredLinksTypes.RemoveAt(position);
                }
            }
        }
        #endregion //LIVE_ELEMENTS_HANDLE
        #region ELEMENT_HANDLE

        /// <summary>
        /// Returns the flag as it was, then stores TriggerBool. For example, calls with true, true,
        /// false return false, true, true, so a caller learns whether the previous request was a
        /// full change.
        /// </summary>
        public static bool LinkTriggerFullChange(bool TriggerBool)
        {
            bool resu = false;
            if (LinkTriggerBool) { resu = true; }
            if (TriggerBool) { LinkTriggerBool = true; }
            else { LinkTriggerBool = false; }
            return resu;
        }
        public static bool ModelTriggerFullChange(bool TriggerBool)
        {
            bool resu = false;
            if (ModelTriggerBool) { resu = true; }
            if (TriggerBool) { ModelTriggerBool = true; }
            else { ModelTriggerBool = false; }
            return resu;
        }

        /// <summary>
        /// Runs three passes. First, when material detection is on, elements in view that use an
        /// allowed material get allowed too. Second, ids hidden last time are allowed again and
        /// withdrawn from postponed removal. Third, affectedIds become the new hidden set: marked
        /// deleted, disallowed, and queued for removal from LiveElementIds.
        /// </summary>
        public static void ElementHiddenConfirm(Document doc, ICollection<Element> allElementsInView, IEnumerable<ElementId> affectedIds, bool DetectMaterialChanges)
        {
            // An empty view list skips the material pass entirely.
            if (DetectMaterialChanges && allElementsInView.Count !=0) // if we decide to detect material changes
            {
                // extended material in view list
                // a material might be allowed because of an element update earlier
                // eliminate from this list all the non material in the allow list - to prevent error from var matinatt
                // match eid list to see if the material is in even in the model around our near
                foreach(var material in AllowedElements.ToList())
                {
                    // Iterating a ToList snapshot lets the loop add element ids to
                    // AllowedElements. Only ids that resolve to a Material drive the search, so
                    // element ids added here are not scanned as materials.
                    if(doc.GetElement(material) is Material)
                    {
                        foreach (var modelelem in allElementsInView)
                        {
                            // When the element's plain materials already matched and it was added,
                            // the paint check below is skipped. A match on an already allowed
                            // element leaves triggered false, so the paint check still runs, but
                            // it can only add that element, which is already allowed.
                            bool triggered = false;
                            foreach (ElementId matInAtt in modelelem.GetMaterialIds(false))
                            {
                                if (material == matInAtt)
                                {
                                    ElementId elementid = modelelem.Id;
                                    if (!AllowedElements.Contains(elementid))
                                    {
                                        AllowedElements.Add(elementid);
                                        triggered = true;
                                        break;
                                    }
                                }
                            }
                            // Second chance for elements whose matching material comes only from
                            // GetMaterialIds(true).
                            if(!triggered)
                            {
                                foreach (ElementId paintMaterialId in modelelem.GetMaterialIds(true))
                                {
                                    if (material == paintMaterialId)
                                    {
                                        ElementId elementid = modelelem.Id;
                                        if (!AllowedElements.Contains(elementid))
                                        {
                                            AllowedElements.Add(elementid);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // allow previously hidden elements that are now visible
            foreach(var elementid in HiddenElements)
            { 
                if (!AllowedElements.Contains(elementid)) { AllowedElements.Add(elementid); } // coherent with live update behavior
                if(PostPonedRemovedIds.Contains(elementid)) // remove from final list if is there
                { PostPonedRemovedIds.Remove(elementid); }
            }
            // Cleared only after the loop, because elements hidden last time must be re-allowed
            // before the set is rebuilt from the current affectedIds below.
            HiddenElements.Clear();
            
            //handle currently hidden stuff
            foreach (var eid in affectedIds)
            {
                // Being both in HiddenElements and DeletedElements means the element is removed
                // now and re-allowed on the next call if it is no longer hidden.
                HiddenElements.Add(eid);
                DeletedElements.Add(eid);
                if (AllowedElements.Contains(eid)) { AllowedElements.Remove(eid); }
                if (!PostPonedRemovedIds.Contains(eid))
                { PostPonedRemovedIds.Add(eid); }
            }
        }

        public static void ColorFilteredElementCacheAdd(ElementId elementId)
        {
            ColorFilteredElementIds.Add(elementId);
        }

        public static void ColorFilteredLinkedElementCacheAdd(ElementId elementId)
        {
            ColorFilteredLinkedElementIds.Add(elementId);
        }

        /// <summary>
        /// Compares the view's displaced elements with the parallel lists from the last call.
        /// Elements no longer displaced are re-allowed unless deleted. New or moved displacements
        /// are recorded and allowed.
        /// </summary>
        public static void ElementDisplacementHandle(View3D view3d)
        {
            bool hasChangedAtAll = false;
            ICollection<ElementId> allElementsDisplacements = DisplacementElement.GetDisplacedElementIds(view3d);
            Document doc = view3d.Document;
            // Backward walk so RemoveAt keeps the unvisited indices valid.
            for (int i = DisplacedElements.Count-1; i >= 0; i--) //Test for disappearance events
            {
                ElementId eid = DisplacedElements[i];
                if (!allElementsDisplacements.Contains(eid))
                {
                    // A deleted element is not re-allowed; otherwise it would be sent again after
                    // its removal.
                    if (!AllowedElements.Contains(eid) && !DeletedElements.Contains(eid)) { AllowedElements.Add(eid); }
                    // Entries are added only when absent, so IndexOf returns i here.
                    int position = DisplacedElements.IndexOf(eid);
                    DisplacedElements.RemoveAt(position);
                    DisplacedElementsLocations.RemoveAt(position);
                }
            }
            foreach (var eid in allElementsDisplacements) //Test for new displacements
            {
                if (!DisplacedElements.Contains(eid))
                {
                    DisplacedElements.Add(eid);
                    // The displacement element is looked up through doc.ActiveView while the id
                    // list came from view3d, so both must be the same view.
                    DisplacementElement element_displacement = doc.GetElement(DisplacementElement.GetDisplacementElementId(doc.ActiveView, eid)) as DisplacementElement;
                    DisplacedElementsLocations.Add(element_displacement.GetAbsoluteDisplacement());
                    hasChangedAtAll = true;
                }
                else
                {
                    int position = DisplacedElements.IndexOf(eid);
                    XYZ old_displacement = DisplacedElementsLocations[position];
                    XYZ new_displacement = (doc.GetElement(DisplacementElement.GetDisplacementElementId(doc.ActiveView, eid)) as DisplacementElement).GetAbsoluteDisplacement();
                    if (!old_displacement.IsAlmostEqualTo(new_displacement))
                    {
                        hasChangedAtAll = true;
                        DisplacedElementsLocations[position] = new_displacement;
                    }
                }
                // hasChangedAtAll is set once and never reset inside the loop. From the first new
                // or moved displacement onward, that element and every element after it in
                // iteration order are allowed.
                if (hasChangedAtAll && !AllowedElements.Contains(eid)) { AllowedElements.Add(eid); }
            }
            
            
            
        }

        /// <summary>
        /// Records the current section box, or a zero box at the origin when the box is off.
        /// SectionBoxBoundingChanged later compares the view against this record.
        /// </summary>
        public static void SectionBoxBoundingBoxStore(View3D view3d,bool isLink)
        {
            if (view3d.IsSectionBoxActive)
            {
                Solid solidbox = SyncCommand.GetBoundingBoxSolid(SyncCommand.GetViewSectionBoxBounding(view3d));
                BoundingBoxXYZ newBBox = solidbox.GetBoundingBox();
                solidbox.Dispose();
                if (isLink) { LinkSectionBoxBounding = newBBox; }
                else { SectionBoxBounding = newBBox; }
            }
            else
            {
                // A box with Min and Max both at the origin means no section box was active.
                // SectionBoxBoundingChanged tests for exactly this.
                XYZ origin = new XYZ(0,0,0);
                if (isLink)
                { 
                    LinkSectionBoxBounding = new BoundingBoxXYZ();
                    LinkSectionBoxBounding.Min = origin;
                    LinkSectionBoxBounding.Max = origin;
                }
                else 
                {
                    SectionBoxBounding = new BoundingBoxXYZ();
                    SectionBoxBounding.Min = origin;
                    SectionBoxBounding.Max = origin;
                }
            }
        }

        /// <summary>
        /// Returns false only when nothing differs from the stored record: the same box within
        /// IsAlmostEqualTo tolerance while active, or the zero-box record while inactive. Turning
        /// the box off after storing an active box therefore reports true.
        /// </summary>
        public static bool SectionBoxBoundingChanged(View3D view3d, bool isLink)
        {
            if (view3d.IsSectionBoxActive)
            {
                ElementId sectionBoxId = new ElementId(Current3DView.Id.IntegerValue - 1); // sectionBox id =3D view has we know it ... v19.01.2024 onwards, this id is the View3D Id -1
                // The section box id is derived from Current3DView, not from view3d, so this
                // shortcut only matches view3d's box when view3d is the active 3D view.
                if(AllowedElements.Contains(sectionBoxId))
                    return true;
                Solid solidbox = SyncCommand.GetBoundingBoxSolid(SyncCommand.GetViewSectionBoxBounding(view3d));
                BoundingBoxXYZ currentBBox = solidbox.GetBoundingBox();
                solidbox.Dispose();
                // avoid editing if nothing Changed
                if (isLink)
                {
                    if (LinkSectionBoxBounding.Min.IsAlmostEqualTo(currentBBox.Min) && LinkSectionBoxBounding.Max.IsAlmostEqualTo(currentBBox.Max)) 
                        return false;
                }
                else
                {
                    if (SectionBoxBounding.Min.IsAlmostEqualTo(currentBBox.Min) && SectionBoxBounding.Max.IsAlmostEqualTo(currentBBox.Max)) 
                        return false;
                }
            }
            else 
            {
                // With the box off, a change means the stored record is not the zero box, meaning
                // a box was active when last stored.
                if(isLink) 
                {
                    XYZ origin = new XYZ(0, 0, 0);
                    if (LinkSectionBoxBounding.Min.IsAlmostEqualTo(origin) && LinkSectionBoxBounding.Max.IsAlmostEqualTo(origin))
                        return false;
                }
                else
                {
                    XYZ origin = new XYZ(0, 0, 0);
                    if (SectionBoxBounding.Min.IsAlmostEqualTo(origin) && SectionBoxBounding.Max.IsAlmostEqualTo(origin))
                        return false;
                }
            }
            return true;
        }

        public static bool SectionBoxChanged(ElementId elementid) // usable for all elements
        {
            if (AllowedElements.Contains(elementid))
            { return true; } 
            else { return false; }
        }

        public static void DetailLevelStore(View3D view3d, bool isLink)
        {
            if (isLink)
            {
                LinkDetailLevel = view3d.DetailLevel;
            }
            else
            {
                DetailLevel = view3d.DetailLevel;
            }
        }

        /// <summary>
        /// Concatenates the five settings' ToString values with no separator. SettingsHashChanged
        /// rebuilds the string the same way, so the two must list the same settings in the same
        /// order.
        /// </summary>
        public static void SettingsHashStore(bool isLink)
        {
            string HashString = Setting.BasePointType.ToString() +
                Setting.ConsistentColors.ToString() +
                Setting.GroupByAsset.ToString() +
                Setting.CaptureColorFilters.ToString() +
                Setting.MeshSmoothness.ToString();
            if (isLink)
            {
                LinkSettingsHash = HashString;
            }
            else
            {
                SettingsHash = HashString;
            }
        }

        /// <summary>
        /// Reads the view's phase and phase filter parameters and stores them for the model or link
        /// side. PhaseDataChanged compares against these values.
        /// </summary>
        public static void PhaseDataStore(View3D view3d, bool isLink)
        {
            ElementId StartPhaseId_Tmp = (view3d.get_Parameter(BuiltInParameter.VIEW_PHASE)).AsElementId();
            ElementId StartPhaseFilterId_Tmp = (view3d.get_Parameter(BuiltInParameter.VIEW_PHASE_FILTER)).AsElementId();

            if (isLink)
            {
                LinkStartPhaseId = StartPhaseId_Tmp;
                LinkStartPhaseFilterId = StartPhaseFilterId_Tmp;
            }
            else
            {
                StartPhaseId = StartPhaseId_Tmp;
                StartPhaseFilterId = StartPhaseFilterId_Tmp;
            }
        }

        public static bool DetailLevelChanged(View3D view3d, bool isLink)
        {
            if (view3d.DetailLevel != (isLink ? LinkDetailLevel : DetailLevel)){
                return true;
            }
            return false;
        }

        /// <summary>
        /// A change in either the phase or the phase filter counts. With giveChoise the user is
        /// asked: answering yes returns false, meaning carry on without treating it as changed, and
        /// answering no returns true.
        /// </summary>
        public static bool PhaseDataChanged(View3D view3d, bool isLink, bool giveChoise)
        {
            ElementId ViewPhaseId = (view3d.get_Parameter(BuiltInParameter.VIEW_PHASE)).AsElementId();
            ElementId ViewPhaseFilterId = (view3d.get_Parameter(BuiltInParameter.VIEW_PHASE_FILTER)).AsElementId();

            bool phaseChanged = false;
            bool phaseFilterChanged = false;

            if(ViewPhaseId != (isLink ? LinkStartPhaseId : StartPhaseId))   { phaseChanged = true; }
            if(ViewPhaseFilterId != (isLink ? LinkStartPhaseFilterId : StartPhaseFilterId)) { phaseFilterChanged = true; }
            if(phaseChanged || phaseFilterChanged)
            {
                if (giveChoise)
                {
                    // .Value throws if the dialog returns no answer.
                    return ! WarningFormYesNo.Toggle(StringRes.PhaseDifferenceNotice).Value;
                }
                else
                    return true;
            }
            return false;
        }

        public static bool SettingsHashChanged(bool isLink)
        {
            string HashString = Setting.BasePointType.ToString() +
                Setting.ConsistentColors.ToString() +
                Setting.GroupByAsset.ToString() +
                Setting.CaptureColorFilters.ToString() +
                Setting.MeshSmoothness.ToString();
            if ((isLink ? LinkSettingsHash:SettingsHash) != HashString){
                return true;
            }
            return false;
        }

        /// <summary>
        /// Acts when the view itself was allowed, or when the synced view differs from the last
        /// one. In that case it remembers the new view and, if color filters are captured, allows
        /// every element previously recorded as color-filtered.
        /// </summary>
        public static void ColorFilterElementsHandle(View3D view3d, bool isLink)
        {
            if (AllowedElements.Contains(view3d.Id) || Source3DViewId != view3d.Id)
            {
                Source3DViewId = view3d.Id;
                if (Setting.CaptureColorFilters) // allow colored elements
                {
                    if (isLink) { AllowedElements.UnionWith(ColorFilteredLinkedElementIds); }
                    else { AllowedElements.UnionWith(ColorFilteredElementIds); }
                }
            }
        }

        public static void Source3DViewStore(View3D view3d)
        {
            Source3DViewId = view3d.Id;
        }

        public static void SeparatedCategoriesStore(IGrouping<string, ElementId> CategoryGroup) // before remove
        {
            StoredSeparatedCategories.Add(CategoryGroup); // List<IGrouping<string, ElementId>>
        }
        /// <summary>
        /// Reports each category whose stored elements are not all still present. For example,
        /// stored Walls {1,2,3} against current Walls {1,2} returns "Walls", while current
        /// {1,2,3,4} does not. Categories absent from the current grouping are never reported,
        /// because the loop runs over current groups.
        /// </summary>
        public static HashSet<string> SeparatedCategoriesSubtract(IEnumerable<IGrouping<string, ElementId>> GroupedAllElementsInView) // on remove -> set subtract to avoid eid problems | in terms of category & elements , it should be a big enough window , we use count for performance optimization
        {
            HashSet<string> resu = new HashSet<string>();

            foreach (IGrouping<string, ElementId> CategoryGroup in GroupedAllElementsInView) // in the elements that are now in the category group
            {
                foreach (IGrouping<string, ElementId> CategoryGroupStored in StoredSeparatedCategories.ToList()) // from the stored ones, who has the same category + no problem
                {
                    if (CategoryGroup.Key == CategoryGroupStored.Key) // same category
                    {
                        HashSet<ElementId> CategoryGroupStoredSet = new HashSet<ElementId>();
                        foreach (ElementId element in CategoryGroupStored)
                        {
                            CategoryGroupStoredSet.Add(element);
                        }
                        HashSet<ElementId> CategoryGroupSet = new HashSet<ElementId>();
                        foreach (ElementId element in CategoryGroup)
                        {
                            CategoryGroupSet.Add(element);
                        }

                        // Only elements that vanished count; new elements in the same category
                        // don't. The break stops checking further stored groups for this category
                        // once one has shown a loss.
                        if (CategoryGroupStoredSet.Except(CategoryGroupSet).ToList().Count > 0) // if there is something that is missing from the old one, notice the category id to use notification
                        {
                            resu.Add(CategoryGroup.Key);
                            break; // we found it no need to recompute again for another object in the same category
                        }
                    }
                }
            }

            return resu; // category ids that changed
        }

        public static void LiveElementIdsCacheAdd(IEnumerable<ElementId> affectedIds)
        {
            LiveElementIds.UnionWith(affectedIds);
        }

        /// <summary>
        /// Applies the postponed removals, then empties the queue so each is applied once.
        /// </summary>
        public static void LiveElementIdsDifference()
        {
            foreach (ElementId del in PostPonedRemovedIds)
            {
                if (LiveElementIds.Contains(del))
                {
                    LiveElementIds.Remove(del);
                }
            }
            PostPonedRemovedIds.Clear();
        }

        /// <summary>
        /// Empties the allow set except for link instances and link types, which stay allowed
        /// across syncs. It also empties the delete set. It resolves ids against CurrentDocument.
        /// </summary>
        public static void ElementCacheClear()
        {
            foreach(ElementId elementid in AllowedElements.ToList())
            {
                RevitLinkInstance linkinstance = CurrentDocument.GetElement(elementid) as RevitLinkInstance;
                RevitLinkType linktype = CurrentDocument.GetElement(elementid) as RevitLinkType;
                if (linkinstance == null && linktype == null)
                   AllowedElements.Remove(elementid);
            }
            DeletedElements.Clear();
        }

        public static void HiddenCacheClear()
        {
            HiddenElements.Clear();
        }

        public static void DisplacedCacheClear()
        {
            DisplacedElements.Clear();
            DisplacedElementsLocations.Clear();
        }

        public static void StoredLinksCacheClear()
        {
            StoredLinks.Clear();
            StoredLinksTypes.Clear();
        }

        public static void StoredSeparatedCategoriesCacheClear()
        {
            StoredSeparatedCategories.Clear();
        }

        public static void LiveElementIdsCacheClear()
        {
            LiveElementIds.Clear();
        }

        public static void LiveMaterialIdsCacheClear()
        {
            LiveMaterialIds.Clear();
        }

        /// <summary>
        /// Swaps the slot and returns what it held. For example, StoreMeshId(a) then StoreMeshId(b)
        /// returns null then a; with Reset the slot becomes null and meshId is ignored.
        /// </summary>
        public static ElementId StoreMeshId(ElementId meshId, bool Reset = false)
        {
            ElementId previousMeshId = ToDeleteMeshId;
            if (Reset) {
                ToDeleteMeshId = null;
                return previousMeshId;
            }
            ToDeleteMeshId = meshId;
            return previousMeshId;
        }

        /// <summary>
        /// Converts through UnitConvert, then returns 0 while the magnitude is within
        /// skyBoxRadiusLimit (exactly the limit also gives 0). Beyond it, the result is the negated
        /// nearest multiple of the limit, converted back. For example, 1,200,000 gives 2.4, which
        /// rounds to 2, giving -1,000,000; Math.Round sends 2.5 to 2.
        /// </summary>
        public static double LimitOrigin(double coordinate)
        {
            coordinate = UnitConvert.ConvertFromInteralUnitsToCentimeters(coordinate);
            if (Math.Abs(coordinate) > skyBoxRadiusLimit)
            {
                return -UnitConvert.ConvertFromCentimetersToInteralUnits((Math.Round(coordinate / skyBoxRadiusLimit)) * skyBoxRadiusLimit);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Rebuilds D5AfilteredElementIds from the current selection, with groups expanded, keeping
        /// valid model-category elements. The result is true if anything was kept. Any exception is
        /// swallowed and yields false, possibly leaving the set partly filled.
        /// </summary>
        public static bool DetectSelection(bool islight, bool isProxyCompatible)
        {
            try
            {
                D5AfilteredElementIds.Clear();
                foreach (ElementId selectedId in FetchGroupMembers(CurrentUIDocument.Selection.GetElementIds()))
                {
                    if (selectedId != null)
                    {
                        Element selectedElement = CurrentDocument.GetElement(selectedId);
                        if (selectedElement != null)
                        {
                            if (selectedElement.IsValidObject)
                            {
                                if (selectedElement.Category.CategoryType == Autodesk.Revit.DB.CategoryType.Model)
                                {
                                    // With islight, only elements whose category name equals the
                                    // document's Lighting Fixtures name pass; without it, every
                                    // model element passes.
                                    if (!(islight && selectedElement.Category.Name != GetForbiddenCategoryName("Lighting Fixtures")))
                                    {
                                        if (isProxyCompatible && !CanBeProxy(selectedElement))
                                            continue;
                                        D5AfilteredElementIds.Add(selectedId);
                                    }
                                }
                            }

                        }
                    }
                }
                if (D5AfilteredElementIds.Count > 0)
                    return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Accepts only point-located family instances of loadable families; in-place families are
        /// rejected.
        /// </summary>
        public static bool CanBeProxy(Element element)
        {
            return element is FamilyInstance instance && instance.Location is LocationPoint && !instance.Symbol.Family.IsInPlace;
        }

        /// <summary>
        /// Replaces each group id by the ids GetDependentElements returns for it. Non-group ids
        /// pass through as they are. Returned ids are not checked again, so a nested group stays a
        /// single id.
        /// </summary>
        public static IList<ElementId> FetchGroupMembers(ICollection<ElementId> sels)
        {
            IList<ElementId> members = new List<ElementId>();
            foreach (ElementId selId in sels)
            {
                Group group = CurrentDocument.GetElement(selId) as Group;
                if (group != null)
                {
                    foreach (ElementId memberId in group.GetDependentElements(null))
                    {
                        members.Add(memberId);
                    }
                    continue;
                }
                members.Add(selId);
            }
            return members;
        }

        #region card force update option
        public static void LiveMaterialIdsAdd(ElementId MatId)
        {
            if (!LiveMaterialIds.Contains(MatId))
                LiveMaterialIds.Add(MatId);
        }
        
        public static void LiveMaterialIdsDelete(ElementId MatId)
        {
            if (LiveMaterialIds.Contains(MatId))
                LiveMaterialIds.Remove(MatId);
        }
        #endregion //card update

        public static void SetNeedsUpdateNotify(bool Status)
        {
            NeedsUpdateNotify = Status;
        }

        public static void SetUserWantsUpdate(bool Status)
        {
            UserWantsUpdate = Status;
        }

        /// <summary>
        /// Dispatcher.Invoke blocks until the dialog closes on the WPF thread. The flag is then
        /// cleared so the dialog appears once per notify request.
        /// </summary>
        public static void ShowUpdateMenu()
        {
            if (NeedsUpdateNotify)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    UpdateFormWpf updateform = new UpdateFormWpf(AppRevit.updateinfo.Value);
                    updateform.ShowDialog();
                });
                NeedsUpdateNotify = false;
            }
        }
        #region MATERIAL LIVE UPDATE
        /// <summary>
        /// Adds every plain and paint material of the given elements. It then drops tracked
        /// materials that no longer resolve in doc, so deleted materials leave the set even when no
        /// element is passed.
        /// </summary>
        public static void StoreLiveMaterialId(Document doc, ICollection<Element> elements)
        {

            // case 1 : Add new elements instanced materials
            foreach (Element element in elements)
            {
                if(element != null)
                {
                    foreach (ElementId materialId in element.GetMaterialIds(false))
                    {
                        LiveMaterialIdsAdd(materialId);
                    }
                    foreach (ElementId materialId in element.GetMaterialIds(true))
                    {
                        LiveMaterialIdsAdd(materialId);
                    }
                }
            }

            // case 2 : Clean materials if they are missing from the document (materials are elements)
            foreach (ElementId matId in LiveMaterialIds.ToList())
            {
                if(doc.GetElement(matId) == null)
                    LiveMaterialIdsDelete(matId);
            }
        }

        /// <summary>
        /// Topography surfaces carry a single MaterialId instead of element material lists, so they
        /// are read directly. All other elements go through StoreLiveMaterialId, which also runs
        /// its cleanup step.
        /// </summary>
        public static void StoreTopoLiveMaterialId(Document doc, ICollection<Element> elements)
        {
            // hybrid solution : remove topos as they are special and do not have intance attributes
            // instead topos have fixed materials , part of the element instance
            ICollection<Element> non_topo_set = new List<Element>();
            foreach (Element element in elements)
            {
                if(element as TopographySurface != null)
                {
                    TopographySurface topo = element as TopographySurface;
                    
                    ElementId topomat = topo.MaterialId;
                    // An integer value of -1 is Revit's invalid element id, meaning the topography
                    // has no material set, so it is not tracked.
                    if (!LiveMaterialIds.Contains(topomat)) { if(topomat.IntegerValue!=-1){ LiveMaterialIdsAdd(topomat); }}
                }
                else
                    non_topo_set.Add(element);
            }
            StoreLiveMaterialId(doc, non_topo_set);
        }

        #endregion // card force update
        #region D5 LEGACY VERSION CONTROL


        /// <summary>
        /// The native version string is read once and cached until ResetDocument-side ResetModel
        /// calls ResetD5Version. Version.Parse throws if the text is not a valid version.
        /// </summary>
        public static System.Version GetD5Version()
        {
            if (D5VersionString == null)
            {
                D5Plugin.D5GetRenderVersion(D5Version, 33);
                D5VersionString = D5Version.ToString();
            }

            return System.Version.Parse(D5VersionString);
        }
        public static void ResetD5Version()
        {
            D5VersionString = null;
        }
        #endregion //D5 LEGACY VERSION CONTROL

        public static void AddToMeshDatabase(string elementId, string meshId)
        {
            if (!MeshDatabase_ElementIds.Contains(elementId)){ MeshDatabase_ElementIds.Add(elementId); }
            if (!MeshDatabase.Contains(meshId)) { MeshDatabase.Add(meshId); }
        }

        /// <summary>
        /// Returns true when the connected D5 version is at least the given one. For example, 2.4.0
        /// against "2.4" compares greater, because a missing build counts lower. Any parse or
        /// native failure returns false.
        /// </summary>
        public static bool IsMoreThanVersion(string version)
        {
            try
            {
              System.Version d5ver = GetD5Version();
                    System.Version rhsVer = new System.Version(version);

                    if (d5ver.CompareTo(rhsVer) >= 0)
                        return true;
            }
            catch { }
            return false;
        }

        public static void SetGlobalMaterialVersion(D5MaterialVersion d5MaterialVersion)
        {
            GlobalMATVersion = d5MaterialVersion;
        }

        /// <summary>
        /// Extension method that returns every index where the value equals val under
        /// object.Equals; for example, [a,b,a] with a gives [0,2], and no match gives an empty
        /// array.
        /// </summary>
        public static int[] FindAllMegaIndexof<T>(this IEnumerable<T> values, T val)
        {
            return values.Select((b, i) => object.Equals(b, val) ? i : -1).Where(i => i != -1).ToArray();
        }

        /// <summary>
        /// Each character is drawn independently from the 36 upper-case letters and digits.
        /// </summary>
        public static string RandomString(int length)
        {
            return new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        public static void ClearD5AgroupData()
        {
            D5AgroupFolder = null;
            D5AgroupParents.Clear();
            D5AmodelFolders.Clear();
        }

        /// <summary>
        /// The same combined name always maps to the same parent id; a new name gets a fresh
        /// 32-char random id. ClearD5AgroupData forgets all mappings.
        /// </summary>
        public static string AddToD5AgroupParents(string combinedName)
        {
            if (D5AgroupParents.ContainsKey(combinedName))
            {
                return D5AgroupParents[combinedName];
            }
            string newParentGroupId = RandomString(32);
            D5AgroupParents.Add(combinedName, newParentGroupId);
            return newParentGroupId;
        }

        public static void AddToD5AgroupLocations(float x, float y, float z, float rx, float ry, float rz, float rw)
        {
            D5AgroupLocations[0] = x;
            D5AgroupLocations[1] = y;
            D5AgroupLocations[2] = z;
            D5AgroupLocations[3] = rx;
            D5AgroupLocations[4] = ry;
            D5AgroupLocations[5] = rz;
            D5AgroupLocations[6] = rw;
        }

        public static void AddToD5AgroupOrigin(float x, float y, float z)
        {
            D5AgroupOrigin[0] = x;
            D5AgroupOrigin[1] = y;
            D5AgroupOrigin[2] = z;
        }

        /// <summary>
        /// Clears and refills the map from the given document's built-in categories. Calling it
        /// twice without Clear would otherwise throw on the duplicate keys.
        /// </summary>
        public static void GetForbiddenCategories(Document currentDoc)
        {
            forbiddenCategories.Clear();
            forbiddenCategories.Add("Levels", Category.GetCategory(currentDoc, BuiltInCategory.OST_Levels).Name);
            forbiddenCategories.Add("Grids", Category.GetCategory(currentDoc, BuiltInCategory.OST_Grids).Name);
            forbiddenCategories.Add("Planting", Category.GetCategory(currentDoc, BuiltInCategory.OST_Planting).Name);
            forbiddenCategories.Add("Lighting Fixtures", Category.GetCategory(currentDoc, BuiltInCategory.OST_LightingFixtures).Name);
            forbiddenCategories.Add("Entourage", Category.GetCategory(currentDoc, BuiltInCategory.OST_Entourage).Name);
        }

        /// <summary>
        /// Fills the map lazily from CurrentDocument on first use only, so later documents keep the
        /// first document's names until GetForbiddenCategories runs again. An unknown key throws
        /// KeyNotFoundException.
        /// </summary>
        public static string GetForbiddenCategoryName(string categoryString)
        {
            if (forbiddenCategories.Count == 0) { GetForbiddenCategories(CurrentDocument); }
            return forbiddenCategories[categoryString];
        }

        /// <summary>
        /// Applies the transform's basis and origin by hand: out = x*BasisX + y*BasisY + z*BasisZ +
        /// Origin. For example, with an identity basis and origin (10,0,0), the point (1,2,3)
        /// becomes (11,2,3).
        /// </summary>
        public static XYZ TransformPoint(XYZ point, Transform transform)
        {

            double x = point.X;
            double y = point.Y;
            double z = point.Z;


            XYZ basisX = transform.get_Basis(0);
            XYZ basisY = transform.get_Basis(1);
            XYZ basisZ = transform.get_Basis(2);
            XYZ origin = transform.Origin;


            double xOut = x * basisX.X + y * basisY.X + z * basisZ.X + origin.X;
            double yOut = x * basisX.Y + y * basisY.Y + z * basisZ.Y + origin.Y;
            double zOut = x * basisX.Z + y * basisY.Z + z * basisZ.Z + origin.Z;

            return new XYZ(xOut, yOut, zOut);
        }

        /// <summary>
        /// GetBoundingBox gives Min and Max relative to the box's own transform; adding only its
        /// origin moves them into model coordinates and ignores any rotation. For example, Min
        /// (0,0,0) with origin (5,5,0) becomes (5,5,0).
        /// </summary>
        public static BoundingBoxXYZ GeoBox(Solid solid)
        {
            BoundingBoxXYZ bb = solid.GetBoundingBox();
            XYZ origin = bb.Transform.Origin;

            bb.Min = bb.Min.Add(origin);
            bb.Max = bb.Max.Add(origin);

            return bb;
        }

        /// <summary>
        /// Takes the per-axis maximum of all Max corners and the minimum of all Min corners. Sets
        /// drop duplicate values, which doesn't change a max or min. An empty input makes Max()
        /// throw, so callers pass at least one box.
        /// </summary>
        public static BoundingBoxXYZ SumBoxes(HashSet<BoundingBoxXYZ> bboxes)
        {
            HashSet<double> x_max = new HashSet<double>();
            HashSet<double> y_max = new HashSet<double>(); ;
            HashSet<double> z_max = new HashSet<double>(); ;
            HashSet<double> x_min = new HashSet<double>(); ;
            HashSet<double> y_min = new HashSet<double>(); ;
            HashSet<double> z_min = new HashSet<double>(); ;

            foreach (BoundingBoxXYZ bbox in bboxes)
            {
                XYZ bMax = bbox.Max;
                XYZ bMin = bbox.Min;

                x_max.Add(bMax.X);
                y_max.Add(bMax.Y);
                z_max.Add(bMax.Z);
                x_min.Add(bMin.X);
                y_min.Add(bMin.Y);
                z_min.Add(bMin.Z);
            }

            BoundingBoxXYZ finalBox = new BoundingBoxXYZ();
            finalBox.Max = new XYZ(x_max.Max(), y_max.Max(), z_max.Max());
            finalBox.Min = new XYZ(x_min.Min(), y_min.Min(), z_min.Min());
            return finalBox;
        }

        /// <summary>
        /// Collects boxes of every solid with faces, including solids inside geometry instances,
        /// and returns the center of the bottom face of their combined box. It returns null when
        /// the element has no such solid.
        /// </summary>
        public static XYZ ComputeBoundingBoxReference(Element currentElement)
        {
            HashSet<BoundingBoxXYZ> bboxes = new HashSet<BoundingBoxXYZ>();
            var opts = new Options();
            opts.ComputeReferences = false;
            opts.IncludeNonVisibleObjects = false;
            GeometryElement geoElement = currentElement.get_Geometry(opts);
            Solid solid = null;
            foreach (GeometryObject geomObj in geoElement)
            {
                GeometryInstance geomInst = geomObj as GeometryInstance;
                if (null != geomInst)
                {
                    GeometryElement instgeoElement =
                      geomInst.GetInstanceGeometry();

                    if (instgeoElement != null)
                    {
                        // get the geometry visible in the view:
                        // for example remove underground/hidden geoms..
                        foreach (GeometryObject obj in instgeoElement)
                        {
                            solid = obj as Solid;

                            if (solid != null && 0 < solid.Faces.Size)
                            {
                                bboxes.Add(GeoBox(solid));
                            }
                        }
                    }
                }
                else
                {
                    solid = geomObj as Solid;
                    if (solid != null && 0 < solid.Faces.Size)
                    {
                        bboxes.Add(GeoBox(solid));
                    }
                }
            }

            BoundingBoxXYZ finalBoundingBox = null;
            XYZ finalBoundingCenter = null;

            if (bboxes.Count > 0)
                finalBoundingBox = SumBoxes(bboxes);

            bboxes.Clear();

            // Min.Z is used for both points, so the result sits at floor height; for example, Min
            // (0,0,0) and Max (4,2,6) give (2,1,0).
            if (finalBoundingBox != null)
                finalBoundingCenter = ((new XYZ(finalBoundingBox.Min.X, finalBoundingBox.Min.Y, finalBoundingBox.Min.Z))
                                          + (new XYZ(finalBoundingBox.Max.X, finalBoundingBox.Max.Y, finalBoundingBox.Min.Z))) / 2;

            return finalBoundingCenter;
        }

        /// <summary>
        /// Same bottom-face center as ComputeBoundingBoxReference, but taken from the element's box
        /// in Current3DView instead of walking its geometry.
        /// </summary>
        public static XYZ ComputeFastBoundingBoxReference(Element currentElement)
        {
            BoundingBoxXYZ finalBoundingBox = currentElement.get_BoundingBox(Current3DView);
            XYZ finalBoundingCenter = ((new XYZ(finalBoundingBox.Min.X, finalBoundingBox.Min.Y, finalBoundingBox.Min.Z))
                                  + (new XYZ(finalBoundingBox.Max.X, finalBoundingBox.Max.Y, finalBoundingBox.Min.Z))) / 2;

            return finalBoundingCenter;
        }
        #endregion
        #endregion //FUNCTIONS
        #region GA4_API
        /// <summary>
        /// Wraps one name/value pair in the array form the GA4 reporter takes.
        /// </summary>
        public static GAParamsC[] GA4SingleEvent(string Name, string Value)
        {
            GAParamsC param = new GAParamsC();
            param.Name = Name;
            param.Value = Value;
            return new GAParamsC[] { param };
        }

        /// <summary>
        /// Starts the timer and arms a one-shot report; ReportSyncEndIfRequire sends it and disarms
        /// it, so repeated calls report once.
        /// </summary>
        public static void RequestLaterSyncEnd(string syncType)
        {
            ManualTimerStart();
            RequiresSyncEndReport = true;
            RequiresSyncEndReportType = syncType;
        }

        public static void ReportSyncEndIfRequire()
        {
            if (RequiresSyncEndReport)
            {
                GoogleAnalysisReporter.P_revit_sync_end(RequiresSyncEndReportType);
                RequiresSyncEndReport = false;
            }
        }

        /// <summary>
        /// The hash is computed from the first document title seen and then reused for every later
        /// call.
        /// </summary>
        public static string GetDocGA4Hash()
        {
            if(AppRevit.StartDocGA4Hash==null)
                AppRevit.StartDocGA4Hash = AppRevit.GetHashString(CurrentDocument.Title);

            return AppRevit.StartDocGA4Hash;
        }
        #endregion //GA4_API
        /// <summary>
        /// Records the color for key counter only when the filter's surface foreground pattern is
        /// the solid fill, or, failing that, the background pattern. Foreground wins if both
        /// qualify. An invalid color is stored as black with priority -1. Dictionary.Add throws on
        /// a repeated counter, so the maps must be cleared first.
        /// </summary>
        public static bool DetectVGFiltersColor(ElementId FilterId, ElementId SolidFillPatternId, int counter)
        {
            bool changed = false;
            Color ColorDetected = null;
            OverrideGraphicSettings VGFilter = Current3DView.GetFilterOverrides(FilterId);
            if (VGFilter.SurfaceForegroundPatternId==SolidFillPatternId)
            {
                ColorDetected = VGFilter.SurfaceForegroundPatternColor;
                if (ColorDetected != null)
                {
                    if (ColorDetected.IsValid)
                    {
                        colorFiltersColors.Add(counter, ColorDetected);
                        colorFiltersPriorities.Add(counter, counter);
                    }
                    else
                    {
                        colorFiltersColors.Add(counter, new Color(0, 0, 0));
                        colorFiltersPriorities.Add(counter, -1);
                    }
                    colorFiltersIsForeGround.Add(counter, true);
                    changed = true;
                }
            }
            // The background is checked only when the foreground did not yield a color.
            if(! changed && VGFilter.SurfaceBackgroundPatternId==SolidFillPatternId)
            {
                ColorDetected = VGFilter.SurfaceBackgroundPatternColor;
                if (ColorDetected != null)
                {
                    if (ColorDetected.IsValid)
                    {
                        colorFiltersColors.Add(counter, ColorDetected);
                        colorFiltersPriorities.Add(counter, counter);
                    }
                    else
                    {
                        colorFiltersColors.Add(counter, new Color(0, 0, 0));
                        colorFiltersPriorities.Add(counter, -1);
                    }
                    colorFiltersIsForeGround.Add(counter, false);
                    changed = true;
                }
            }
            return changed;
        }

        public static void CleanColorFiltersData()
        {
            colorFiltersNames.Clear();
            colorFiltersIds.Clear();
            colorFiltersPriorities.Clear();
            colorFiltersCategories.Clear();
            colorFiltersElementFilters.Clear();
            colorFiltersElementRules.Clear();
            colorFiltersColors.Clear();
            colorFiltersSelectionElementIds.Clear();
            colorFiltersIsForeGround.Clear();
        }

        /// <summary>
        /// Rebuilds all color-filter maps for the active 3D view. Each parameter or selection
        /// filter with a solid-fill surface color gets one entry under its position number. The
        /// other maps are filled only after DetectVGFiltersColor has stored the color.
        /// </summary>
        public static void ComputeColorFilters()
        {
            #region STEP_0__clean_data
            CleanColorFiltersData();
            #endregion //STEP_0__clean_data
            #region STEP_1__get_view_filters
            ICollection<ElementId> Current3DViewFilters = Current3DView.GetFilters();
            #endregion //STEP_1__get_view_filters

            #region STEP_2__get_solid_fill_pattern_id
            FilteredElementCollector fec = new FilteredElementCollector(CurrentDocument);
            // First() throws if the document has no solid fill pattern.
            ElementId SolidFillPatternId = fec.OfClass(typeof(FillPatternElement)).Cast<FillPatternElement>().Where(a => a.GetFillPattern().IsSolidFill).First().Id;
            #endregion //STEP_2__get_solid_fill_pattern_id
            #region STEP_3__Element_Filter_Parameters
            // Keys start at 1 and count every view filter, colored or not. For example, filters
            // colored, uncolored, colored give keys 1 and 3, and priorities follow that order.
            int count = 1;
            foreach (ElementId filterid in Current3DViewFilters) // view filters & solid filled only = criteria respected to add to this list
            {
                if (CurrentDocument.GetElement(filterid) is ParameterFilterElement && DetectVGFiltersColor(filterid,SolidFillPatternId,count))
                { // selection or parameter
                    ParameterFilterElement parameterFilter = CurrentDocument.GetElement(filterid) as ParameterFilterElement;
                    colorFiltersElementFilters.Add(count, parameterFilter.GetElementFilter());
                    colorFiltersSelectionElementIds.Add(count, null);

                    colorFiltersNames.Add(count, parameterFilter.Name);
                    colorFiltersIds.Add(count, parameterFilter.Id);
                    colorFiltersCategories.Add(count, parameterFilter.GetCategories());
                }
                else if (CurrentDocument.GetElement(filterid) is SelectionFilterElement && DetectVGFiltersColor(filterid, SolidFillPatternId, count))
                { // selection or parameter
                    SelectionFilterElement selectionFilter = CurrentDocument.GetElement(filterid) as SelectionFilterElement;
                    colorFiltersElementFilters.Add(count, null); // selection mode -> no element filter but element selection
                    colorFiltersSelectionElementIds.Add(count, selectionFilter.GetElementIds()); // selection mode is stored here

                    colorFiltersNames.Add(count, selectionFilter.Name);
                    colorFiltersIds.Add(count, selectionFilter.Id);
                    colorFiltersCategories.Add(count, null); // selection mode doesn't specify the filter
                }
                count++;
            }
            #endregion //STEP_3__Element_Filter_Parameters
        }

        /// <summary>
        /// Exports the selected families. With useExportProxy the sync writes into a temp folder,
        /// then a groupinfo.json is added and the folder is zipped to the chosen file. Otherwise it
        /// just runs the sync. Returns false when nothing usable is selected or no file is chosen.
        /// </summary>
        public static bool D5AGroupExportFunction(int mode, bool isProxyCompatible, bool useExportProxy)
        {
            if (PluginStatus.DetectSelection(false, isProxyCompatible))
            {
                if (useExportProxy)
                {
                    string selectedFile = DialogManager.SaveDialog();
                    if (string.IsNullOrEmpty(selectedFile))
                    {
                        WarningFormWpf.Toggle(StringRes.FileNotSavedText);
                        return false;
                    }

                    ManualTimerStart();
                    ClearD5AgroupData();
                    // The name has no extension, so GetFileNameWithoutExtension leaves it
                    // unchanged; the random suffix keeps concurrent exports in separate temp
                    // folders.
                    string tempFolderName = "D5AGROUP" + RandomString(12);
                    string tempFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetFileNameWithoutExtension(tempFolderName));
                    System.IO.Directory.CreateDirectory(tempFolder);
                    D5AgroupFolder = tempFolder;
                    SyncFormWpf.ShowExportForm();

                    // Set on every export so a value left from an earlier run cannot carry over.
                    D5AcalculateLocalOrigin = isProxyCompatible; // boolean, to avoid previous fails we set it here. Only trigger when we create depot.

                    SyncCommand.DoSync(false, mode, false, selectedFile);
                    
                    string GroupJsonFile = System.IO.Path.Combine(tempFolder, "groupinfo.json");
                    JArray jArrayModels = JsonHandler.PrepareJArrayModels();
                    JArray jArrayGroups = JsonHandler.PrepareJArrayGroups();
                    JsonHandler.WriteGroupD5AToFile(GroupJsonFile, jArrayModels, jArrayGroups);

                    // ZipFile.CreateFromDirectory throws if the target exists, so an existing file
                    // at the chosen path is deleted first.
                    if (System.IO.File.Exists(selectedFile))
                    {
                        System.IO.File.Delete(selectedFile);
                    }
                    // The zip is built only after groupinfo.json is written, so the archive
                    // includes it.
                    System.IO.Compression.ZipFile.CreateFromDirectory(tempFolder, selectedFile);
                    System.IO.DirectoryInfo folder = new System.IO.DirectoryInfo(tempFolder);
                    AppRevit.SetAttributesNormal(folder);
                    System.IO.Directory.Delete(tempFolder, true);

                    SyncFormWpf.CloseSyncExportForm();

                    ClearD5AgroupData();
                    D5AfilteredElementIds.Clear();
                    GoogleAnalysisReporter.P_revit_sync_end(GA4SyncType.exportbeta);
                }
                else
                {
                    SyncCommand.DoSync(false, mode, false, null); // directory input
                }
                return true;
            }
            else
            {
                WarningFormWpf.Toggle(StringRes.NoFamilySelected);
                return false;
            }
        }

        /// <summary>
        /// Appends ".rvt" unless the title already ends with it. For example, "Tower" becomes
        /// "Tower.rvt", while the case-sensitive check turns "Tower.RVT" into "Tower.RVT.rvt".
        /// </summary>
        public static string SanitizeDocumentTitle(Document doc)
        {
            string resu = doc.Title;
            if (!resu.EndsWith(".rvt")) { resu += ".rvt"; }
            return resu;
        }

        #region HOST_DECAL_MAPS
        /// <summary>
        /// Extends the current changes across host-decal links. A deleted host drops its links. A
        /// deleted or allowed decal clears its host's links and allows the host. An allowed host
        /// marks its decals deleted. Hosts are unioned in after both loops, because adding to
        /// AllowedElements while enumerating it would throw.
        /// </summary>
        public static void AugmentCachedElements()
        {
            HashSet<ElementId> ActionNecessaryOnAllowedElements = new HashSet<ElementId>();

            #region Deleted_Elements_to_Decal_Instance_linked
            foreach (ElementId eid in DeletedElements)
            {
                if (MapElementToDecals.ContainsKey(eid)) // Host element of the decal
                {
                    foreach (ElementId instanceid in MapElementToDecals[eid])
                    {
                        MapDecalToElement.Remove(instanceid);
                    }
                    MapElementToDecals.Remove(eid);
                }
                else if (MapDecalToElement.ContainsKey(eid)) // Decal Instance
                {
                    // The invariant keeps the host in MapElementToDecals, so this index cannot
                    // miss.
                    ElementId host = MapDecalToElement[eid];
                    foreach (ElementId instanceid in MapElementToDecals[host])
                    {
                        MapDecalToElement.Remove(instanceid);
                    }
                    MapElementToDecals[host].Clear(); // links to decal instances are iterated into lists of the main host element
                    ActionNecessaryOnAllowedElements.Add(host); // allow host element for resync
                }
            }
            #endregion //Deleted_Elements_to_Decal_Instance_linked

            #region Allowed_Elements_to_Decal_Instance_linked
            // Links are cleared here but the host keys stay, so a later ResetElementToDecalsMap
            // replaces the empty set.
            foreach (ElementId eid in AllowedElements)
            {
                if (MapElementToDecals.ContainsKey(eid)) // Host element of the decal
                {
                    foreach (ElementId instanceid in MapElementToDecals[eid])
                    {
                        DeletedElements.Add(instanceid);
                        MapDecalToElement.Remove(instanceid);
                    }
                    MapElementToDecals[eid].Clear();
                }
                else if (MapDecalToElement.ContainsKey(eid)) // Decal Instance
                {
                    ElementId host = MapDecalToElement[eid];
                    foreach (ElementId instanceid in MapElementToDecals[host])
                    {
                        DeletedElements.Add(instanceid);
                        MapDecalToElement.Remove(instanceid);
                    }
                    MapElementToDecals[host].Clear(); // links to decal instances are iterated into lists of the main host element
                    ActionNecessaryOnAllowedElements.Add(host); // allow host element for resync
                }
            }
            // Allowed hosts are resent, so their decals are sent again and reregistered through
            // ResetElementToDecalsMap.
            AllowedElements.UnionWith(ActionNecessaryOnAllowedElements);
            #endregion //Allowed_Elements_to_Decal_Instance_linked
        }
        /// <summary>
        /// Replaces a host's decal set, first unlinking the previous decals from the reverse map.
        /// The caller's set is stored by reference and later cleared in place by
        /// AugmentCachedElements.
        /// </summary>
        public static void ResetElementToDecalsMap(ElementId hostId, HashSet<ElementId> decalIds)
        {
            if (!MapElementToDecals.ContainsKey(hostId))
            {
                MapElementToDecals[hostId] = decalIds; // simple ! its new
            }
            else
            { // clean previous links & update MapElementtoDecal reference
                foreach (ElementId pastDecalId in MapElementToDecals[hostId])
                {
                    MapDecalToElement.Remove(pastDecalId);
                }
                MapElementToDecals[hostId] = decalIds;
            }

            foreach (ElementId decald in MapElementToDecals[hostId])
            {
                // Add throws if a decal is still mapped to another host, so a decal has to be
                // released from its old host before it is given to a new one.
                MapDecalToElement.Add(decald, hostId);
            }
        }
        #endregion //HOST_DECAL_MAPS
    }
}
