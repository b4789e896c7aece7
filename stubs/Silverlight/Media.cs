// Stand-in for Silverlight's imaging: premultiplied ARGB pixels, JPEG and PNG decoded with SkiaSharp,
// and WriteableBitmap.Render for an Image at its size and offset, source-over.
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using SkiaSharp;

namespace System.Windows.Media
{
    public class ImageSource { }
    public enum Stretch { None, Fill, Uniform, UniformToFill }
    public class Transform { }

    public struct Matrix
    {
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
    }

    public class MatrixTransform : Transform
    {
        public Matrix Matrix { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        internal int[] pixels = new int[0];
        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        internal SKBitmap ToSKBitmap()
        {
            SKBitmap bmp = new SKBitmap(new SKImageInfo(PixelWidth, PixelHeight, SKColorType.Bgra8888, SKAlphaType.Premul));
            Marshal.Copy(pixels, 0, bmp.GetPixels(), pixels.Length);
            return bmp;
        }
    }

    public class BitmapImage : BitmapSource
    {
        public void SetSource(Stream streamSource)
        {
            using SKCodec codec = SKCodec.Create(streamSource);
            using SKBitmap bmp = SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
            PixelWidth = bmp.Width;
            PixelHeight = bmp.Height;
            pixels = new int[bmp.Width * bmp.Height];
            Marshal.Copy(bmp.GetPixels(), pixels, 0, pixels.Length);
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            pixels = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source) : this(source.PixelWidth, source.PixelHeight)
        {
            source.pixels.CopyTo(pixels, 0);
        }

        public int[] Pixels => pixels;

        /// <summary>
        /// Empty here because Render already writes Pixels at once and nothing is drawn on screen;
        /// Silverlight's Invalidate requests a redraw of the whole bitmap.
        /// </summary>
        public void Invalidate() { }

        // The Image's source at the Image's Width/Height (its own size where unset), at the transform's offset.
        public void Render(UIElement element, Transform transform)
        {
            // Only an Image can be rendered here, since anything else fails this cast, and only
            // the transform's offset is used; Silverlight's Render draws any UIElement with its
            // whole transform.
            Image image = (Image)element;
            BitmapSource src = (BitmapSource)image.Source;
            double w = double.IsNaN(image.Width) ? src.PixelWidth : image.Width;
            double h = double.IsNaN(image.Height) ? src.PixelHeight : image.Height;
            Matrix m = (transform as MatrixTransform)?.Matrix ?? new Matrix();
            int x0 = (int)Math.Round(m.OffsetX), y0 = (int)Math.Round(m.OffsetY);
            for (int y = Math.Max(0, y0); y < Math.Min(PixelHeight, y0 + (int)Math.Round(h)); y++)
            {
                for (int x = Math.Max(0, x0); x < Math.Min(PixelWidth, x0 + (int)Math.Round(w)); x++)
                {
                    int s = src.pixels[(int)((y - y0) * src.PixelHeight / h) * src.PixelWidth + (int)((x - x0) * src.PixelWidth / w)];
                    int d = pixels[y * PixelWidth + x], sa = (s >> 24) & 255, r = 0;
                    for (int k = 0; k < 32; k += 8)
                        r |= Math.Min(255, ((s >> k) & 255) + ((d >> k) & 255) * (255 - sa) / 255) << k;
                    pixels[y * PixelWidth + x] = r;
                }
            }
        }
    }
}
