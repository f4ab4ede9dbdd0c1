/*
 * Creates a shortcut whose file name is the exe's name with .lnk.
 */
using System;
using System.IO;

namespace Soldenix.Tools.SelleTra.Operations
{
    /// <summary>
    /// Writes Windows .lnk shortcuts through the shell's WScript.Shell COM object, late bound.
    /// </summary>
    public static class ShortCutOps
    {
        public static void CreateDeskTopShortCut(string exePath)
        {
            CreateShortCut(exePath, Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
        }

        /// <summary>
        /// The shortcut starts the exe in the exe's own folder.
        /// </summary>
        public static void CreateShortCut(string exePath, string folder)
        {
            // dynamic dispatch calls the COM object's members by name at run time.
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic shortcut = shell.CreateShortcut(Path.Combine(folder, Path.GetFileNameWithoutExtension(exePath) + ".lnk"));
            shortcut.TargetPath = exePath;
            shortcut.WorkingDirectory = Path.GetDirectoryName(exePath);
            // The shortcut is written to disk only when Save runs.
            shortcut.Save();
        }
    }
}
