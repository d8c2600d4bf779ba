using System.Net;

namespace Valdaro.Utils
{
    /// <summary>
    /// URL encoding for store requests, handed on to the framework's WebUtility.
    /// </summary>
    public static class HttpUtility
    {
        public static string UrlEncode(string value)
        {
            return WebUtility.UrlEncode(value);
        }

        public static string UrlDecode(string value)
        {
            return WebUtility.UrlDecode(value);
        }
    }
}
