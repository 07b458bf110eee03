/*
 * Event payload carrying a status message, a progress value and a busy flag.
 */
using System;

namespace YTDDownloader
{
    public class DownloadStatusEventArgs : EventArgs
    {
        public string Message { get; set; }
        public double Progress { get; set; }
        public bool IsBusy { get; set; }
    }
}
