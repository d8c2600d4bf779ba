/*
 * Static validators check e-mail addresses, real names, phone numbers, passwords, web URIs and
 * playlist names against fixed regular expressions, with null and empty input handled before
 * matching. ParseCommandLine turns switch and value pairs into one flat array.
 * MakeValidPlaylistName strips forbidden characters and adds a prefix when the result would still
 * fail the playlist-name pattern.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Valdaro.Utils
{
    /// <summary>
    /// Class to validate input (e-mail adresses for instance)
    /// </summary>
    public class RegexTester
    {
        // See http://aspalliance.com/622
        const string EMailRegex = @"^([a-zA-Z0-9_\-\.\+]+)@(([a-zA-Z0-9\-]+\.)+[a-zA-Z]{2,4})$";

        // See http://stackoverflow.com/questions/559494/c-regex-to-validate-real-name
        const string RealNameRegex = @"^[\w\s]+$";

        // Pretty lenient
        const string TelephoneRegex = @"^[0-9\+\(\)\-\s]+$";

        // For web URIs
        const string URIRegex = @"^(http|https|ftp)\://[a-zA-Z0-9\-\.]+\.[a-zA-Z]{2,4}(/\S*)?$";

        // For parsing command lines
        const string CommandLineRegex = @"(?<=[-{1,2}|/])(?<name>[a-zA-Z0-9]*)\s*""(?<value>[^""]*)""(?=\s|$)";
        /// <summary>
        /// Fallback pattern: the switch character must follow a double quote, and the value runs
        /// unquoted up to the next double quote.
        /// </summary>
        const string CommandLineRegex2 = "(?<=\"[-{1,2}|/])(?<name>[a-zA-Z0-9]*)\\s*(?<value>[^\"]*)\"(?=\\s|$)";

        /// <summary>
        /// The first character must be a letter or digit, followed by up to 248 characters outside
        /// the forbidden set, so names are 1 to 249 characters long.
        /// </summary>
        const string PlaylistNameRegex = @"^[a-zA-Z0-9]{1}[^\\/:\*\?\""<>\|%]{0,248}$";
        const string PlaylistNameInvalidCharsRegex = @"[\\/:\*\?\""<>\|%]";

        public static bool IsValidURI(string uri)
        {
            // Null and anything over 150 characters are rejected before the pattern is tried.
            return (uri != null && uri.Length <= 150 && Regex.IsMatch(uri, URIRegex));
        }

        public static bool IsValidEMail(string email)
        {
            return (!string.IsNullOrEmpty(email) && Regex.IsMatch(email, EMailRegex));
        }

        public static bool IsValidRealName(string name)
        {
            return (!string.IsNullOrEmpty(name) && Regex.IsMatch(name, RealNameRegex));
        }

        public static bool IsValidTelephoneNumber(string telephoneNumber)
        {
            // Unlike the other validators, null or empty input counts as valid here.
            return (string.IsNullOrEmpty(telephoneNumber) || Regex.IsMatch(telephoneNumber, TelephoneRegex));
        }

        /// <summary>
        /// At least six characters with no single or double quote, e.g. "abcdef" passes and
        /// "abc'def" does not.
        /// </summary>
        const string PasswordRegex = @"^[^'""]{6,}$";

        public static bool IsValidPassword(string password)
        {
            return (!string.IsNullOrEmpty(password) && Regex.IsMatch(password, PasswordRegex));
        }

        public static string[] ParseCommandLine(string commandLine)
        {
            // The fallback is tried only when the first pattern matches nowhere, so the two styles
            // never mix in one result.
            Match m = Regex.Match(commandLine, CommandLineRegex);
            if (!m.Success)
            {
                m = Regex.Match(commandLine, CommandLineRegex2);
            }
            List<string> output = new List<string>();
            while (m.Success)
            {
                if (m.Groups.Count == 3)
                {
                    // Named groups are numbered 1 and 2 in order. For example, -name "Joe" yields
                    // "/name" then "Joe".
                    output.Add("/" + m.Groups[1].Value);
                    output.Add(m.Groups[2].Value);
                }

                m = m.NextMatch();
            }

            return output.ToArray();
        }

        public static bool IsValidPlaylistName(string name)
        {
            return (name != null && Regex.IsMatch(name, PlaylistNameRegex));
        }

        /// <summary>
        /// For example, "a/b" becomes "ab", "-x" becomes "I--x" because it must start with a letter
        /// or digit, and "//" becomes "Import".
        /// </summary>
        public static string MakeValidPlaylistName(string name)
        {
            string output = new Regex(PlaylistNameInvalidCharsRegex).Replace(name, "");

            if (output.Length == 0)
            {
                output = "Import";
            }
            else if (!Regex.IsMatch(output, PlaylistNameRegex))
            {
                output = "I-" + output;
            }
            return output;
        }
    }
}
