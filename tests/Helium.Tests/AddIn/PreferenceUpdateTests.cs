/*
 * Start-up preference update: the test writes a file for the service to hold next to its binaries,
 * starts a session whose preference text asks for updates at version 1, and reads the user's file
 * afterwards. A held version of 2 must replace the user's file, a held version of 1 must not. The
 * finally block deletes the held file so later sessions are not served it.
 */
using System;
using System.IO;
using System.Threading;
using Lanvinia.Helium.Client;
using Xunit;

namespace Helium.Tests.AddIn
{
    /// <summary>
    /// The preference update the client asks the service for when the add-in starts.
    /// </summary>
    public class PreferenceUpdateTests
    {
        [Fact]
        public void StartUpWritesTheServicesNewerPreferenceFileOverTheUsers()
        {
            string held = Path.Combine(Programs.Bin, "HeliumServer.user-preferences.xml");
            // Served files differ from the default by version and by MaxSelection 500, so an
            // applied update shows in the text.
            Func<string, string> served = version => Preferences.DefaultUserPreferences.Replace("Version=\"\"", "Version=\"" + version + "\"")
                .Replace("MaxSelection=\"100000\"", "MaxSelection=\"500\"");
            Func<string, string> checkVersion1 = p => p.Replace("CheckForUpdates=\"false\" Version=\"\" UpdateFunction=\"\"",
                "CheckForUpdates=\"true\" Version=\"1\" UpdateFunction=\"UpdatePreferences\"");
            try
            {
                File.WriteAllText(held, served("2"));
                using (var excel = new HostSession(checkVersion1))
                {
                    Assert.True(excel.ServerSaid("Process 1: outputs read"));
                    // The file is polled up to 100 times, 100 ms apart, since it may be written
                    // after the server's line.
                    for (int i = 0; i < 100 && File.ReadAllText(excel.PreferenceFile) != served("2"); i++)
                    {
                        Thread.Sleep(100);
                    }
                    Assert.Equal(served("2"), File.ReadAllText(excel.PreferenceFile));
                }

                // a file no newer than the user's is not handed out
                File.WriteAllText(held, served("1"));
                using (var excel = new HostSession(checkVersion1))
                {
                    Assert.True(excel.ServerSaid("Process 1: outputs read"));
                    // A fixed wait gives a late write time to happen before the unchanged
                    // MaxSelection is checked.
                    Thread.Sleep(1000);
                    Assert.Contains("MaxSelection=\"100000\"", File.ReadAllText(excel.PreferenceFile));
                }
            }
            finally
            {
                File.Delete(held);
            }
        }
    }
}
