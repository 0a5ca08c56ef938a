namespace BIM.CyteTra
{
    /// <summary>
    /// Category and action names of the commands' usage events (GoogleAnalysisReporter.ReportEvent).
    /// </summary>
    internal static class GAString
    {
        public const string CategoryExport = "Export";
        public const string CategorySync = "Sync";
        public const string BetaExport = "BetaExport";

        public const string ActionDialog = "Dialog";
        public const string ActionExport = "Export";
        public const string ActionScene = "Scene";
        public const string ActionStart = "Start";
        public const string ActionStop = "Stop";
    }
}
