/*
 * These tests check that LibraryItem derives a thumbnail URL from its video URL, falling back to a
 * bundled image. They also check that JSON serialization keeps the stored fields and leaves the
 * derived thumbnail out.
 */
using System;
using Newtonsoft.Json;
using Xunit;

namespace YTDDownloader.Tests
{
    public class LibraryItemTests
    {
        /// <summary>
        /// Watch, short-link, shorts and scheme-less URLs all yield the id, without query tails
        /// such as t or si.
        /// </summary>
        [Theory]
        [InlineData("https://www.youtube.com/watch?v=dQw4w9WgXcQ&t=5", "dQw4w9WgXcQ")]
        [InlineData("https://youtu.be/dQw4w9WgXcQ?si=abc", "dQw4w9WgXcQ")]
        [InlineData("https://www.youtube.com/shorts/dQw4w9WgXcQ", "dQw4w9WgXcQ")]
        [InlineData("youtube.com/watch?v=dQw4w9WgXcQ", "dQw4w9WgXcQ")]
        public void ThumbnailSource_FindsTheVideoId(string url, string id)
        {
            var item = new LibraryItem { Url = url };

            Assert.Equal($"https://img.youtube.com/vi/{id}/mqdefault.jpg", item.ThumbnailSource);
        }

        /// <summary>
        /// A too-short id, a non-YouTube host and a null URL all get the default image.
        /// </summary>
        [Theory]
        [InlineData("https://www.youtube.com/watch?v=short")]
        [InlineData("https://example.com/video")]
        [InlineData(null)]
        public void ThumbnailSource_FallsBackToTheDefaultImage(string url)
        {
            Assert.Equal("Assets/default.png", new LibraryItem { Url = url }.ThumbnailSource);
        }

        [Fact]
        public void JsonRoundTrip_KeepsIdAndAddedOn_AndLeavesThumbnailOut()
        {
            var item = new LibraryItem { Title = "Song", Url = "https://youtu.be/dQw4w9WgXcQ", AddedOn = new DateTime(2026, 1, 2, 3, 4, 5) };

            var json = JsonConvert.SerializeObject(item);
            var copy = JsonConvert.DeserializeObject<LibraryItem>(json);

            // ThumbnailSource is computed from Url, so it is not written to JSON.
            Assert.DoesNotContain("ThumbnailSource", json);
            // Id survives the round trip rather than being regenerated.
            Assert.Equal(item.Id, copy.Id);
            Assert.Equal(item.AddedOn, copy.AddedOn);
            Assert.Equal("Song", copy.Title);
        }
    }
}
