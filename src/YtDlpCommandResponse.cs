/*
 * Pairs a command string with a file extension.
 */
namespace YTDDownloader
{
    public class YtDlpCommandResponse
    {
        public string Command { get; set; }
        public string Extension { get; set; }
    }
}
