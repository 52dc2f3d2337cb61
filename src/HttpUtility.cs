/*
 * Percent-encodes text for URLs through WebUtility, turning spaces into plus signs.
 */
using System.Net;

namespace WindowsPhoneApp1
{
    public static class HttpUtility
    {
        public static string UrlEncode(string text)
        {
            return WebUtility.UrlEncode(text);
        }
    }
}
