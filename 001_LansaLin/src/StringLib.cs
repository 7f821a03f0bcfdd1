/*
 * Provides string helpers that tolerate null. Comparison treats null and empty as equal, and the
 * prefix and suffix checks are built on left and right substrings whose length is clamped. The
 * rest cover suffix replacement, UTF-8 and Base64 conversion, splitting on spaces with quoted
 * tokens, padding by byte count, and a blank-line test. Most helpers catch exceptions, log them
 * through D.Dump and return false or an empty string.
 */
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Drawing.Drawing2D;
using System.Configuration.Assemblies;
using System.Net.Sockets;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LansaLin
{
    internal static class StringLib
    {
        /// <summary>
        /// Treats null and "" as equal and compares ordinally. For example, (null, "") gives true,
        /// and ("A", "a", false) gives true.
        /// </summary>
        public static bool StrEquals(this string lhs, string rhs, bool CaseSensitive = true)
        {
            try
            {
                bool isLhsNull = String.IsNullOrEmpty(lhs);
                bool isRhsNull = String.IsNullOrEmpty(rhs);
                if (isLhsNull && isRhsNull)
                    return true;
                if (isLhsNull || isRhsNull)
                    return false;

                return String.Equals(lhs, rhs, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                D.Dump(D.LEVEL.ERROR, ex);
                return false;
            }
        }

        public static bool StrEqualsNoCase(string lhs, string rhs)
        {
            return StrEquals(lhs, rhs, false);
        }

        public static bool StrEqualsLeft(string FullStr, string LeftStr, bool CaseSensitive = true)
        {
            try
            {
                bool IsFullNull = String.IsNullOrEmpty(FullStr);
                bool IsLeftNull = String.IsNullOrEmpty(LeftStr);
                if (IsFullNull && IsLeftNull)
                    return true;
                if (IsFullNull || IsLeftNull)
                    return false;

                // If FullStr is shorter than LeftStr, the clamped substring is the whole of
                // FullStr and cannot match. For example, ("a", "abc") compares "a" with "abc" and
                // gives false.
                var tmp = GetLeftString(FullStr, LeftStr.Length);
                bool ret = String.Equals(tmp, LeftStr, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
                return ret;
            }
            catch (Exception ex)
            {
                D.Dump(D.LEVEL.ERROR, ex);
                return false;
            }
        }


        public static bool StrEqualsRight(this string FullStr, string RightStr, bool CaseSensitive = true)
        {
            try
            {
                bool IsFullNull = String.IsNullOrEmpty(FullStr);
                bool IsRightNull = String.IsNullOrEmpty(RightStr);
                if (IsFullNull && IsRightNull)
                    return true;
                if (IsFullNull || IsRightNull)
                    return false;

                // Takes the last RightStr.Length characters. For example, ("abcdef", "def")
                // compares "def" with "def" and gives true.
                var tmp = GetRightString(FullStr, RightStr.Length);
                bool ret = String.Equals(tmp, RightStr, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
                return ret;
            }
            catch (Exception ex)
            {
                D.Dump(D.LEVEL.ERROR, ex);
                return false;
            }
        }


        /// <summary>
        /// str의 길이가 len보다 작다면, str을 반환한다
        /// </summary>
        public static string GetLeftString(string str, int len)
        {
            try
            {
                if (String.IsNullOrEmpty(str)) return String.Empty;

                // A len larger than the string is clamped, so ("abcdef", 10) gives "abcdef". A
                // negative len makes Substring throw, and the method returns empty.
                len = Math.Min(str.Length, len);
                string ret = str.Substring(0, len);
                return ret;
            }
            catch (Exception ex)
            {
                D.Dump(D.LEVEL.ERROR, ex);
                return String.Empty;
            }
        }

        public static string GetRightString(string str, int len)
        {
            try
            {
                if (String.IsNullOrEmpty(str))
                    return String.Empty;

                len = Math.Min(str.Length, len);
                // ("abcdef", 3) becomes Substring(3), which is "def". A negative len throws and
                // returns empty.
                string ret = str.Substring(str.Length - len);
                return ret;
            }
            catch (Exception ex)
            {
                D.Dump(D.LEVEL.ERROR, ex);
                return String.Empty;
            }
        }


        


        /// <summary>
        /// Returns an empty string, not the original, when the suffix does not match. For example,
        /// ("file.txt", ".txt", ".bak") gives "file.bak".
        /// </summary>
        public static string ReplaceRightString(string OldValue, string Replacee, string ToReplace, bool CaseSensitive = true)
        {
            try

            {
                if (!StrEqualsRight(OldValue, Replacee, CaseSensitive))
                    return String.Empty;

                int repLen = Replacee.Length;
                string ret = OldValue.Substring(0, OldValue.Length - Replacee.Length) + ToReplace;
                return ret;
            }
            catch { return String.Empty; }
        }


        public static string BytesToStr(byte[] BytesStr) { return BytesToStr(BytesStr, 0, BytesStr.Length); }
        /// <summary>
        /// Decodes from offset to the end of the array as UTF-8.
        /// </summary>
        public static string BytesToStr(byte[] BytesStr, int offset) { return BytesToStr(BytesStr, offset, BytesStr.Length - offset); }
        public static string BytesToStr(byte[] BytesStr, int offset, int len)
        {
            return Encoding.UTF8.GetString(BytesStr, offset, len);
        }

        public static byte[] StrToBytes(this string str)
        {
            var encoding = new System.Text.UTF8Encoding();
            var ret = encoding.GetBytes(str);
            return ret;
        }

        public static string Base64Encode(string src)
        {
            // Null or empty input gives null rather than an empty string, and Base64Decode does
            // the same.
            if (String.IsNullOrEmpty(src)) return null;
            var bytes = StringLib.StrToBytes(src);
            return Convert.ToBase64String(bytes);
        }

        public static string Base64Decode(string src)
        {
            if (String.IsNullOrEmpty(src)) return null;
            // Invalid Base64 makes FromBase64String throw a FormatException, which is not caught
            // here.
            var ret = Convert.FromBase64String(src);
            return StringLib.BytesToStr(ret);
        }

        public static string ToSafeString<T>(T obj)
        {
            // Returns the marker text "@NULL" when Utils.IsNull reports null, and otherwise the
            // object's ToString().
            if (Utils.IsNull(obj)) return "@NULL";
            return obj.ToString();
        }

        public static string[] SplitSpacesTrimDoubleQuotes(string str)
        {
            // A token is either a double-quoted run ending at the next quote or a run of non-space
            // characters; only spaces separate tokens, not tabs. For example, a "b c" d yields a,
            // "b c" and d.
            var tokens = (from Match m in Regex.Matches(str, @"[\""].+?[\""]|[^ ]+")
                          select m.Value).ToList();

            var ret = tokens.ToArray();
            for (int i = 0; i < ret.Length; i++)
            {
                string tmp = ret[i];
                // Tokens shorter than two characters are kept as they are, so a lone quote is not
                // stripped.
                if (String.IsNullOrEmpty(tmp) || tmp.Length < 2)
                    continue;

                if (StrEqualsLeft(tmp, "\"", true) && StrEqualsRight(tmp, "\"", true))
                    tmp = tmp.Substring(1, tmp.Length - 2);
                ret[i] = tmp;
            }
            return ret;
        }


        /// <summary>
        /// Pads with spaces up to len measured in Encoding.Default bytes, so a character that takes
        /// several bytes counts several times. For example, "ab" with len 5 gets 3 spaces and
        /// becomes "ab   " when left aligned. A longer string is not truncated.
        /// </summary>
        public static string HangulSizeFormat(string str, int len, bool LeftAlign)
        {
            int strByteLen = Encoding.Default.GetByteCount(str);

            int appendLen = (len < strByteLen) ? 0 : len - strByteLen;
            StringBuilder sb = new StringBuilder();
            if (LeftAlign)
                sb.Append(str);
            sb.Append(' ', appendLen);
            if (!LeftAlign)
                sb.Append(str);

            string dest = sb.ToString();
            return dest;
        }

        /// <summary>
        /// As traced through the code, the results are: b1 true, b2 false, b3 true, b4 false, g1
        /// "abc", g2 "abcdef", g3 "def" and g4 "abcdef". None of them are used.
        /// </summary>
        public static void TEST()
        {
            bool b1 = StrEqualsLeft("abcdef", "abc", true);
            bool b2 = StrEqualsLeft("a", "abc", true);
            bool b3 = StrEqualsRight("abcdef", "def", true);
            bool b4 = StrEqualsRight("a", "def", true);

            string g1 = GetLeftString("abcdef", 3);
            string g2 = GetLeftString("abcdef", 10);
            string g3 = GetRightString("abcdef", 3);
            string g4 = GetRightString("abcdef", 10);
        }

        public static bool IsNullOrWhiteSpace(string str)
        {
            //[^ \t]  <<- 이제 적응좀 되는지... 빈문자열("")과 null을 체크하고
            //          '(space)'와 '\t'가 반복되는지 체크한다.
            if (String.IsNullOrEmpty(str))
                return true;
            // Any character other than a space or a tab counts as content, so "\n" returns false.
            String pat = @"[^ \t]+";
            Regex rx = new Regex(pat);
            bool ret = rx.IsMatch(str as string);
            if (ret == true)
                return false;
            return true;

        }
            
    }
}
