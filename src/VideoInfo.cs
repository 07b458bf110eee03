/*
 * Holds text metadata for a single video, or for a playlist whose items nest in Entries as the
 * same type.
 */
using System.Collections.Generic;

namespace YTDDownloader
{
    public class VideoInfo
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public string Duration { get; set; }
        public string Thumbnail { get; set; }
        public string Channel { get; set; }
        public string ViewCount { get; set; }
        public string UploadDate { get; set; }

        public bool IsPlaylist { get; set; }
        public string PlaylistTitle { get; set; }
        /// <summary>
        /// Starts as an empty list, so enumerating it needs no null check.
        /// </summary>
        public List<VideoInfo> Entries { get; set; } = new List<VideoInfo>();
    }
}
