/*
 * Decodes a picture built into the GifFrame assembly under Images and returns it as an editable
 * WriteableBitmap copy.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace GifFrame
{
    public class FromResourceGetBitmap
    {
        public WriteableBitmap getResourceBitmap(string strName)
        {
            StreamResourceInfo sri = Application.GetResourceStream(new Uri("/GifFrame;component/Images/" + strName, UriKind.Relative));
            BitmapImage bitmap = new BitmapImage();
            bitmap.SetSource(sri.Stream);
            return new WriteableBitmap(bitmap);
        }
    }
}
