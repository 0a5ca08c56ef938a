/*
 * Keeps the add-in's settings in static properties shared across the whole process, and persists
 * them as XML in d5-setting.xml under AppRevit.DirectoryName. LoadFromFile must run first, because
 * it sets the path that SaveToFile writes to. Loading replaces both category exclusion sets and
 * each persisted value. If any element is missing or fails to parse, loading turns BetaTools off
 * and rewrites the file from whatever is in memory. The two exclusion sets are indexed by Config,
 * and the Record properties and ShouldUseNaiveDecal are never written to the file.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using System.Linq;
using Autodesk.Revit.UI;

namespace BIM.CyteTra
{
    public static class Setting
    {
        public static bool SyncViewWithModel { get; set; } = true;
        public static bool SyncSceneListWithModel { get; set; } = true;
        public static bool GroupByAsset { get; set; } = false;
        public static bool GroupByAssetRecord { get; set; } = false;
        public static bool ConsistentColors { get; set; } = false;
        public static bool ConsistentColorsRecord { get; set; } = false;
        public static string D5RenderPath { get; set; } = "";
        public static bool IsExportAll { get { return shouldExportAll; } }
        public static bool IsExportSelected { get { return !shouldExportAll; } }
        /// <summary>
        /// Backing flag for both IsExportAll and IsExportSelected, which are always opposites;
        /// ExportAll, ExportSelected and LoadFromFile are what change it.
        /// </summary>
        static bool shouldExportAll { get; set; } = true;
        public static int MeshSmoothness { get; set; } = 8;
        public static int MeshSmoothnessRecord { get; set; } = 8;
        public static BaseType BasePointType { get; set; } = BaseType.ProjectBase;
        public static BaseType BasePointTypeRecord { get; set; } = BaseType.ProjectBase;
        public static bool BetaTools { get; set; } = false;
        /// <summary>
        /// Not persisted; only the marker files checked in LoadFromFile change it from this
        /// default.
        /// </summary>
        public static bool ShouldUseNaiveDecal { get; private set; } = true;
        public static int FOVInterval = 10;
        public static bool PointLights { get; set; } = true;
        public static bool SpotLights { get; set; } = true;
        public static bool LineLights { get; set; } = true;
        public static bool RectangularLights { get; set; } = true;
        /// <summary>
        /// A fresh random value on every process start, until LoadFromFile replaces it with the
        /// saved one; once saved, it stays the same across sessions.
        /// </summary>
        public static string UserGUID { get; set; } = Guid.NewGuid().ToString();
        public static bool ProxyRandomizeSize { get; set; } = false;
        public static bool ProxyRandomizeRotation { get; set; } = false;
        public static int ProxyAdjustRotation { get; set; } = 0;
        public static bool UseMaterialV2 { get; set; } = true;
        public static bool CaptureColorFilters { get; set; } = false;
        public static bool CaptureColorFiltersRecord { get; set; } = false;

        /// <summary>
        /// Index 0 holds Sync exclusions and index 1 holds Export exclusions, matching the Config
        /// values; a name in a set means that category is excluded. Adding a Config member needs a
        /// third set here, or indexing throws.
        /// </summary>
        private static HashSet<string>[] CategoryFilter = { new HashSet<string>(), new HashSet<string>() };

        
        /// <summary>
        /// Null until LoadFromFile runs; a SaveToFile before that makes XmlWriter.Create throw, and
        /// the empty catch swallows it, so nothing is written.
        /// </summary>
        static string SettingFilePath;
        public static void LoadFromFile()
        {
            SettingFilePath = Path.Combine(AppRevit.DirectoryName, "d5-setting.xml");
            if (File.Exists(Path.Combine(AppRevit.DirectoryName, "use-naive-decal")))
            {
                ShouldUseNaiveDecal = true;
            }
            // Checked after use-naive-decal, so when both marker files exist this one wins and the
            // flag ends up false.
            if (File.Exists(Path.Combine(AppRevit.DirectoryName, "use-unstable-decal")))
            {
                ShouldUseNaiveDecal = false;
            }
            // With no settings file the defaults stay and no file is created here.
            if (!File.Exists(SettingFilePath))
            {
                return;
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver keeps the loader from fetching external DTDs or entities the
                // file may reference.
                doc.XmlResolver = null;
                doc.Load(SettingFilePath);

                // Cleared so the file replaces the sets rather than merging into them; if a later
                // step throws, the sets stay as far as they were read, and the catch saves them
                // like that.
                CategoryFilter[(int)Config.Sync].Clear();
                CategoryFilter[(int)Config.Export].Clear();
                // Each child element's name is a category name, encoded by SaveToFile.
                foreach (XmlNode node in doc.SelectSingleNode("/CyteTra/SyncCategories").ChildNodes)
                {
                    // Reverses EncodeLocalName from SaveToFile, e.g. a stored element named
                    // Generic_x0020_Models decodes back to "Generic Models".
                    CategoryFilter[(int)Config.Sync].Add(XmlConvert.DecodeName(node.Name));
                }
                foreach (XmlNode node in doc.SelectSingleNode("/CyteTra/ExportCategories").ChildNodes)
                {
                    CategoryFilter[(int)Config.Export].Add(XmlConvert.DecodeName(node.Name));
                }

                // WriteValue writes booleans as "true"/"false", which bool.Parse reads back
                // regardless of case.
                SyncViewWithModel = bool.Parse(doc.SelectSingleNode("/CyteTra/SyncViewWithModel").InnerText);
                SyncSceneListWithModel = bool.Parse(doc.SelectSingleNode("/CyteTra/SyncSceneListWithModel").InnerText);
                GroupByAsset = bool.Parse(doc.SelectSingleNode("/CyteTra/GroupByAsset").InnerText);
                ConsistentColors = bool.Parse(doc.SelectSingleNode("/CyteTra/ConsistentColors").InnerText);
                D5RenderPath = doc.SelectSingleNode("/CyteTra/D5RenderPath").InnerText;
                shouldExportAll = bool.Parse(doc.SelectSingleNode("/CyteTra/ShouldExportAll").InnerText);
                // Stored as the enum's integer; the parsed number is cast as is, without checking
                // it against BaseType's members.
                BasePointType = (BaseType)int.Parse(doc.SelectSingleNode("/CyteTra/BaseType").InnerText);
                MeshSmoothness = int.Parse(doc.SelectSingleNode("/CyteTra/MeshSmoothness").InnerText);
                BetaTools = bool.Parse(doc.SelectSingleNode("/CyteTra/BetaTools").InnerText);
                FOVInterval = int.Parse(doc.SelectSingleNode("/CyteTra/FOVInterval").InnerText);
                PointLights = bool.Parse(doc.SelectSingleNode("/CyteTra/PointLights").InnerText);
                SpotLights = bool.Parse(doc.SelectSingleNode("/CyteTra/SpotLights").InnerText);
                LineLights = bool.Parse(doc.SelectSingleNode("/CyteTra/LineLights").InnerText);
                RectangularLights = bool.Parse(doc.SelectSingleNode("/CyteTra/RectangularLights").InnerText);
                UserGUID = doc.SelectSingleNode("/CyteTra/UserGUID").InnerText;
                ProxyRandomizeSize = bool.Parse(doc.SelectSingleNode("/CyteTra/ProxyRandomizeSize").InnerText);
                ProxyRandomizeRotation = bool.Parse(doc.SelectSingleNode("/CyteTra/ProxyRandomizeRotation").InnerText);
                ProxyAdjustRotation = int.Parse(doc.SelectSingleNode("/CyteTra/ProxyAdjustRotation").InnerText);
                UseMaterialV2 = bool.Parse(doc.SelectSingleNode("/CyteTra/UseMaterialV2").InnerText);
                CaptureColorFilters = bool.Parse(doc.SelectSingleNode("/CyteTra/CaptureColorFilters").InnerText);
            }
            catch
            {
                // Values parsed before the failing element keep their new values and the rest keep
                // their previous ones; saving right away writes a complete file, so the next load
                // finds every element.
                BetaTools = false;
                SaveToFile();
            }
        }

        public static void SaveToFile()
        {
            XmlWriter doc = null;
            try
            {
                // Creates or overwrites the file at SettingFilePath.
                doc = XmlWriter.Create(SettingFilePath);

                // Element order does not matter to LoadFromFile, which looks each element up by
                // absolute path; only the names must match.
                doc.WriteStartElement("CyteTra");
                // SyncCategories
                doc.WriteStartElement("SyncCategories");
                foreach (var cat in CategoryFilter[(int)Config.Sync])
                {
                    // Encoding turns characters that are not allowed in element names, such as
                    // spaces or a leading digit, into _xHHHH_ escapes so any category name can
                    // become a tag.
                    doc.WriteStartElement(XmlConvert.EncodeLocalName(cat));
                    doc.WriteEndElement();
                }
                doc.WriteEndElement();
                // ExportCategories
                doc.WriteStartElement("ExportCategories");
                foreach (var cat in CategoryFilter[(int)Config.Export])
                {
                    doc.WriteStartElement(XmlConvert.EncodeLocalName(cat));
                    doc.WriteEndElement();
                }
                doc.WriteEndElement();

                doc.WriteStartElement("SyncViewWithModel");
                doc.WriteValue(SyncViewWithModel);
                doc.WriteEndElement();

                doc.WriteStartElement("SyncSceneListWithModel");
                doc.WriteValue(SyncSceneListWithModel);
                doc.WriteEndElement();

                doc.WriteStartElement("GroupByAsset");
                doc.WriteValue(GroupByAsset);
                doc.WriteEndElement();

                doc.WriteStartElement("ConsistentColors");
                doc.WriteValue(ConsistentColors);
                doc.WriteEndElement();

                doc.WriteStartElement("D5RenderPath");
                // WriteValue escapes XML special characters in the path text, and InnerText on
                // load returns the unescaped string.
                doc.WriteValue(D5RenderPath);
                doc.WriteEndElement();

                doc.WriteStartElement("ShouldExportAll");
                doc.WriteValue(shouldExportAll);
                doc.WriteEndElement();

                doc.WriteStartElement("MeshSmoothness");
                doc.WriteValue(MeshSmoothness);
                doc.WriteEndElement();

                doc.WriteStartElement("BetaTools");
                doc.WriteValue(BetaTools);
                doc.WriteEndElement();

                doc.WriteStartElement("BaseType");
                // Written as an integer so that the int.Parse in LoadFromFile can read it back.
                doc.WriteValue((int)BasePointType);
                doc.WriteEndElement();

                doc.WriteStartElement("FOVInterval");
                doc.WriteValue(FOVInterval);
                doc.WriteEndElement();

                doc.WriteStartElement("PointLights");
                doc.WriteValue(PointLights);
                doc.WriteEndElement();

                doc.WriteStartElement("SpotLights");
                doc.WriteValue(SpotLights);
                doc.WriteEndElement();

                doc.WriteStartElement("LineLights");
                doc.WriteValue(LineLights);
                doc.WriteEndElement();

                doc.WriteStartElement("RectangularLights");
                doc.WriteValue(RectangularLights);
                doc.WriteEndElement();

                doc.WriteStartElement("UserGUID");
                doc.WriteValue(UserGUID);
                doc.WriteEndElement();

                doc.WriteStartElement("ProxyRandomizeSize");
                doc.WriteValue(ProxyRandomizeSize);
                doc.WriteEndElement();

                doc.WriteStartElement("ProxyRandomizeRotation");
                doc.WriteValue(ProxyRandomizeRotation);
                doc.WriteEndElement();

                doc.WriteStartElement("ProxyAdjustRotation");
                doc.WriteValue(ProxyAdjustRotation);
                doc.WriteEndElement();

                doc.WriteStartElement("UseMaterialV2");
                doc.WriteValue(UseMaterialV2);
                doc.WriteEndElement();

                doc.WriteStartElement("CaptureColorFilters");
                doc.WriteValue(CaptureColorFilters);
                doc.WriteEndElement();

                doc.WriteEndElement();
                // Flush and Close are skipped when an exception is thrown; the finally below then
                // closes the writer, so the file is free for the next save.
                doc.Flush();
                doc.Close();
            }
            catch
            {
            }
            finally
            {
                // doc is null when Create itself failed; the inner try keeps an exception from a
                // second Close from leaving the finally.
                try { doc?.Close(); } catch { }
            }
        }

        public static void ExportAll()
        {
            // Changes only memory; the choice reaches disk on the next SaveToFile.
            shouldExportAll = true;
        }

        public static void ExportSelected()
        {
            shouldExportAll = false;
        }

        public static void AddExcludeCategory(Config config, string cat)
        {
            // HashSet ignores a name that is already present, so adding twice leaves one entry.
            CategoryFilter[(int)config].Add(cat);
        }

        public static void RemoveExcludeCategory(Config config, string cat)
        {
            // Removing a name that is not in the set leaves the set unchanged.
            if (CategoryFilter[(int)config].Contains(cat))
                CategoryFilter[(int)config].Remove(cat);
        }

        /// <summary>
        /// True when the category is not in the set for that config, the exact opposite of
        /// ShouldExcludeCategory.
        /// </summary>
        public static bool ShouldExportCategory(Config config, string cat)
        {
            return !CategoryFilter[(int)config].Contains(cat);
        }

        public static bool ShouldExcludeCategory(Config config, string cat)
        {
            return CategoryFilter[(int)config].Contains(cat);
        }

        public static HashSet<string> GetExcludedCategories(Config config)
        {
            // Returns the live set, not a copy, so a caller's changes alter the filter directly
            // and are written by the next SaveToFile.
            return CategoryFilter[(int)config];
        }

        /// <summary>
        /// Each value is used as an index into CategoryFilter, so the numbers must stay 0 and 1.
        /// </summary>
        public enum Config
        {
            Sync = 0,
            Export = 1
        }
    }
}
