/*
 * Works out the app's folder locations and creates them once, in the static constructor, which
 * runs on first use of any member. AppDataPath and TempPath are fixed for the process.
 * DownloadsPath is re-read from the shared settings only when RefreshDownloadsPath is called, so
 * that call is needed after the output folder setting changes.
 */
using System;
using System.IO;

namespace YTDDownloader
{
    public static class AppPaths
    {
        private static string _downloadsPath;

        static AppPaths()
        {
            AppDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "YTDDownloader");

            TempPath = Path.Combine(AppDataPath, "temp");

            Directory.CreateDirectory(AppDataPath);
            Directory.CreateDirectory(TempPath);
            // Runs after AppDataPath is assigned because the default-path fallback builds on it.
            RefreshDownloadsPath();
        }

        public static string AppDataPath { get; }
        public static string TempPath { get; }
        public static string DownloadsPath { get => _downloadsPath; private set => _downloadsPath = value; }

        public static void RefreshDownloadsPath()
        {
            // A null settings object and a null OutputFolder both fall back to the default path;
            // the chosen folder is created at once so later writes find it.
            _downloadsPath = AppSettings.Current?.OutputFolder ?? GetDefaultDownloadsPath();
            Directory.CreateDirectory(_downloadsPath);
        }

        private static string GetDefaultDownloadsPath()
        {
            try
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                    "Downloads",
                    "YTMate");
            }
            catch
            {
                // Used only when the user profile path cannot be combined, keeping downloads under
                // the app data folder.
                return Path.Combine(AppDataPath, "downloads");
            }
        }
    }
}
