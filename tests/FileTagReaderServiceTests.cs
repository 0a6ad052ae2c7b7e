/*
 * Each test makes files in its own random temp folder and tags them with user.System.* extended
 * attributes through setxattr. It reads them through one FileTagReaderService, and Dispose stops
 * the service and deletes the folder. The Shell32Stub ShellApplication classes read those
 * attributes back, splitting keywords on ';' and parsing the rating as a number.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using SolreVia.Shell;
using Xunit;

namespace SolreVia.Tests
{
    /// <summary>
    /// Reads through FileTagReaderService, with the shell's stand-in beside the tests reading the
    /// files' extended attributes.
    /// </summary>
    public class FileTagReaderServiceTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly FileTagReaderService _service = new FileTagReaderService();

        [DllImport("libc", SetLastError = true)]
        private static extern int setxattr(string path, string name, byte[] value, UIntPtr size, int flags);

        /// <summary>
        /// A null argument sets no attribute, so that shell property reads as missing; setxattr
        /// with flags 0 creates or replaces the attribute and must return 0.
        /// </summary>
        private string MakeFile(string name, string keywords = null, string comment = null, string rating = null)
        {
            Directory.CreateDirectory(_folder);
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, "");
            foreach (var attribute in new[] { ("Keywords", keywords), ("Comment", comment), ("Rating", rating) })
            {
                if (attribute.Item2 == null)
                    continue;
                byte[] value = Encoding.UTF8.GetBytes(attribute.Item2);
                Assert.Equal(0, setxattr(path, "user.System." + attribute.Item1, value, (UIntPtr)value.Length, 0));
            }
            return path;
        }

        public void Dispose()
        {
            // This also runs after ReadsAgainAfterEachStop's last stop, so stopping an already
            // stopped service must not fail.
            _service.StopService();
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        [Fact]
        public void ReadsTagsCommentAndRatingThenClearsThemForAnUntaggedOrMissingFile()
        {
            // "75" parses to 75, and the rating bands put 63 to 87 at four stars, so the rating
            // text is "4 Stars".
            string tagged = MakeFile("tagged.jpg", "red;blue", "a comment", "75");
            string untagged = MakeFile("untagged.jpg");

            Assert.True(_service.ReadTags(tagged));
            Assert.Equal(new[] { "red", "blue" }, _service.Tags);
            Assert.Equal("a comment", _service.Comments);
            Assert.Equal(75, _service.RatingNum);
            Assert.Equal("4 Stars", _service.RatingString);

            // An empty file has no attributes, so every result comes back cleared and the read
            // reports false.
            Assert.False(_service.ReadTags(untagged));
            Assert.Empty(_service.Tags);
            Assert.Equal("", _service.Comments);
            Assert.Equal(0, _service.RatingNum);
            Assert.Equal("", _service.RatingString);

            // The missing file still counts as a run: the test expects three reads to give a
            // RunCount of 3.
            Assert.False(_service.ReadTags(Path.Combine(_folder, "missing.jpg")));
            Assert.Equal(3, _service.RunCount);
        }

        /// <summary>
        /// A stop that signalled twice let the next read return before the fresh worker had
        /// read; that is a race, so it is tried over many stops.
        /// </summary>
        [Fact]
        public void ReadsAgainAfterEachStop()
        {
            string tagged = MakeFile("tagged.jpg", "red");

            for (int i = 0; i < 50; i++)
            {
                // The loop index in the message shows after how many stops a read failed.
                Assert.True(_service.ReadTags(tagged), "read after " + i + " stops");
                Assert.Equal(new[] { "red" }, _service.Tags);
                _service.StopService();
            }
        }
    }
}
