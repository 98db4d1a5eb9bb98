/*
 * Turns encoded image bytes into an ImageBrush, and makes a grayscale copy of such a brush.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Solredex.CC.DigitalHelper
{
    public static class ImageConvert
    {
        /// <summary> 编码图像字节转为画刷
        /// 
        /// </summary>
        public static ImageBrush ByteToImageBrush(byte[] bytes)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // OnLoad decodes the whole image at EndInit, so the bitmap no longer depends on the
            // MemoryStream after that.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();
            return new ImageBrush(image);
        }

        /// <summary> 同一图像的灰度画刷
        /// 
        /// </summary>
        public static ImageBrush SetImageGray32Float(ImageBrush brush)
        {
            // The cast throws unless the brush's ImageSource is a BitmapSource; only Stretch is
            // carried over to the new brush.
            FormatConvertedBitmap gray = new FormatConvertedBitmap((BitmapSource)brush.ImageSource, PixelFormats.Gray32Float, null, 0);
            return new ImageBrush(gray) { Stretch = brush.Stretch };
        }
    }
}
