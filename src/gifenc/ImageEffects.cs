/*
 * Applies per-frame image effects and stamps an application logo into the bottom-right corner of
 * each frame. BaseEffect leaves frames unchanged apart from its logo helper. SampleEffect builds
 * each output by tiling one of three effect textures, cycling through them frame by frame. It then
 * copies the frame's own pixels wherever a cached border image is strongly colored, and finally
 * adds the logo; the border image is loaded once, on the first frame, and sized to that frame.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;

namespace gifenc
{
    public class BaseEffect
    {
        public virtual WriteableBitmap ProcessFrame(WriteableBitmap bmp)
        { return bmp; } 
        /// <summary>
        /// Draws the application's logo, if there is one, so that its bottom-right corner meets the
        /// frame's. A logo wider than the frame is scaled to the frame width with its aspect ratio
        /// kept: a 200x50 logo on a 100-pixel-wide frame is drawn at 100x25, with X offset 0 and Y
        /// offset equal to the frame height minus 25. The method returns the same bitmap it was
        /// given.
        /// </summary>
        public WriteableBitmap MergerLogo(WriteableBitmap bmp)
        {
            bmp.Invalidate();
            GifFrame.App app = (Application.Current as GifFrame.App);
            WriteableBitmap wbLogo = app.App_Logobitmap;
            if (wbLogo != null)
            {
                Image image = new Image();
                image.Source = wbLogo;
                image.Width = wbLogo.PixelWidth;
                image.Height = wbLogo.PixelHeight;
                if (wbLogo.PixelWidth > bmp.PixelWidth)
                {
                    image.Width = bmp.PixelWidth;
                    image.Height = ((bmp.PixelWidth) / (double)(wbLogo.PixelWidth)) * wbLogo.PixelHeight;
                }

                MatrixTransform matrixTransform = new MatrixTransform();
                Matrix matrix = new Matrix();
                matrix.OffsetX = bmp.PixelWidth - image.Width;
                matrix.OffsetY = bmp.PixelHeight - image.Height;
                matrixTransform.Matrix = matrix;

                bmp.Render(image, matrixTransform);
                bmp.Invalidate();
            }
            return bmp;
        }
    }
    public class SampleEffect : BaseEffect
    {
        WriteableBitmap _wbEffect;
        WriteableBitmap _wbBg;
        GifFrame.FromResourceGetBitmap getbitmap = new GifFrame.FromResourceGetBitmap();
        Image image;
        private int iCurrentPage = 1;
        public string _strFrameName = "";
        public string _strEffectName = "";
        public override WriteableBitmap ProcessFrame(WriteableBitmap bmp)
        {
            // A fresh target is created for each frame, so textures and pixels from the previous
            // frame never carry over.
            _wbEffect = new WriteableBitmap(bmp.PixelWidth, bmp.PixelHeight);
            // The border image is rendered only on the first call, stretched to that frame's size.
            // Later frames are assumed to have the same size, since getCurrentEffect indexes both
            // bitmaps with the frame's width.
            if (image == null)
            {
                image = new Image();
                image.Source = getbitmap.getResourceBitmap(_strFrameName);
                image.Width = bmp.PixelWidth;
                image.Height = bmp.PixelHeight;
                image.Stretch = Stretch.Fill;
                _wbBg = new WriteableBitmap(bmp.PixelWidth, bmp.PixelHeight);
                _wbBg.Render(image, null);
                _wbBg.Invalidate();
            }
            getCurrentBg();
            getCurrentEffect(bmp);
            return MergerLogo(_wbEffect);
        }
        /// <summary>
        /// Keeps a pixel, made fully opaque, only when blue and red differ by at least 50 and
        /// blue/green or green/red do too; every other pixel becomes -1, which is opaque white. For
        /// red 100, green 160 and blue 100, blue/green differs by 60 but blue/red by 0, so that
        /// pixel turns white.
        /// </summary>
        private WriteableBitmap setBitmapPixels(WriteableBitmap bmp)
        {
            WriteableBitmap wb = new WriteableBitmap(bmp.PixelWidth, bmp.PixelHeight);
            int iWidth = bmp.PixelWidth;
            int iHeight = bmp.PixelHeight;
            for (int i = 0; i < iHeight; i++)
            {
                for (int j = 0; j < iWidth; j++)
                {
                    int index = iWidth * i + j;
                    int pixel = bmp.Pixels[index];
                    int blue = pixel & 0xff;
                    pixel >>= 8;
                    int green = pixel & 0xff;
                    pixel >>= 8;
                    int red = pixel & 0xff;
                    pixel >>= 8;
                    if (Math.Abs(blue - green) >= 50 || Math.Abs(green - red) >= 50)
                    {
                        if (Math.Abs(blue - red) >= 50)
                        {
                            wb.Pixels[index] = blue + (green << 8) + (red << 16) + (0xff << 24);
                        }
                        else
                        {
                            wb.Pixels[index] = -1;
                        }
                    }
                    else
                    {
                        wb.Pixels[index] = -1;
                    }
                }
                
            }
            wb.Invalidate();
            return wb;
        }
        private void getCurrentBg()
        {
            WriteableBitmap bmbg = null;
            if (iCurrentPage == 1)
            {
                bmbg = readResource1();
            }
            else if (iCurrentPage == 2)
            {
                bmbg = readResource2();
            }
            else if (iCurrentPage == 3)
            {
                bmbg = readResource3();
            }
            Image image = new Image();
            image.Source = bmbg;
            int sx = _wbEffect.PixelWidth;
            int sy = _wbEffect.PixelHeight;

            MatrixTransform matrixTransform = new MatrixTransform();
            Matrix matrix = new Matrix();
            matrixTransform.Matrix = matrix;

            // Matrix is a value type, so the updated copy must be assigned back to the transform
            // before each render. With a 64x64 texture on a 150x100 frame, tiles land at X 0, 64
            // and 128 and at Y 0 and 64, six renders in all, with the edge tiles clipped.
            for (int i = 0; i < sy; i += bmbg.PixelHeight)
            {
                matrix.OffsetY = i;
                for (int j = 0; j < sx; j += bmbg.PixelWidth)
                {
                    matrix.OffsetX = j;
                    matrixTransform.Matrix = matrix;
                    _wbEffect.Render(image, matrixTransform);
                }
            }
            _wbEffect.Invalidate();
            // Cycles 1 to 2, 2 to 3 and 3 back to 1, so consecutive frames use textures [1], [2]
            // and [3] in turn.
            iCurrentPage = iCurrentPage % 3 + 1;
        }
        private WriteableBitmap readResource1()
        {
            string strName = _strEffectName + "[1].jpg";
            return getbitmap.getResourceBitmap(strName);
        }
        private WriteableBitmap readResource2()
        {
            string strName = _strEffectName + "[2].jpg";
            return getbitmap.getResourceBitmap(strName);
        }
        private WriteableBitmap readResource3()
        {
            string strName = _strEffectName + "[3].jpg";
            return getbitmap.getResourceBitmap(strName);
        }
        private void getCurrentEffect(WriteableBitmap bmp)
        {
            
            int iWidth = bmp.PixelWidth;
            int iHeight = bmp.PixelHeight;
            for (int i = 0; i < iHeight; i++)
            {
                for (int j = 0; j < iWidth; j++)
                {
                    int index = iWidth * i + j;
                    int pixelbg = _wbBg.Pixels[index];
                    int bluebg = pixelbg & 0xff;
                    pixelbg >>= 8;
                    int greenbg = pixelbg & 0xff;
                    pixelbg >>= 8;
                    int redbg = pixelbg & 0xff;
                    pixelbg >>= 8;

                    int pixel = bmp.Pixels[index];
                    int blue = pixel & 0xff;
                    pixel >>= 8;
                    int green = pixel & 0xff;
                    pixel >>= 8;
                    int red = pixel & 0xff;
                    pixel >>= 8;
                    // A border pixel with any channel pair differing by 50 or more marks a spot
                    // where the frame shows through, copied with full alpha; greyish border pixels
                    // leave the tiled texture visible. A border pixel of red 200, green 200 and
                    // blue 200 keeps the texture, while red 255, green 0 and blue 0 shows the
                    // frame.
                    if (Math.Abs(bluebg - greenbg) >= 50 || Math.Abs(greenbg - redbg) >= 50 || Math.Abs(bluebg - redbg) >= 50)
                    {
                        _wbEffect.Pixels[index] = blue + (green << 8) + (red << 16) + (0xff << 24);
                    }
                }
            }
            _wbEffect.Invalidate();
        }
    }
}
