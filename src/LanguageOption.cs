/*
 * Holds a language code with its display name.
 */
namespace YTDDownloader
{
    public class LanguageOption
    {
        public string Code { get; set; }
        public string DisplayName { get; set; }
    }
}
