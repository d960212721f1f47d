/*
 * Turns the currently playing element of a watched XML playlist file into named template
 * parameters and publishes them to the Icecast URLs and text files named in the configuration. A
 * dedicated thread loops holding _taskSync: it parses the XML, layers configured parameters on
 * top, starts one task per Icecast and Text section, then waits up to SEND_DELAY or until Resend
 * pulses it. File and configuration changes call Resend, so updates normally go out at once. The
 * output tasks take _taskSync only to expand their templates, which they can do once the send
 * thread is waiting.
 */
using Solrovan.CurplayTransmitter.Helpers;
using Solrovan.CurplayTransmitter.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Solrovan.CurplayTransmitter.Common {
    public class Transmitter : IDisposable {
        /// <summary>
        /// SEND_TIMEOUT bounds each Icecast request; SEND_DELAY is the longest the send thread
        /// sleeps when nothing calls Resend.
        /// </summary>
        public static readonly TimeSpan SEND_TIMEOUT = TimeSpan.FromSeconds(10);
        public static readonly TimeSpan SEND_DELAY = TimeSpan.FromSeconds(60);

        public const string DEFAULT_TEMPLATE_CONTENT = "%text%";

        /// <summary>
        /// Matches %name% or %name(f1, f2, ...)%; every function name lands in the repeated Func
        /// group in written order, so %title(translit, upper)% gives name title and functions
        /// translit then upper.
        /// </summary>
        static readonly Regex _reParam = new Regex(@"%(?<Name>\w+)(\((?<Func>\w+)(,\s*(?<Func>\w+))*\))?%", RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        /// <summary>
        /// Unanchored, so any section name containing Icecast matches, with or without a numeric
        /// suffix such as Icecast.2; _reText works the same way for Text sections.
        /// </summary>
        static readonly Regex _reIcecast = new Regex(@"Icecast(\.(?<Index>\d+))?", RegexOptions.ExplicitCapture | RegexOptions.Compiled);
        static readonly Regex _reText = new Regex(@"Text(\.(?<Index>\d+))?", RegexOptions.ExplicitCapture | RegexOptions.Compiled);


        /// <summary>
        /// Current template values. It is cleared and refilled on every pass by the send thread,
        /// and the output tasks read it; both only while holding _taskSync.
        /// </summary>
        Dictionary<string, string> _parameters = new Dictionary<string, string>();
        ElementType _elementType = ElementType.Unknown;

        readonly object _taskSync = new object();

        Config _config;
        ObservedFile _curplayingFile;
        PlayingStatus _playingStatus;

        Thread _task;
        EventHandler<ConfigChangedEventArgs> _configChangedHandler;


        /// <summary>
        /// Holds the last content written successfully for each configured Path value, so an
        /// unchanged rendering is not rewritten; it has its own lock because Text tasks run
        /// concurrently.
        /// </summary>
        Dictionary<string, string> _savedTextByPath = new Dictionary<string, string>();


        /// <summary>
        /// OnConfigChanged runs before the thread exists, so its Resend pulse finds no waiter and
        /// is dropped, which is harmless because the first pass parses immediately.
        /// </summary>
        public Transmitter(Config config) {
            _config = config;
            _configChangedHandler = (s, e) => OnConfigChanged();
            _config.OnConfigChanged += _configChangedHandler;
            OnConfigChanged();
            _task = new Thread(SendAction);
            _task.Start();
        }


        void OnConfigChanged() {
            lock (_taskSync) {
                string fileName = _config.Ini["Xml"]["Source"].AsString;
                // The watcher is rebuilt only when the Source path changes; other configuration
                // edits keep it and just trigger a resend.
                if (_curplayingFile == null || _curplayingFile.FileName != fileName) {
                    if (_curplayingFile != null) {
                        _curplayingFile.Dispose();
                    }
                    if (fileName.IsNullOrEmpty()) {
                        _curplayingFile = null;
                        // Returning here skips Resend, so with no Source the thread keeps its old
                        // parameters until its timed wake, when ParseCurplayParameters logs a
                        // warning.
                        return;
                    } else {
                        _curplayingFile = new ObservedFile(fileName, Encoding.UTF8);
                        // Each content change of the file wakes the send thread through Resend.
                        _curplayingFile.OnChanged += (s, e) => Resend();
                        _curplayingFile.OnError += (s, e) => Log.Write("Не удалось считать данные из файла cur_playing.xml: " + e.GetException().Message, LogType.Error);
                        _curplayingFile.StartWatcher();
                    }
                }
            }
            Resend();
        }

        public void Dispose() {
            _config.OnConfigChanged -= _configChangedHandler;
            _task.Abort();
            lock (_taskSync) {
                if (_curplayingFile != null) {
                    _curplayingFile.Dispose();
                }
            }
        }

        void SendAction() {
            lock (_taskSync) {
                // The lock is held for the whole loop and released only inside Monitor.Wait, which
                // is when Resend and the output tasks can get it.
                for (; ; ) {
                    try {
                        CancellationToken cancellationToken = new CancellationToken();
                        // On false (no source, or empty or invalid XML), nothing is sent and the
                        // previous parameters stay.
                        if (this.ParseCurplayParameters()) {
                            // Must follow the XML parse, which clears _parameters, because
                            // configured values are expanded against the fresh XML fields.
                            ParseConfigParameters();
                            // Both calls only start tasks and return; the tasks block on _taskSync
                            // until the Wait below releases it.
                            SendIcecast(cancellationToken);
                            SaveText(cancellationToken);

                            StringBuilder buf = new StringBuilder();
                            buf.AppendLine("mode: " + (_playingStatus == PlayingStatus.Playing ? _playingStatus + ":" + _elementType : _playingStatus.ToString()));
                            foreach (KeyValuePair<string, string> kv in _parameters) {
                                buf.AppendLine(kv.Key + " = " + kv.Value);
                            }
                            Log.Debug(buf.ToString());
                        }
                        // Returns early when Resend pulses, otherwise after SEND_DELAY, and
                        // re-acquires the lock before the next pass.
                        Monitor.Wait(_taskSync, SEND_DELAY);
                    } catch (ThreadAbortException) {
                        break;
                    } catch (Exception e) {
                        Log.Write("Непредвиденное исключение: " + e.Message, LogType.Info);
                        Monitor.Wait(_taskSync, SEND_DELAY);
                    }
                }
            }
        }

        /// <summary>
        /// If the send thread is mid-pass, this blocks until it waits, and the pulse then starts
        /// the next pass at once, so a change made during a pass is not lost.
        /// </summary>
        public void Resend() {
            lock (_taskSync) {
                Monitor.PulseAll(_taskSync);
            }
        }

        /// <summary>
        /// Fills _parameters from the playing element and sets _playingStatus; it returns true for
        /// Stopped as well, so configured Stopped parameters still get sent.
        /// </summary>
        bool ParseCurplayParameters() {
            string curplayingFileName = _config.Ini["Xml"]["Source"].AsString;
            string playerName = _config.Ini["Xml"]["PlayerName"].AsString;

            if (curplayingFileName.IsNullOrEmpty()) {
                Log.Write("Не задан путь до файла cur_playing.xml, выгружаемого из Джинна", LogType.Warning);
                return false;
            }
            if (_curplayingFile == null) {
                return false;
            }

            string xmlContent = _curplayingFile.Content;

            if (xmlContent.IsNullOrEmpty()) {
                return false;
            }
            try {
                XDocument doc = XDocument.Parse(xmlContent);

                // Cleared only after the XML has parsed, so malformed content leaves the previous
                // values untouched.
                _parameters.Clear();

                XElement element = doc.Element("ELEM_LIST");
                if (element == null) {
                    _playingStatus = PlayingStatus.Stopped;
                } else {
                    IEnumerable<XElement> playingElements = element.Elements("ELEM");
                    if (!playerName.IsNullOrEmpty()) {
                        // With PlayerName set, elements without a matching PLAYER_NAME attribute
                        // are ignored.
                        playingElements = playingElements.Where(elem => elem.Attribute("PLAYER_NAME")?.Value == playerName);
                    }
                    // The first ELEM whose STATUS is playing is used; later ones are ignored.
                    XElement currentElement = playingElements.FirstOrDefault(elem => elem.Attribute("STATUS")?.Value == "playing");
                    if (currentElement == null) {
                        _playingStatus = PlayingStatus.Stopped;
                    } else {
                        // Missing attributes or child elements store null, which ApplyParameters
                        // renders as an empty string.
                        _parameters["schedule"] = currentElement.Attribute("SCH_NAME")?.Value;
                        _parameters["title"] = currentElement.Element("NAME")?.Value;
                        _parameters["artist"] = currentElement.Element("ARTIST")?.Value;
                        _parameters["author"] = currentElement.Element("AUTHOR")?.Value;
                        _parameters["album"] = currentElement.Element("ALBUM")?.Value;
                        _parameters["duration"] = currentElement.Element("DURATION")?.Value;
                        _parameters["dbid"] = currentElement.Element("DBID")?.Value;
                        _parameters["start_time"] = currentElement.Element("START_TIME")?.Value;
                        _parameters["start_date"] = currentElement.Element("START_DATE")?.Value;
                        _parameters["file_name"] = currentElement.Element("FILE_NAME")?.Value?.Trim();

                        // A missing RETRANSMISSION element or the value 0 means Playing; any other
                        // value means Retransmission.
                        if ((currentElement.Element("RETRANSMISSION")?.Value ?? "0") == "0") {
                            _playingStatus = PlayingStatus.Playing;
                        } else {
                            _playingStatus = PlayingStatus.Retransmission;
                        }

                        // Each type accepts a Latin or a Cyrillic code letter after trimming; any
                        // other value, including none, gives Unknown.
                        switch ((currentElement.Element("TYPE")?.Value ?? "").Trim()) {
                            case "C":
                            case "Р":
                                _elementType = ElementType.Commercial;
                                break;
                            case "N":
                            case "Н":
                                _elementType = ElementType.News;
                                break;
                            case "M":
                            case "М":
                                _elementType = ElementType.Music;
                                break;
                            case "P":
                            case "П":
                                _elementType = ElementType.Program;
                                break;
                            default:
                                _elementType = ElementType.Unknown;
                                break;
                        }
                    }
                }
            } catch (Exception e) {
                Log.Write("Файл cur_playing.xml имеет неправильный формат: " + e.Message, LogType.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Expands every placeholder against _parameters, so callers hold _taskSync. Names and
        /// function names are lower-cased, functions run left to right, and URL escaping comes last
        /// so it also covers the function output; with title Hello, %TITLE(upper)% becomes HELLO.
        /// </summary>
        public string ApplyParameters(string text, bool urlEncoding = false) {
            return _reParam.Replace(text, (match) => {
                string paramName = match.Groups["Name"].Value.ToLower();
                List<string> funcNames = new List<string>();
                foreach (Capture capture in match.Groups["Func"].Captures) {
                    funcNames.Add(capture.Value.ToLower());
                }
                string val = _parameters.GetOrDefault(paramName);
                // A null lookup result, including the nulls stored for absent XML fields, expands
                // to an empty string and skips the functions.
                if (val == null) {
                    return "";
                }
                foreach (string funcName in funcNames) {
                    val = TextFunctions.Apply(val, funcName);
                }
                if (urlEncoding) {
                    val = val.UrlEscape();
                }
                return val;
            });
        }

        /// <summary>
        /// Layers configured values over the XML fields: the Parameters section first, then one
        /// state-specific section that can override same-named keys. Each value is expanded against
        /// what is already set, so it can use XML fields and keys defined before it. For example,
        /// text = %artist% - %title% in Parameters and text = Advertisement in
        /// Parameters.Commercial give Advertisement whenever a commercial plays.
        /// </summary>
        void ParseConfigParameters() {
            //Дефолтные параметры
            foreach (Utils.Ini.Param param in _config.Ini["Parameters"]) {
                _parameters[param.Key.ToLower()] = ApplyParameters(param.AsString);
            }

            switch (_playingStatus) {
                case PlayingStatus.Playing:
                // While playing, the section is chosen by element type, such as Parameters.Music;
                // otherwise it is Parameters.Stopped or Parameters.Retransmission.
                foreach (Utils.Ini.Param param in _config.Ini["Parameters." + _elementType.ToString()]) {
                    _parameters[param.Key.ToLower()] = ApplyParameters(param.AsString);
                }
                break;
                case PlayingStatus.Stopped:
                case PlayingStatus.Retransmission:
                foreach (Utils.Ini.Param param in _config.Ini["Parameters." + _playingStatus.ToString()]) {
                    _parameters[param.Key.ToLower()] = ApplyParameters(param.AsString);
                }
                break;
            }
        }

        void SendIcecast(CancellationToken cancellationToken) {
            // Settings are read on the send thread, and one independent task per matching section
            // does the request; results are only logged.
            foreach (Utils.Ini.Section section in _config.Ini) {
                Match m = _reIcecast.Match(section.Name);
                if (m.Success) {
                    string url = section["Url"].AsString;
                    string login = section["Login"].AsString ?? "";
                    string password = section["Password"].AsString ?? "";

                    Task task = new Task(() => SendIcecast(url, login, password, cancellationToken));
                    task.Start();
                }
            }
        }

        /// <summary>
        /// Returns false for an empty or malformed URL, a timeout, a non-success status or any
        /// other request error, logging the reason.
        /// </summary>
        bool SendIcecast(string url, string login, string password, CancellationToken cancellationToken) {
            if (url.IsNullOrWhiteSpace()) {
                Log.Write("Url для отправки данных на IceCast-сервер не задан", LogType.Warning);
                return false;
            }
            // The URL is itself a template; its placeholders are expanded with URL escaping under
            // the lock that guards _parameters.
            lock (_taskSync) {
                url = ApplyParameters(url, urlEncoding: true);
            }
            Uri uri = null;
            try {
                uri = new Uri(url);
            } catch (FormatException) {
                Log.Write("Неверный формат url: " + url, LogType.Info);
                return false;
            }
            try {
                using (HttpClientHandler handler = new HttpClientHandler()) {
                    // An empty login sends the request without credentials.
                    if (login != "") {
                        handler.Credentials = new NetworkCredential(login, password);

                    }
                    using (HttpClient httpClient = new HttpClient(handler)) {
                        Task<HttpResponseMessage> requestTask = httpClient.GetAsync(uri);
                        // Waits at most SEND_TIMEOUT (10 s); a request that has not finished by then
                        // fails as timed out.
                        if (!requestTask.Wait((int)SEND_TIMEOUT.TotalMilliseconds, cancellationToken)) {
                            throw new TimeoutException();
                        }
                        if (cancellationToken.IsCancellationRequested) {
                            return false;
                        }
                        HttpResponseMessage response = requestTask.Result;
                        if (!response.IsSuccessStatusCode) {
                            Log.Write("Не удалось отправить данные на сервер " + uri.GetLeftPart(UriPartial.Authority) +
                                ", код ответа - " + response.StatusCode.ToString(), LogType.Info);
                            return false;
                        }
                        Log.Write("Данные отправлены на сервер: " + uri.ToString(), LogType.Info);
                    }
                }
                return true;
            } catch (Exception e) {
                Log.Write("Не удалось отправить данные на сервер " + uri.GetLeftPart(UriPartial.Authority) + ": " + e.Message, LogType.Info);
                return false;
            }
        }

        void SaveText(CancellationToken cancellationToken) {
            foreach (Utils.Ini.Section section in _config.Ini) {
                Match m = _reText.Match(section.Name);
                if (m.Success) {
                    string template = section["Template"].AsString;
                    string path = section["Path"].AsString;
                    string encoding = section["Encoding"].AsString ?? "UTF-8";

                    Task task = new Task(() => SaveText(template, path, encoding, cancellationToken));
                    task.Start();
                }
            }
        }

        /// <summary>
        /// Renders a template file and writes it to path. A relative template path is resolved
        /// against the service directory; a missing, unreadable or blank template falls back to
        /// %text%.
        /// </summary>
        void SaveText(string template, string path, string encodingString, CancellationToken cancellationToken) {
            string content = null;
            if (!template.IsNullOrEmpty()) {
                try {
                    if (!Path.IsPathRooted(template)) {
                        template = Path.Combine(FileHelper.ServiceDirectory, template);
                    }
                    content = File.ReadAllText(template);
                } catch (Exception e) {
                    Log.Write("Не удалось загрузить файл шаблона: " + e.Message, LogType.Error);
                }
            }
            if (content.IsNullOrWhiteSpace()) {
                content = DEFAULT_TEMPLATE_CONTENT;
            }
            lock (_taskSync) {
                content = ApplyParameters(content);
            }

            lock (_savedTextByPath) {
                // Skips the write when this path already holds identical content from an earlier
                // successful write.
                if (_savedTextByPath.GetOrDefault(path) == content) {
                    return;
                }
            }

            Encoding encoding;
            // Names are case-insensitive. Plain UTF-8 names write a byte order mark, while names
            // with * or WITHOUT BOM do not, and a number such as 866 is taken as a code page.
            // Anything else is logged and falls back to UTF-8 with a byte order mark.
            switch (encodingString.ToUpper()) {
                case "UTF-8":
                case "UTF8":
                case "UTF8 WITH BOM":
                case "UTF-8 WITH BOM": encoding = Encoding.UTF8; break;
                case "UTF-8*":
                case "UTF8*":
                case "UTF8 WITHOUT BOM":
                case "UTF-8 WITHOUT BOM": encoding = new UTF8Encoding(false); break;
                case "WIN-1251":
                case "WIN1251": encoding = Encoding.GetEncoding(1251); break;
                default:
                if (Int32.TryParse(encodingString, out int codePage)) {
                    encoding = Encoding.GetEncoding(codePage);
                } else {
                    Log.Write("Неизвестная кодировка: " + encodingString, LogType.Info);
                    encoding = Encoding.UTF8;
                }
                break;
            }

            if (cancellationToken.IsCancellationRequested) {
                return;
            }
            try {
                string filePath;
                // A relative path is resolved against the service directory, while the cache stays
                // keyed by the configured value.
                if (Path.IsPathRooted(path)) {
                    filePath = path;
                } else {
                    filePath = Path.Combine(FileHelper.ServiceDirectory, path);
                }
                File.WriteAllText(filePath, content, encoding);
                Log.Write("Файл \"" + filePath + "\" был успешно записан", LogType.Info);

                lock (_savedTextByPath) {
                    // Recorded only after a successful write, so a failed write is retried on the
                    // next pass.
                    _savedTextByPath[path] = content;
                }
            } catch (Exception e) {
                Log.Write("Не удалось записать данные в файл: " + e.Message, LogType.Error);
            }
        }
    }
}
