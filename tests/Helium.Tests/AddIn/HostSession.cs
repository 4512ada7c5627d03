using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Lanvinia.Helium.Client;
using Lanvinia.Helium.Common;
using Xunit;

namespace Helium.Tests.AddIn
{
    /// <summary>
    /// The service stand-in on free ports and the Excel host, with the add-in loaded, as processes:
    /// the add-in's commands are typed into the host as a user types them (the run is under xvfb-run).
    /// </summary>
    sealed class HostSession : IDisposable
    {
        private readonly Process server, host;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>(), serverLines = new BlockingCollection<string>();
        private readonly List<string> transcript = new List<string>();
        private readonly string data, path;

        /// <summary>preferences: edits the scratch preference file's text; path: a folder put first in the host's PATH.</summary>
        public HostSession(Func<string, string> preferences = null, string path = null)
        {
            this.path = path;
            int servicePort = Programs.FreePort(), updatePort = Programs.FreePort();
            ServiceUri = "http://localhost:" + servicePort + "/IHeliumService";
            string updateUri = "http://localhost:" + updatePort + "/HeliumUpdate";
            server = Start("HeliumServer.exe", ServiceUri + " " + updateUri, null);
            server.OutputDataReceived += (sender, e) => { if (e.Data != null) serverLines.Add(e.Data); };
            server.BeginOutputReadLine();
            Assert.True(ServerSaid("Helium server ready"), "the service stand-in did not start");

            // a scratch profile whose update address is this session's service stand-in
            string home = Programs.NewFolder();
            data = Path.Combine(home, "data");
            Directory.CreateDirectory(Path.Combine(data, "Lanvinia", "Helium"));
            string text = Preferences.DefaultUserPreferences.Replace("http://localhost:8732/HeliumUpdate", updateUri);
            File.WriteAllText(PreferenceFile, preferences == null ? text : preferences(text));
            host = Start("ExcelHost.exe", "", home);
            host.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Add(e.Data); };
            host.BeginOutputReadLine();
            Until(line => line == "ready" || line.StartsWith("error start"));
            Assert.Equal("ready", transcript.Last());
        }

        public string ServiceUri { get; }

        public string PreferenceFile => Path.Combine(data, "Lanvinia", "Helium", "UserPreferences.xml");

        private Process Start(string program, string arguments, string home)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Programs.Bin, program) + "\" " + arguments)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = Programs.Bin
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (home != null)
            {
                info.EnvironmentVariables["HOME"] = home;
                info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(home, "data");
                info.EnvironmentVariables["HELIUM_ENDPOINT"] = ServiceUri;
                if (path != null)
                {
                    info.EnvironmentVariables["PATH"] = path + Path.PathSeparator + info.EnvironmentVariables["PATH"];
                }
            }
            return Process.Start(info);
        }

        /// <summary>Types a command and returns its output; the command must end with "ok".</summary>
        public string[] Do(string command)
        {
            string last = Try(command, out string[] output);
            Assert.True(last.StartsWith("ok "), "'" + command + "' gave '" + last + "'\n" + string.Join("\n", transcript));
            return output;
        }

        /// <summary>Types a command; returns its last line ("ok ..." or "error ..."), its output before it in output.</summary>
        public string Try(string command, out string[] output)
        {
            Send(command);
            return Wait(command.Split(' ')[0], out output);
        }

        /// <summary>Types a command without waiting for it (one that opens a modal dialog).</summary>
        public void Send(string command)
        {
            transcript.Add("> " + command);
            host.StandardInput.WriteLine(command);
            host.StandardInput.Flush();
        }

        /// <summary>Reads to the end of a command sent before; returns its last line, the lines before it in output.</summary>
        public string Wait(string verb, out string[] output)
        {
            int from = transcript.Count;
            string last = Until(line => line == "ok " + verb || line.StartsWith("error " + verb + ":"));
            output = transcript.Skip(from).Take(transcript.Count - from - 1).ToArray();
            return last;
        }

        private string Until(Func<string, bool> end)
        {
            string line;
            do
            {
                Assert.True(lines.TryTake(out line, 90000), "the host stopped answering\n" + string.Join("\n", transcript));
                transcript.Add(line);
            }
            while (!end(line));
            return line;
        }

        /// <summary>Whether the service stand-in prints a line starting with text (within 30 seconds).</summary>
        public bool ServerSaid(string text)
        {
            while (serverLines.TryTake(out string line, 30000))
            {
                if (line.StartsWith(text))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The id the add-in's client registered with the service.</summary>
        public string User => (string)XDocument.Load(PreferenceFile).Root.Element("Client").Attribute("UniqueClientIdentifier");

        /// <summary>The service stand-in, reached directly (what another program of the user does).</summary>
        public IHeliumService Service() => new ChannelFactory<IHeliumService>(new BasicHttpBinding(), ServiceUri).CreateChannel();

        public void StopService()
        {
            server.Kill();
            server.WaitForExit();
        }

        public void Dispose()
        {
            try
            {
                Send("quit");
                if (!host.WaitForExit(10000))
                {
                    host.Kill();
                }
            }
            catch (Exception)
            {
                // the host has gone already
            }
            if (!server.HasExited)
            {
                StopService();
            }
        }
    }
}
