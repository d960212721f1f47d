/*
 * Checks log cleanup: a log file older than the [Log] Days setting is deleted when a day's first
 * record is written, and a younger file stays.
 */
using System;
using System.IO;
using System.Reflection;
using Solrovan.CurplayTransmitter.Common;
using Solrovan.CurplayTransmitter.Helpers;
using Xunit;

namespace Solrovan.CurplayTransmitter.Tests
{
    public class LogTests
    {
        [Fact]
        public void FilesOlderThanTheDaysSettingAreDeleted()
        {
            // Five days old is more than Days=4, so this file is expected to be deleted.
            var old = Path.Combine(FileHelper.ServiceDirectory, string.Format(Log.FILE_NAME_PATTERN, DateTime.Now.AddDays(-5).ToString("yyyy.MM.dd")));
            // Three days old is within the four days, so this file must survive.
            var recent = Path.Combine(FileHelper.ServiceDirectory, string.Format(Log.FILE_NAME_PATTERN, DateTime.Now.AddDays(-3).ToString("yyyy.MM.dd")));
            File.WriteAllText(old, "old");
            File.WriteAllText(recent, "recent");
            Config.Instance = new TestFolder().Config("[Log]\nDays=4\n");

            // The cleanup runs with the first record of a day; the test makes this the first.
            typeof(Log).GetField("_lastRecordDate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.MinValue);
            Log.Write("Проверка очистки логов");

            // Deletion is polled for, not assumed to be finished when Write returns.
            TestFolder.WaitFor(() => !File.Exists(old), "the old log to be deleted");
            Assert.True(File.Exists(recent));
            // The test removes its own file so that it is not left in the service folder.
            File.Delete(recent);
        }
    }
}
