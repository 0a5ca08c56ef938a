using System;
using System.Diagnostics;
using System.IO;
using Autodesk.Revit.DB;

namespace BIM.CyteTra
{
    /// <summary>
    /// Usage events sent through common_utils (started by AppRevit). Analytics are no part of a
    /// command's work, so no method here throws: a missing native library, a refused event or a
    /// value that cannot be read only drops the event.
    /// </summary>
    internal static class GoogleAnalysisReporter
    {
        public static void ReportEvent(string category, string action)
        {
            Report(GA4Events.P_revit_info, () => new[] { Param("category", category), Param("action", action) });
        }

        /// <summary>
        /// The size of the saved file in bytes; an unsaved document has none and sends nothing.
        /// </summary>
        public static void ReportFileSize(string category, Document doc)
        {
            Report(GA4Events.P_revit_info, () => new[] { Param("category", category), Param("file_size", new FileInfo(doc.PathName).Length.ToString()) });
        }

        public static void P_revit_start()
        {
            Report(GA4Events.P_revit_start, () => PluginStatus.GA4SingleEvent("doc", DocHash()));
        }

        public static void P_revit_stop()
        {
            Report(GA4Events.P_revit_stop, () => PluginStatus.GA4SingleEvent("doc", DocHash()));
        }

        /// <summary>
        /// Ends the timer started by PluginStatus.RequestLaterSyncEnd and sends the time it took.
        /// </summary>
        public static void P_revit_sync_end(string syncType)
        {
            Report(GA4Events.P_revit_sync_end, () =>
            {
                PluginStatus.ManualTimerEnd();
                return new[] { Param("sync_type", syncType), Param("time_ms", PluginStatus.TimeRequired.ToString()), Param("doc", DocHash()) };
            });
        }

        public static void P_revit_send_scenes(int count)
        {
            Report(GA4Events.P_revit_send_scenes, () => PluginStatus.GA4SingleEvent("count", count.ToString()));
        }

        /// <summary>
        /// isRibbon is false from the settings dialog and true from the export dialogs.
        /// </summary>
        public static void P_revit_settings(bool isRibbon, bool baseType, bool consistentColors, bool groupByAsset, bool captureColorFilters, int refinedMesh)
        {
            Report(GA4Events.P_revit_settings, () => new[]
            {
                Param("is_ribbon", isRibbon.ToString()),
                Param("base_type", baseType.ToString()),
                Param("consistent_colors", consistentColors.ToString()),
                Param("group_by_asset", groupByAsset.ToString()),
                Param("capture_color_filters", captureColorFilters.ToString()),
                Param("refined_mesh", refinedMesh.ToString())
            });
        }

        public static void P_revit_update(bool update, bool later, bool closed)
        {
            Report(GA4Events.P_revit_update, () => new[] { Param("update", update.ToString()), Param("later", later.ToString()), Param("closed", closed.ToString()) });
        }

        private static GAParamsC Param(string name, string value)
        {
            return new GAParamsC { Name = name, Value = value };
        }

        private static string DocHash()
        {
            try
            {
                return PluginStatus.GetDocGA4Hash();
            }
            catch
            {
                return "";
            }
        }

        private static void Report(string eventName, Func<GAParamsC[]> buildParams)
        {
            try
            {
                GAParamsC[] gaParams = buildParams();
                CommonUtilsHandleResult result = CommonUtilsResultHandler.Handle(common_utils.ReportGA(eventName, gaParams, gaParams.Length));
                if (result != CommonUtilsHandleResult.None)
                {
                    Trace.WriteLine(eventName + ": " + result);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(eventName + ": " + ex.Message);
            }
        }
    }
}
