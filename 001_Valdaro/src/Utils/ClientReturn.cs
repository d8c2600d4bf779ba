using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Valdaro.Utils
{
    /// <summary>
    /// Holds one reply as a typed command code plus numbered slots, and converts it to and from a
    /// single text line. The line looks like !CODE&amp;i0=status&amp;iN=number&amp;sN='text'. Slot
    /// i0 carries ReturnStatus. Slots s8 and s9 carry RedirectURL and Message, so only s0 to s7 use
    /// the string array.
    /// </summary>
    public class ClientReturn
    {
        /// <summary>
        /// Maps each reply type to its three-letter wire code. ToString reads it forward and
        /// GetReturnType searches it in reverse, so each code must stay unique.
        /// </summary>
        private static Dictionary<ClientReturnType, string> returnStrings;

        #region Constants

        // index 0 holds the return status
        const uint minIntValueIndex = 1;
        /// <summary>
        /// Index 0 is skipped because ToString writes i0 from ReturnStatus, and parsing i0 sets
        /// ReturnStatus instead of the array.
        /// </summary>
        const uint maxIntValueIndex = 9;

        const uint minStringValueIndex = 0;
        /// <summary>
        /// Stops at 7 because s8 and s9 on the wire belong to RedirectURL and Message, not to
        /// _stringValues.
        /// </summary>
        const uint maxStringValueIndex = 7;

        #endregion

        /// <summary>
        /// Any ClientReturnType missing here makes ToString throw KeyNotFoundException and makes
        /// that code unparseable.
        /// </summary>
        static ClientReturn()
        {
            returnStrings = new Dictionary<ClientReturnType, string>();

            returnStrings.Add(ClientReturnType.StartSession, "STS");
            returnStrings.Add(ClientReturnType.Ping, "MTS");
            returnStrings.Add(ClientReturnType.EndSession, "END");
            returnStrings.Add(ClientReturnType.CheckVersion, "VER");
            returnStrings.Add(ClientReturnType.Register, "REG");
            returnStrings.Add(ClientReturnType.Info, "IFO");
            returnStrings.Add(ClientReturnType.Deregister, "DRG");
            returnStrings.Add(ClientReturnType.RegisterMachine, "RGM");
            returnStrings.Add(ClientReturnType.GetPrivateURL, "PVT");
        }

        /// <summary>
        /// Both arrays have 10 slots so any single-digit parameter number (0 to 9) from
        /// ParseParameters indexes them without overflow, even though the accessors allow fewer.
        /// </summary>
        private Nullable<long>[] _intValues = new Nullable<long>[10];
        private string[] _stringValues = new string[10];
        private ClientReturnType _returnType;
        /// <summary>
        /// Nullable so an unset status can be told apart from a status of 0; the getter throws
        /// while it is unset.
        /// </summary>
        private uint? _returnStatus;

        public ClientReturn(ClientReturnType returnType)
        {
            _returnType = returnType;
            _returnStatus = null;
        }

        public ClientReturn(ClientReturnType returnType, uint returnStatus)
        {
            _returnType = returnType;
            _returnStatus = returnStatus;
        }

        /// <summary>
        /// Fills the fields from a wire string and throws FormatException if it is malformed.
        /// </summary>
        public ClientReturn(string formattedString)
        {
            Parse(formattedString);
        }

        public ClientReturnType ReturnType
        {
            get
            {
                return _returnType;
            }
        }

        public uint ReturnStatus
        {
            get
            {
                if (_returnStatus.HasValue)
                {
                    return _returnStatus.Value;
                }
                else
                {
                    // ToString reads this property, so serializing without a status throws here.
                    throw new Exception("No return status set");
                }
            }
            set
            {
                _returnStatus = value;
            }
        }

        public string Message { get; set; }

        private string _RedirectURL;
        public string RedirectURL
        {
            get
            {
                return _RedirectURL;
            }
            set
            {
                // Only absolute, well-formed URIs are stored. UriFormatException derives from
                // FormatException, so a bad s8 value during parsing is rewrapped by Parse with the
                // full input.
                if (Uri.IsWellFormedUriString(value, UriKind.Absolute))
                {
                    _RedirectURL = value;
                }
                else
                {
                    throw new UriFormatException();
                }
            }
        }

        /// <summary>
        /// Valid indexes are 1 to 9; index 0 throws even though the array has that slot.
        /// </summary>
        public Nullable<long> GetIntValue(uint index)
        {
            if (index >= minIntValueIndex && index <= maxIntValueIndex)
            {
                return _intValues[index];
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        public void SetIntValue(uint index, Nullable<long> value)
        {
            if (index >= minIntValueIndex && index <= maxIntValueIndex)
            {
                _intValues[index] = value;
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        public string GetStringValue(uint index)
        {
            if (index >= minStringValueIndex && index <= maxStringValueIndex)
            {
                return _stringValues[index];
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        public void SetStringValue(uint index, string value)
        {
            if (index >= minStringValueIndex && index <= maxStringValueIndex)
            {
                _stringValues[index] = value;
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Writes the code, then i0, then set int slots in ascending order, then non-empty string
        /// slots, then s8 and s9. Empty strings are left out, so after a round trip they come back
        /// as null.
        /// </summary>
        public override string ToString()
        {
            StringBuilder newString = new StringBuilder();

            newString.Append("!")
                .Append(returnStrings[ReturnType])
                .Append("&i0=")
                .Append(ReturnStatus);

            // append int values
            for (uint index = minIntValueIndex; index <= maxIntValueIndex; index++)
            {
                if (_intValues[index].HasValue)
                {
                    newString.Append("&i")
                        .Append(index)
                        .Append("=")
                        .Append(_intValues[index].Value);
                }
            }

            // append string values
            for (uint index = minStringValueIndex;
                    index <= maxStringValueIndex;
                    index++)
            {
                // Null and empty are both skipped, so an empty string cannot be sent in s0 to s7.
                if (!string.IsNullOrEmpty(_stringValues[index]))
                {
                    newString.Append("&s")
                        .Append(index)
                        .Append("=")
                        .Append(Quote(_stringValues[index]));
                }
            }

            // append redirect URL
            if (!string.IsNullOrEmpty(RedirectURL))
            {
                // Only written when a URL has been set, which the setter limits to well-formed
                // absolute URIs.
                newString.Append("&s8=")
                    .Append(Quote(RedirectURL));
            }

            // append message
            if (!string.IsNullOrEmpty(Message))
            {
                newString.Append("&s9=")
                    .Append(Quote(Message));
            }

            return newString.ToString();
        }

        /// <summary>
        /// Wraps the text in single quotes and doubles any embedded quote, so it's becomes 'it''s'.
        /// ParseStringParameter undoes this.
        /// </summary>
        private string Quote(string theString)
        {
            return "'"
                + theString.Replace("'",
                "''")
                + "'";
        }

        /// <summary>
        /// The type code runs from after the leading ! to the first &amp; or to the end. Example:
        /// !REG&amp;i0=1 gives REG.
        /// </summary>
        private void Parse(string formattedString)
        {
            if (!formattedString.StartsWith("!"))
            {
                throw new FormatException(formattedString);
            }

            int endOfType = formattedString.IndexOf('&');
            string commandType;

            // Index 0 cannot be an ampersand because the string starts with !, so > 0 just means
            // an & was found.
            if (endOfType > 0)
            {
                commandType = formattedString.Substring(1, endOfType - 1);
            }
            else
            {
                commandType = formattedString.Substring(1);
            }

            _returnType = GetReturnType(commandType);

            if (endOfType > 0)
            {
                try
                {
                    ParseParameters(formattedString.Substring(endOfType));
                }
                catch (FormatException)
                {
                    // Rethrows with the whole input as the message, so callers see the full line
                    // rather than a parameter fragment.
                    throw new FormatException(formattedString);
                }
            }
        }

        /// <summary>
        /// Reads one &amp;&lt;kind&gt;&lt;digit&gt;= header and hands the rest to a kind-specific
        /// parser. That parser calls back here for the next parameter, so the loop through the
        /// parameters is mutual recursion. Length &gt; 4 demands at least one value character.
        /// </summary>
        private void ParseParameters(string paramString)
        {
            // smallest valid parameter string is &in=v where n is the digit
            if (!(paramString.StartsWith("&")
                && paramString.Length > 4 && char.IsDigit(paramString[2])
                && paramString[3] == '='))
            {
                throw new FormatException();
            }

            // Only one digit is read, which caps parameter numbers at 9; something like &i10=
            // fails the '=' check at position 3.
            int paramNumber = int.Parse(paramString.Substring(2, 1));

            switch (paramString[1])
            {
                case 'i':
                    ParseIntegerParameter(paramString.Substring(4), paramNumber);
                    break;
                case 's':
                    ParseStringParameter(paramString.Substring(4), paramNumber);
                    break;
                default:
                    throw new FormatException();
            }
        }

        private void ParseIntegerParameter(string paramString, int paramNumber)
        {
            // Example: for &i3=42&s0='x' this receives 42&s0='x', takes 42 as the value, stores it
            // in slot 3 and recurses on &s0='x'.
            int nextParam = paramString.IndexOf('&');
            string currentValue;

            // An empty value (&i1=&...) puts the & at position 0, so the whole remainder is parsed
            // as a number and fails.
            if (nextParam > 0)
            {
                currentValue = paramString.Substring(0, nextParam);
            }
            else
            {
                currentValue = paramString;
            }

            long paramValue = 0;

            if (!long.TryParse(currentValue, out paramValue))
            {
                throw new FormatException();
            }

            if (paramNumber == 0)
            {
                // i0 goes through the property and is narrowed to uint.
                ReturnStatus = (uint)paramValue;
            }
            else
            {
                _intValues[paramNumber] = paramValue;
            }

            if (nextParam > 0)
            {
                ParseParameters(paramString.Substring(nextParam));
            }
        }

        /// <summary>
        /// Reads a quoted value in which '' stands for one quote. Parsing stops at the first single
        /// quote, and anything after it must start another parameter. Example: 'it''s'&amp;i1=5
        /// yields it's and recurses on &amp;i1=5.
        /// </summary>
        private void ParseStringParameter(string paramString, int paramNumber)
        {
            StringBuilder newString = new StringBuilder();

            if (paramString.Length < 2
                || paramString[0] != '\'')
            {
                throw new FormatException();
            }

            // 1 is start offset (skip over string start quote character)
            int pos = 1;

            // Each branch either consumes characters and requires more to follow, or hits the
            // closing quote and breaks. Running off the end without a closing quote always throws.
            while (pos < paramString.Length)
            {
                if (paramString[pos] != '\'')
                {
                    newString.Append(paramString[pos++]);

                    // note: if we reach the end without finding the final
                    // quote, that's an exception.
                    if (pos == paramString.Length)
                    {
                        throw new FormatException();
                    }
                }
                else
                {
                    // quoted quote character
                    if (pos < paramString.Length - 1
                        && paramString[pos + 1] == '\'')
                    {
                        newString.Append('\'');
                        pos += 2;

                        // The closing quote must still follow it.
                        if (pos == paramString.Length)
                        {
                            throw new FormatException();
                        }
                    }
                    // final quote (single character)
                    else
                    {
                        // Steps past the closing quote so pos points at the next & or at the end.
                        // Example: '' yields an empty string with pos at 2.
                        pos++;
                        break;
                    }
                }
            }
            // Slots 8 and 9 are routed to the properties, so a bad URL in s8 throws via the
            // RedirectURL setter.
            if (paramNumber == 8)
            {
                RedirectURL = newString.ToString();
            }
            else if (paramNumber == 9)
            {
                Message = newString.ToString();
            }
            else
            {
                _stringValues[paramNumber] = newString.ToString();
            }

            // parse any remaining parameters
            if (pos < paramString.Length)
            {
                // Any trailing text that does not begin a valid &xN= header throws FormatException
                // in ParseParameters.
                ParseParameters(paramString.Substring(pos));
            }
        }

        /// <summary>
        /// Searches the code map in reverse. Unknown codes, including an empty one from a bare !,
        /// throw FormatException.
        /// </summary>
        private static ClientReturnType GetReturnType(string returnString)
        {
            foreach (ClientReturnType retType in returnStrings.Keys)
            {
                if (returnStrings[retType].Equals(returnString))
                {
                    return retType;
                }
            }

            throw new FormatException();
        }
    }
}
