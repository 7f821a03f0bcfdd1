/*
 * Maps display text to a localized message and falls back to the text itself when the lookup
 * fails.
 */
using System;
using System.Resources;

namespace LansaLin
{
    public static class Resource
    {
        static ResourceManager resourceManager = new ResourceManager("LansaLin.Resources.Messages", typeof(frmMain).Assembly);
        public static string String(string key)
        {
            // For example, "Don't stop, now!" loses its apostrophe and exclamation mark, gets
            // underscores for spaces and is cut at the comma, giving Dont_stop. A comma in the
            // first position is not cut.
            var k = key.Replace(" ", "_");
            k = k.Replace("'", "");
            k = k.Replace("?", "");
            k = k.Replace("!", "");
            k = k.Replace(".", "");
            if(k.IndexOf(',') > 0)
            {
                k = k.Substring(0, k.IndexOf(","));
            }
            string s = string.Empty;
            try
            {
                s = resourceManager.GetString(k);
                s = s.Replace("\\n", "\n");
                
            }
            catch(Exception)
            {
                // A key absent from the resources makes GetString return null, so Replace throws
                // and the untouched input is returned.
                s = key;
            }
            return s;
        }
    }
}
