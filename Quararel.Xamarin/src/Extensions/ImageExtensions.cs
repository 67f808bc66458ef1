/*
 * Helpers for loading an ImageSource into a SkiaSharp bitmap and for encoding an SKImage as PNG
 * bytes.
 */
using SkiaSharp;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Quararel.Xamarin.Extensions
{
    public static class ImageExtensions
    {
        /// <summary>
        /// Only stream and file sources are read, and any other source, or null, throws
        /// NotSupportedException.
        /// </summary>
        public static async Task<SKBitmap> GetSKBitmapAsync(this ImageSource imageSource)
        {
            switch (imageSource)
            {
                case StreamImageSource streamSource:
                    // The stream is disposed once Decode returns.
                    using (var stream = await streamSource.Stream(CancellationToken.None))
                        return SKBitmap.Decode(stream);
                case FileImageSource fileSource:
                    return SKBitmap.Decode(fileSource.File);
                default:
                    throw new NotSupportedException($"{imageSource?.GetType().Name} cannot be read as a bitmap.");
            }
        }

        /// <summary>
        /// Encodes the image as PNG.
        /// </summary>
        public static byte[] GetBytes(this SKImage image)
        {
            // The encoded data is disposed after its bytes are copied out into the array.
            using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                return data.ToArray();
        }
    }
}
