/*
 * Turns System.Drawing icons and bitmaps into WPF BitmapFrame objects by writing each image into
 * an in-memory stream and decoding the first frame with a WPF decoder.
 */
using System.IO;
using System.Windows.Media.Imaging;
using System.Drawing;

namespace JSD60Lib
{
    public class ImageHelpers
    {
        public static BitmapFrame BmpFrameFromIco(Icon ico)
        {
            MemoryStream ms = new MemoryStream();
            ico.Save(ms);
            // Rewinds the stream after Save so that the decoder reads from the start rather than
            // from the end.
            ms.Position = 0;
            IconBitmapDecoder ibd = new IconBitmapDecoder(ms, BitmapCreateOptions.None, BitmapCacheOption.Default);
            return ibd.Frames[0];
        }

        public static BitmapFrame BmpFrameFromBmp(Bitmap bmp)
        {
            MemoryStream ms = new MemoryStream();
            // PNG gives BitmapDecoder.Create a format it can detect from the stream header.
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            ms.Position = 0;
            BitmapDecoder bd = BitmapDecoder.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.Default);
            return bd.Frames[0];
        }
    }
}
