/*
 * Turns a Branding.ImageInfo's raw bytes into a WPF ImageSource for binding. It picks a decoder
 * from the declared ImageType, decodes the bytes from a memory stream and returns the first frame.
 * The conversion is one-way: ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

namespace DalsaZo.Licensing.UI
{
    [ValueConversion(typeof(Branding.ImageInfo), typeof(ImageSource))]
    public class ImageInfoToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Branding.ImageInfo imageinfo = (Branding.ImageInfo)value;

            // Null bytes, an ImageType with no matching case, or a decode with no frames all fall
            // through to null, so the bound target gets no image.
            if (imageinfo.Bytes != null)
            {
                Stream stream = new MemoryStream(imageinfo.Bytes);
                BitmapDecoder decoder = null;

                switch (imageinfo.ImageType)
                {
                    case Branding.ImageType.Gif:
                        // OnLoad decodes the whole image when the decoder is created, so the
                        // returned frame does not need the memory stream afterwards.
                        // PreservePixelFormat keeps the pixel format stored in the bytes.
                        decoder = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        break;
                    case Branding.ImageType.Jpeg:
                        decoder = new JpegBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        break;
                    case Branding.ImageType.Png:
                        decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        break;
                    case Branding.ImageType.Tiff:
                        decoder = new TiffBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                        break;
                }

                if (decoder != null && decoder.Frames.Count > 0)
                {
                    // Only the first frame is used, so an animated GIF or a multi-page TIFF shows
                    // its first image only.
                    return decoder.Frames[0];
                }
            }

            return (null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
