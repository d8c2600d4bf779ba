/*
 * Keeps a domain machine ID in ValdaroRegistry in encrypted form, and reports whether one is
 * present and whether the registry can be written. The DomainMachineID setter turns the value into
 * "value:value", encrypts it with DPAPI in machine scope and stores it as Base64. The getter
 * reverses these steps and returns null unless the decrypted text splits into exactly two equal
 * parts. IsDomainClient depends entirely on that getter, and IsWritable tests the registry with a
 * throwaway write.
 */
using System;
using System.Xml.Serialization;
using Valdaro.Interfaces;
using System.Text;
using System.Security.Cryptography;


namespace Valdaro.Utils
{
    public class MachineCredentialStore : IMachineCredentialStore
    {
        public bool IsDomainClient
        {
            get
            {
                // Null and empty both mean no ID. Storing null saves ":", which reads back as an
                // empty string, so IsDomainClient then reports false.
                return !string.IsNullOrEmpty(DomainMachineID);
            }
        }

        // MachineID provisioning for Domain SKUs
        public string DomainMachineID
        {
            get
            {
                string result = null;
                string encryptedDomainID = ValdaroRegistry.DomainMachineID;
                // Any decoding, decryption or format failure inside UnprotectKey gives null here
                // rather than an exception.
                if (!string.IsNullOrEmpty(encryptedDomainID) && UnprotectKey(encryptedDomainID, ref result))
                {
                    return result;
                }
                return null;
            }
            set
            {
                ValdaroRegistry.DomainMachineID = ProtectKey(value);
            }
        }

        public bool IsWritable
        {
            get
            {
                try
                {
                    // Writes a test value, reads it back and clears it; any exception during the
                    // round trip counts as not writable.
                    ValdaroRegistry.MachineKeyTest = "abcd";
                    bool b = ValdaroRegistry.MachineKeyTest == "abcd";
                    ValdaroRegistry.MachineKeyTest = null;
                    return b;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
        }

        private string ProtectKey(string key)
        {
            string payload = key + ":" + key;   // tiny bit of key diversification
            return ProtectData(payload);
        }

        private bool UnprotectKey(string content, ref string key)
        {
            try
            {
                string payload = UnprotectData(content);
                // For example, "abc:abc" splits into ["abc","abc"], the two parts match, and the
                // key is "abc".
                string[] segments = payload.Split(":".ToCharArray());
                if (segments.Length == 2 && segments[0] == segments[1])
                {
                    key = segments[0];
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static byte[] stuff = new byte[] { 0, 0, 0, 0, 0 };
        private static string ProtectData(string content)
        {
            byte[] payload = Encoding.Unicode.GetBytes(content);
            // LocalMachine scope lets any account on this computer decrypt the result, while a
            // blob copied from another computer fails in Unprotect.
            return Convert.ToBase64String(ProtectedData.Protect(payload, stuff, DataProtectionScope.LocalMachine));
        }

        private static string UnprotectData(string content)
        {
            byte[] cipherText = Convert.FromBase64String(content);
            byte[] payload = ProtectedData.Unprotect(cipherText, stuff, DataProtectionScope.LocalMachine);
            return Encoding.Unicode.GetString(payload);
        }
    }
}
