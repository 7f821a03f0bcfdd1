using System;
using System.IO;

namespace LansaLin
{
    /// <summary>
    /// Names of recording files.
    /// </summary>
    internal static class RecordingStorage
    {
        /// <summary>
        /// site_teacher_lecture_yyyyMMddHHmmss.lansalin, with characters a file name cannot hold
        /// replaced by '_'.
        /// </summary>
        public static string CreateName(string siteCode, string teacherId, uint lectureKey)
        {
            var name = $"{siteCode}_{teacherId}_{lectureKey}_{DateTime.Now:yyyyMMddHHmmss}.lansalin";
            foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name;
        }
    }
}
