/*
 * Checks that moving an item from Downloading to Paused raises a change for ProgressText and
 * leaves that text empty, so a bound progress label clears when a download is paused.
 */
using System.Collections.Generic;
using Xunit;

namespace YTDDownloader.Tests
{
    public class DownloadItemTests
    {
        [Fact]
        public void Status_LeavingDownloading_RefreshesProgressText()
        {
            var item = new DownloadItem { Status = DownloadStatus.Downloading, Progress = 42 };
            var raised = new List<string>();
            item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            item.Status = DownloadStatus.Paused;

            Assert.Contains(nameof(DownloadItem.ProgressText), raised);
            Assert.Equal("", item.ProgressText);
        }
    }
}
