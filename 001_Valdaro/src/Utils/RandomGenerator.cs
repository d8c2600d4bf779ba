/*
 * Produces random strings of a requested length from a fixed 56-character alphabet, using one byte
 * of cryptographic randomness for each character.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;


namespace Valdaro.Utils
{
    public class RandomGenerator
    {
        static string StringChars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghjklmnpqrstuvwxyz23456789";

        private RandomGenerator()
        {
        }

        /// <summary>
        /// A length of zero or less returns an empty string.
        /// </summary>
        public static string String(int length)
        {
            using (var chars = new RNGCryptoServiceProvider())
            {
                var sb = new StringBuilder();
                for ( int i = 0; i < length; i ++ )
                {
                    byte[] data = new byte[1];
                    chars.GetBytes(data);
                    // Scales a byte from 0 to 255 to an index from 0 to 55; multiplying before
                    // dividing keeps the index below the length, so 255 gives 56*255/256 = 55.
                    int index = StringChars.Length * Convert.ToInt32(data[0]) / 256;
                    sb.Append(StringChars[index]);
                }
                return sb.ToString();
            }
        }
    }
}
