using System.IO;

namespace YTDDownloader
{
    /// <summary>
    /// Paths of the external tools. They live in the writable AppData folder, because the yt-dlp
    /// updater replaces its executable in place. ffmpeg and deno are optional.
    /// </summary>
    public static class Info
    {
        public static string YTDLP => Path.Combine(AppPaths.AppDataPath, "yt-dlp.exe");
        public static string FFMpeg => Path.Combine(AppPaths.AppDataPath, "ffmpeg.exe");
        public static string DenoFile => Path.Combine(AppPaths.AppDataPath, "deno.exe");
    }
}
