/*
 * Keeps a cached copy of a file's text and refreshes it on a background thread that waits on
 * _sync. The thread wakes when a FileSystemWatcher event pulses it after 100 ms, or when its wait
 * times out: _reloadDelay normally, or the retry delays after an error. Reload first compares the
 * UTC last-write time. It reads the text only when that time changed and raises OnChanged only
 * when the text differs. I/O failures drop the watcher, record _lastError and raise OnError.
 * StartWatcher performs the first read on the caller's thread; StopWatcher and Dispose clear
 * _watcherThread and pulse so the loop exits.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Solrovan.CurplayTransmitter.Utils
{
    public class ObservedFile : IDisposable
    {
        // Відстеження файлу - MT - safe
        public static readonly TimeSpan QUICK_RELOAD_DELAY     = TimeSpan.FromSeconds(1);
        /// <summary>
        /// After an error the first three retries wait 1 s each and later ones 10 s. A failure at
        /// t=0 is retried near 1, 2 and 3 s, then at 13, 23 and so on.
        /// </summary>
        public static readonly int      QUICK_RETRY_COUNT      = 3;
        public static readonly TimeSpan ERROR_RELOAD_DELAY     = TimeSpan.FromSeconds(10);
        /// <summary>
        /// The periodic reload also picks up changes that produced no watcher event.
        /// </summary>
        public static readonly TimeSpan DEFAULT_RELOAD_DELAY   = TimeSpan.FromSeconds(60);

        TimeSpan _reloadDelay;
        String _fileName;
        Encoding _encoding;
        /// <summary>
        /// UTC last-write time of the last successful read. Its default value differs from any real
        /// file time, so the first Reload always reads.
        /// </summary>
        DateTime _fileTime;

        private readonly Object _sync = new Object();
        private String _content;
        private FileSystemWatcher _watcher;
        private Thread _watcherThread;
        private Exception _lastError;
        private int _retryCount;

        public event EventHandler<ObservedFileChangedEventArgs> OnChanged;
        public event ErrorEventHandler OnError;

        public ObservedFile(String fileName, Encoding encoding)
            : this(fileName, encoding, DEFAULT_RELOAD_DELAY)
        { }

        public ObservedFile(String fileName, Encoding encoding, TimeSpan reloadDelay)
        {
            // The full path is resolved once, so later working-directory changes do not affect it.
            _fileName = Path.GetFullPath(fileName);
            _reloadDelay = reloadDelay;
            _encoding = encoding;
            // Created here but started only by StartWatcher. As a background thread it does not
            // keep the process alive.
            _watcherThread = new Thread(this.WatcherAction);
            _watcherThread.IsBackground = true;
        }

        public String FileName
        {
            get
            {
                return _fileName;
            }
        }

        public void StartWatcher()
        {
            try
            {
                // The first read happens synchronously, so Content is filled and OnChanged has
                // fired before this returns. I/O failures are reported through OnError, other
                // failures are logged, and the thread still starts so it can retry.
                Reload();
            }
            catch(Exception ex)
            {
                Common.Log.Write(ex.ToString(), Common.LogType.Error);
            }

            _watcherThread.Start();
        }

        public void StopWatcher()
        {
            lock(_sync)
            {
                if (_watcher != null)
                    _watcher.Dispose();
                _watcher = null;
                _watcherThread = null;
                // Wakes a waiting loop, which then sees that _watcherThread is no longer itself
                // and exits.
                Monitor.Pulse(_sync);
            }
        }

        void WatcherAction()
        {
            while (true)
            {
                try
                {
                    lock (_sync)
                    {
                        if (_lastError != null)
                        {
                            // _retryCount and _lastError are cleared only when Reload reads the
                            // file.
                            ++_retryCount;

                            // Counts wakeups since the error. The first three use the short delay.
                            if (_retryCount > QUICK_RETRY_COUNT)
                            {
                                Monitor.Wait(_sync, ERROR_RELOAD_DELAY);
                            }
                            else
                            {
                                Monitor.Wait(_sync, QUICK_RELOAD_DELAY);
                            }
                        }
                        else
                        {
                            if (_reloadDelay == TimeSpan.Zero)
                            {
                                // A zero delay means the loop waits only for pulses.
                                Monitor.Wait(_sync);
                            }
                            else
                            {
                                Monitor.Wait(_sync, _reloadDelay);
                            }
                        }

                        // Checked under the lock after every wakeup, so Stop and Dispose end the
                        // loop before any further Reload.
                        if (_watcherThread != Thread.CurrentThread)
                            break;
                    }

                    // Runs outside the lock, so file I/O does not block readers of Content. Reload
                    // takes the lock itself for the shared fields.
                    Reload();
                }
                catch (ThreadInterruptedException)
                {
                    // Other exceptions, including ones from OnChanged handlers, are logged, and
                    // the loop keeps running.
                    break;
                }
                catch (Exception ex)
                {
                    Common.Log.Write(ex.ToString(), Common.LogType.Error);
                }
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_watcher != null)
                    _watcher.Dispose();
                _watcher = null;
                _watcherThread = null;
                Monitor.Pulse(_sync);
            }
        }

        public String Content
        {
            get
            {
                lock (_sync)
                {
                    return _content;
                }
            }
        }

        void Reload()
        {
            // Чтение файла
            try
            {
                var lastWriteTime = File.GetLastWriteTimeUtc(_fileName);

                // An unchanged timestamp skips the read, so a timed wakeup costs only one metadata
                // call. For a missing file the call returns a fixed placeholder time, and
                // ReadAllText then throws FileNotFoundException, which is handled as an
                // IOException.
                if (_fileTime == lastWriteTime)
                    return;

                var content = File.ReadAllText(_fileName, _encoding);
                bool changed;

                lock (_sync)
                {
                    _fileTime = lastWriteTime;

                    // Rewriting identical text updates _fileTime but raises no OnChanged.
                    changed = !String.Equals(content, _content);

                    _content = content;
                    _lastError = null;
                    _retryCount = 0;
                }

                lock (_sync)
                {
                    // The watcher is created only after a successful read, so one disposed by an
                    // error is rebuilt as soon as the file can be read again.
                    if (_watcher == null)
                    {
                        _watcher = new FileSystemWatcher(Path.GetDirectoryName(_fileName), Path.GetFileName(_fileName));
                        _watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Size | NotifyFilters.CreationTime;
                        _watcher.Changed += OnWatcherChanged;
                        _watcher.Error += OnWatcherError;
                        _watcher.EnableRaisingEvents = true;
                    }
                }

                // Raised outside the lock, so slow handlers do not block other threads reading
                // Content.
                if(changed && OnChanged != null)
                    OnChanged(this, new ObservedFileChangedEventArgs() { LastWriteTime = lastWriteTime, Content = content });
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Dropping the watcher and recording _lastError switches the loop to retry timing
                // until a read succeeds.
                lock (_sync)
                {
                    if (_watcher != null)
                    {
                        _watcher.Dispose();
                        _watcher = null;
                    }

                    _lastError = ex;
                }

                if(OnError != null)
                    OnError(this, new ErrorEventArgs(ex));
            }
        }

        void OnWatcherChanged(object sender, FileSystemEventArgs e)
        {
            // The pulse comes from a separate thread after 100 ms, so the watcher's event thread
            // never waits on _sync. A pulse with no waiter is lost, but the timestamp check in
            // Reload makes a missed or repeated wakeup harmless.
            new Thread((ThreadStart)delegate
            {
                Thread.Sleep(100);

                lock(_sync)
                    Monitor.Pulse(_sync);
            }).Start();
        }

        void OnWatcherError(object sender, ErrorEventArgs e)
        {
            lock (_sync)
            {
                // Errors from an already replaced watcher are ignored.
                if (_watcher != sender)
                    return;

                _watcher.Dispose();
                _watcher = null;
                // Recording the error moves the loop to retry timing. The watcher is rebuilt by
                // the next successful Reload.
                _lastError = e.GetException();
            }

            if(OnError != null)
                OnError(this, new ErrorEventArgs(e.GetException()));
        }
    }
}
