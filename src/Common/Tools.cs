/*
 * Installs a service by running the .NET Framework's InstallUtil.exe, taken from the folder of the
 * runtime that is executing. The installer gets the program file's full path, runs elevated
 * through the shell, and the caller waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Solrovan.CurplayTransmitter.Helpers;

namespace Solrovan.CurplayTransmitter.Common
{
    public static class Tools
    {
        /// <summary>
        /// Runs the framework's InstallUtil.exe on exeName in the program's folder, elevated, and
        /// waits for it. A failure is logged, not thrown.
        /// </summary>
        public static void RunProcessInstallerAsAdmin(string exeName)
        {
            try
            {
                // The target path is wrapped in quotes so that a folder name with spaces stays a
                // single argument.
                var startInfo = new ProcessStartInfo(Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "InstallUtil.exe"),
                    "\"" + Path.Combine(FileHelper.ServiceDirectory, exeName) + "\"");
                // The "runas" verb takes effect only through the shell, so UseShellExecute must be
                // true. If the elevation prompt is declined, Process.Start throws, and the catch
                // below logs it.
                startInfo.UseShellExecute = true;
                startInfo.Verb = "runas";

                using (var process = Process.Start(startInfo))
                {
                    // The caller's thread is blocked until the installer exits. A non-zero exit
                    // code is logged and not returned.
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                        Log.Write("Установщик сервиса завершился с кодом " + process.ExitCode, LogType.Error);
                }
            }
            catch (Exception ex)
            {
                Log.Write("Не удалось запустить установщик сервиса: " + ex.Message, LogType.Error);
            }
        }
    }
}
