using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Helium.Tests
{
    public class RestarterTests
    {
        private static string Restarter => Path.Combine(Programs.Bin, "ApplicationRestarter.exe");

        /// <summary>
        /// A running copy of the application (/bin/sleep named Demo) and, at Demo.EXE, a program
        /// that notes that it was started.
        /// </summary>
        private static Process StartDemo(string dir)
        {
            File.Copy("/bin/sleep", Path.Combine(dir, "Demo"));
            File.WriteAllText(Path.Combine(dir, "Demo.EXE"), "#!/bin/sh\necho started > \"$(dirname \"$0\")/started\"\n");
            Programs.Run("chmod", "+x \"" + Path.Combine(dir, "Demo.EXE") + "\"");
            return Programs.Start(Path.Combine(dir, "Demo"), "300");
        }

        private static bool WaitFor(string file)
        {
            for (int i = 0; i < 50 && !File.Exists(file); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(file);
        }

        [Fact]
        public void RestartStopsTheRunningCopyAndStartsTheApplication()
        {
            string dir = Programs.NewFolder();
            Process running = StartDemo(dir);

            Programs.Run("mono", "\"" + Restarter + "\" \"" + Path.Combine(dir, "Demo.EXE") + "\"");

            Assert.True(running.WaitForExit(5000));
            Assert.True(WaitFor(Path.Combine(dir, "started")));
        }

        [Fact]
        public void NameRulesDecideWhatIsStoppedAndStarted()
        {
            // two arguments: the usage is printed, the running copy is neither stopped nor started
            string dir = Programs.NewFolder();
            Process running = StartDemo(dir);
            string output = Programs.Run("mono", "\"" + Restarter + "\" \"" + Path.Combine(dir, "Demo.EXE") + "\" extra");
            Assert.Contains("You must Specify a full path to a valid application", output);
            Assert.False(running.WaitForExit(1000));
            Assert.False(File.Exists(Path.Combine(dir, "started")));
            running.Kill();

            // a ClickOnce shortcut names the process the same way; a file that cannot be started is reported
            dir = Programs.NewFolder();
            running = StartDemo(dir);
            output = Programs.Run("mono", "\"" + Restarter + "\" \"" + Path.Combine(dir, "Demo.appref-ms") + "\"");
            Assert.True(running.WaitForExit(5000));
            Assert.NotEqual("", output.Trim());

            // the extension is matched case-sensitively: demo.exe names no process to stop
            dir = Programs.NewFolder();
            running = StartDemo(dir);
            Programs.Run("mono", "\"" + Restarter + "\" \"" + Path.Combine(dir, "Demo.exe") + "\"");
            Assert.False(running.WaitForExit(1000));
            running.Kill();
        }
    }
}
