/*
 * Builds the JSON scene files. PrepareJArrayModels collects and removes the position.json file in
 * each folder. PrepareJArrayGroups nests every recorded group under one new root.
 * WriteGroupD5AToFile wraps both arrays with empty camera and light lists and an identity capture
 * transform. WriteCurrentPositionToFile writes one placement record with its position in
 * centimetres and an optional random uniform scale.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace BIM.CyteTra
{
    internal static class JsonHandler
    {
        // One generator for every call, so placements written in quick succession get different scales.
        private static readonly Random randGenerator = new Random();
        public static JArray PrepareJArrayModels()
        {
            var models = new JArray();
            foreach (var folder in PluginStatus.D5AmodelFolders)
            {
                var modelFile = Path.Combine(folder, "position.json");
                // A missing or malformed file throws here, leaving that file and the files of the
                // remaining folders in place.
                var model = JObject.Parse(File.ReadAllText(modelFile));
                models.Add(model);
                // Each file is deleted once it has been read, so a second call needs the files
                // written again.
                File.Delete(modelFile);
            }
            return models;
        }

        public static JArray PrepareJArrayGroups()
        {
            // The root id is new on each call, so two calls give unrelated group trees.
            var groupId = PluginStatus.RandomString(32);
            var groups = new JArray();
            var rootGroup = new JObject();
            rootGroup.Add("parent", "");
            rootGroup.Add("title", "Group_0");
            rootGroup.Add("id", groupId);
            groups.Add(rootGroup);
            // Each entry becomes a child of the root, with its key as the title and its value as
            // the id.
            foreach (var pair in PluginStatus.D5AgroupParents)
            {
                var group = new JObject();
                group.Add("parent", groupId);
                group.Add("title", pair.Key);
                group.Add("id", pair.Value);
                groups.Add(group);
            }

            return groups;
        }

        public static void WriteGroupD5AToFile(string fileName, JArray models, JArray groups)
        {
            var cameras = new JArray();
            var lights = new JArray();
            // This is an identity transform: no rotation, a position at the origin and unit scale.
            var captureSettings = new
            {
                rotation = new { x = 0, y = 0, z = 0, w = 1 },
                position = new { x = 0, y = 0, z = 0 },
                scale = new { x = 1, y = 1, z = 1 }
            };

            var scene = new { models, cameras, lights, groups, captureSettings };

            var jsonText = JsonConvert.SerializeObject(scene, Formatting.Indented);
            File.WriteAllText(fileName, jsonText);

        }

        public static void WriteCurrentPositionToFile(string fileName, string parent, string title, string id, float tranX, float tranY, float tranZ, float rotX, float rotY, float rotZ, float rotW)
        {
            // Only the position is converted; the rotation is written as given.
            var rotation = new { x = rotX, y = rotY, z = rotZ, w = rotW };
            var position = new
            {
                x = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(tranX),
                y = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(tranY),
                z = (float)UnitConvert.ConvertFromInteralUnitsToCentimeters(tranZ)
            };
            var randScale = 1.0;
            if (Setting.ProxyRandomizeSize)
            {
                var minRand = 0.5;
                var maxRand = 1.5;
                // NextDouble lies in [0, 1), so the scale lies in [0.5, 1.5). A draw of 0.25 gives
                // 0.75, which is applied to all three axes.
                randScale = randGenerator.NextDouble() * (maxRand - minRand) + minRand;
            }
            var scale = new { x = randScale, y = randScale, z = randScale };
            var placement = new { parent, title, id,
                modelPosition = new { rotation, position, scale } };

            var jsonText = JsonConvert.SerializeObject(placement, Formatting.Indented);
            File.WriteAllText(fileName, jsonText);
        }
    }
}
