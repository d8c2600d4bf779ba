using System;
using System.Linq;
using System.IO;
using Valdaro.Interfaces;
using DalsaZo.Licensing;

namespace Valdaro.Utils
{
    /// <summary>
    /// Manages the decrypted license information for a user and device, updating
    /// it when a license changes.  This class doesn't do any licensing authentication and
    /// verification work (cryptographic signing check), see LicenseInformationBase.cs for that.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        /// <summary>
        /// Concrete subclass so this manager can create license objects; the base class does the
        /// reading and signature checks.
        /// </summary>
        public class LicenseInformationInst : LicenseInformationBase
        {
            public LicenseInformationInst() : base() { }
        }

        #region Properties

        /// <summary>
        /// Delivery mechanism for sent license packages.
        /// </summary>

        private IPackageDelivery LicenseDelivery { get; set; }

        private ICredentialStore CredentialStore { get; set; }

        /// <summary>
        /// Decrypted license information object.
        /// </summary>

        public object LicenseInformation { get; private set; }

        /// <summary>
        /// True if a problem prevents processing the license.
        /// </summary>

        public bool LicenseError { get; private set; }

        /// <summary>
        /// Locates the application data folder holding the license information file.
        /// </summary>

        private IFileLocator FileLocator { get; set; }

        /// <summary>
        /// Gets the name of the file containing encrypted license information.
        /// </summary>
        /// <returns></returns>

        private string LicenseFilename()
        {
            return Path.Combine(FileLocator.AppDataRoot, "license.xml");
        }

        #endregion

        #region Setup and teardown

        /// <summary>
        /// Setup order matters: the handler is attached before the current package is checked, so a
        /// delivery that arrives during construction is not missed. The collaborators must be
        /// assigned first, because processing uses all three.
        /// </summary>
        public LicenseManager(IPackageDelivery licenseDelivery, ICredentialStore credentialStore, IFileLocator fileLocator)
        {
            FileLocator = fileLocator;
            CredentialStore = credentialStore;
            LicenseDelivery = licenseDelivery;

            LicenseDelivery.PackageChanged += (sender, e) => {
                ProcessDelivery();
            };

            // A pending package or error from the delivery takes priority over the saved file. The
            // file is only read when the delivery has nothing to offer yet.
            if (LicenseDelivery.Package != null || LicenseDelivery.PackageErrorCode.HasValue)
            {
                ProcessDelivery();
            }
            else
            {
                // Get it from storage. No need to re-save it.
                ProcessFile();
            }
        }

        #endregion

        #region Data processing

        /// <summary>
        /// Converts the information from the delivery class into the license information.
        /// </summary>

        private void ProcessDelivery()
        {
            // The file is overwritten only after the package verifies. A bad package leaves both
            // the current license and the saved file in place.
            if (LicenseDelivery == null) return;

            if (LicenseDelivery.Package != null && LicenseDelivery.Package.Length > 0)
            {
                if (ProcessLicense(new MemoryStream(LicenseDelivery.Package)))
                {
                    SaveFile(LicenseDelivery.Package);
                }
            }
            else if (LicenseDelivery.PackageErrorCode != null)
            {
                // Error in trying to retrieve license info
                RemoveLicense(true);
            }
        }

        /// <summary>
        /// Attempts to access the license information from the saved file.
        /// </summary>

        private void ProcessFile()
        {
            try
            {
                // A missing file raises FileNotFoundException, which is an IOException, so it
                // leaves the license null without raising the change event.
                using (FileStream stream = new FileStream(this.LicenseFilename(), FileMode.Open, FileAccess.Read))
                {
                    // true suppresses the one-time register prompts, because a license loaded from
                    // disk has already been seen.
                    ProcessLicense(stream, true);
                }
            }
            catch (IOException)
            {
                // Do nothing.
            }
        }

        /// <summary>
        /// Saves the encrypted license information to disk.
        /// </summary>
        /// <param name="package">Byte array containing the encrypted license information.</param>

        private void SaveFile(byte[] package)
        {
            try
            {
                using (FileStream stream = new FileStream(this.LicenseFilename(), FileMode.Create, FileAccess.Write))
                {
                    stream.Write(package, 0, package.Length);
                    stream.Close();
                }
            }
            catch (IOException)
            {
                // Do nothing.
            }
        }

        /// <summary>
        /// Removes the saved license file.
        /// </summary>

        private void DeleteFile()
        {
            try
            {
                System.IO.File.Delete(LicenseFilename());
            }
            catch (IOException)
            {
                // Do nothing.
            }
        }

        #endregion
        #region License processing

        /// <summary>
        /// Converts a stream containing an encrypted license to a license information object, and verifies
        /// that the license was generated with the private key that is embedded in the application.
        /// </summary>
        /// <param name="stream">Stream containing the encrypted license information.</param>
        /// <returns>True if the license information is valid, e.g. it is signed with the private key.</returns>

        private bool ProcessLicense(Stream stream)
        {
            return ProcessLicense(stream, false);
        }

        /// <summary>
        /// Converts a stream containing an encrypted license to a license information object, and verifies
        /// that the license was generated with the private key that is embedded in the application.
        /// </summary>
        /// <param name="stream">Stream containing the encrypted license information.</param>
        /// <param name="ignorePrompts">Whether to ignore interruption prompts that are designed to be seen
        /// once (for pre-5.0 licenses.)</param>
        /// <returns>True if the license information is valid, e.g. it is signed with the private key.</returns>

        private bool ProcessLicense(Stream stream, bool ignorePrompts)
        {
            // With no machine ID the stream is not read and the current license stays as it is. A
            // delivery that arrives at this point is not saved, since this returns false.
            if (!string.IsNullOrEmpty(CredentialStore.UniqueMachineID))
            {
                LicenseInformationInst licenseInformationInst = new LicenseInformationInst();

                // The license is verified against this machine's ID, so a license file copied from
                // another machine fails here.
                if (licenseInformationInst.ReadVerifySign(stream, CredentialStore.UniqueMachineID))
                {
                    if (ignorePrompts)
                    {
                        // Suppress 2.9 interruption prompts
                        licenseInformationInst.IsRegisterPromptNeeded = false;
                        licenseInformationInst.IsRegisterRequired = false;
                    }
                    // The event is raised only after both properties are updated, so listeners see
                    // a consistent state.
                    LicenseInformation = licenseInformationInst;
                    LicenseError = false;
                    OnLicenseInformationChanged();

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Not ready to process license.
                return false;
            }
        }

        /// <summary>
        /// Sets the license information to null and deletes the saved license file.
        /// </summary>
        /// <param name="isError">True if sent because an error in the licensing provider.</param>

        private void RemoveLicense(bool isError)
        {
            // Listeners are notified before the file is deleted. A failed delete does not stop
            // them from seeing the license as removed.
            LicenseInformation = null;
            LicenseError = isError;
            OnLicenseInformationChanged();

            DeleteFile();
        }
        #endregion
        #region Events
        /// <summary>
        /// Event that notifies listeners to the license information when its value
        /// has changed.
        /// </summary>
        public event EventHandler LicenseInformationChanged;

        private void OnLicenseInformationChanged()
        {
            if (this.LicenseInformationChanged != null)
            {
                this.LicenseInformationChanged(this, new EventArgs());
            }
        }
        #endregion
    }
}
