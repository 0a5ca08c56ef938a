/*
 * Holds the plugin's version string and decides whether another dotted version string is newer
 * than it.
 */
namespace BIM.CyteTra {

	internal class PluginVersion {

        public static string suffix = "";
		public static readonly string CurrentVersion = "0.4.8.0005" + suffix;

        public static string LatestVersion { get; set; } = null;

        public static bool NewerVersion(string v) {
            var splitNewV = v.Split('.');
            var splitCurV = CurrentVersion.Split('.');

            // Only the first three parts are compared as integers, so the build part is ignored:
            // 0.4.9 is newer, 0.4.8.0009 is not; v needs at least three parts.
            if (splitNewV[0] != splitCurV[0])
                return int.Parse(splitNewV[0]) > int.Parse(splitCurV[0]);
            else if (splitNewV[1] != splitCurV[1])
                return int.Parse(splitNewV[1]) > int.Parse(splitCurV[1]);
            else
                return int.Parse(splitNewV[2]) > int.Parse(splitCurV[2]);

		}
	}
}
