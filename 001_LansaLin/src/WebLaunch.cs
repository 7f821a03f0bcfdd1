/*
 * Validates a launch link of the lansalinv1 scheme and returns its query parameters as a
 * case-insensitive collection, or null for anything malformed. A vod link must carry only a
 * non-empty vod parameter. A join link must carry all seven required parameters, no vod or room
 * key, and a sitecode other than @@@direct.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace LansaLin
{
    internal static class WebLaunch
    {
        internal const string Scheme = "lansalinv1";
        internal static readonly string[] RequiredJoinParameters =
        {
            "sitecode", "id", "nickname", "level", "lectureid", "logip", "logport"
        };

        internal static NameValueCollection Parse(string input)
        {
            // A percent sign not followed by two hex digits rejects the whole input before any
            // decoding.
            if (string.IsNullOrEmpty(input) || input.Length > 16384 ||
                Regex.IsMatch(input, "%(?![0-9A-Fa-f]{2})"))
            {
                return null;
            }
            Uri uri;
            // User info, an explicit port, a path beyond a single slash and a fragment are all
            // refused, so only the query carries data.
            if (!Uri.TryCreate(input, UriKind.Absolute, out uri) ||
                uri.Scheme != Scheme || (uri.Host != "join" && uri.Host != "vod") ||
                uri.UserInfo.Length != 0 || !uri.IsDefaultPort ||
                (uri.AbsolutePath != "" && uri.AbsolutePath != "/") || uri.Fragment.Length != 0)
            {
                return null;
            }
            NameValueCollection result = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            foreach (string item in uri.Query.TrimStart('?').Split('&'))
            {
                // Every item needs a name before '=', so an empty query, a trailing '&' or a bare
                // flag yields null. A '+' is read as a space, and "a=1=2" gives a value of "1=2".
                int separator = item.IndexOf('=');
                if (separator <= 0)
                {
                    return null;
                }
                string key = Uri.UnescapeDataString(item.Substring(0, separator).Replace("+", " "));
                string value = Uri.UnescapeDataString(item.Substring(separator + 1).Replace("+", " "));
                // Repeated names, compared ignoring case, and NUL characters also reject the link.
                if (key.Length == 0 || result[key] != null || key.IndexOf('\0') >= 0 || value.IndexOf('\0') >= 0)
                {
                    return null;
                }
                result.Add(key, value);
            }
            if (uri.Host == "vod")
            {
                return result.Count == 1 && !string.IsNullOrEmpty(result["vod"]) ? result : null;
            }
            foreach (string name in RequiredJoinParameters)
            {
                if (string.IsNullOrEmpty(result[name]))
                {
                    return null;
                }
            }
            return result["vod"] == null && result["room"] == null &&
                !string.Equals(result["sitecode"], "@@@direct", StringComparison.OrdinalIgnoreCase)
                ? result : null;
        }
    }
}
