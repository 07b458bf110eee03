/*
 * Enumerates the states a download can take, including pause and conversion.
 */
namespace YTDDownloader
{
    public enum DownloadStatus
    {
        Ready,
        Downloading,
        Paused,
        Completed,
        Failed,
        Canceled,
        Converting
    }
}
