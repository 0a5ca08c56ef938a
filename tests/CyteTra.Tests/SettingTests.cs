using System;
using System.IO;
using System.Linq;
using BIM.CyteTra;
using Xunit;

namespace CyteTra.Tests
{
    public class SettingTests
    {
        // Settings: values and category exclusions survive a save and a load, a category name with a space
        // (as most of the host's are) among them.
        [Fact]
        public void SettingsAndExclusionsSurviveASaveAndALoad()
        {
            string folder = Path.Combine(Path.GetTempPath(), "CyteTra.SettingTests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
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

                Setting.BetaTools = false;
                Setting.MeshSmoothness = 8;
                Setting.BasePointType = BaseType.ProjectBase;
                Setting.GetExcludedCategories(Setting.Config.Sync).Clear();
                Setting.GetExcludedCategories(Setting.Config.Export).Clear();
                Setting.LoadFromFile();

                Assert.True(Setting.BetaTools);
                Assert.Equal(3, Setting.MeshSmoothness);
                Assert.Equal(BaseType.Survey, Setting.BasePointType);
                Assert.Equal(new[] { "Generic Models", "Walls" }, Setting.GetExcludedCategories(Setting.Config.Sync).OrderBy(c => c));
                Assert.Equal(new[] { "Lighting Fixtures" }, Setting.GetExcludedCategories(Setting.Config.Export));
            }
            finally
            {
                Setting.BetaTools = false;
                Setting.MeshSmoothness = 8;
                Setting.BasePointType = BaseType.ProjectBase;
                Setting.GetExcludedCategories(Setting.Config.Sync).Clear();
                Setting.GetExcludedCategories(Setting.Config.Export).Clear();
                directoryName.SetValue(null, oldDirectory);
                Directory.Delete(folder, true);
            }
        }
    }
}
