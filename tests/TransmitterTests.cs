/*
 * Runs Transmitter and the service end to end on temporary folders: each test writes
 * cur_playing.xml, builds settings, and polls the results in text files, a local HTTP listener
 * standing in for Icecast, or today's log file. The tests cover section choice by type letter,
 * player, stopped state and retransmission, and writing text files only on change. They also cover
 * keeping the state after bad XML, pacing a recurring error, and retrying an unreadable source.
 * Run is the shared helper that starts a transmitter and returns the first text written.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Solrovan.CurplayTransmitter.Common;
using Solrovan.CurplayTransmitter.Helpers;
using Solrovan.CurplayTransmitter.Service;
using Xunit;

namespace Solrovan.CurplayTransmitter.Tests
{
    public class TransmitterTests
    {
        /// <summary>
        /// A section's text may use %text%, the base result. For example, Music gives "music
        /// %text%" → "music Artist - T", while News uses only %title% → "news T".
        /// </summary>
        const string PARAMETERS = "[Parameters]\ntext=%artist% - %title%\n" +
            "[Parameters.Commercial]\ntext=ad %text%\n[Parameters.News]\ntext=news %title%\n" +
            "[Parameters.Music]\ntext=music %text%\n[Parameters.Program]\ntext=program %title%\n" +
            "[Parameters.Unknown]\ntext=unknown %title%\n[Parameters.Stopped]\ntext=stopped\n" +
            "[Parameters.Retransmission]\ntext=relay %title%\n";

        [Fact]
        public void ServiceStartWritesTheTextOutputAndStopEndsIt()
        {
            var folder = new TestFolder();
            folder.WriteCurPlaying(TestFolder.Elem("playing", "M", "Song"));
            Config.Instance = folder.Config(PARAMETERS);

            var service = new CurplayTransmitService();
            // OnStart and OnStop are protected members of ServiceBase, so they are called through
            // reflection; OnStart gets an empty argument array.
            typeof(CurplayTransmitService).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { new string[0] });
            TestFolder.WaitFor(() => folder.ReadOutput() == "music Artist - Song", "the output");

            // After the stop, a new item is written. The two-second wait then shows that nothing
            // rewrote the output.
            typeof(CurplayTransmitService).GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
            folder.WriteCurPlaying(TestFolder.Elem("playing", "M", "Next"));
            Thread.Sleep(2000);
            Assert.Equal("music Artist - Song", folder.ReadOutput());
        }

        [Fact]
        public void IcecastGetsTheEscapedUrlWithTheLoginFromEverySection()
        {
            // Port 0 lets the operating system pick a free port. The TCP listener is stopped at
            // once so that HttpListener can bind to that port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                // With Basic authentication, each request's login and password can be read from
                // HttpListenerBasicIdentity.
                listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
                listener.Start();

                var folder = new TestFolder();
                // The XML entity decodes to "&", so the title becomes "Rock & Roll".
                folder.WriteCurPlaying(TestFolder.Elem("playing", "M", "Rock &amp; Roll"));
                var url = $"http://127.0.0.1:{port}/admin/metadata?mount=/live&mode=updinfo&song=";
                // Two Icecast sections each get their own request: [Icecast] sends the base text
                // and [Icecast.2] sends the upper-cased title.
                var config = folder.Config("[Parameters]\ntext=%artist% - %title%\n" +
                    $"[Icecast]\nUrl={url}%text%\nLogin=admin\nPassword=secret\n" +
                    $"[Icecast.2]\nUrl={url}%title(upper)%\nLogin=admin\nPassword=secret\n");

                using (new Transmitter(config))
                {
                    // The two requests may arrive in either order, so they are sorted before the
                    // comparison.
                    var requests = Enumerable.Range(0, 2).Select(i =>
                    {
                        var task = listener.GetContextAsync();
                        Assert.True(task.Wait(15000), "Timed out waiting for a request");
                        var context = task.Result;
                        var identity = (HttpListenerBasicIdentity)context.User.Identity;
                        // The response is closed so that the transmitter's request completes.
                        context.Response.Close();
                        return context.Request.RawUrl + " " + identity.Name + ":" + identity.Password;
                    }).OrderBy(request => request).ToList();

                    // Only the substituted value is escaped: "Artist - Rock & Roll" becomes
                    // Artist%20-%20Rock%20%26%20Roll, while the URL's own & and = stay as written.
                    // The escaped & cannot split the query.
                    Assert.Equal(new[]
                    {
                        "/admin/metadata?mount=/live&mode=updinfo&song=Artist%20-%20Rock%20%26%20Roll admin:secret",
                        "/admin/metadata?mount=/live&mode=updinfo&song=ROCK%20%26%20ROLL admin:secret",
                    }, requests);
                }
            }
        }

        [Fact]
        public void TextOutputsUseTheTemplateAndEncodingAndAreRewrittenOnlyOnChange()
        {
            var folder = new TestFolder();
            var template = "test-template.txt";
            // The template is named relative to the service folder. Its %title(upper)% takes the
            // place of the base text in [Text].
            File.WriteAllText(Path.Combine(FileHelper.ServiceDirectory, template), "Now: %title(upper)%");
            folder.WriteCurPlaying(TestFolder.Elem("playing", "M", "Песня"));
            var config = folder.Config("[Parameters]\ntext=%artist% - %title%\n" +
                $"[Text]\nTemplate={template}\nPath={folder.File("win.txt")}\nEncoding=WIN-1251\n" +
                $"[Text.2]\nPath={folder.File("utf8.txt")}\nEncoding=UTF-8 WITHOUT BOM\n");

            using (var transmitter = new Transmitter(config))
            {
                TestFolder.WaitFor(() => folder.ReadOutput("win.txt") != null && folder.ReadOutput("utf8.txt") != null, "both outputs");
                Thread.Sleep(200);
                // Comparing bytes checks the encodings: the code page 1251 bytes for the first
                // file, and UTF-8 with no BOM for the second, since Encoding.UTF8.GetBytes emits
                // no BOM.
                Assert.Equal(Encoding.GetEncoding(1251).GetBytes("Now: ПЕСНЯ"), File.ReadAllBytes(folder.File("win.txt")));
                Assert.Equal(Encoding.UTF8.GetBytes("Artist - Песня"), File.ReadAllBytes(folder.File("utf8.txt")));

                // Only the artist changes: [Text.2] is rewritten, [Text] keeps what stands there.
                File.WriteAllText(folder.File("win.txt"), "kept");
                // "Artist" appears only in the ARTIST element, so only the artist changes.
                folder.WriteCurPlaying(TestFolder.Elem("playing", "M", "Песня").Replace("Artist", "Другой"));
                TestFolder.WaitFor(() => folder.ReadOutput("utf8.txt") == "Другой - Песня", "the changed output");
                Thread.Sleep(500);
                // "kept" surviving shows that the transmitter compares new text with the text it
                // last produced, not with what the file holds.
                Assert.Equal("kept", folder.ReadOutput("win.txt"));
            }
        }

        /// <summary>
        /// Latin and Cyrillic letters choose the same section: C/Р for commercial, N/Н for news,
        /// M/М for music, P/П for program. An unlisted letter such as X falls to
        /// [Parameters.Unknown].
        /// </summary>
        [Theory]
        [InlineData("C", "ad Artist - T")]
        [InlineData("Р", "ad Artist - T")]
        [InlineData("N", "news T")]
        [InlineData("Н", "news T")]
        [InlineData("M", "music Artist - T")]
        [InlineData("М", "music Artist - T")]
        [InlineData("P", "program T")]
        [InlineData("П", "program T")]
        [InlineData("X", "unknown T")]
        public void TypeLetterSelectsItsSectionOverTheBaseParameters(string type, string expected)
        {
            // The earlier "played" item of type C would give "ad Artist - Old" if it were chosen,
            // so only the playing item counts.
            Assert.Equal(expected, Run(PARAMETERS, "", TestFolder.Elem("played", "C", "Old"), TestFolder.Elem("playing", type, "T")));
        }

        [Fact]
        public void PlayerNameTakesOnlyThatPlayersItem()
        {
            // PlayerName Studio2 selects the second item even though the first item is also
            // playing.
            Assert.Equal("music Artist - Mine", Run(PARAMETERS, "Studio2",
                TestFolder.Elem("playing", "M", "Other", "Studio1"), TestFolder.Elem("playing", "M", "Mine", "Studio2")));
        }

        [Fact]
        public void NoPlayingItemGivesTheStoppedSection()
        {
            // With no item in the "playing" status, the Stopped section's text "stopped" is
            // written.
            Assert.Equal("stopped", Run(PARAMETERS, "", TestFolder.Elem("played", "M", "T"), TestFolder.Elem("next", "M", "T")));
        }

        [Fact]
        public void RetransmissionGivesTheRetransmissionSection()
        {
            // RETRANSMISSION 1 takes the Retransmission section over the Music section that type M
            // would choose.
            Assert.Equal("relay T", Run(PARAMETERS, "", TestFolder.Elem("playing", "M", "T", retransmission: "1")));
        }

        [Fact]
        public void MalformedXmlKeepsTheLastState()
        {
            var folder = new TestFolder();
            folder.WriteCurPlaying(TestFolder.Elem("playing", "M", "T"));
            // Today's log file, in the service folder and named by FILE_NAME_PATTERN, is shared
            // with the other tests.
            var logFile = Path.Combine(FileHelper.ServiceDirectory, string.Format(Log.FILE_NAME_PATTERN, DateTime.Now.ToString("yyyy.MM.dd")));
            using (var transmitter = new Transmitter(folder.Config(PARAMETERS)))
            {
                TestFolder.WaitFor(() => folder.ReadOutput() == "music Artist - T", "the output");
                // The log is shared, so the count before the bad write is the baseline for the
                // check below.
                var errors = CountLogLines(logFile, "имеет неправильный формат");

                // A truncated document is written; the wait is for one more format error line in
                // the log.
                File.WriteAllText(folder.CurPlaying, "<ELEM_LIST><ELEM STATUS=\"playing\">");
                TestFolder.WaitFor(() => CountLogLines(logFile, "имеет неправильный формат") > errors, "the format error in the log");
                // ApplyParameters still gives the last good values: title T, and the text from the
                // Music section.
                Assert.Equal("T / music Artist - T", transmitter.ApplyParameters("%title% / %text%"));
            }
        }

        [Fact]
        public void AnErrorThatRecursEveryPassWaitsForTheNextPass()
        {
            // Under Mono, Path refuses only NUL, so file_name fails on this value on every pass.
            var folder = new TestFolder();
            folder.WriteCurPlaying(TestFolder.Elem("playing", "M", "T"));
            var logFile = Path.Combine(FileHelper.ServiceDirectory, string.Format(Log.FILE_NAME_PATTERN, DateTime.Now.ToString("yyyy.MM.dd")));
            // The log may not exist yet, and then the baseline is zero.
            var errors = File.Exists(logFile) ? CountLogLines(logFile, "Непредвиденное исключение") : 0;
            // The parameter value holds a NUL character, so %bad(file_name)% fails on every pass.
            using (new Transmitter(folder.Config("[Parameters]\nbad=a\0b\ntext=%bad(file_name)%\n")))
            {
                TestFolder.WaitFor(() => CountLogLines(logFile, "Непредвиденное исключение") > errors, "the error in the log");
                Thread.Sleep(1000);
                // One to three new lines in about a second plus the wait show that the error is
                // retried only on later passes and does not repeat at once.
                Assert.InRange(CountLogLines(logFile, "Непредвиденное исключение") - errors, 1, 3);
            }
        }

        [Fact]
        public void ASourceThatCannotBeReadIsRetriedSoon()
        {
            // A folder in place of cur_playing.xml is refused as access denied.
            var folder = new TestFolder();
            // A directory at the source path makes reading the source fail.
            Directory.CreateDirectory(folder.CurPlaying);
            using (new Transmitter(folder.Config(PARAMETERS)))
            {
                // The source becomes readable only after the transmitter has started. The output
                // appearing within the wait shows that the failed read was retried.
                Directory.Delete(folder.CurPlaying);
                folder.WriteCurPlaying(TestFolder.Elem("playing", "M", "Late"));
                TestFolder.WaitFor(() => folder.ReadOutput() == "music Artist - Late", "the output");
            }
        }

        static int CountLogLines(string logFile, string text)
        {
            // FileShare.ReadWrite lets the read open the log while the logger still holds it open
            // for writing.
            using (var stream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                // Contains matches a line whether or not it keeps a trailing carriage return after
                // the split on '\n'.
                return reader.ReadToEnd().Split('\n').Count(line => line.Contains(text));
            }
        }

        /// <summary>
        /// Writes the items to a fresh folder and starts a transmitter with the given parameters
        /// and player name. It waits for out.txt, then returns its text, and disposing ends the
        /// transmitter.
        /// </summary>
        static string Run(string parameters, string playerName, params string[] elems)
        {
            var folder = new TestFolder();
            folder.WriteCurPlaying(elems);
            using (new Transmitter(folder.Config(parameters, playerName)))
            {
                TestFolder.WaitFor(() => folder.ReadOutput() != null, "the output");
                // A short pause before the final read, so the returned text is the file's settled
                // content and not the read that first found the file.
                Thread.Sleep(100);
                return folder.ReadOutput();
            }
        }
    }
}
