/*
 * Checks two things the settings dialogs rely on. First, Setting's values and per-config category
 * exclusions must come back unchanged through SaveToFile and LoadFromFile in a throwaway folder.
 * Second, CategoryScanner.ScanLinked must gather category names from the host document and from a
 * linked document without repeats. Each test points static state at its own fixture,
 * AppRevit.DirectoryName in the first and PluginStatus.CurrentUIApplication in the second, and
 * puts it back in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BIM.CyteTra;
using BIM.CyteTra.Common;
using Xunit;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace CyteTra.Tests
{
    public class SettingTests
    {
        // Settings: values and category exclusions survive a save and a load, a category name with a space
        // (as most of the host's are) among them.
        [Fact]
        public void SettingsAndExclusionsSurviveASaveAndALoad()
        {
            // A GUID-named folder, so the save and the load see only this run's file.
            string folder = Path.Combine(Path.GetTempPath(), "CyteTra.SettingTests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // DirectoryName is set through reflection; the settings are saved to and loaded from
            // that folder.
            var directoryName = typeof(AppRevit).GetProperty(nameof(AppRevit.DirectoryName));
            object oldDirectory = directoryName.GetValue(null);
            try
            {
                directoryName.SetValue(null, folder);
                Setting.LoadFromFile();
                Setting.BetaTools = true;
                Setting.MeshSmoothness = 3;
                Setting.BasePointType = BaseType.Survey;
                Setting.AddExcludeCategory(Setting.Config.Sync, "Walls");
                Setting.AddExcludeCategory(Setting.Config.Sync, "Generic Models");
                Setting.AddExcludeCategory(Setting.Config.Export, "Lighting Fixtures");
                Setting.SaveToFile();

                // Every saved value is overwritten and both exclusion sets are emptied, so the
                // assertions can pass only if LoadFromFile brings them back.
                Setting.BetaTools = false;
                Setting.MeshSmoothness = 8;
                Setting.BasePointType = BaseType.ProjectBase;
                Setting.GetExcludedCategories(Setting.Config.Sync).Clear();
                Setting.GetExcludedCategories(Setting.Config.Export).Clear();
                Setting.LoadFromFile();

                Assert.True(Setting.BetaTools);
                Assert.Equal(3, Setting.MeshSmoothness);
                Assert.Equal(BaseType.Survey, Setting.BasePointType);
                // The Sync set is sorted before comparing, so the order it is stored in does not
                // matter.
                Assert.Equal(new[] { "Generic Models", "Walls" }, Setting.GetExcludedCategories(Setting.Config.Sync).OrderBy(c => c));
                Assert.Equal(new[] { "Lighting Fixtures" }, Setting.GetExcludedCategories(Setting.Config.Export));
            }
            finally
            {
                // Resets the values and empties both sets, then restores the old directory before
                // deleting the folder.
                Setting.BetaTools = false;
                Setting.MeshSmoothness = 8;
                Setting.BasePointType = BaseType.ProjectBase;
                Setting.GetExcludedCategories(Setting.Config.Sync).Clear();
                Setting.GetExcludedCategories(Setting.Config.Export).Clear();
                directoryName.SetValue(null, oldDirectory);
                Directory.Delete(folder, true);
            }
        }

        // The dialogs' category list: the model categories shown in the active 3D view and in each linked
        // model's 3D view (a linked model has no active view), each once.
        [Fact]
        public void TheCategoryListHoldsTheLinkedModelsCategories()
        {
            Document host = new Document("Host", "/tmp/Host.rvt");
            host.ActiveView = host.AddElement(new View3D("3D"));
            // Planting is in both documents and Lighting Fixtures only in the linked one, so the
            // expected list holds Planting just once.
            host.AddElement(new Element { Category = Category.GetCategory(host, BuiltInCategory.OST_Planting) });
            // The linked document's 3D view is added but never made active.
            Document linked = new Document("Linked", "/tmp/Linked.rvt") { IsLinked = true };
            linked.AddElement(new View3D("3D"));
            linked.AddElement(new Element { Category = Category.GetCategory(linked, BuiltInCategory.OST_LightingFixtures) });
            linked.AddElement(new Element { Category = Category.GetCategory(linked, BuiltInCategory.OST_Planting) });
            Application app = new Application();
            // Only the linked document is registered with the application; the host reaches the
            // scanner through the UIApplication.
            app.AddDocument(linked);
            PluginStatus.CurrentUIApplication = new UIApplication(app, host);
            try
            {
                List<string> categories = CategoryScanner.ScanLinked(app, PluginStatus.CurrentUIDocument, host);
                Assert.Equal(new[] { "Lighting Fixtures", "Planting" }, categories.OrderBy(c => c));
            }
            finally
            {
                PluginStatus.CurrentUIApplication = null;
            }
        }
    }
}
