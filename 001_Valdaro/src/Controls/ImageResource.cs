/*
 * An Image whose picture is set from a System.Drawing Bitmap. Each time ResourceSource changes,
 * the bitmap is encoded to PNG in memory and decoded back into a WPF BitmapSource, which becomes
 * the image's Source.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Valdaro.Controls
{
    public class ImageResource : System.Windows.Controls.Image
    {
        public static readonly DependencyProperty ResourceSourceProperty =
            DependencyProperty.Register("ResourceSource", typeof(Bitmap), typeof(ImageResource),
            new PropertyMetadata(null, OnResourceSourceChanged));

        public Bitmap ResourceSource
        {
            get { return (Bitmap)GetValue(ResourceSourceProperty); }
            set { SetValue(ResourceSourceProperty, value); }
        }

        /// <summary>
        /// Runs on every change to ResourceSource; d is the ImageResource whose property changed.
        /// </summary>
        private static void OnResourceSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Bitmap newBitmap = (Bitmap)e.NewValue;
            // A cleared bitmap clears the image.
            if (newBitmap == null)
            {
                (d as ImageResource).Source = null;
                return;
            }
            // The GDI+ bitmap cannot be used as a WPF source directly, so it goes through a PNG
            // round trip in memory.
            MemoryStream stream = new MemoryStream();
            newBitmap.Save(stream, ImageFormat.Png);
            // PreservePixelFormat keeps the bitmap's pixel format, including alpha, instead of
            // converting it; a PNG holds one frame, so Frames[0] is the whole image.
            PngBitmapDecoder bitmapDecoder = new PngBitmapDecoder(
                stream,
                BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);

            (d as ImageResource).Source = bitmapDecoder.Frames[0];
        }
    }//end-class
}//end-namespace
