using System;
using System.Collections.Generic;
using System.Linq;

namespace Ocean.Commons
{
    public static class StringUtility
    {
        /// <summary>Appends the parameters, URL-encoded, to the query of the URL.</summary>
        public static string AddUrlParams(string url, Dictionary<string, string> urlParams)
        {
            var query = string.Join("&", urlParams.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            return url + (url.Contains('?') ? "&" : "?") + query;
        }

        /// <summary>Splits the text into pieces of size characters (the last may be shorter).</summary>
        public static string[] SizeSplit(string value, int size)
        {
            return value.Chunk(size).Select(c => new string(c)).ToArray();
        }
    }
}
