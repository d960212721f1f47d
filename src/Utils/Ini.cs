/*
 * Parses INI-style text into named sections of string parameters and keeps them current from an
 * ObservedFile. Load wires the file's change event to Reload, which parses the whole text and
 * swaps _sections under _sync, then raises this object's OnChanged. Until StartWatcher runs, or
 * Load is called with autoStart, no text has been read, so every parameter reads as null. Missing
 * sections and parameters are created on lookup, so readers never receive null objects. Lines
 * starting with // are collected as comments and attached to the next section header or parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Solrovan.CurplayTransmitter.Common;

namespace Solrovan.CurplayTransmitter.Utils
{
    public sealed class Ini : IEnumerable<Ini.Section>, IDisposable
    {
        /// <summary>
        /// Guards the _sections swap and access to _file.
        /// </summary>
        private readonly object _sync = new object();
        private ObservedFile _file;
        /// <summary>
        /// Replaced wholesale by each successful Reload, never edited in place by parsing.
        /// </summary>
        private SectionList _sections = new SectionList();

        private Ini(Encoding encoding)
        {
            _encoding = encoding;
        }

        public Ini() : this(Encoding.UTF8)
        {
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_file != null)
                    _file.Dispose();
            }
        }

        public string Path
        {
            get
            {
                lock (_sync)
                {
                    return _file == null ? null : _file.FileName;
                }
            }
        }

        public Section this[string sectionName]
        {
            get
            {
                lock (_sync)
                {
                    // A lookup of an unknown name adds an empty section to the current list, and
                    // that section then appears in enumeration. The returned Section is used
                    // outside the lock.
                    return _sections[sectionName];
                }
            }
        }

        public event ErrorEventHandler OnError;
        public event EventHandler<ObservedFileChangedEventArgs> OnChanged;

        public static Ini Load(string path, Encoding encoding, bool autoStart = false)
        {
            var result = new Ini(encoding);
            var file = new ObservedFile(path, encoding);
            result._file = file;

            // The handler is checked when the event fires, so subscribers added after Load are
            // still notified.
            file.OnError += (s, e) => { if (result.OnError != null) result.OnError(s, e); };
            file.OnChanged += (s, e) =>
            {
                // Re-parses before raising OnChanged, so handlers already see the new values.
                result.Reload(file.Content);
                if (result.OnChanged != null) result.OnChanged(s, e);
            };

            // Without autoStart nothing is read until StartWatcher is called.
            if (autoStart)
                file.StartWatcher();

            return result;
        }

        public void StartWatcher()
        {
            lock (_sync)
            {
                _file.StartWatcher();
            }
        }

        public void StopWatcher()
        {
            lock (_sync)
            {
                _file.StopWatcher();
            }
        }

        private void Reload(string content)
        {
            lock (_sync)
            {
                try
                {
                    // Parse the whole file and only if successful update current sections
                    var sections = new SectionList();
                    // Both line-ending styles split the text, and empty lines are dropped.
                    var lines = content.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    var comment = new StringBuilder();

                    // Parameters that appear before any header go into the section named "".
                    var currentSection = sections[""];

                    // Comparing to Regex object is faster then static function (no static state checking)
                    foreach (var line in lines)
                    {
                        // Comments are tested first, so "//[x]" counts as a comment. Lines are not
                        // trimmed: " [x]" is not a header, and "Source = a.xml" yields key "Source
                        // " and value " a.xml", which a lookup of "Source" does not find.
                        var matchResult = _reComment.Match(line);
                        if (matchResult.Success)
                        {
                            if (comment.Length != 0)
                                comment.Append('\n');
                            // Consecutive comment lines are joined with '\n', each trimmed after
                            // the slashes.
                            comment.Append(matchResult.Groups[1].Value.Trim());
                            continue;
                        }

                        matchResult = _reSection.Match(line);
                        if (matchResult.Success)
                        {
                            // A repeated header returns the same section, so parameters under both
                            // headers merge.
                            currentSection = sections[matchResult.Groups[1].Value];
                            if (comment.Length != 0)
                            {
                                currentSection.Comment = comment.ToString();
                                comment.Clear();
                            }

                            continue;
                        }

                        matchResult = _reParameter.Match(line);
                        if (matchResult.Success)
                        {
                            // A repeated key overwrites the earlier value, because the indexer
                            // returns the existing Param.
                            var parameter = currentSection[matchResult.Groups[1].Value];
                            parameter.SetString(matchResult.Groups[2].Value);

                            if (comment.Length != 0)
                            {
                                parameter.Comment = comment.ToString();
                                comment.Clear();
                            }
                        }
                    }
                    // Switching data
                    _sections = sections;
                }
                catch (Exception ex)
                {
                    // On any parse failure the previous sections stay in use and the error is
                    // logged.
                    Log.Write("Неверный формат файла настроек " + Path + ": " + ex.Message, LogType.Error);
                }
            }
        }

        public static Ini Load(string path, bool autoStart = false)
        {
            return Load(path, Encoding.UTF8, autoStart);
        }

        public IEnumerator<Section> GetEnumerator()
        {
            // Copies the sections under the lock and yields them outside it. Iteration therefore
            // holds no lock and is unaffected by a Reload swap.
            var sections = new List<Section>();
            lock (_sync)
            {
                foreach (var section in _sections)
                {
                    sections.Add(section);
                }
            }
            foreach (var section in sections)
            {
                yield return section;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Holds one raw string value, where null means absent. Typed getters parse that string on
        /// each read.
        /// </summary>
        public class Param
        {
            private string _comment;
            private string _key;
            private string _value;

            internal Param(string key)
            {
                _key = key;
            }

            public string Key
            {
                get { return _key; }
            }

            public string Comment
            {
                get { return _comment; }
                set { _comment = value; }
            }

            public override string ToString()
            {
                // Returns the raw value, which may be null.
                return _value;
            }

            /// <summary>
            ///     Get string
            /// </summary>
            /// <param name="value">Config value</param>
            public static explicit operator string(Param value)
            {
                return value == null ? null : value.ToString();
            }

            /// <summary>
            ///     Remove parameter
            /// </summary>
            public void Remove()
            {
                // Sets the value to null. The Param stays in its section but is hidden from the
                // section's enumeration.
                _value = null;
            }

            /// <summary>
            ///     Set string
            /// </summary>
            public void SetString(string value)
            {
                _value = value;
            }

            /// <summary>
            ///     Read string
            /// </summary>
            public string AsString
            {
                get
                {
                    return _value;
                }
            }

            /// <summary>
            ///     Set string
            /// </summary>
            public static implicit operator Param(string value)
            {
                // Builds a keyless Param that only carries a value into Section's setter. A null
                // string converts to a null Param, which makes that setter remove the value.
                if (value == null)
                    return null;
                var result = new Param(null);
                result.SetString(value);
                return result;
            }

            public void SetInt(int? value)
            {
                if (value == null)
                {
                    Remove();
                    return;
                }
                _value = value.ToString();

            }

            public int? AsInt
            {
                get
                {
                    // Null or empty gives null. Otherwise int.Parse uses the current culture: " 5
                    // " parses to 5, while "5x" throws FormatException.
                    return string.IsNullOrEmpty(_value) ? (int?)null : int.Parse(_value);
                }
            }

            public void SetLong(long? value)
            {
                if (value == null)
                {
                    Remove();
                    return;
                }
                _value = value.ToString();

            }

            public long? AsLong
            {
                get
                {
                    return string.IsNullOrEmpty(_value) ? (long?)null : long.Parse(_value);
                }
            }

            /// <summary>
            ///     Set long
            /// </summary>
            public static implicit operator Param(long value)
            {
                // Builds a keyless value carrier, like the string conversion.
                var result = new Param(null);
                result.SetLong(value);
                return result;
            }

            /// <summary>
            ///     Set list with custom seperator
            /// </summary>
            /// <param name="list">list</param>
            /// <param name="seperator">Seperator</param>
            public void SetList(IEnumerable list, string seperator)
            {
                if (list == null)
                {
                    Remove();
                    return;
                }
                var result = new StringBuilder();
                // Items are appended through their string form, joined by the separator: [1, 2, 3]
                // with ";" gives "1;2;3". An empty list stores "", not null.
                foreach (var item in list)
                {
                    if (result.Length != 0)
                        result.Append(seperator);
                    result.Append(item);
                }
                SetString(result.ToString());
            }

            /// <summary>
            ///     Set list with custom seperator
            /// </summary>
            /// <param name="list">list</param>
            /// <param name="seperator">Seperator</param>
            public void SetList(IEnumerable list, char seperator = ';')
            {
                SetList(list, seperator.ToString());
            }

            /// <summary>
            ///     Get parameter as list
            /// </summary>
            /// <param name="separator">Custome seperator</param>
            /// <param name="splitOptions">Parse parametrs</param>
            public List<string> AsList(string separator, StringSplitOptions splitOptions = StringSplitOptions.RemoveEmptyEntries)
            {
                // A null value gives null. With RemoveEmptyEntries, entries that become empty only
                // after Trim are dropped as well: "a; ;b" gives [a, b], while None gives [a, "",
                // b].
                if (_value == null)
                    return null;
                var result = new List<string>();
                foreach (var value in _value.Split(new string[] { separator }, splitOptions))
                {
                    var trimmed = value.Trim();
                    if (trimmed != "" || !splitOptions.HasFlag(StringSplitOptions.RemoveEmptyEntries))
                        result.Add(trimmed);
                }
                return result;
            }

            /// <summary>
            ///     Get parameter as list
            /// </summary>
            /// <param name="separator">Custome seperator</param>
            /// <param name="split_options">Parse parametrs</param>
            public List<string> AsList(char separator = ';', StringSplitOptions split_options = StringSplitOptions.RemoveEmptyEntries)
            {
                return AsList(separator.ToString(), split_options);
            }

            public void SetValue(dynamic value)
            {

                if (value == null)
                {
                    Remove();
                    return;
                }

                // Lists are joined by SetList. Strings are not IList, so they and all other values
                // go through ToString.
                if (value is IList)
                {
                    SetList(value);
                    return;
                }

                SetString(value.ToString());
            }
        }

        /// <summary>
        ///     Section
        /// </summary>
        public class Section : IEnumerable<Param>
        {
            private string _comment;
            /// <summary>
            /// Keyed by Param.Key through the string-keyed IndexedList with the default
            /// case-sensitive ordinal comparer, so "source" and "Source" are different parameters.
            /// </summary>
            private readonly IndexedList<Param> _values = new IndexedList<Param>(value => value.Key);
            private string _name;

            internal Section(string name)
            {
                _name = name;
            }

            public string Name
            {
                get { return _name; }
            }

            /// <summary>
            ///     Comment of section
            /// </summary>
            public string Comment
            {
                get { return _comment; }
                set { _comment = value; }
            }

            /// <summary>
            ///     Is section completely empty
            /// </summary>
            public bool IsEmpty
            {
                // A key that was only read still counts here, because the getter adds it with a
                // null value.
                get { return _values.Count == 0; }
            }

            /// <summary>
            ///     Read Param value from the config file
            /// </summary>
            /// <param name="key">Key</param>
            public Param this[string key]
            {
                get
                {
                    // A missing key is created with a null value and added to the section, so
                    // reads of absent keys grow _values.
                    var result = _values[key];
                    if (result == null)
                    {
                        result = new Param(key);
                        _values.Add(key, result);
                    }
                    return result;
                }
                set
                {
                    // The incoming string is copied into this section's own Param, so a keyless
                    // Param from an implicit conversion never enters the section.
                    if (value == null)
                    {
                        this[key].Remove();
                        return;
                    }
                    this[key].SetValue(value.AsString);
                }
            }

            /// <summary>
            ///     Remove all parameters
            /// </summary>
            public void Remove()
            {
                _values.Clear();
            }

            public IEnumerator<Param> GetEnumerator()
            {
                // Params with a null value, whether removed or only read, are skipped.
                foreach (var item in _values)
                    if (item.AsString != null)
                        yield return item;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private class SectionList : IndexedList<Section>
        {
            public SectionList() : base(s => s.Name)
            {
            }

            /// <summary>
            /// Hides the base indexer, which would return null for a missing name, and creates and
            /// adds the section instead.
            /// </summary>
            public new Section this[string name]
            {
                get
                {
                    var result = base[name];
                    if (result == null)
                    {
                        result = new Section(name);
                        Add(name, result);
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// A header needs the brackets at both ends of the line, and its name may be empty. A
        /// comment needs // at the very start. A parameter splits at the first '='.
        /// </summary>
        private static Regex _reSection = new Regex(@"^\[(.*)\]$", RegexOptions.Compiled);
        private static Regex _reComment = new Regex(@"^\/\/(.*)$", RegexOptions.Compiled);
        private static Regex _reParameter = new Regex(@"^(.*?)\=(.*)$", RegexOptions.Compiled);

        /// <summary>
        /// Kept only for the Encoding property; Load passes the encoding to ObservedFile directly.
        /// </summary>
        private Encoding _encoding;

        /// <summary>
        ///     File encoding
        /// </summary>
        public Encoding Encoding
        {
            get { return _encoding; }
        }
    }

    /// <summary>
    /// Carries the UTC last-write time and the full text read in one reload.
    /// </summary>
    public class ObservedFileChangedEventArgs : EventArgs
    {

        public DateTime LastWriteTime { get; set; }

        public string Content { get; set; }
    }
}
