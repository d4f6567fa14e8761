// Stand-in of Silverlight's media and imaging on Windows Phone 7.1 (System.Windows.Media, .Imaging, Microsoft.Phone's
// PictureDecoder and SaveJpeg) and a small replacement of WriteableBitmapEx's Resize and Rotate. JPEG is real,
// through SkiaSharp; a WriteableBitmap holds one ARGB int a pixel.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using SkiaSharp;

namespace System.Windows.Media
{
    public class Transform : DependencyObject { }

    public class CompositeTransform : Transform
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Rotation { get; set; }
    }

    public class Brush : DependencyObject
    {
        public Transform RelativeTransform { get; set; }
    }

    /// <summary>Shows a camera's viewfinder once <c>SetSource(camera)</c> gives it one (Microsoft.Devices).</summary>
    public class VideoBrush : Brush
    {
        /// <summary>
        /// Silverlight's VideoBrush exposes no readable source; this internal one lets the phone's
        /// screen tell that a viewfinder is shown.
        /// </summary>
        internal object Source { get; set; }
    }

    public class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
            Pixels = new int[width * height];
        }

        public int[] Pixels { get; }
    }

    public static class Extensions
    {
        /// <summary>Encodes the bitmap, scaled to the target size, as a JPEG of that quality.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            var info = new SKImageInfo(bitmap.PixelWidth, bitmap.PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul);
            using (var source = new SKBitmap(info))
            {
                Marshal.Copy(bitmap.Pixels, 0, source.GetPixels(), bitmap.Pixels.Length);
                using (SKBitmap scaled = source.Resize(info.WithSize(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear)))
                using (SKImage image = SKImage.FromBitmap(scaled))
                using (SKData data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
                {
                    data.SaveTo(targetStream);
                }
            }
        }
    }

    /// <summary>A small replacement of the parts of WriteableBitmapEx that PhotoCam3D calls.</summary>
    public static class WriteableBitmapExtensions
    {
        /// <summary>
        /// Only NearestNeighbor exists here, and Resize ignores the argument and always takes the
        /// nearest pixel, whereas WriteableBitmapEx also offers Bilinear.
        /// </summary>
        public enum Interpolation { NearestNeighbor }

        public static WriteableBitmap Resize(this WriteableBitmap bitmap, int width, int height, Interpolation interpolation)
        {
            var resized = new WriteableBitmap(width, height);
            for (int y = 0; y < height; y++)
            {
                int sourceRow = y * bitmap.PixelHeight / height * bitmap.PixelWidth;
                for (int x = 0; x < width; x++)
                {
                    resized.Pixels[y * width + x] = bitmap.Pixels[sourceRow + x * bitmap.PixelWidth / width];
                }
            }
            return resized;
        }

        /// <summary>Turns the bitmap clockwise by a multiple of 90 degrees (a negative angle turns it back).</summary>
        public static WriteableBitmap Rotate(this WriteableBitmap bitmap, int angle)
        {
            int turns = ((angle / 90) % 4 + 4) % 4;
            int w = bitmap.PixelWidth, h = bitmap.PixelHeight;
            var turned = turns % 2 == 0 ? new WriteableBitmap(w, h) : new WriteableBitmap(h, w);
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int target = turns == 0 ? y * w + x
                               : turns == 1 ? x * h + (h - 1 - y)
                               : turns == 2 ? (h - 1 - y) * w + (w - 1 - x)
                               : (w - 1 - x) * h + y;
                    turned.Pixels[target] = bitmap.Pixels[y * w + x];
                }
            }
            return turned;
        }
    }
}

namespace Microsoft.Phone
{
    public static class PictureDecoder
    {
        public static WriteableBitmap DecodeJpeg(Stream source)
        {
            using (SKCodec codec = SKCodec.Create(source) ?? throw new ArgumentException("The stream holds no picture."))
            {
                var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
                using (SKBitmap decoded = SKBitmap.Decode(codec, info))
                {
                    var bitmap = new WriteableBitmap(info.Width, info.Height);
                    Marshal.Copy(decoded.GetPixels(), bitmap.Pixels, 0, bitmap.Pixels.Length);
                    return bitmap;
                }
            }
        }
    }
}
