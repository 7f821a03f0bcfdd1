using System;
using System.IO;
using System.Linq;

namespace LansaLin.ClientSetup
{
    /// <summary>
    /// The desktop's LansaLin shortcut, an Internet Shortcut (.url) to the installed LansaLin.exe.
    /// Remove deletes it only while it still points at this root's client.
    /// </summary>
    static class DesktopShortcut
    {
        static string Target(string root) => "URL=" + new Uri(Path.Combine(Path.GetFullPath(root), "LansaLin.exe")).AbsoluteUri;

        internal static void Create(string root, string desktop)
        {
            Directory.CreateDirectory(desktop);
            File.WriteAllLines(Path.Combine(desktop, "LansaLin.url"), new[]
            {
                "[InternetShortcut]",
                Target(root),
                "IconFile=" + Path.Combine(Path.GetFullPath(root), "LansaLin.exe"),
                "IconIndex=0",
            });
        }

        internal static void Remove(string root, string desktop)
        {
            var shortcut = Path.Combine(desktop, "LansaLin.url");
            if (File.Exists(shortcut) && File.ReadAllLines(shortcut).Contains(Target(root)))
                File.Delete(shortcut);
        }
    }
}
