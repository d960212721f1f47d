/*
 * Gives the folder of the executing assembly, taken from its CodeBase URI with percent escapes
 * such as %20 undone.
 */
using Solrovan.CurplayTransmitter.Helpers;

namespace Solrovan.CurplayTransmitter.Helpers
{
    using System;
    using System.Reflection;
    using System.IO;

    public static class FileHelper
    {
        public static String ServiceDirectory
        {
            get
            {
                return Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path));
            }
        }
    }
}
