/*
 * Covers settings handling: default settings written from a resource when the file is missing, a
 * running Transmitter switching to a new source path after the settings file is edited, and the
 * named text functions applied to sample strings.
 */
using System;
using System.IO;
using Solrovan.CurplayTransmitter.Common;
using Xunit;

namespace Solrovan.CurplayTransmitter.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void MissingSettingsAreWrittenFromTheResourceAndLoaded()
        {
            var folder = new TestFolder();
            // The file does not exist yet in the fresh folder, so the defaults must be written.
            var config = new Config(folder.File("d2cptsvc.ini"));

            // The file content and the loaded values are polled for, not expected at once.
            TestFolder.WaitFor(() => config.Ini["Service"]["Name"].AsString == "d2cptsvc", "the default settings");
            Assert.Contains("[Icecast]", File.ReadAllText(folder.File("d2cptsvc.ini")));
            // 1000 is the timer interval expected from the default settings.
            Assert.Equal(1000, config.TimerInterval);
        }

        [Fact]
        public void TransmitterFollowsANewSourceWhenTheSettingsChange()
        {
            var folder = new TestFolder();
            folder.WriteCurPlaying(TestFolder.Elem("playing", "M", "First"));
            var second = new TestFolder();
            second.WriteCurPlaying(TestFolder.Elem("playing", "M", "Second"));
            // The settings point at the first folder's source. The second folder's file is reached
            // only through the edit below.
            var config = folder.Config("[Parameters]\ntext=%title%\n");

            using (new Transmitter(config))
            {
                TestFolder.WaitFor(() => folder.ReadOutput() == "First", "the first source");
                // Only the source path changes in the file. Out.txt stays in the first folder, so
                // "Second" showing up there proves the new source was read.
                File.WriteAllText(folder.File("d2cptsvc.ini"), File.ReadAllText(folder.File("d2cptsvc.ini")).Replace(folder.CurPlaying, second.CurPlaying));
                TestFolder.WaitFor(() => folder.ReadOutput() == "Second", "the new source");
            }
        }

        [Theory]
        [InlineData("upper", "Rock Песня", "ROCK ПЕСНЯ")]
        [InlineData("lower", "Rock Песня", "rock песня")]
        [InlineData("translit", "Новый Дмитрий, Щука", "Novy Dmitry, Shchuka")]
        [InlineData("xml", "A & <B>", "A &amp; &lt;B&gt;")]
        [InlineData("file_name", "/music/day.mp3", "day.mp3")]
        [InlineData("file_name_without_extension", "/music/day.mp3", "day")]
        [InlineData("no_such_function", "Rock", "Rock")]
        public void TextFunctionsTransformTheText(string func, string text, string expected)
        {
            // An unknown function name returns the text unchanged rather than throwing.
            Assert.Equal(expected, TextFunctions.Apply(text, func));
        }
    }
}
