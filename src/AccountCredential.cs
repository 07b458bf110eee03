namespace YTDDownloader
{
    /// <summary>
    /// A saved login. Only the first account in AppSettings.Accounts is passed to yt-dlp.
    /// </summary>
    public class AccountCredential
    {
        public string Website { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
