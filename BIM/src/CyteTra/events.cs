/*
 * Holds two fixed sets of string identifiers, event names and sync-type labels, whose values spell
 * out their own field names, so callers share one spelling instead of repeating literals.
 */
namespace BIM.CyteTra
{
    /// <summary>
    /// Every event name carries the P_revit_ prefix; being static readonly fields rather than
    /// const, they cannot be used as switch case labels or attribute arguments.
    /// </summary>
    internal static class GA4Events
    {
        public static readonly string P_revit_start = "P_revit_start";
        public static readonly string P_revit_sync_end = "P_revit_sync_end";
        public static readonly string P_revit_status = "P_revit_status";
        public static readonly string P_revit_stop = "P_revit_stop";
        public static readonly string P_revit_sync = "P_revit_sync";
        public static readonly string P_revit_sync_links = "P_revit_sync_links";
        public static readonly string P_revit_view_switch_on = "P_revit_view_switch_on";
        public static readonly string P_revit_view_switch_off = "P_revit_view_switch_off";
        public static readonly string P_revit_send_lights = "P_revit_send_lights";
        public static readonly string P_revit_send_scenes = "P_revit_send_scenes";
        public static readonly string P_revit_settings = "P_revit_settings";
        public static readonly string P_revit_export_d5a = "P_revit_export_d5a";
        public static readonly string P_revit_update = "P_revit_update";
        public static readonly string P_revit_info = "P_revit_info";
        public static readonly string P_revit_launch = "P_revit_launch";
        public static readonly string P_revit_beta = "P_revit_beta";
    }
    /// <summary>
    /// Labels naming the kind of sync or export; each value repeats its lowercase field name as a
    /// separate literal, so renaming a field leaves the string unchanged.
    /// </summary>
    internal static class GA4SyncType
    {
        public static readonly string first = "first";
        public static readonly string sync = "sync";
        public static readonly string lights = "lights";
        public static readonly string scenes = "scenes";
        public static readonly string links = "links";
        public static readonly string category = "category";
        public static readonly string export = "export";
        public static readonly string exportbeta = "exportbeta";
    }
}
