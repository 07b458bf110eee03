/*
 * Keeps the user's preferences in one shared instance that is read from and written to a JSON
 * settings file. Load replaces that instance. It parses the file if there is one, repairs values
 * outside their allowed sets, and clears a window position that lies off every screen. If anything
 * in that path throws, it builds a fresh default instance instead. Save serializes the shared
 * instance as it stands, so changes made through Current reach disk only when Save is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace YTDDownloader
{
    public class AppSettings
    {
        public string DefaultFormat { get; set; } = DefaultFormatValue;
        public string Theme { get; set; } = "System";
        public string SelectedFormat { get; set; } = DefaultFormatValue;
        public string LanguageCode { get; set; } = "en";
        public string? OutputFolder { get; set; }
        public bool AutoStartDownloads { get; set; }
        public bool IsLoggingEnabled { get; set; }
        public WindowState WindowState { get; set; }
        public double WindowWidth { get; set; } = 1180;
        public double WindowHeight { get; set; } = 700;
        /// <summary>
        /// NaN means no saved position, and ValidateWindowPosition skips its screen check while
        /// either coordinate is NaN.
        /// </summary>
        public double WindowLeft { get; set; } = double.NaN;
        public double WindowTop { get; set; } = double.NaN;

        public bool UseProxy { get; set; }
        public string ProxyUrl { get; set; } = "socks5://127.0.0.1:1080";
        public string CookieFilePath { get; set; } = string.Empty;
        public bool UseCookies { get; set; }
        public bool UseAccount { get; set; }
        /// <summary>
        /// A JSON null for this list overrides the initializer, so the load path turns a null into
        /// an empty collection.
        /// </summary>
        public ObservableCollection<AccountCredential> Accounts { get; set; } = new ObservableCollection<AccountCredential>();
        public string BrowserHomeUrl { get; set; } = "https://www.youtube.com";
        public string BrowserLastUrl { get; set; } = string.Empty;
        public bool AddDownloadsToLibrary { get; set; } = true;
        public int LibraryItemsPerPage { get; set; } = 20;
        public string LastSelectedTab { get; set; } = "Downloads";
        public ObservableCollection<LibraryItem> LibraryItems { get; set; } = new ObservableCollection<LibraryItem>();

        private static readonly string SettingsPath = Path.Combine(AppPaths.AppDataPath, "settings.json");

        public const string DefaultFormatValue = "mp4 720p";
        /// <summary>
        /// Ordinal comparison makes the check case-sensitive, so a stored "MP4 720p" is rejected
        /// and reset to the default on load.
        /// </summary>
        public static readonly HashSet<string> ValidFormats = new HashSet<string>(StringComparer.Ordinal)
        {
            "mp4 240p",
            "mp4 360p",
            "mp4 480p",
            "mp4 720p",
            "mp4 1080p",
            "mp4 2160p",
            "mp4 best",
            "mp3 128k",
            "mp3 192k",
            "mp3 320k",
            "mp3 best"
        };
        private static AppSettings? _current;

        /// <summary>
        /// Creates a default instance when read before Load. Load later assigns a new object, so a
        /// reference captured earlier keeps pointing at the old one.
        /// </summary>
        public static AppSettings Current => _current ??= new AppSettings();

        public static void Load()
        {
            // Reading, parsing and repairing all run inside this try, so one failure discards even
            // a partly repaired instance.
            try
            {
                LoadSettingsSync();
            }
            catch
            {
                // This fallback is not saved, so the unreadable file stays on disk until the next
                // Save overwrites it.
                _current = new AppSettings();
                _current.OutputFolder = GetDefaultDownloadsPath();
                _current.Theme = "System";
                _current.SelectedFormat = DefaultFormatValue;
                _current.LanguageCode = "en";
                _current.IsLoggingEnabled = false;
                _current.UseProxy = false;
                _current.ProxyUrl = "socks5://127.0.0.1:1080";
                _current.CookieFilePath = string.Empty;
                _current.Accounts = new ObservableCollection<AccountCredential>();
                _current.BrowserHomeUrl = "https://www.youtube.com";
                _current.BrowserLastUrl = string.Empty;
                _current.AddDownloadsToLibrary = true;
                _current.LibraryItemsPerPage = 20;
                _current.LastSelectedTab = "Downloads";
                _current.LibraryItems = new ObservableCollection<LibraryItem>();
            }
        }

        private static void LoadSettingsSync()
        {
            var needsSave = false;
            if (File.Exists(SettingsPath))
            {
                // A file containing JSON null deserializes to null, hence the fallback to a fresh
                // instance.
                _current = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(SettingsPath)) ?? new AppSettings();
            }
            else
            {
                _current = new AppSettings();
            }

            if (string.IsNullOrEmpty(_current.OutputFolder))
            {
                _current.OutputFolder = GetDefaultDownloadsPath();
            }

            var validThemes = new[] { "Light", "Dark", "System" };
            // An unknown or empty theme becomes "Light". The check is case-sensitive, so "dark"
            // counts as unknown.
            if (string.IsNullOrEmpty(_current.Theme) || !validThemes.Contains(_current.Theme))
            {
                _current.Theme = "Light";
            }

            // A null format counts as invalid. Only this repair sets needsSave, so the other
            // repairs below stay in memory until something else calls Save. DefaultFormat is reset
            // here but is never checked on its own.
            if (!ValidFormats.Contains(_current.SelectedFormat ?? string.Empty))
            {
                _current.SelectedFormat = DefaultFormatValue;
                _current.DefaultFormat = DefaultFormatValue;
                needsSave = true;
            }

            // For example, " FR " becomes "fr" and an unsupported code becomes "en".
            _current.LanguageCode = LanguageCatalog.Normalize(_current.LanguageCode);

            if (_current.Accounts == null)
            {
                _current.Accounts = new ObservableCollection<AccountCredential>();
            }

            if (string.IsNullOrEmpty(_current.ProxyUrl))
            {
                _current.ProxyUrl = "socks5://127.0.0.1:1080";
            }

            if (string.IsNullOrWhiteSpace(_current.BrowserHomeUrl))
            {
                _current.BrowserHomeUrl = "https://www.youtube.com";
            }

            if (_current.LibraryItemsPerPage <= 0)
            {
                _current.LibraryItemsPerPage = 20;
            }

            // A saved "Log" tab, in any letter case, reopens on Downloads instead.
            if (string.Equals(_current.LastSelectedTab, "Log", StringComparison.OrdinalIgnoreCase)
                || string.IsNullOrWhiteSpace(_current.LastSelectedTab))
            {
                _current.LastSelectedTab = "Downloads";
            }

            if (_current.LibraryItems == null)
            {
                _current.LibraryItems = new ObservableCollection<LibraryItem>();
            }

            ValidateWindowPosition();

            if (needsSave)
            {
                Save();
            }
        }

        private static void ValidateWindowPosition()
        {
            try
            {
                var settings = _current!;
                if (double.IsNaN(settings.WindowLeft) || double.IsNaN(settings.WindowTop))
                {
                    return;
                }

                // The casts truncate toward zero, so a left of -1920.6 becomes -1920. Any overlap
                // with one working area keeps the position, even if most of the window is
                // off-screen.
                var savedBounds = new System.Drawing.Rectangle(
                    (int)settings.WindowLeft,
                    (int)settings.WindowTop,
                    (int)settings.WindowWidth,
                    (int)settings.WindowHeight);

                var intersects = false;
                foreach (var screen in Screen.AllScreens)
                {
                    if (screen.WorkingArea.IntersectsWith(savedBounds))
                    {
                        intersects = true;
                        break;
                    }
                }

                if (!intersects)
                {
                    settings.WindowLeft = double.NaN;
                    settings.WindowTop = double.NaN;
                    settings.WindowState = WindowState.Normal;
                }
            }
            catch
            {
                // If screen enumeration throws, the position is cleared but the window state is
                // left as loaded.
                _current!.WindowLeft = double.NaN;
                _current.WindowTop = double.NaN;
            }
        }

        /// <summary>
        /// Failures such as an unwritable folder are swallowed, so callers cannot tell whether the
        /// file was written.
        /// </summary>
        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
                var json = JsonConvert.SerializeObject(_current, Formatting.Indented);
                File.WriteAllText(SettingsPath, json);
            }
            catch { }
        }

        private static string GetDefaultDownloadsPath()
        {
            try
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "Free YT Downloader");
            }
            catch
            {
                return Path.Combine(AppPaths.AppDataPath, "downloads");
            }
        }
    }
}
