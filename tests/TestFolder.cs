using System;
using System.IO;
using System.Threading;
using Solrovan.CurplayTransmitter.Common;
using Xunit;

// Config.Instance and the log are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Solrovan.CurplayTransmitter.Tests
{
    /// <summary>
    /// A fresh temporary folder with a cur_playing.xml, a settings file and an output path.
    /// </summary>
    class TestFolder
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cpt-" + Guid.NewGuid().ToString("N"));

        public TestFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string CurPlaying => File("cur_playing.xml");

        public string Output => File("out.txt");

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        public void WriteCurPlaying(params string[] elems)
        {
            System.IO.File.WriteAllText(CurPlaying, "<ELEM_LIST>" + string.Join("", elems) + "</ELEM_LIST>");
        }

        public static string Elem(string status, string type, string title, string player = "Studio1", string retransmission = "0")
        {
            return $"<ELEM STATUS=\"{status}\" PLAYER_NAME=\"{player}\"><TYPE>{type}</TYPE><NAME>{title}</NAME>" +
                $"<ARTIST>Artist</ARTIST><RETRANSMISSION>{retransmission}</RETRANSMISSION></ELEM>";
        }

        /// <summary>
        /// Settings naming this folder's cur_playing.xml, with a [Text] output to out.txt (UTF-8
        /// without BOM) unless the extra text has its own [Text] section.
        /// </summary>
        public Config Config(string extra, string playerName = "")
        {
            var text = extra.Contains("[Text]") ? "" : $"[Text]\nPath={Output}\nEncoding=UTF-8*\n";
            System.IO.File.WriteAllText(File("d2cptsvc.ini"), $"[Xml]\nSource={CurPlaying}\nPlayerName={playerName}\n{text}{extra}");
            return new Config(File("d2cptsvc.ini"));
        }

        public string ReadOutput(string name = "out.txt")
        {
            try
            {
                return System.IO.File.ReadAllText(File(name));
            }
            catch (IOException)
            {
                return null;
            }
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            var until = DateTime.Now.AddSeconds(15);
            while (!condition() && DateTime.Now < until)
                Thread.Sleep(50);
            Assert.True(condition(), "Timed out waiting for " + what);
        }
    }
}
