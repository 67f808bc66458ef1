// Stands in for Syncfusion's signature pad for Xamarin.Forms (SfSignaturePad): keeps the drawn strokes and renders them to a PNG.
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using CancelEventArgs = Syncfusion.XForms.Core.CancelEventArgs;

namespace Syncfusion.XForms.SignaturePad
{
    /// <summary>
    /// A signature pad without a platform renderer: strokes come in through AddStroke (what the
    /// finger draws on the phone), Save draws them with SkiaSharp onto a transparent PNG of the
    /// pad's size and sets ImageSource.
    /// </summary>
    public class SfSignaturePad : View
    {
        const float StrokeWidth = 3f;
        readonly List<Point[]> _Strokes = new List<Point[]>();

        public static readonly BindableProperty StrokeColorProperty =
            BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SfSignaturePad), Color.Black);

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(SfSignaturePad), null);

        /// <summary>The PNG of the last Save; null until then and after Clear.</summary>
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            private set => SetValue(ImageSourceProperty, value);
        }

        /// <summary>The strokes drawn so far, each a line through its points (pad coordinates).</summary>
        public IReadOnlyList<Point[]> Strokes => _Strokes;

        public event EventHandler<CancelEventArgs> StrokeStarted;
        public event EventHandler Saved;
        public event EventHandler Cleared;

        /// <summary>
        /// Draws one stroke. StrokeStarted is raised first; a handler that cancels it keeps the
        /// stroke off the pad. Returns whether the stroke was kept.
        /// </summary>
        public bool AddStroke(IEnumerable<Point> points)
        {
            var args = new CancelEventArgs();
            StrokeStarted?.Invoke(this, args);
            if (args.Cancel) return false;
            _Strokes.Add(points.ToArray());
            return true;
        }

        public void Clear()
        {
            _Strokes.Clear();
            ImageSource = null;
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        public void Save()
        {
            var points = _Strokes.SelectMany(x => x).ToList();
            int width = (int)Math.Max(Width > 0 ? Width : WidthRequest, points.Count > 0 ? points.Max(p => p.X) + StrokeWidth : 1);
            int height = (int)Math.Max(Height > 0 ? Height : HeightRequest, points.Count > 0 ? points.Max(p => p.Y) + StrokeWidth : 1);

            byte[] png;
            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = StrokeWidth, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round })
            {
                var color = StrokeColor;
                paint.Color = new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
                surface.Canvas.Clear(SKColors.Transparent);
                foreach (var stroke in _Strokes.Where(x => x.Length > 0))
                {
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X, (float)stroke[0].Y);
                        // A single point still leaves a dot.
                        foreach (var point in stroke.Length == 1 ? stroke : stroke.Skip(1))
                            path.LineTo((float)point.X, (float)point.Y);
                        surface.Canvas.DrawPath(path, paint);
                    }
                }
                surface.Canvas.Flush();
                using (var image = surface.Snapshot())
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                    png = data.ToArray();
            }

            ImageSource = ImageSource.FromStream(() => new MemoryStream(png));
            Saved?.Invoke(this, EventArgs.Empty);
        }
    }
}
