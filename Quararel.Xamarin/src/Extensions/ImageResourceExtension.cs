/*
 * A XAML markup extension that turns an embedded resource name into an ImageSource.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Extensions
{
    /// <summary>
    /// XAML: {ex:ImageResource Source=Quararel.Xamarin.Images.Name.png}, an image embedded in this library.
    /// </summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension<ImageSource>
    {
        public string Source { get; set; }

        public ImageSource ProvideValue(IServiceProvider serviceProvider)
        {
            // The resource is looked up in this library's assembly, not in the calling app's, so
            // the image has to be embedded here. A null Source gives a null image.
            return Source == null ? null : ImageSource.FromResource(Source, typeof(ImageResourceExtension).GetTypeInfo().Assembly);
        }

        /// <summary>
        /// The non-generic interface forwards to the typed overload, so both give the same result.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
