/*
 * These tests pin down how LanguageCatalog normalizes codes, translates English keys and maps
 * translated text back to those keys. The window depends on that round trip because it translates
 * its labels in place.
 */
using System;
using System.Linq;
using Xunit;

namespace YTDDownloader.Tests
{
    public class LanguageCatalogTests
    {
        [Fact]
        public void Normalize_AcceptsListedCodesOnly()
        {
            // Surrounding spaces are trimmed and upper case is accepted.
            Assert.Equal("es", LanguageCatalog.Normalize(" ES "));
            // Unlisted, blank and null codes all fall back to "en".
            Assert.Equal("en", LanguageCatalog.Normalize("xx"));
            Assert.Equal("en", LanguageCatalog.Normalize("  "));
            Assert.Equal("en", LanguageCatalog.Normalize(null));
        }

        [Fact]
        public void Translate_FallsBackToEnglish()
        {
            Assert.Equal("Descargas", LanguageCatalog.Translate("es", "Downloads"));
            // When the given code supplies no entry for a key, the English key itself comes back.
            Assert.Equal("Batch queue", LanguageCatalog.Translate("de", "Batch queue"));
            Assert.Equal("Downloads", LanguageCatalog.Translate("xx", "Downloads"));
            Assert.Equal("Downloads", LanguageCatalog.Translate("en", "Downloads"));
            // An empty key yields an empty string.
            Assert.Equal("", LanguageCatalog.Translate("es", ""));
        }

        [Fact]
        public void ResolveEnglish_TurnsTranslatedTextBackIntoItsKey()
        {
            // ResolveEnglish accepts either a translation or the English key.
            Assert.Equal("Downloads", LanguageCatalog.ResolveEnglish("Descargas"));
            Assert.Equal("Downloads", LanguageCatalog.ResolveEnglish("Downloads"));
            // Text that is neither a key nor a translation, such as a folder path, passes through
            // unchanged.
            Assert.Equal("C:\\Videos", LanguageCatalog.ResolveEnglish("C:\\Videos"));
        }

        [Fact]
        public void HasTranslation_CountsKeysOfAnyTable()
        {
            Assert.True(LanguageCatalog.HasTranslation("Please wait..."));
            // Only English keys count, so a translated value is not reported as having a
            // translation.
            Assert.False(LanguageCatalog.HasTranslation("Descargas"));
            Assert.False(LanguageCatalog.HasTranslation(""));
        }

        // The window translates its labels in place, so switching language needs each label's
        // translation to lead back to the same key.
        [Fact]
        public void WindowLabels_SurviveEveryLanguageSwitch()
        {
            var labels = new[]
            {
                "Downloads", "Search", "Library", "Settings", "Log", "Get video",
                "Default format for newly added downloads", "Add to Queue", "Language", "Download folder",
                "Browse", "Add download items to Library", "Use proxy", "Test", "Use cookies for downloads",
                "Select", "Clear", "No cookie file selected", "Use account for downloads", "Website",
                "Username", "Password", "Add", "Delete All Accounts", "Save", "App initialized successfully"
            };
            // Every listed language is checked, English included.
            foreach (var language in LanguageCatalog.AvailableLanguages)
            {
                foreach (var label in labels)
                {
                    // If two keys shared one translation in a language, resolving would return the
                    // wrong key and this assertion would fail.
                    Assert.Equal(label, LanguageCatalog.ResolveEnglish(LanguageCatalog.Translate(language.Code, label)));
                }
            }
        }

        [Fact]
        public void Translations_KeepFormatPlaceholders()
        {
            foreach (var language in LanguageCatalog.AvailableLanguages)
            {
                // Each translation must keep the placeholders 0, 1 and 2. A dropped placeholder
                // fails Contains, and an out-of-range index makes string.Format throw.
                var text = string.Format(LanguageCatalog.Translate(language.Code, "{0} item(s) - page {1} of {2}"), 7, 8, 9);
                Assert.Contains("7", text);
                Assert.Contains("8", text);
                Assert.Contains("9", text);
            }
        }
    }
}
