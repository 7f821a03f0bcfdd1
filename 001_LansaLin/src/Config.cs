using System;
using System.Collections.Generic;
using System.IO;

namespace LansaLin
{
    /// <summary>
    /// The client's settings. Session state lives in fields; user choices are read once from
    /// LansaLin.ini beside the user's data (LocalApplicationData\LansaLin) and written back by Write.
    /// </summary>
    public static class Config
    {
        private const string Section = "LansaLin";

        internal static string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LansaLin", "LansaLin.ini");

        private static readonly object myLock = new object();
        private static Dictionary<string, string> myValues;

        public static bool IsTeacher;
        public static bool IsSubTeacher;
        public static bool VodMode;
        public static bool UserClosing;
        public static bool chatMuteAll;
        public static bool chatWhisperBlock;
        public static bool formChatDocking;
        // Average screen bandwidth limit in KB per frame; 0 means no limit (//screenlimit N).
        public static int screenLimit;
        public static int videoImageWidthIn;
        public static int videoImageWidthOut;

        // "", "en" or "zh-Hans"; kept so that a restart applies it.
        public static string Language
        {
            get { return Get("Language", string.Empty); }
            set { Set("Language", value); }
        }

        public static string LoginUrl { get { return Get("LoginUrl", string.Empty); } }
        public static string HelpUrl { get { return Get("HelpUrl", string.Empty); } }
        public static string LoginWindowWidth { get { return Get("LoginWindowWidth", string.Empty); } }
        public static string LoginWindowHeight { get { return Get("LoginWindowHeight", string.Empty); } }

        public static string Get(string key, string defaultValue)
        {
            lock (myLock)
            {
                string value;
                return Values.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        public static void Set(string key, string value)
        {
            lock (myLock)
            {
                Values[key] = value ?? string.Empty;
            }
        }

        public static void Write()
        {
            lock (myLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                IniFile ini = new IniFile(FilePath);
                foreach (KeyValuePair<string, string> pair in Values)
                    ini.WriteString(Section, pair.Key, pair.Value);
            }
        }

        /// <summary>Reads every key of the file again, dropping values not yet written.</summary>
        internal static void Load()
        {
            lock (myLock)
            {
                myValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                if (!File.Exists(FilePath))
                    return;
                foreach (KeyValuePair<string, string> pair in new IniFile(FilePath).GetKeyValuesInSection(Section))
                    myValues[pair.Key] = pair.Value;
            }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (myValues == null)
                    Load();
                return myValues;
            }
        }
    }
}
