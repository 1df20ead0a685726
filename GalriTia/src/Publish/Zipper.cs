using Utilities;
using System;
using Ionic.Zip;
using System.IO;
using CommonServiceLocator;

namespace GalriTia.Publish
{
    /// <summary>
    /// Builds one zip per layer in tempDir, with symbology under "symbology" and shapefile parts
    /// under "vector_data".
    /// </summary>
    public class Zipper
    {
        private ILogger logger;

        /// <summary>
        /// shapeFound and shapeDir hold the shape folder found by one search; each Zip call clears
        /// them, so it searches below its own shape folder path.
        /// </summary>
        private String tempDir;
        private string fileDir;

        private Boolean shapeFound;
        private string shapeDir;

        public Zipper(String tempDir)
        {

            this.tempDir = tempDir;
            this.logger =  ServiceLocator.Current.GetInstance<ILogger>();
            DirectoryManager directoryManager = ServiceLocator.Current.GetInstance<DirectoryManager>();
            this.fileDir = directoryManager.FileDir;
        }

        /// <summary>
        /// Returns the size in bytes of the written zip; for example, a layer "Roads" is written as
        /// tempDir\Roads.Zip.
        /// </summary>
        public long Zip(String layerName, String folderName, bool includeData, bool includeSymbology, String shapeFolderPath)
        {
             long zipFileSize = 0;

             var zip = new Ionic.Zip.ZipFile();

             // turn of parallel deflate as the increase in performance is not large AND
             // if you have parallel deflate off the entire file is allocated into memory upfront
             // which is not an issue on local disks, but is on remote disks and we have that problem...
             zip.ParallelDeflateThreshold = -1;

             var folder = new DirectoryInfo(folderName);

             String fileName = tempDir + "\\" + layerName + ".Zip";    

             try
             {
                 // Only .sld and .png files directly in folderName are taken; subfolders are not
                 // searched.
                 if (includeSymbology)
                 {
                     foreach (var file in folder.GetFiles())
                     {
                         // The extension match is case-sensitive, so ".SLD" or ".PNG" is left out.
                         if (file.Extension == ".sld" || file.Extension == ".png")
                         {
                             string filePath = folderName + "\\" + file.Name;
                             zip.AddFile(filePath, "symbology");
                         }
                     }
                 }

                 if (includeData)
                 {
                     this.shapeFound = false;
                     this.shapeDir = null;
                     var shapeDir = GetShapeDirectory(shapeFolderPath);

                     var directoryInformation = new DirectoryInfo(shapeDir);

                     int shapefileCount = 0;
                     foreach (var file in directoryInformation.GetFiles())
                     {
                         if (file.Extension == ".shp" || file.Extension == ".shx" || file.Extension == ".dbf" ||
                             file.Extension == ".prj")
                         {
                             string filePath = shapeDir + "\\" + file.Name;
                             zip.AddFile(filePath, "vector_data");
                             shapefileCount++;
                         }
                     }
                     // This counts files, not distinct extensions, so two .shp files plus their
                     // .shx files would also reach 4.
                     if (shapefileCount < 4)
                     {
                         // Fewer than four of the .shp/.shx/.dbf/.prj parts fails the whole zip
                         // before anything is saved.
                         throw new Exception("Missing shape files");
                     }
                 }

                 // save the selected files to the temp directory
                 zip.Save(fileName);

                 FileInfo fileInformation = new FileInfo(fileName);
                 zipFileSize = fileInformation.Length;
             }
             catch (Exception ex)
             {
                 // The error is logged with the target file name and rethrown, so the caller
                 // decides how the job fails.
                 logger.Error(String.Format("Error creating zip file '{0}'", fileName), ex);
                 throw;
             }
             finally
             {
                 zip.Dispose();
             }
            return zipFileSize;

        }

        /// <summary>
        /// Searches depth-first below dir for the deepest folder holding a .shp or .gdbtable file;
        /// files directly in dir are not checked.
        /// </summary>
        private string GetShapeDirectory(string dir)
        {
            // Once a match is found, deeper recursion in the same search returns the found shapeDir
            // at once.
            if (!shapeFound)
            {
                var directory = new DirectoryInfo(dir);
                try
                {
                    foreach (var subDirectory in directory.GetDirectories())
                    {
                        foreach (var file in subDirectory.GetFiles())
                        {
                            if (file.Extension == ".shp" || file.Extension == ".gdbtable")
                            {
                                // A later matching folder in the same pass replaces an earlier
                                // one, so the last match wins.
                                shapeDir = dir + "\\" + subDirectory.Name;                            
                                shapeFound = true;
                            }
                        }
                        // The recursive result is discarded; it matters only through the shapeDir
                        // field it may set.
                        GetShapeDirectory(dir + "\\" + subDirectory.Name);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Error getting shape directory", ex);
                    throw;
                }
            }
            // Returns null if no folder matched, and DirectoryInfo then throws in Zip.
            return shapeDir;
        }
    }
}
