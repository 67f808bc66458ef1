// Stands in for Xamarin.Essentials on the phone: the camera, which hands back a picture file.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        /// <summary>The picture file the camera hands back; null = a freshly generated picture each time.</summary>
        public static string PhotoPath { get; set; }

        public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
        {
            if (PhotoPath != null)
            {
                return Task.FromResult(new FileResult(PhotoPath));
            }

            // Like Android, the camera saves the shot in the app's cache folder.
            string folder = Path.Combine(AppInfo.DataDirectory, "cache");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, $"IMG_{DateTime.Now:yyyyMMdd_HHmmssfff}.jpg");
            using (var bitmap = new SKBitmap(320, 240))
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.SkyBlue);
                using var paint = new SKPaint { Color = SKColors.ForestGreen };
                canvas.DrawRect(0, 160, 320, 80, paint);
                canvas.Flush();
                using SKImage image = SKImage.FromBitmap(bitmap);
                using SKData data = image.Encode(SKEncodedImageFormat.Jpeg, 90);
                File.WriteAllBytes(path, data.ToArray());
            }
            return Task.FromResult(new FileResult(path));
        }

        /// <summary>The gallery hands back a picture the same way the camera does.</summary>
        public static Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => CapturePhotoAsync(options);
    }

    public class MediaPickerOptions
    {
        public string Title { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            ContentType = Path.GetExtension(fullPath).ToLowerInvariant() == ".png" ? "image/png" : "image/jpeg";
        }

        public string FullPath { get; }

        public string FileName { get; }

        public string ContentType { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }
}
