/*
 * Implements the named text functions that template placeholders can apply, including
 * transliteration by a replacement table read from translit.ini in the service directory. Unknown
 * function names are logged and leave the text unchanged.
 */
using Solrovan.CurplayTransmitter.Helpers;
using Solrovan.CurplayTransmitter.Utils;
using System;
using System.IO;
using System.Security;
using System.Text;

namespace Solrovan.CurplayTransmitter.Common
{
    /// <summary>
    /// Функции и таблицы преобразования для текста
    /// </summary>
    public static class TextFunctions
    {
        public static string Apply(string text, string func)
        {
            switch (func)
            {
                case "upper": return text.ToUpper();
                case "lower": return text.ToLower();
                case "translit": return Translit(text);
                case "xml": return SecurityElement.Escape(text);
                case "file_name": return Path.GetFileName(text);
                case "file_name_without_extension": return Path.GetFileNameWithoutExtension(text);
                default: Log.Write("Неизвестная функция преобразования текста: " + func, LogType.Info); return text;
            }
        }

        public static readonly string TRANSLIT_PATH = Path.Combine(FileHelper.ServiceDirectory, "translit.ini");


        /// <summary>
        /// Static initializers run in textual order, so TRANSLIT_PATH is already set when this
        /// loads.
        /// </summary>
        static Ini _translitIni = Ini.Load(TRANSLIT_PATH, true);


        public static string Translit(string text)
        {
            StringBuilder buf = new StringBuilder();
            // At each position, the first Table key in enumeration order that prefixes the
            // remaining text is replaced by its value; with no match, one character is copied. A
            // key such as s listed before sh would therefore hide sh.
            for (int i = 0; i < text.Length;)
            {
                string t = text.Substring(i);

                foreach (Utils.Ini.Param param in _translitIni["Table"])
                {
                    if (t.StartsWith(param.Key))
                    {
                        buf.Append(param.AsString);
                        i += param.Key.Length;
                        t = null;
                        break;
                    }
                }
                if (t != null)
                {
                    buf.Append(text[i++]);
                }
            }
            return buf.ToString();
        }
    }
}
