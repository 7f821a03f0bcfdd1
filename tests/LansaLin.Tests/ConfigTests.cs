/*
 * Checks that Config.Write stores a setting in its ini file and that Load brings it back over a
 * later unsaved change. FilePath points to a fresh temporary folder during the test; finally
 * restores the previous path, reloads it and deletes the folder.
 */
using System;
using System.IO;
using LansaLin;
using Xunit;

namespace LansaLin.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void SettingSurvivesWriteAndFreshRead()
        {
            string saved = Config.FilePath;
            string folder = Path.Combine(Path.GetTempPath(), "lansalin-config-" + Guid.NewGuid().ToString("N"));
            Config.FilePath = Path.Combine(folder, "LansaLin.ini");
            try
            {
                Config.Load();
                Config.Set("chatFontColor", "Firebrick");
                Config.Write();
                // Changed only in memory; the next Load must replace it with the written value.
                Config.Set("chatFontColor", "Black");
                Config.Load();
                Assert.Equal("Firebrick", Config.Get("chatFontColor", "Black"));
            }
            finally
            {
                Config.FilePath = saved;
                Config.Load();
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    }
}
