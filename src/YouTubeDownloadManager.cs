/*
 * Drives an external yt-dlp executable to fetch video metadata, run searches and perform
 * downloads, and reports through the static LogAction callback and the StatusChanged event.
 * UpdateYtDlpAsync runs one call at a time through a static semaphore. It fetches the executable,
 * checks its size, header and SHA-256 against the published checksum list, and then swaps it into
 * place. Metadata and search calls go through RunYtDlpAsync, which buffers all output, and their
 * JSON lines become VideoInfo objects. StartDownloadAsync registers its own process in
 * _activeDownloads, feeds every output line to ParseDownloadProgress and moves the finished temp
 * file into the downloads folder. CancelDownload and PauseDownload kill that process tree, and
 * _canceledDownloads and the Paused status let the download's catch block tell the three outcomes
 * apart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace YTDDownloader
{
    public class YouTubeDownloadManager
    {
        /// <summary>
        /// Fixed at construction from Info.YTDLP. Every process this class starts runs this file,
        /// and DownloadYtDlpAsync writes the verified executable to this same path.
        /// </summary>
        private readonly string _ytDlpPath;
        /// <summary>
        /// Maps each running download to its yt-dlp process so that cancel and pause can find the
        /// process to kill. An entry is added just before the process starts and removed when it
        /// exits, when it is paused, and in StartDownloadAsync's catch block.
        /// </summary>
        private readonly Dictionary<DownloadItem, Process> _activeDownloads = new Dictionary<DownloadItem, Process>();
        /// <summary>
        /// Holds the items marked by CancelDownload. StartDownloadAsync clears an item's mark when
        /// a run begins and consumes it in its catch block, so that a killed process is reported as
        /// Canceled rather than Failed.
        /// </summary>
        private readonly HashSet<DownloadItem> _canceledDownloads = new HashSet<DownloadItem>();

        // Network settings
        private string _proxyUrl;
        private string _cookiesPath;
        private string _accountUsername;
        private string _accountPassword;
        /// <summary>
        /// Static, so the one-at-a-time rule (initial count 1, maximum 1) holds across every
        /// instance and two updates never write the executable at the same moment.
        /// </summary>
        private static readonly SemaphoreSlim YtDlpUpdateLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Receives a message and a level string ("INFO", "WARNING", "ERROR" or "SUCCESS"). It is
        /// shared by all instances, and every call uses ?.Invoke, so leaving it null simply drops
        /// the log lines.
        /// </summary>
        public static Action<string, string> LogAction { get; set; }
        /// <summary>
        /// Raised only by UpdateYtDlpAsync: once at the start with IsBusy true and Progress 0, and
        /// once on success with Progress 100. On failure no closing event is raised; the error is
        /// logged and the exception propagates.
        /// </summary>
        public event EventHandler<DownloadStatusEventArgs> StatusChanged;

        public YouTubeDownloadManager()
        {
            _ytDlpPath = Info.YTDLP;
        }

        public void ConfigureNetworkSettings(string proxyUrl = null, string cookiesPath = null,
                                           string username = null, string password = null)
        {
            _proxyUrl = proxyUrl;
            _cookiesPath = cookiesPath;
            _accountUsername = username;
            _accountPassword = password;
        }

        /// <summary>
        /// Reads AppSettings.Current on every call, so a settings change applies to the next
        /// command. The result is either empty or a series of switches that each start with a
        /// space, and every value goes through QuoteArgument. Cookies are added only when the file
        /// exists at that moment; a missing file is skipped without a log line.
        /// </summary>
        private string PrepareCommonArguments()
        {
            string commonArgs = "";
         
            // Add proxy if configured
            if (AppSettings.Current.UseProxy && !string.IsNullOrWhiteSpace(AppSettings.Current.ProxyUrl))
            {
                commonArgs += $" --proxy {QuoteArgument(AppSettings.Current.ProxyUrl)}";
                LogAction?.Invoke($"Using proxy: {AppSettings.Current.ProxyUrl}", "INFO");
            }

            // Add cookies if configured
            if (AppSettings.Current.UseCookies &&
                !string.IsNullOrEmpty(AppSettings.Current.CookieFilePath) &&
                File.Exists(AppSettings.Current.CookieFilePath))
            {
                commonArgs += $" --cookies {QuoteArgument(AppSettings.Current.CookieFilePath)}";
                LogAction?.Invoke($"Using cookies from: {AppSettings.Current.CookieFilePath}", "INFO");
            }

            // Add account credentials if configured
            if (AppSettings.Current.UseAccount && AppSettings.Current.Accounts != null && AppSettings.Current.Accounts.Count > 0)
            {
                // For simplicity, using the first account
                var account = AppSettings.Current.Accounts.First();
                // Only the first account in the list is used, whatever its Website. The log names
                // the website but never the username or password.
                commonArgs += $" --username {QuoteArgument(account.Username)} --password {QuoteArgument(account.Password)}";
                LogAction?.Invoke($"Using account for: {account.Website}", "INFO");
            }

            return commonArgs;
        }

        /// <summary>
        /// Adds the same proxy, cookie and account switches as PrepareCommonArguments, but appends
        /// them after the caller's arguments instead of returning them alone. For a download, they
        /// therefore come after the output template and the URL.
        /// </summary>
        private string BuildCommandArguments(string baseArguments)
        {
            string commonArgs = baseArguments;

            // Add proxy if configured
            if (AppSettings.Current.UseProxy && !string.IsNullOrWhiteSpace(AppSettings.Current.ProxyUrl))
            {
                commonArgs += $" --proxy {QuoteArgument(AppSettings.Current.ProxyUrl)}";
                LogAction?.Invoke($"Using proxy: {AppSettings.Current.ProxyUrl}", "INFO");
            }

            // Add cookies if configured
            if (AppSettings.Current.UseCookies &&
                !string.IsNullOrEmpty(AppSettings.Current.CookieFilePath) &&
                File.Exists(AppSettings.Current.CookieFilePath))
            {
                commonArgs += $" --cookies {QuoteArgument(AppSettings.Current.CookieFilePath)}";
                LogAction?.Invoke($"Using cookies from: {AppSettings.Current.CookieFilePath}", "INFO");
            }

            // Add account credentials if configured
            if (AppSettings.Current.UseAccount && AppSettings.Current.Accounts != null && AppSettings.Current.Accounts.Count > 0)
            {
                // For simplicity, using the first account
                var account = AppSettings.Current.Accounts.First();
                commonArgs += $" --username {QuoteArgument(account.Username)} --password {QuoteArgument(account.Password)}";
                LogAction?.Invoke($"Using account for: {account.Website}", "INFO");
            }

            return commonArgs;
        }

        /// <summary>
        /// Wraps a value in double quotes using the Windows command-line parsing rules. Backslashes
        /// are literal unless they precede a quote, so a run of n backslashes before an embedded
        /// quote becomes 2n+1, and before the closing quote it becomes 2n. Example: a\"b turns into
        /// "a\\\"b", and C:\dir\ turns into "C:\dir\\". A null value gives an empty quoted string.
        /// </summary>
        internal static string QuoteArgument(string value)
        {
            var quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value ?? string.Empty)
            {
                if (ch == '\\')
                {
                    // Backslashes are only counted here. The next character decides whether they
                    // are written as they are or doubled.
                    backslashes++;
                    continue;
                }
                // A quote needs every preceding backslash doubled, plus one more to escape the
                // quote itself. Any other character keeps the backslash count unchanged.
                quoted.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                quoted.Append(ch);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so that the closing quote stays a real delimiter
            // instead of being escaped.
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }


        /// <summary>
        /// Runs yt-dlp with the caller's arguments exactly as given, with no common switches added.
        /// It returns true only when the process exits with code 0 and writes something to stdout.
        /// Any exception, including the one RunYtDlpAsync throws on a nonzero exit, becomes false
        /// instead of propagating.
        /// </summary>
        public async Task<bool> TestProxyAsync(string arguments)
        {
            try
            {
                LogAction?.Invoke("Testing proxy connection...", "INFO");
                var result = await RunYtDlpAsync(arguments);
                return !string.IsNullOrEmpty(result);
            }
            catch (Exception ex)
            {
                LogAction?.Invoke($"Proxy test failed: {ex.Message}", "ERROR");
                return false;
            }
        }

        /// <summary>
        /// Fetches yt-dlp only when the file is missing; an existing file is used as it is and is
        /// not updated here. Exceptions from UpdateYtDlpAsync propagate to the caller.
        /// </summary>
        public async Task InitializeAsync()
        {
            LogAction?.Invoke("Initializing YouTube Download Manager", "INFO");

            if (!File.Exists(_ytDlpPath))
            {
                LogAction?.Invoke("yt-dlp not found, will be downloaded", "WARNING");
                await UpdateYtDlpAsync();
            }
            else
            {
                LogAction?.Invoke("yt-dlp found and ready", "SUCCESS");
            }
        }

        

        public async Task UpdateYtDlpAsync()
        {
            // The wait sits outside the try, so the Release in finally runs only after the
            // semaphore has actually been acquired.
            await YtDlpUpdateLock.WaitAsync();
            try
            {
                LogAction?.Invoke("Starting yt-dlp update/download", "INFO");
                StatusChanged?.Invoke(this, new DownloadStatusEventArgs
                {
                    Message = "Updating app...",
                    Progress = 0,
                    IsBusy = true
                });

                if (File.Exists(_ytDlpPath))
                    LogAction?.Invoke("Securely checking for the latest yt-dlp...", "INFO");
                else
                    LogAction?.Invoke("Securely downloading yt-dlp...", "INFO");

                // Always fetches the latest release, whether or not a copy already exists; there
                // is no version comparison.
                await DownloadYtDlpAsync();

                StatusChanged?.Invoke(this, new DownloadStatusEventArgs
                {
                    Message = "App updated successfully",
                    Progress = 100,
                    IsBusy = false
                });
                LogAction?.Invoke("yt-dlp update completed", "SUCCESS");
            }
            catch (Exception ex)
            {
                LogAction?.Invoke($"Error updating yt-dlp: {ex.Message}", "ERROR");
                throw;
            }
            finally
            {
                YtDlpUpdateLock.Release();
            }
        }

        /// <summary>
        /// Downloads the checksum list first and extracts the hash for yt-dlp.exe. It then streams
        /// the executable to a temp file next to the target, checks the file's size, header and
        /// hash, and only then replaces the target. Any failure before the swap throws and leaves
        /// the existing executable untouched, and the finally block removes the temp and backup
        /// files.
        /// </summary>
        private async Task DownloadYtDlpAsync()
        {
            LogAction?.Invoke("Downloading from: https://github.com/yt-dlp/yt-dlp/releases/latest/download/yt-dlp.exe", "INFO");
            // Temp and backup files share the target's directory, so File.Replace and File.Move
            // stay on one volume.
            Directory.CreateDirectory(Path.GetDirectoryName(_ytDlpPath));
            // GUID names (32 hex digits in the N format) keep these files from colliding with
            // leftovers of an interrupted earlier run, which matters because the temp stream below
            // opens with CreateNew.
            string tempPath = Path.Combine(Path.GetDirectoryName(_ytDlpPath), $"yt-dlp.{Guid.NewGuid():N}.download");
            string backupPath = Path.Combine(Path.GetDirectoryName(_ytDlpPath), $"yt-dlp.{Guid.NewGuid():N}.backup");

            using (var client = new System.Net.Http.HttpClient())
            {
                try
                {
                    string checksums = await client.GetStringAsync("https://github.com/yt-dlp/yt-dlp/releases/latest/download/SHA2-256SUMS");
                    // Matches a line of 64 hex digits, whitespace, an optional '*' (the
                    // binary-mode marker in sha256sum output) and exactly yt-dlp.exe at the end of
                    // the line. Because the line must end after that name, entries for other files
                    // in the list do not match. The match is multiline and case-insensitive.
                    var match = Regex.Match(checksums, @"(?im)^([a-f0-9]{64})\s+\*?yt-dlp\.exe\s*$", RegexOptions.CultureInvariant);
                    if (!match.Success)
                        throw new InvalidDataException("The official yt-dlp checksum was not found.");
                    // Lowercased to match ComputeSha256's output; the comparison below is also
                    // case-insensitive.
                    string expectedSha256 = match.Groups[1].Value.ToLowerInvariant();

                    // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                    // streamed to disk instead of being buffered in memory first.
                    using (var response = await client.GetAsync("https://github.com/yt-dlp/yt-dlp/releases/latest/download/yt-dlp.exe",
                        System.Net.Http.HttpCompletionOption.ResponseHeadersRead))
                    {
                        response.EnsureSuccessStatusCode();
                        // CreateNew throws if the path already exists, so an existing file is
                        // never silently overwritten.
                        using (FileStream fileStream = new FileStream(tempPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                        using (Stream httpStream = await response.Content.ReadAsStreamAsync())
                        {
                            await httpStream.CopyToAsync(fileStream);
                            await fileStream.FlushAsync();
                        }
                    }

                    // The cheap size and header check runs before hashing the whole file.
                    if (!IsPortableExecutable(tempPath))
                        throw new InvalidDataException("The downloaded yt-dlp file is not a valid Windows executable.");
                    if (!string.Equals(ComputeSha256(tempPath), expectedSha256, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("The downloaded yt-dlp SHA-256 does not match the official release checksum.");

                    if (File.Exists(_ytDlpPath))
                    {
                        // File.Replace moves the new file over the target and keeps the old one at
                        // backupPath. Failing to delete the backup is ignored here, and the
                        // finally block tries again.
                        File.Replace(tempPath, _ytDlpPath, backupPath, ignoreMetadataErrors: true);
                        try { File.Delete(backupPath); } catch { }
                    }
                    else File.Move(tempPath, _ytDlpPath);
                }
                finally
                {
                    // After a successful Replace or Move the temp file no longer exists, so this
                    // matters only when a step failed partway.
                    try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch { }
                    try { if (File.Exists(backupPath)) File.Delete(backupPath); } catch { }
                }
            }
            LogAction?.Invoke("yt-dlp verified and replaced atomically", "SUCCESS");
        }

        /// <summary>
        /// Returns the hash as 64 lowercase hex characters. BitConverter produces pairs like
        /// "AB-CD", so the dashes are stripped and the result is lowercased.
        /// </summary>
        private static string ComputeSha256(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            using (SHA256 sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// Rejects files smaller than 1,048,576 bytes. Otherwise it requires the first two bytes to
        /// be 'M' and 'Z', the DOS header signature that Windows executables start with. ReadByte
        /// returns -1 at end of file, which fails the comparison.
        /// </summary>
        private static bool IsPortableExecutable(string path)
        {
            FileInfo info = new FileInfo(path);
            if (info.Length < 1048576) return false;
            using (FileStream stream = File.OpenRead(path))
                return stream.ReadByte() == 'M' && stream.ReadByte() == 'Z';
        }

        /// <summary>
        /// With --dump-json and --flat-playlist, yt-dlp prints one JSON object per line. More than
        /// one line is treated as a playlist and exactly one as a single video. Zero lines return
        /// an empty VideoInfo with IsPlaylist false. A nonzero exit throws from RunYtDlpAsync
        /// before any parsing.
        /// </summary>
        public async Task<VideoInfo> GetVideoInfoAsync(string url)
        {
            LogAction?.Invoke($"Getting video info for URL: {url}", "INFO");

            var commonArgs = PrepareCommonArguments();
            var finalArgs = $"{commonArgs} --dump-json --flat-playlist {QuoteArgument(url)}";

            var result = await RunYtDlpAsync(finalArgs);
            // Splitting on both \r and \n with RemoveEmptyEntries handles the CRLF line ends that
            // AppendLine writes on Windows.
            var lines = result.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            var videoInfo = new VideoInfo();
            LogAction?.Invoke($"Processing {lines.Length} info result lines", "INFO");

            // In the playlist branch, a line whose _type is "playlist" only supplies the title,
            // and every other line becomes an entry. Lines that fail to parse are logged and
            // skipped, so Entries can be shorter than the line count.
            if (lines.Length > 1)
            {
                videoInfo.IsPlaylist = true;
                LogAction?.Invoke("Detected playlist format", "INFO");

                foreach (var line in lines)
                {
                    try
                    {
                        var json = JObject.Parse(line);
                        if (json["_type"]?.ToString() == "playlist")
                        {
                            videoInfo.PlaylistTitle = json["title"]?.ToString();
                            LogAction?.Invoke($"Playlist title: {videoInfo.PlaylistTitle}", "INFO");
                        }
                        else
                        {
                            Console.WriteLine(json["thumbnails"]?.ToString());

                            // The entry URL falls back from url to webpage_url. The thumbnail
                            // falls back from the largest listed thumbnail, to the single
                            // thumbnail field, to the bundled default asset.
                            var video = new VideoInfo
                            {
                                Id = json["id"]?.ToString(),
                                Title = json["title"]?.ToString(),
                                Url = json["url"]?.ToString() ?? json["webpage_url"]?.ToString(),
                                Duration = FormatDuration(json["duration"]?.ToObject<double?>()),
                                Thumbnail = GetBestThumbnail(json["thumbnails"]) ??
                                json["thumbnail"]?.ToString() ?? "/Assets/default.png"
                            };
                            videoInfo.Entries.Add(video);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogAction?.Invoke($"Failed to parse playlist entry: {ex.Message}", "WARNING");
                        // Skip invalid entries
                    }
                }

                LogAction?.Invoke($"Processed playlist with {videoInfo.Entries.Count} entries", "SUCCESS");
            }
            else if (lines.Length == 1)
            {
                try
                {
                    var json = JObject.Parse(lines[0]);
                    videoInfo.Id = json["id"]?.ToString();
                    videoInfo.Title = json["title"]?.ToString();
                    // Keeps the URL the caller passed rather than any URL from the JSON.
                    videoInfo.Url = url;
                    videoInfo.Duration = FormatDuration(json["duration"]?.ToObject<double?>());

                    Console.WriteLine(json["thumbnails"]?.ToString());

                    videoInfo.Thumbnail = GetBestThumbnail(json["thumbnails"]) ??
                                        json["thumbnail"]?.ToString() ?? "/Assets/default.png";

                    videoInfo.IsPlaylist = false;
                    LogAction?.Invoke($"Processed single video: {videoInfo.Title}", "SUCCESS");
                }
                catch (Exception ex)
                {
                    LogAction?.Invoke($"Failed to parse video information: {ex.Message}", "ERROR");
                    // The parse error's message reaches only the log. The thrown exception carries
                    // a generic message and no inner exception.
                    throw new Exception("Failed to parse video information");
                }
            }

            return videoInfo;
        }

        /// <summary>
        /// Returns up to maxResults videos parsed from the yt-dlp search output. A nonzero exit
        /// throws from RunYtDlpAsync, while individual bad lines are skipped.
        /// </summary>
        public async Task<List<VideoInfo>> SearchVideosAsync(string query, int maxResults)
        {
            LogAction?.Invoke($"Starting YouTube search: '{query}' (max results: {maxResults})", "INFO");

            var commonArgs = PrepareCommonArguments();
            // The prefix and the query form one quoted argument, so spaces in the query stay
            // together. With maxResults 5 and query "cats", yt-dlp receives ytsearch5:cats.
            var finalArgs = $"{commonArgs} {QuoteArgument($"ytsearch{maxResults}:{query}")} --dump-json --flat-playlist";
            var result = await RunYtDlpAsync(finalArgs);
            var lines = result.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);

            var videos = new List<VideoInfo>();
            LogAction?.Invoke($"Processing {lines.Length} search result lines", "INFO");

            foreach (var line in lines)
            {
                try
                {
                    var json = JObject.Parse(line);

                    Console.WriteLine(json["thumbnails"]?.ToString());
                    var video = new VideoInfo
                    {
                        Id = json["id"]?.ToString(),
                        Title = json["title"]?.ToString(),
                        Url = "https://www.youtube.com/watch?v=" + json["id"]?.ToString(),
                        Duration = FormatDuration(json["duration"]?.ToObject<double?>()),
                        Thumbnail = GetBestThumbnail(json["thumbnails"]) ??
                                  json["thumbnail"]?.ToString() ?? "/Assets/default.png",
                        Channel = json["uploader"]?.ToString() ?? json["channel"]?.ToString(),
                        ViewCount = FormatViewCount(json["view_count"]?.ToObject<long?>()),
                        UploadDate = FormatUploadDate(json["upload_date"]?.ToString())
                    };

                    // Results missing an id or a title are dropped without a log line, so the list
                    // can come back shorter than maxResults.
                    if (!string.IsNullOrEmpty(video.Id) && !string.IsNullOrEmpty(video.Title))
                    {
                        videos.Add(video);
                    }
                }
                catch (Exception ex)
                {
                    LogAction?.Invoke($"Failed to parse search result line: {ex.Message}", "WARNING");
                    // Skip invalid entries
                    continue;
                }
            }

            LogAction?.Invoke($"Successfully parsed {videos.Count} videos from search results", "SUCCESS");

            return videos;
        }

        /// <summary>
        /// Downloads into a random temp name, then moves the result to the downloads folder under
        /// the sanitized title. Cancel, pause and failure all land in the catch block, where
        /// _canceledDownloads and a Paused status decide which status is shown.
        /// </summary>
        public async Task StartDownloadAsync(DownloadItem item)
        {
            try
            {
                LogAction?.Invoke($"Starting download for: {item.Title}", "INFO");

                // Clears a cancel mark left from an earlier run of the same item, so that a
                // restarted download's failure is not reported as a cancel.
                _canceledDownloads.Remove(item);
                item.Status = DownloadStatus.Downloading;
                item.Progress = 0;
                // If the format string has fewer than two words, or its type is not one
                // PrepareDownloadCommand knows, the command part it returns is not set. The
                // process then runs with only the output template, the URL and the common
                // switches.
                var command = PrepareDownloadCommand(item.SelectedFormat, item.Url, item);

                // Secure randomized background workspace to safely bypass locks and special characters
                string tempName = Guid.NewGuid().ToString();
                // Non-ASCII characters are removed first, then invalid file-name characters are
                // replaced and the name is capped at 200 characters. A title made only of emoji
                // becomes empty and falls back to "download". A null title throws in
                // SanitizeFileName, and the catch reports it as Failed.
                string safeTitle = SafeFileName(SanitizeFileName(item.Title));
                // %(ext)s is yt-dlp's output-template field for the final extension, so the file
                // lands as "<guid>.mp4" or similar inside AppPaths.TempPath.
                string ytDlpTemplate = Path.Combine(AppPaths.TempPath, tempName + ".%(ext)s");
                var arguments = $"{command.Command} -o \"{ytDlpTemplate}\" {QuoteArgument(item.Url)}";
                string finalArgs = BuildCommandArguments(arguments);
                LogAction?.Invoke($"yt-dlp command prepared for {item.Title}", "INFO");

                // Start process
                using var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = _ytDlpPath,
                        Arguments = finalArgs,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    }
                };
                // Registered before Start so that cancel or pause can find the process as soon as
                // it runs. The catch removes the entry if Start throws.
                _activeDownloads[item] = process;

                // Both streams feed the progress parser because progress and FFmpeg statistics can
                // arrive on either stream. Stderr lines are logged at INFO level with an "ERROR:"
                // prefix.
                process.OutputDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        ParseDownloadProgress(item, e.Data);
                        LogAction?.Invoke($"OUTPUT: {e.Data}", "INFO");
                    }
                };

                process.ErrorDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        ParseDownloadProgress(item, e.Data);
                        LogAction?.Invoke($"ERROR: {e.Data}", "INFO");
                    }
                };

                // Both handlers are attached before Start, and the asynchronous reads begin only
                // after Start, as Process requires.
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // WaitForExit blocks, so it runs on a pool thread. The parameterless overload also
                // waits until both redirected streams reach end of file, so every line has been
                // parsed before the exit code is read.
                await Task.Run(() => process.WaitForExit());
                _activeDownloads.Remove(item);

                // A killed process exits with a nonzero code, so cancel and pause reach the catch
                // block through the exception below.
                if (process.ExitCode == 0)
                {
                    // Locate the file by its unique temp name prefix, skipping any lingering partial downloads
                    string downloadedFile = Directory.GetFiles(AppPaths.TempPath, tempName + ".*")
                                                     .FirstOrDefault(f => !f.EndsWith(".part"));

                    // Only a file that still exists after the exit is moved; otherwise the
                    // exception below marks the item Failed.
                    if (downloadedFile != null && File.Exists(downloadedFile))
                    {
                        string extension = Path.GetExtension(downloadedFile);
                        string finalPath = Path.Combine(AppPaths.DownloadsPath, safeTitle + extension);

                        // Handle duplicates on disk safely
                        int counter = 1;
                        // Picks the first free name. If "Song.mp4" exists the file becomes "Song
                        // (1).mp4", and if that exists too, "Song (2).mp4".
                        while (File.Exists(finalPath))
                        {
                            finalPath = Path.Combine(AppPaths.DownloadsPath, $"{safeTitle} ({counter}){extension}");
                            counter++;
                        }

                        // File.Exists returns false when the folder is missing, so the loop above
                        // works before the folder exists. The folder only has to exist before the
                        // move.
                        Directory.CreateDirectory(AppPaths.DownloadsPath);
                        // If the move throws, the catch reports the item as Failed, and the
                        // downloaded file stays under its temp name.
                        File.Move(downloadedFile, finalPath);

                        // The final status is written through the dispatcher, on the same thread
                        // that applies ParseDownloadProgress's updates. The output path is also
                        // replaced: it now points at the moved file instead of the temp
                        // destination.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            item.Status = DownloadStatus.Completed;
                            item.Progress = 100;
                            item.OutputPath = finalPath;
                        });

                        LogAction?.Invoke($"Download completed: {item.Title}", "SUCCESS");
                    }
                    else
                    {
                        throw new Exception("Downloaded file not found");
                    }
                }
                else
                {
                    throw new Exception($"yt-dlp exited with code {process.ExitCode}");
                }
            }
            catch (Exception ex)
            {
                // A process that failed to start is unregistered here, so no later cancel or pause
                // finds it.
                _activeDownloads.Remove(item);
                // Remove returns true only when CancelDownload marked the item, and it consumes
                // the mark at the same time.
                bool wasCanceled = _canceledDownloads.Remove(item);
                // A pause kills the process on purpose, so a paused item is no failure.
                if (!wasCanceled && item.Status == DownloadStatus.Paused)
                    return;
                // A cancel is logged at INFO without the exception text, while any other failure
                // is logged at ERROR with the message.
                LogAction?.Invoke(wasCanceled ? $"Download canceled: {item.Title}" : $"Download failed for {item.Title}: {ex.Message}",
                                  wasCanceled ? "INFO" : "ERROR");
                Application.Current.Dispatcher.Invoke(() =>
                {
                    item.Status = wasCanceled ? DownloadStatus.Canceled : DownloadStatus.Failed;
                });
            }
        }

        /// <summary>
        /// Acts only on an item with a registered process; an unknown or already finished item is
        /// ignored. The cancel mark is added before the kill, so the download's catch block, which
        /// can run as soon as the process dies, already sees it. If killing throws, the mark is
        /// removed again.
        /// </summary>
        public void CancelDownload(DownloadItem item)
        {
            if (!_activeDownloads.TryGetValue(item, out var process)) return;
            try
            {
                _canceledDownloads.Add(item);
                TerminateProcessTree(process);
                item.Status = DownloadStatus.Canceled;
                LogAction?.Invoke($"Canceled download: {item.Title}", "INFO");
            }
            catch (Exception ex)
            {
                _canceledDownloads.Remove(item);
                LogAction?.Invoke($"Failed to cancel download: {ex.Message}", "ERROR");
            }
        }

        /// <summary>
        /// taskkill /T /F forcibly ends the process together with every child it started, such as
        /// FFmpeg, and the call waits up to 5000 ms for taskkill itself. Process.Kill on yt-dlp
        /// alone is the fallback, used only when starting taskkill throws. A process that has
        /// already exited is left alone.
        /// </summary>
        private static void TerminateProcessTree(Process process)
        {
            if (process == null || process.HasExited) return;

            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = "taskkill.exe",
                    Arguments = $"/PID {process.Id} /T /F",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                using (var killer = Process.Start(startInfo))
                {
                    // Process.Start can return null here, and the null-conditional call skips the
                    // wait in that case.
                    killer?.WaitForExit(5000);
                }
            }
            catch
            {
                if (!process.HasExited)
                    process.Kill();
            }
        }

        /// <summary>
        /// Runs for every output line, on the UI thread. One line can match several patterns, so
        /// later steps can overwrite status and progress set by earlier ones. Lines that arrive
        /// after a cancel or a pause are ignored.
        /// </summary>
        private void ParseDownloadProgress(DownloadItem item, string line)
        {
            // Dispatcher.Invoke blocks the reading thread until the UI thread has applied the
            // line, so lines from one stream are applied in the order they arrive.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (item.Status == DownloadStatus.Canceled || item.Status == DownloadStatus.Paused)
                    return;

                // Extract Duration (prefer FFmpeg total duration)
                var durationPattern = @"Duration:\s(\d{2}:\d{2}:\d{2}\.\d{2})";
                // Reads FFmpeg's input banner. "Duration: 00:03:25.47" gives DurationSeconds 205
                // (the int cast drops the fraction) and Duration "00:03:25".
                var durationMatch = Regex.Match(line, durationPattern);

                if (durationMatch.Success &&
                    TimeSpan.TryParse(durationMatch.Groups[1].Value, out var totalDuration))
                {
                    item.DurationSeconds = (int)totalDuration.TotalSeconds;
                    item.Duration = TimeSpan.FromSeconds(item.DurationSeconds)
                                            .ToString(@"hh\:mm\:ss");
                }

                // Extract FFmpeg conversion progress using time=
                var timePattern = @"time=(\d{2}:\d{2}:\d{2}\.\d{2})";
                var timeMatch = Regex.Match(line, timePattern);

                // Requires a known duration, which also rules out dividing by zero. With 205
                // seconds, "time=00:01:42.50" gives 102.5 / 205 * 100 = 50 percent, clamped to
                // 0–100, and the status switches to Converting.
                if (timeMatch.Success &&
                    item.DurationSeconds > 0 &&
                    TimeSpan.TryParse(timeMatch.Groups[1].Value, out var currentTime))
                {
                    double conversionProgress = (currentTime.TotalSeconds / item.DurationSeconds) * 100.0;
                    item.Progress = Math.Min(100, Math.Max(0, conversionProgress));
                    item.Status = DownloadStatus.Converting;
                }

                // Extract final output size from FFmpeg (format: size=    14122kB)
                var sizePattern = @"size=\s*(\d+)kB";
                // "size=    14122kB" gives FileSize "14122kB". A speed match later on the same
                // line would overwrite it.
                var sizeMatch = Regex.Match(line, sizePattern);

                if (sizeMatch.Success)
                {
                    item.FileSize = sizeMatch.Groups[1].Value + "kB";
                }

                // Any line containing "extractaudio", in any letter case, switches the status to
                // Converting. A later download-progress match on the same line switches it back.
                if (line.Trim().ToLower().Contains("extractaudio"))
                {
                    item.Status = DownloadStatus.Converting;
                }

                // yt-dlp progress
                var progressPattern = @"\[download\]\s+(\d+\.?\d*)%";
                // "[download]  45.3% of 10.00MiB at 1.20MiB/s ETA 00:07" gives 45.3. Parsing with
                // the invariant culture keeps the '.' a decimal point under any locale. A match
                // also sets the status back to Downloading, overriding Converting.
                var match = Regex.Match(line, progressPattern);

                if (match.Success && double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var progress))
                {
                    item.Progress = Math.Min(100, Math.Max(0, progress));
                    item.Status = DownloadStatus.Downloading;
                }

                // Speed and ETA
                var speedPattern = @"of (.*?) at (.*?) ETA (.*)";
                // On the same example line, FileSize becomes "10.00MiB", Speed "1.20MiB/s" and ETA
                // "00:07". The lazy groups stop at the first " at " and the first " ETA ".
                var speedMatch = Regex.Match(line, speedPattern);

                if (speedMatch.Success)
                {
                    item.FileSize = speedMatch.Groups[1].Value.Trim();
                    item.Speed = speedMatch.Groups[2].Value.Trim();
                    item.ETA = speedMatch.Groups[3].Value.Trim();
                }

                // Destination file
                var destPattern = @"\[download\] Destination: (.+)";
                var destMatch = Regex.Match(line, destPattern);

                if (destMatch.Success)
                {
                    // This is the temp-named destination; on success StartDownloadAsync replaces
                    // it with the final path.
                    item.OutputPath = destMatch.Groups[1].Value.Trim();
                }

                var alreadyPattern = @"\[download\] (.+) has already been downloaded";
                var alreadyMatch = Regex.Match(line, alreadyPattern);

                if (alreadyMatch.Success)
                {
                    // A file yt-dlp reports as already present is treated as finished at once.
                    item.OutputPath = alreadyMatch.Groups[1].Value.Trim();
                    item.Status = DownloadStatus.Completed;
                    item.Progress = 100;
                }

                // Completion detection
                if (line.Contains("[download] 100%") ||
                    line.Contains("has already been downloaded") ||
                    line.Contains("Download completed"))
                {
                    // Forces 100 percent. The status becomes Completed unless a conversion is
                    // running. A "[download] 100%" line first matched the progress pattern above,
                    // which set the status to Downloading, so that line always ends as Completed.
                    item.Progress = 100;
                    if (item.Status != DownloadStatus.Converting)
                    {
                        item.Status = DownloadStatus.Completed;
                    }
                }
            });
        }

        /// <summary>
        /// Pause only kills the process, and partial files stay in the temp folder. The item stays
        /// Paused: later output lines are ignored, and StartDownloadAsync's catch leaves it as it is.
        /// </summary>
        public void PauseDownload(DownloadItem item)
        {
            if (_activeDownloads.TryGetValue(item, out var process))
            {
                try
                {
                    TerminateProcessTree(process);
                    // Unlike a cancel, no mark is added to _canceledDownloads. The Paused status
                    // alone stops the download's catch block from reporting a failure.
                    _activeDownloads.Remove(item);
                    item.Status = DownloadStatus.Paused;
                    LogAction?.Invoke($"Download paused: {item.Title}", "INFO");
                }
                catch (Exception ex)
                {
                    LogAction?.Invoke($"Failed to pause download: {ex.Message}", "ERROR");
                }
            }
        }

        /// <summary>
        /// Starts a new run of the same item and returns at its first await. StartDownloadAsync
        /// catches its own exceptions and reports the outcome only through the item's status.
        /// </summary>
        public void ResumeDownload(DownloadItem item)
        {
            LogAction?.Invoke($"Resuming download: {item.Title}", "INFO");
            StartDownloadAsync(item);
        }

        /// <summary>
        /// Collects non-empty lines from stdout and stderr separately. It returns the stdout text
        /// after exit code 0, and otherwise logs the stderr text and throws it as the exception
        /// message, which may be empty.
        /// </summary>
        private async Task<string> RunYtDlpAsync(string arguments)
        {
            using var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = _ytDlpPath,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            };

            var output = new StringBuilder();
            var error = new StringBuilder();

            process.OutputDataReceived += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                    output.AppendLine(e.Data);
            };

            process.ErrorDataReceived += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Data))
                    error.AppendLine(e.Data);
            };

            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // The parameterless WaitForExit also waits for both asynchronous readers to finish, so
            // both builders are complete before they are read.
            await Task.Run(() => process.WaitForExit());

            if (process.ExitCode != 0)
            {
                var errorMsg = error.ToString();
                LogAction?.Invoke($"yt-dlp error: {errorMsg}", "ERROR");
                throw new Exception(errorMsg);
            }

            return output.ToString();
        }

        /// <summary>
        /// Expects a format such as "mp4 1080p" or "mp3 192k": the first word is the container or
        /// audio type, the second the quality, both lowercased. With fewer than two words, or a
        /// type outside both lists, the response is returned as constructed, with no command set.
        /// </summary>
        private YtDlpCommandResponse PrepareDownloadCommand(string format, string url, DownloadItem item)
        {
            var response = new YtDlpCommandResponse();
            var formatParts = format.Split(' ');

            if (formatParts.Length < 2) return response;

            string type = formatParts[0].ToLower();
            string quality = formatParts[1].ToLower();

            // Resolve physical installation paths for active execution tools
            string ffmpegExe = Info.FFMpeg;
            // The FFmpeg and Deno options are added only when the files exist on disk; otherwise
            // the options are left out entirely.
            string ffmpegLoc = File.Exists(ffmpegExe) ? $"--ffmpeg-location \"{ffmpegExe}\"" : "";

            string denoExe = Info.DenoFile;
            string denoLoc = File.Exists(denoExe) ? $"--js-runtimes deno:\"{denoExe}\"" : "";

            // Stability modifiers: 
            // --concurrent-fragments 10: Downloads 10 video chunks simultaneously (significantly faster)
            // --fixup never: Completely disables FFmpeg from attempting sub-fragment timestamp repairs
            string ffmpegLogStats = " --verbose --no-mtime --progress --live-from-start --newline --no-playlist --concurrent-fragments 10 --fixup never --ppa \"ExtractAudio+ffmpeg:-stats\" ";

            // Video types are merged into the chosen container; audio types go through yt-dlp's -x
            // audio extraction instead.
            bool isVideo = type == "mp4" || type == "mkv" || type == "webm";
            bool isAudio = type == "mp3" || type == "aac" || type == "wav" || type == "m4a";

            if (isVideo)
            {
                response.Extension = type;

                if (quality == "best")
                {
                    // Best video plus the best m4a audio, or else the best single file that
                    // already holds both.
                    response.Command = $"-f \"bv+ba[ext=m4a]/b\" --merge-output-format {type} {ffmpegLogStats} {ffmpegLoc} {denoLoc}";
                }
                else
                {
                    // "1080p" becomes 1080 for the height filters. The selector tries a capped
                    // video plus m4a audio, then a capped single file, then the worst video plus
                    // the best audio.
                    string resLimit = quality.Replace("p", "");
                    response.Command = $"-f \"bv*[height<={resLimit}]+ba[ext=m4a]/b[height<={resLimit}] / wv*+ba/w\" --merge-output-format {type} {ffmpegLogStats} {ffmpegLoc} {denoLoc}";
                }
            }
            else if (isAudio)
            {
                response.Extension = type;

                if (quality == "best")
                {
                    // "best" audio is requested at 320k; any other quality word is passed through
                    // unchanged.
                    response.Command = $"-x --audio-format {type} --audio-quality 320k {ffmpegLogStats} {ffmpegLoc} {denoLoc}";
                }
                else
                {
                    response.Command = $"-x --audio-format {type} --audio-quality {quality} {ffmpegLogStats} {ffmpegLoc} {denoLoc}";
                }
            }

            return response;
        }

        private YtDlpCommandResponse GetYtDlpCommand(string format)
        {
            var response = new YtDlpCommandResponse();

            if (format.Contains("mp4"))
            {
                var quality = format.Split(' ')[1];
                switch (quality)
                {
                    case "240p": response.Command = "-f 'bv*[height<=240]+ba' --merge-output-format mp4"; break;
                    case "360p": response.Command = "-f 'bv*[height<=360]+ba' --merge-output-format mp4"; break;
                    case "480p": response.Command = "-f 'bv*[height<=480]+ba' --merge-output-format mp4"; break;
                    case "720p": response.Command = "-f 'bv*[height<=720]+ba' --merge-output-format mp4"; break;
                    case "1080p": response.Command = "-f 'bv*[height<=1080]+ba' --merge-output-format mp4"; break;
                    case "2160p": response.Command = "-f 'bv*[height<=2160]+ba' --merge-output-format mp4"; break;
                    default: response.Command = "-f 'bv*+ba/b' --merge-output-format mp4"; break;
                }
                response.Extension = "mp4";
            }
            else if (format.Contains("mp3"))
            {
                var quality = format.Split(' ')[1];
                switch (quality)
                {
                    case "128k": response.Command = "-x --audio-format mp3 --audio-quality 128k"; break;
                    case "192k": response.Command = "-x --audio-format mp3 --audio-quality 192k"; break;
                    case "320k": response.Command = "-x --audio-format mp3 --audio-quality 320k"; break;
                    default: response.Command = "-x --audio-format mp3 --audio-quality 0"; break;
                }
                response.Extension = "mp3";
            }

            return response;
        }

        /// <summary>
        /// Picks the entry with a url, sorted first by width and then by height, with missing sizes
        /// counted as 0, and strips the query string from its URL. A missing or empty token gives
        /// null. So does any error, such as a null url making the Uri constructor throw.
        /// </summary>
        private string GetBestThumbnail(JToken thumbnails)
        {
            if (thumbnails == null || !thumbnails.HasValues)
            {
                LogAction?.Invoke("No thumbnails available", "WARNING");
                return null;
            }

            try
            {
                var thumbnailsArray = thumbnails as JArray;
                if (thumbnailsArray != null && thumbnailsArray.Count > 0)
                {
                    // First, let's see all the thumbnails we have
                    LogAction?.Invoke($"Found {thumbnailsArray.Count} thumbnails", "INFO");

                    // Pick the largest thumbnail
                    var bestThumb = thumbnailsArray
                        .Where(t => t["url"] != null)
                        .OrderByDescending(t => t["width"]?.ToObject<int?>() ?? 0)
                        .ThenByDescending(t => t["height"]?.ToObject<int?>() ?? 0)
                        .FirstOrDefault();

                    var url = bestThumb?["url"]?.ToString();
                    LogAction?.Invoke($"Selected thumbnail URL: {url}", "INFO");
                    // Remove query string
                    return new Uri(url).GetLeftPart(UriPartial.Path);
                }
            }
            catch (Exception ex)
            {
                LogAction?.Invoke($"Error getting best thumbnail: {ex.Message}", "ERROR");
            }

            return null;
        }

        /// <summary>
        /// Returns "Unknown" for null. 3725 seconds gives "1:02:05" and 125 seconds gives "2:05".
        /// Hours come from TotalHours, so durations over a day keep counting up instead of
        /// wrapping.
        /// </summary>
        private string FormatDuration(double? seconds)
        {
            if (!seconds.HasValue) return "Unknown";

            var timeSpan = TimeSpan.FromSeconds(seconds.Value);
            if (timeSpan.TotalHours >= 1)
            {
                return $"{(int)timeSpan.TotalHours}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
            }
            else
            {
                return $"{timeSpan.Minutes}:{timeSpan.Seconds:D2}";
            }
        }

        /// <summary>
        /// 1,234,567 gives "1.2M views", 1,500 gives "1.5K views", and 999 gives "999 views". F1
        /// rounds, so 999,999 gives "1000.0K views", and the decimal separator follows the current
        /// culture.
        /// </summary>
        private string FormatViewCount(long? viewCount)
        {
            if (!viewCount.HasValue) return "Unknown";

            if (viewCount >= 1000000)
            {
                return $"{(viewCount / 1000000.0):F1}M views";
            }
            else if (viewCount >= 1000)
            {
                return $"{(viewCount / 1000.0):F1}K views";
            }
            else
            {
                return $"{viewCount} views";
            }
        }

        /// <summary>
        /// Expects eight digits in year, month, day order, as yt-dlp's upload_date field uses. Any
        /// other length, non-digits or an impossible date such as month 13 gives "Unknown". The
        /// month name follows the current culture.
        /// </summary>
        private string FormatUploadDate(string dateString)
        {
            if (string.IsNullOrEmpty(dateString) || dateString.Length != 8)
                return "Unknown";

            try
            {
                var year = dateString.Substring(0, 4);
                var month = dateString.Substring(4, 2);
                var day = dateString.Substring(6, 2);

                var date = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
                return date.ToString("MMM dd, yyyy");
            }
            catch
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// Replaces each character that is invalid in a file name with '_' and truncates to 200
        /// characters. The extension and any " (n)" suffix are added after this limit. Null or
        /// empty input gives "download".
        /// </summary>
        private string SafeFileName(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return "download";

            var invalidChars = Path.GetInvalidFileNameChars();
            var safeName = new string(filename.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());

            // Limit length
            if (safeName.Length > 200)
            {
                safeName = safeName.Substring(0, 200);
            }

            return safeName;
        }
        /// <summary>
        /// Removes every character above U+007F, which includes accented letters as well as emoji;
        /// "Café ☕" becomes "Caf ". A null input throws ArgumentNullException from Regex.Replace.
        /// </summary>
        private string SanitizeFileName(string filename)
        {
            // Remove emojis and other high Unicode characters
            return Regex.Replace(filename, @"[^\u0000-\u007F]+", string.Empty);
        }
    }
}
