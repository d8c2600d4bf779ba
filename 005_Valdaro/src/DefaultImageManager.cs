/*
 * Manages the image shown for a blank display. That image is a user-chosen picture kept as
 * preview.jpg under the application data root, or a built-in Button_Blank image when the file is
 * absent. Setting or clearing the picture writes or deletes that file and raises PropertyChanged
 * for Blank so bound views reload it. HasBlank reports whether the custom file exists.
 */
using System;
using Valdaro.ApplicationFramework;
using System.ComponentModel;

namespace Valdaro
{
    public class DefaultImageManager : INotifyPropertyChanged
    {
        public DefaultImageManager()
        {
            _blankLocation = System.IO.Path.Combine(ObjectFactory.FileLocator().AppDataRoot,"preview.jpg");
        }

        //----------------------------------------------------------------------
        // standard data location routines

        private string _blankLocation;

        //----------------------------------------------------------------------
        // Blank

        public object Blank
        {
            get
            {
                if (System.IO.File.Exists(_blankLocation))
                {
                    // Reads the whole file into memory and decodes with OnLoad, so no handle on
                    // preview.jpg stays open and the file can later be replaced or deleted; only
                    // the first frame is returned.
                    System.Windows.Media.Imaging.BitmapDecoder img = System.Windows.Media.Imaging.BitmapDecoder.Create(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(_blankLocation)), System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                    return img.Frames[0];
                }
                else
                    return ObjectFactory.AppResources.GetImage("Button_Blank");
            }
        }

        public Boolean HasBlank
        {
            get { return System.IO.File.Exists(_blankLocation); }
        }

        public void SetBlankDefault()
        {
            if (System.IO.File.Exists(_blankLocation))
            {
                // A failed delete is ignored and raises no change notification, leaving the custom
                // image in place.
                try
                {
                    System.IO.File.Delete(_blankLocation);
                    OnPropertyChanged("Blank");
                }
                catch (Exception)
                {
                }
            }
        }

        public void SetBlankImage(string path)
        {
            try
            {
                // Decodes any format the WPF decoders accept, keeps only the first frame and
                // re-encodes it as JPEG; FileMode.Create overwrites an existing preview.jpg.
                System.Windows.Media.Imaging.BitmapDecoder img = System.Windows.Media.Imaging.BitmapDecoder.Create(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(path)), System.Windows.Media.Imaging.BitmapCreateOptions.None, System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
                System.Windows.Media.Imaging.JpegBitmapEncoder jpgNewImage = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                jpgNewImage.Frames.Add(img.Frames[0]);
                using (System.IO.FileStream stream = new System.IO.FileStream(_blankLocation, System.IO.FileMode.Create))
                    jpgNewImage.Save(stream);
                OnPropertyChanged("Blank");
            }
            catch (Exception ex)
            {
                // Any read, decode or write failure surfaces as ImageManagerException, with the
                // cause kept as its inner exception.
                throw new ImageManagerException("Unable to set new default image", ex);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
