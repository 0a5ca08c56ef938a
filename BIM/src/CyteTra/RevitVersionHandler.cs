/*
 * Reports whether the running Revit application's sub-version string is anything other than
 * exactly "2018.0" or "2018.1".
 */
using Autodesk.Revit.ApplicationServices;

namespace BIM.CyteTra
{
    internal static class RevitVersionHandler
    {
        public static bool CheckRevit20182(Application app)
        {
            switch (app.SubVersionNumber)
            {
                case "2018.0":
                case "2018.1":
                    return false;
                default:
                    return true;
            }
        }
    }
}
