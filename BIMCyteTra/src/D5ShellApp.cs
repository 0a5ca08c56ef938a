/*
 * Revit add-in shell that applies a pending update package, if one exists, and then loads the
 * converter assembly from its own folder by reflection. An update deletes every file in the add-in
 * directory except D5_Shell.dll and removes the old CyteTra.addin manifest. It then extracts this
 * version's entries from the zip and deletes the zip. Static fields keep the loaded type and
 * instance from startup so that OnShutdown can call the instance's Close method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.IO.Compression;
using Autodesk.Revit.UI;

namespace BIM.CyteTra
{
    public class D5ShellApp : IExternalApplication
    {
        /// <summary>
        /// These three fields are set in OnStartup and read in OnShutdown, so they stay static for
        /// the whole session.
        /// </summary>
        static Assembly convAssembly = null;
        static Type ConverterAppType = null;
        static object ConverterAppInst = null;

        private static readonly string DirectoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// The parent folder comes from removing every "\CyteTra" in the path, so
        /// ...\Addins\X\CyteTra becomes ...\Addins\X.
        /// </summary>
        private static readonly string AddinFolderPath = DirectoryName.Replace(@"\CyteTra", "");

        private static readonly string UpdatePackage = Path.Combine(AddinFolderPath, @"d5_update_temp.zip");

        private static readonly string ConverterName = "CyteTra.dll";
        private static readonly string ConverterPath = Path.Combine(DirectoryName, ConverterName);

        /// <summary>
        /// This is the last segment of the parent folder ("X" in the example above), used as the
        /// top-level folder name inside the zip.
        /// </summary>
        private static readonly string RevitVersionNumber = Path.GetFileName(AddinFolderPath);

        Result IExternalApplication.OnShutdown(UIControlledApplication application)
        {
            // A null type means startup never loaded the converter, so there is no instance to
            // close.
            if (ConverterAppType == null)
            {
                return Result.Failed;
            }
            MethodInfo method = ConverterAppType.GetMethod("Close");
            // The return value of Close is cast directly to Result, so Close must return that
            // enum.
            return (Result)method.Invoke(ConverterAppInst, null);
        }

        Result IExternalApplication.OnStartup(UIControlledApplication application)
        {
            try
            {
                if (File.Exists(UpdatePackage)==true)
                {
                    //Delete existing files
                    foreach (string fileFullPath in Directory.EnumerateFiles(DirectoryName))
                    {
                        string fileName = Path.GetFileName(fileFullPath);
                        // Skipping this name keeps the shell assembly in place.
                        if (fileName != "D5_Shell.dll")
                        {
                            File.Delete(fileFullPath);
                        }
                    }

                    //Delete the previous addin file
                    File.Delete(Path.Combine(AddinFolderPath, "CyteTra.addin"));

                    // Unzip new files from the update package
                    using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(UpdatePackage))
                    {
                        ZipArchiveEntry newAddinFile = archive.GetEntry(RevitVersionNumber+ "/CyteTra.addin");
                        // This selects entries under "<version>/CyteTra/", excluding the shell dll
                        // and directory entries, which have an empty Name.
                        IEnumerable<ZipArchiveEntry> entries = archive.Entries.Where(currEntry => currEntry.FullName.Contains(RevitVersionNumber + "/CyteTra/") 
                        && currEntry.Name != "D5_Shell.dll" && currEntry.Name != "");

                        // ExtractToFile without overwrite throws if the target exists, which is
                        // why the deletes above run first.
                        newAddinFile.ExtractToFile(Path.Combine(AddinFolderPath, newAddinFile.Name));
                        foreach (ZipArchiveEntry fileData in entries)
                        {
                            // Only the entry's file name is kept, so any subfolders in the zip are
                            // flattened into DirectoryName.
                            fileData.ExtractToFile(Path.Combine(DirectoryName, fileData.Name));
                        }
                    }

                    //Delete the package
                    File.Delete(UpdatePackage);
                }

                //Load the assembly
                convAssembly = Assembly.LoadFile(ConverterPath);
                // The type must have a constructor taking these four arguments, in this order.
                ConverterAppType = convAssembly.GetType("BIM.CyteTra.AppRevit");
                ConverterAppInst = Activator.CreateInstance(ConverterAppType, application, DirectoryName, ConverterPath, AddinFolderPath);
            }
            catch (System.Exception ex)
            {
                // Any exception from the update or the load lands here and reports Failed, leaving
                // ConverterAppType null if the load failed.
                System.Windows.Forms.MessageBox.Show("MELVONIA Converter Cannot Be Loaded:" + ex.ToString(), "MELVONIA Render");
                return Result.Failed;
            }
            return Result.Succeeded;
        }
    }
}
