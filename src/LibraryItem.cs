/*
 * Describes one entry in the download library and is serialized with Newtonsoft.Json. Id and
 * AddedOn get fresh values at construction, and deserialization replaces them with stored values
 * when those exist. Setters raise PropertyChanged. Changing Url also raises ThumbnailSource, which
 * is built from the video id parsed out of Url and is left out of the JSON.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace YTDDownloader
{
    public class LibraryItem : INotifyPropertyChanged
    {
        private string _title;
        private string _url;
        private string _type;
        private string _filePath;
        private int _downloadCount;
        private DateTime? _lastDownloadedOn;

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString("N");
        public DateTime AddedOn { get; set; } = DateTime.Now;
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Url
        {
            get => _url;
            set
            {
                _url = value;
                OnPropertyChanged(nameof(Url));
                // ThumbnailSource is computed from Url, so bound images need this notice.
                OnPropertyChanged(nameof(ThumbnailSource));
            }
        }

        public string Type
        {
            get => _type;
            set
            {
                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        public string FilePath
        {
            get => _filePath;
            set
            {
                _filePath = value;
                OnPropertyChanged(nameof(FilePath));
            }
        }

        public int DownloadCount
        {
            get => _downloadCount;
            set
            {
                _downloadCount = value;
                OnPropertyChanged(nameof(DownloadCount));
            }
        }

        public DateTime? LastDownloadedOn
        {
            get => _lastDownloadedOn;
            set
            {
                _lastDownloadedOn = value;
                OnPropertyChanged(nameof(LastDownloadedOn));
            }
        }

        public string AddedOnText => AddedOn.ToString("yyyy-MM-dd HH:mm");

        [JsonIgnore]
        public string ThumbnailSource
        {
            get
            {
                var videoId = GetYouTubeVideoId(Url);
                // Any id that is null, empty or whitespace falls back to the bundled placeholder
                // image.
                return !string.IsNullOrWhiteSpace(videoId)
                    ? $"https://img.youtube.com/vi/{videoId}/mqdefault.jpg"
                    : "Assets/default.png";
            }
        }

        private static string GetYouTubeVideoId(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            // Absolute URIs are tried in this order: youtu.be host, then a /shorts/ path, then a
            // v= query parameter.
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                if (string.Equals(uri.Host, "youtu.be", StringComparison.OrdinalIgnoreCase))
                {
                    return uri.AbsolutePath.Trim('/').Split('/').FirstOrDefault();
                }

                var shortsMatch = Regex.Match(uri.AbsolutePath, @"/shorts/([a-zA-Z0-9_-]{11})", RegexOptions.IgnoreCase);
                if (shortsMatch.Success)
                {
                    return shortsMatch.Groups[1].Value;
                }

                // v= must begin the query or follow &, so "?list=x&v=..." matches while "?xv=..."
                // does not.
                var queryMatch = Regex.Match(uri.Query, @"[?&]v=([a-zA-Z0-9_-]{11})", RegexOptions.IgnoreCase);
                if (queryMatch.Success)
                {
                    return queryMatch.Groups[1].Value;
                }
            }

            // Reached for strings that are not absolute URIs, such as "youtube.com/watch?v=..."
            // with no scheme, and for absolute ones that matched no branch above.
            var fallbackMatch = Regex.Match(url, @"(?:youtu\.be/|youtube\.com/(?:watch\?.*v=|shorts/))([a-zA-Z0-9_-]{11})", RegexOptions.IgnoreCase);
            return fallbackMatch.Success ? fallbackMatch.Groups[1].Value : null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
} 
