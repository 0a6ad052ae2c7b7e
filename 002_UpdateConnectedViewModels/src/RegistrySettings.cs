/*
 * Holds the program's settings as static properties. The static constructor fills them from the
 * current user's registry the first time the class is touched, and callers then change them
 * freely. SaveSettings writes them all back except RecentFiles, which is only ever read.
 */
using System;

using Microsoft.Win32;

namespace UpdateConnected
{
    /// <summary>
    /// The choices kept under HKEY_CURRENT_USER\Software\SolreVia\UpdateConnected, and SolreVia's
    /// recent catalogs, most recent first, from the multi-string value RecentFiles under
    /// HKEY_CURRENT_USER\Software\SolreVia (read only). Loaded once, when first used.
    /// </summary>
    internal static class RegistrySettings
    {
        private const string SolreViaKey = @"Software\SolreVia";
        private const string SettingsKey = @"Software\SolreVia\UpdateConnected";

        /// <summary>
        /// Stays an empty array when the parent key or its RecentFiles value is absent or not a
        /// multi-string value; it has no setter and SaveSettings never writes it.
        /// </summary>
        public static string[] RecentFiles { get; } = new string[0];
        public static string LastLogFile { get; set; } = string.Empty;
        public static bool ClearLogFile { get; set; }
        public static bool ExitWhenDone { get; set; }
        /// <summary>
        /// These defaults, 1 here and 0 below, survive whenever the settings key or a single value
        /// is missing, because each read passes the current value as GetValue's fallback.
        /// </summary>
        public static int CommandIndex { get; set; } = 1;
        public static int UpdateReportIndex { get; set; }

        static RegistrySettings()
        {
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(SolreViaKey))
            {
                // A multi-string registry value comes back as string[]; any other kind fails the
                // pattern and leaves the empty default.
                if (key?.GetValue("RecentFiles") is string[] recentFiles)
                {
                    RecentFiles = recentFiles;
                }
            }
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(SettingsKey))
            {
                if (key != null)
                {
                    LastLogFile = Convert.ToString(key.GetValue("LastLogFile", LastLogFile));
                    // Flags are stored as DWORD 0 or 1, and any non-zero number reads as true.
                    ClearLogFile = Convert.ToInt32(key.GetValue("ClearLogFile", 0)) != 0;
                    ExitWhenDone = Convert.ToInt32(key.GetValue("ExitWhenDone", 0)) != 0;
                    CommandIndex = Convert.ToInt32(key.GetValue("CommandIndex", CommandIndex));
                    UpdateReportIndex = Convert.ToInt32(key.GetValue("UpdateReportIndex", UpdateReportIndex));
                }
            }
        }

        public static void SaveSettings()
        {
            // CreateSubKey opens the key or creates it, so the first save also works for a user
            // who has no settings key yet.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                // Registry SetValue rejects null, and the setter lets LastLogFile be set to null,
                // hence the empty-string fallback.
                key.SetValue("LastLogFile", LastLogFile ?? string.Empty);
                key.SetValue("ClearLogFile", ClearLogFile ? 1 : 0, RegistryValueKind.DWord);
                key.SetValue("ExitWhenDone", ExitWhenDone ? 1 : 0, RegistryValueKind.DWord);
                key.SetValue("CommandIndex", CommandIndex, RegistryValueKind.DWord);
                key.SetValue("UpdateReportIndex", UpdateReportIndex, RegistryValueKind.DWord);
            }
        }
    }
}
