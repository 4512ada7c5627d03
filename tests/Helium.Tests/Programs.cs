/*
 * Starts the project's executables as child processes for the tests. Each run can get a unique
 * temp folder, a free loopback port and captured output, and, when a home folder is given, its own
 * HOME and Mono registry path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Helium.Tests
{
    /// <summary>
    /// Runs the project's programs the way a user starts them, each in its own scratch folder.
    /// </summary>
    static class Programs
    {
        public static string Bin => AppDomain.CurrentDomain.BaseDirectory;

        public static string NewFolder()
        {
            // A dash-free GUID gives every call its own folder, so tests never share one.
            string dir = Path.Combine(Path.GetTempPath(), "helium-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static int FreePort()
        {
            // Port 0 asks the system for an unused port, which is read back and released so that
            // the caller can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static Process Start(string file, string arguments, string home = null)
        {
            // Output is redirected so that Run can read it, and the working directory is the test
            // bin folder, so relative names such as HeliumCustomAction.dll resolve there.
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Bin };
            if (home != null)
            {
                info.EnvironmentVariables["HOME"] = home;
                info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "machine");
            }
            return Process.Start(info);
        }

        public static string Run(string file, string arguments, string home = null)
        {
            using (Process p = Start(file, arguments, home))
            {
                // Standard output is read to its end before standard error, and the two are joined
                // into one string.
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}
