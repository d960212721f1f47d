/*
 * Loads the service's INI settings from a file next to the executable, keeps them under a file
 * watcher, and exposes typed values from it. The constructor loads the file as UTF-8, attaches the
 * change and error handlers, and only then starts the watcher. A reported change is forwarded to
 * OnConfigChanged subscribers with the file's write time and then logged. A missing file is
 * answered by writing the embedded default text to the same path. Any other read error is only
 * logged.
 */
using System;
using System.IO;
using System.Text;

namespace Solrovan.CurplayTransmitter.Common
{
    using Helpers;
    using Properties;
    using Utils;

    /// <summary>
    /// Passed to OnConfigChanged subscribers; ChangedTime is the LastWriteTime reported for the
    /// observed file.
    /// </summary>
    public class ConfigChangedEventArgs : EventArgs
    {
        public DateTime ChangedTime;
    }

    public class Config
    {
        // Static/Constants //

        public static readonly String DEFAULT_CONFIG_NAME = Path.Combine(FileHelper.ServiceDirectory, "d2cptsvc.ini");
        public static Config Instance;

        // Content //

        Ini _ini = new Ini();

        // Config event's

        public event EventHandler<ConfigChangedEventArgs> OnConfigChanged;

        // Constructor/Destructor //

        public Config()
            : this(DEFAULT_CONFIG_NAME)
        { }

        public Config(String fileName)
        {
            // The handlers are attached before StartWatcher, so events raised once the watcher
            // runs reach this class.
            _ini = Ini.Load(fileName, Encoding.UTF8, false);
            _ini.OnChanged += this.OnChanged;
            _ini.OnError += this.OnError;
            _ini.StartWatcher();
        }

        // Handlers //

        private void OnError(Object sender, ErrorEventArgs e)
        {
            // Only a missing file gets a default written; every other exception from the watcher
            // is logged and the current values stay as they are.
            if (e.GetException() is FileNotFoundException)
            {
                Log.Write("Отсутствует конфигурационный файл, будет создан файл по-умолчанию", LogType.Warning);

                try
                {
                    // The default content is the string resource d2cptsvc, written to the path the
                    // Ini was loaded from; a write failure is logged and not rethrown, since this
                    // runs inside an event handler.
                    File.WriteAllText(_ini.Path, Resources.d2cptsvc);
                }
                catch (Exception ex)
                {
                    Log.Write("Не удалось создать файл конфигурации: " + ex.Message, LogType.Error);
                }
            }
            else
            {
                Log.Write("Не удалось считать конфигурационный файл из-за ошибки: " + e.GetException().Message, LogType.Error);
            }
        }

        private void OnChanged(Object sender, ObservedFileChangedEventArgs e)
        {
            // Subscribers are notified before the success line is logged; the null check skips
            // raising when nobody has subscribed.
            if(OnConfigChanged != null)
                OnConfigChanged(this, new ConfigChangedEventArgs() { ChangedTime = e.LastWriteTime });

            Log.Write("Конфигурационный файл был успешно загружен, дата изменения - " + e.LastWriteTime.ToString("dd.MM.yyyy HH:mm:ss") + "UTC", LogType.Info);
        }

        // Public members //

        public Ini Ini
        {
            get
            {
                return _ini;
            }
        }

        /// <summary>
        /// Poll interval of the control window, in ms: [Control] TimerInterval, 1000 when absent.
        /// </summary>
        public int TimerInterval
        {
            get
            {
                return _ini["Control"]["TimerInterval"].AsInt ?? 1000;
            }
        }

        /// <summary>
        /// The companion tool started once the services run: [Alert2Creators] StartCmdFile.
        /// </summary>
        public String A2CStartCmdFile
        {
            get
            {
                return _ini["Alert2Creators"]["StartCmdFile"].AsString;
            }
        }
    }
}
