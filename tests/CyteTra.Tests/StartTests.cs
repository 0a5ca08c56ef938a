using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using Autodesk.Revit.UI;
using BIM.CyteTra;
using Xunit;

namespace CyteTra.Tests
{
    public class StartTests
    {
        // The shell's own job: a pending update package is unpacked over the add-in folder before anything
        // is loaded, and removed. The shell takes its folders from its own location, so a copy of D5_Shell.dll
        // is loaded from a folder laid out as the host lays it out: <addins>\2024\CyteTra\D5_Shell.dll, with the
        // version folder found by removing "\CyteTra". Under Mono '\' is an ordinary character in a name, so the
        // folder "2024\CyteTra" beside "2024" gives the shell the same two folders.
        [Fact]
        public void PendingUpdatePackageIsUnpackedOverTheAddinFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "CyteTra.StartTests." + Guid.NewGuid().ToString("N"));
            string addinFolder = Path.Combine(root, "2024");
            string dllFolder = Path.Combine(root, @"2024\CyteTra");
            try
            {
                Directory.CreateDirectory(addinFolder);
                Directory.CreateDirectory(dllFolder);
                string shellPath = Path.Combine(dllFolder, "D5_Shell.dll");
                File.Copy(typeof(D5ShellApp).Assembly.Location, shellPath);
                byte[] shellBytes = File.ReadAllBytes(shellPath);
                File.WriteAllText(Path.Combine(dllFolder, "CyteTra.dll"), "old build");
                File.WriteAllText(Path.Combine(dllFolder, "old-only.txt"), "old");
                File.WriteAllText(Path.Combine(addinFolder, "CyteTra.addin"), "old addin");
                string package = Path.Combine(addinFolder, "d5_update_temp.zip");
                using (ZipArchive zip = ZipFile.Open(package, ZipArchiveMode.Create))
                {
                    // A folder entry, as most zip tools write one, holds no file.
                    zip.CreateEntry("2024/CyteTra/");
                    Add(zip, "2024/CyteTra.addin", "new addin");
                    Add(zip, "2024/CyteTra/CyteTra.dll", "new build");
                    Add(zip, "2024/CyteTra/new-only.txt", "new");
                    Add(zip, "2024/CyteTra/D5_Shell.dll", "new shell");
                    Add(zip, "2023/CyteTra/CyteTra.dll", "build for 2023");
                }

                Assembly shellAssembly = Assembly.LoadFile(shellPath);
                Assert.Equal(shellPath, shellAssembly.Location);
                var shell = (IExternalApplication)Activator.CreateInstance(shellAssembly.GetType("BIM.CyteTra.D5ShellApp"));
                // The new "CyteTra.dll" is text, so the start then fails and the shell shows its failure box, which
                // WinForms under Mono cannot show without a display; the package is applied before that.
                Record.Exception(() => shell.OnStartup(null));

                Assert.Equal("new addin", File.ReadAllText(Path.Combine(addinFolder, "CyteTra.addin")));
                Assert.Equal("new build", File.ReadAllText(Path.Combine(dllFolder, "CyteTra.dll")));
                Assert.Equal("new", File.ReadAllText(Path.Combine(dllFolder, "new-only.txt")));
                Assert.False(File.Exists(Path.Combine(dllFolder, "old-only.txt")));
                Assert.Equal(shellBytes, File.ReadAllBytes(shellPath));
                Assert.False(File.Exists(package));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        private static void Add(ZipArchive zip, string name, string text)
        {
            using (Stream stream = zip.CreateEntry(name).Open())
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
