/*
 * Stores, copies and deletes app files in a per-platform folder and refers to each file by a bare
 * file name (the save path), which ConvertToFullPath turns back into a full path. New names take
 * the form prefix_N plus an extension. FileType chooses the prefix and extension, and
 * GetNextUniqueFilename picks the lowest free N. Remote http files are first downloaded into the
 * same folder. The class also supplies the database file path and a temp path for generated PDFs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Quararel.Xamarin.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SafetyTraining.Services
{
    public class FileManager : IFileManager
    {
        /// <summary>
        /// DeleteAll's file patterns and GetFilePrefix(string)'s substring checks spell the same
        /// prefixes and must stay in step with them.
        /// </summary>
        private static readonly Dictionary<FileType, string> _Prefixes = new Dictionary<FileType, string> {
            { FileType.Pdf, "pdf" },
            { FileType.Photo, "photo" },
            { FileType.Signature, "sig" }
        };
        /// <summary>
        /// Extension for byte arrays saved by type; downloads keep the extension taken from their
        /// URL instead.
        /// </summary>
        private static readonly Dictionary<FileType, string> _ExtensionsWithPeriods = new Dictionary<FileType, string> {
            { FileType.Pdf, ".pdf" },
            { FileType.Photo, ".jpg" },
            { FileType.Signature, ".png" }
        };

        public FileManager()
        {
        }

        // Download an http file into the photos folder; return the save path (file name)
        public async Task<string> ConvertToSavedPath(string fullPath, FileType fileType)
        {
            if (string.IsNullOrWhiteSpace(fullPath))
            {
                return string.Empty;
            }

            string localFullPath = fullPath;
            // Matches both http and https. Any other value is taken as a path already in the
            // folder, so only its file name is returned and nothing is copied.
            if (fullPath.StartsWith("http"))
            {
                string prefix = this.GetFilePrefix(fileType);
                //downloads the entire file
                localFullPath = await Download(localFullPath, prefix);
            }

            // CONVERT "full path" to "save path"
            // Just a file name
            return Path.GetFileName(localFullPath);
        }

        // Save a byte array in the photos folder, return the save path (file name)
        public string ConvertToSavedPath(byte[] imageBytes, FileType fileType)
        {
            if (imageBytes == null || imageBytes.Length == 0)
            {
                return string.Empty;
            }

            string prefix = this.GetFilePrefix(fileType);
            string extensionWithPeriod = this.GetFileExtensionWithPeriod(fileType);
            // For example, with FileType.Photo, if photo_0.jpg and photo_1.jpg exist, the bytes go
            // to photo_2.jpg and "photo_2.jpg" is returned.
            string fullPath = GetNextUniqueFilename(prefix, extensionWithPeriod, 0);
            File.WriteAllBytes(fullPath, imageBytes);
            // CONVERT "full path" to "save path"
            // Just a file name
            return Path.GetFileName(fullPath);
        }

        // Takes a save path and turns it into a full path
        public string ConvertToFullPath(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return string.Empty;
            }

            string photoFolder = this.GetPhotosFolderPath();
            return Path.Combine(photoFolder, fileName);
        }

        // Delete file from the photos folder
        public void Delete(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }

            // The name is always combined with the photos folder, so only files there are deleted;
            // a missing file is ignored.
            string fullPath = ConvertToFullPath(fileName);
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }

        // Delete all files from the photos folder
        public void DeleteAll()
        {
            // These patterns match the prefix_N names that GetNextUniqueFilename builds; any other
            // file in the folder is left alone.
            var photoPaths = Directory.GetFiles(this.GetPhotosFolderPath(), "photo_*.*");
            var signaturePaths = Directory.GetFiles(this.GetPhotosFolderPath(), "sig_*.*");
            var pdfPaths = Directory.GetFiles(this.GetPhotosFolderPath(), "pdf_*.*");

            // Union drops a path matched by more than one pattern, so no file is deleted twice.
            var all = photoPaths.Union(signaturePaths).Union(pdfPaths);
            foreach (var item in all)
            {
                File.Delete(item);
            }
        }

        public string Copy(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return string.Empty;
            }

            string currentPath = Path.Combine(this.GetPhotosFolderPath(), fileName);
            // The prefix is inferred from the name and the extension is kept, so the copy takes
            // the next free number under the same prefix: copying sig_3.png when sig_0 to sig_3
            // exist gives sig_4.png.
            string prefix = this.GetFilePrefix(fileName);
            string extensionWithPeriod = Path.GetExtension(fileName);
            string copyFileName = GetNextUniqueFilename(prefix, extensionWithPeriod, 0);
            // copyFileName is already a full path, and Path.Combine returns a rooted second
            // argument unchanged, so copyFullPath equals it.
            string copyFullPath = Path.Combine(this.GetPhotosFolderPath(), copyFileName);

            File.Copy(currentPath, copyFullPath);

            // Just a file name, as the other save paths return.
            return Path.GetFileName(copyFileName);
        }

        public string CreatePdfFilePath(string fileName)
        {
            // PDFs go in a "temp" subfolder of the platform file helper's document path, which is
            // created when absent.
            string tempFolder = Path.Combine(DependencyService.Get<IFileHelper>().DocumentFilePath, "temp");
            if (!Directory.Exists(tempFolder)) Directory.CreateDirectory(tempFolder);

            // Only the base name is kept, so "notes.txt" becomes temp/notes.pdf; an existing file
            // there is deleted, leaving the caller an empty target.
            string path = Path.Combine(tempFolder, $"{Path.GetFileNameWithoutExtension(fileName)}.pdf");
            if (File.Exists(path)) File.Delete(path);

            return path;
        }

        public string GetDatabaseFilePath()
        {
            var fileName = "srtdb";
            string databasePath;

            // On iOS the database is srtdb.sql under Library/Private Documents; the folder is
            // created while the file does not exist yet, so the database can be created there.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                var libraryFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Private Documents");
                databasePath = System.IO.Path.Combine(libraryFolder, $"{fileName}.sql");

                if (!File.Exists(databasePath))
                {
                    Directory.CreateDirectory(libraryFolder);
                }
            }
            else
            {
                databasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
                // On other platforms, when no database is in the app data folder, a file found in
                // the package's databases folder is moved there.
                if (!File.Exists(databasePath))
                {
                  string prevPath = $"/data/data/{AppInfo.PackageName}/databases/{fileName}";
                  if (File.Exists(prevPath))
                  {
                    File.Move(prevPath, databasePath);
                  }
                }
            }

            return databasePath;
        }

        private string GetPhotosFolderPath()
        {
            string photoFolder = "";

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                photoFolder = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    "Documents");
            }
            else
            {
              // On non-iOS platforms, files live directly in the app's package data directory.
              photoFolder = $"/data/data/{AppInfo.PackageName}/";
            }

            return photoFolder;
        }

        async Task<string> Download(string url, string prefix)
        {
            string ext = Path.GetExtension(url);
            // The extension comes from the URL, so the downloaded file gets the type's prefix but
            // keeps the remote file's extension.
            string localFilePath = GetNextUniqueFilename(prefix, ext, 0);

            using (var http = new HttpClient())
            {
                // The whole body is read into memory before writing, and a new HttpClient is
                // created and disposed for each download.
                var content = await http.GetByteArrayAsync(url);
                File.WriteAllBytes(localFilePath, content);
            }

            return localFilePath;
        }

        /// <summary>
        /// Recursively tries prefix_N for N = startingNumber, startingNumber+1, … and returns the
        /// full path of the first name that does not exist; every caller starts at 0.
        /// </summary>
        private string GetNextUniqueFilename(string prefix, string extensionIncludingPeriod, int startingNumber)
        {
            string name = $"{prefix}_{startingNumber}{extensionIncludingPeriod}";
            string fullPath = Path.Combine(this.GetPhotosFolderPath(), name);

            if (File.Exists(fullPath))
            {
                return this.GetNextUniqueFilename(prefix, extensionIncludingPeriod, startingNumber + 1);
            }

            return fullPath;
        }

        private string GetFilePrefix(FileType fileType)
        {
            // A FileType without an entry makes the dictionary indexer throw KeyNotFoundException.
            return _Prefixes[fileType];
        }

        private string GetFilePrefix(string fileName)
        {
            string prefix = string.Empty;
            // Later checks overwrite earlier ones, so "pdf" beats "sig", which beats "photo". A
            // name containing none of them gives an empty prefix, so its copy is named "_N" plus
            // the extension.
            if (fileName.Contains("photo"))
            {
                prefix = "photo";
            }
            if (fileName.Contains("sig"))
            {
                prefix = "sig";
            }
            if (fileName.Contains("pdf"))
            {
                prefix = "pdf";
            }
            return prefix;
        }

        private string GetFileExtensionWithPeriod(FileType fileType)
        {
            return _ExtensionsWithPeriods[fileType];
        }
    }
}
