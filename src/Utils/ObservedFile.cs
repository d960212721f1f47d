using Solrovan.CurplayTransmitter.Common;
using System;
using System.IO;
using System.Security.Permissions;
using System.Text;

namespace Solrovan.CurplayTransmitter.Utils
{
    /// <summary>
    /// Represents a file system observer, designed to
    /// watch for changes in a file on the file system.
    /// Unlike FileWatcher and FileSystemWatcher, this
    /// class always contains the last content of the
    /// observed file and detects changes in the
    /// file by comparing its content.
    /// </summary>
    public class ObservedFile : IDisposable
    {
        /// <summary>
        /// Creates a new file system watcher and sets its properties.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public ObservedFile(string path, Encoding encoding)
        {
            // Get filename
            var fileName = Path.GetFileName(path);

            // Update private variable
            _path = Path.GetDirectoryName(path);
            _fileName = fileName;
            _encoding = encoding;

            // Gets or sets the path of the directory to watch
            _fileSystemWatcher = new FileSystemWatcher(_path);

            // Gets or sets the types of changes to watch for
            _fileSystemWatcher.NotifyFilter = NotifyFilters.Attributes | NotifyFilters.CreationTime | NotifyFilters.DirectoryName | NotifyFilters.FileName |
                                              NotifyFilters.LastAccess | NotifyFilters.LastWrite | NotifyFilters.Security | NotifyFilters.Size;
            _fileSystemWatcher.IncludeSubdirectories = false;
            // 4096 bytes is the smallest buffer FileSystemWatcher accepts; a burst of changes can
            // overflow it and raise Error.
            _fileSystemWatcher.InternalBufferSize = 4096;

            // Watch only the observed file
            _fileSystemWatcher.Filter = _fileName;

            // Subscribe to events
            _fileSystemWatcher.Error += FileSystemWatcher_Error;
            _fileSystemWatcher.Changed += FileSystemWatcher_Changed;
        }

        /// <summary>
        /// Gets path of observed file
        /// </summary>
        public string FileName
        {
            // A null file name gives a null path, so Exists() reports false.
            get { return _fileName == null ? null : Path.Combine(_path, _fileName); }
        }

        /// <summary>
        /// Gets whether file system watcher is enabled or not
        /// </summary>
        public bool IsRunnig
        {
            get;
            private set;
        }

        /// <summary>
        /// Contains the last content of observed file
        /// </summary>
        public string Content
        {
            get;
            private set;
        }

        #region IDisposable

        private bool _disposed;

        /// <summary>
        /// Releases all the resources used by this class 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                _fileSystemWatcher.Dispose();
            }

            _disposed = true;
        }
        #endregion

        #region FileSystemWatcher

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public void StartWatcher()
        {
            // Enabling the watcher twice is a no-op; the first start also loads the file right
            // away.
            if (_fileSystemWatcher.EnableRaisingEvents == false)
            {
                _fileSystemWatcher.EnableRaisingEvents = true;
                IsRunnig = true;
                // The file is read once here so that Content is filled without waiting for the
                // first change event.
                Reload();
            }
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public void StopWatcher()

        {
            if (_fileSystemWatcher.EnableRaisingEvents)

            {
                _fileSystemWatcher.EnableRaisingEvents = false;
                IsRunnig = false;
            }
        }

        /// <summary>
        /// Handles changes to observed file
        /// </summary> 
        private void FileSystemWatcher_Changed(object sender, FileSystemEventArgs e)

        {
            // Writing a file usually raises several Changed events; Reload raises OnChanged only
            // when the content is really different.
            Reload();
        }

        /// <summary>
        /// Handles errors related to observing file changes
        /// </summary>
        private void FileSystemWatcher_Error(object sender, ErrorEventArgs e)
        {
            // Call event listeners
            if (OnError != null)
            {
                OnError(this, e);
            }
        }

        #endregion

        #region Observation Methods

        /// <summary>
        /// Loads the last content of the file and calls event listeners if the content has changed since the last load
        /// </summary>
        public void Reload()
        {
            // Exceptions other than IOException make the loop try again with no delay or limit; an
            // IOException is logged and ends the reload.
            while (true)
            {
                try
                {
                    Log.Write("Reload file config");
                    // A missing file gives null content, which counts as a change against text
                    // that was loaded earlier.
                    var newContent = Exists() ? File.ReadAllText(FileName, _encoding) : null;

                    if (Content != newContent)
                    {  // Save new content
                        Content = newContent;
                        // When the file is gone, the current time stands in for the last write
                        // time.
                        LastWriteTime = Exists() ? File.GetLastWriteTime(FileName) : DateTime.Now;
                        if (OnChanged != null)
                            OnChanged(this, new ObservedFileChangedEventArgs
                            {
                                LastWriteTime =LastWriteTime,
                                Content = Content
                            });
                    }
                    Log.Write("Reload file config done");
                    return;
                }
                catch (IOException ex)
                {
                    Log.Write(ex.ToString() + Environment.NewLine + ex.StackTrace, LogType.Error);
                    return;
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region File Access

        /// <summary>
        /// Returns a value indicating whether observed file exists
        /// </summary>
        public bool Exists()
        {
            // Return if file exists
            return FileName != null && File.Exists(FileName);
        }

        #endregion

        #region File Access DateTime

        /// <summary>
        /// Returns a value indicating the last write access (DateTime)
        /// </summary>
        public DateTime LastWriteTime { get; set; }
        #endregion

        #region Properties
        private readonly FileSystemWatcher _fileSystemWatcher;

        private readonly string _path = "";

        private readonly string _fileName;
        private readonly Encoding _encoding;
        #endregion

        #region Events

        public delegate void ObservedFileChangedHandler(object sender, ObservedFileChangedEventArgs e);
        public delegate void ObservedFileErrorHandler(object sender, ErrorEventArgs e);

        /// <summary>
        /// Occurs when the content of observed file changes
        /// </summary>
        public event EventHandler<ObservedFileChangedEventArgs> OnChanged;

        /// <summary>
        /// Occurs when an error occurs while observing file changes
        /// </summary>
        public event ErrorEventHandler OnError;

        #endregion

    }
}
