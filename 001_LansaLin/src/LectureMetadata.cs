/*
 * Builds and checks lecture titles. ResolveTitle uses the given title when it has text, and
 * otherwise makes a default title from the teacher's name. EncodeTitle turns a title into Base64
 * of its UTF-8 bytes, or "0" when the title is empty. TryDecodeTitle reverses EncodeTitle and
 * rejects input that is oversized, malformed or contains control characters. CreateRecordingName
 * passes its arguments to RecordingStorage.CreateName in a different order.
 */
using System;
using System.Text;
using UTF8Encoding = System.Text.UTF8Encoding;

namespace LansaLin
{
    internal static class LectureMetadata
    {
        internal const int MaxTitleLength = 128;

        internal const string TitlePrefix = "\x1ELANSALIN_TITLE:";

        internal static string ResolveTitle(string title, string teacherName)
        {
            if (!string.IsNullOrWhiteSpace(title)) return title;
            var name = string.IsNullOrWhiteSpace(teacherName) ? "강사" : teacherName.Trim();
            // This leaves room for the 12-character suffix so the default title fits
            // MaxTitleLength; a 200-character name is cut to 116 characters.
            var maxNameLength = MaxTitleLength - "님의 라이브방송입니다.".Length;
            if (name.Length > maxNameLength)
            {
                // If the cut would end on a high surrogate, keep one character fewer so a
                // surrogate pair is not split in half.
                if (char.IsHighSurrogate(name[maxNameLength - 1])) maxNameLength--;
                name = name.Substring(0, maxNameLength);
            }
            return $"{name}님의 라이브방송입니다.";
        }

        internal static string EncodeTitle(string title)
        {
            return string.IsNullOrEmpty(title) ? "0" : Convert.ToBase64String(Encoding.UTF8.GetBytes(title));
        }

        internal static bool TryDecodeTitle(string encoded, out string title)
        {
            title = string.Empty;
            // "0" is the empty-title marker that EncodeTitle writes, so it decodes successfully to
            // an empty title.
            if (encoded == "0") return true;
            if (string.IsNullOrEmpty(encoded) || encoded.Length > 1024) return false;
            try
            {
                // Because throwOnInvalidBytes is true, invalid UTF-8 raises
                // DecoderFallbackException instead of being silently replaced.
                var decoded = new UTF8Encoding(false, true).GetString(Convert.FromBase64String(encoded));
                if (decoded.Length > MaxTitleLength) return false;
                foreach (var character in decoded)
                {
                    if (char.IsControl(character)) return false;
                }
                title = decoded.Trim();
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (DecoderFallbackException)
            {
                return false;
            }
        }

        internal static string CreateRecordingName(uint lectureKey, string siteCode, string teacherId)
        {
            return RecordingStorage.CreateName(siteCode, teacherId, lectureKey);
        }
    }
}
