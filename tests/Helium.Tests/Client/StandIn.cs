using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Lanvinia.Helium.Client;
using Xunit;

namespace Helium.Tests.Client
{
    /// <summary>
    /// The Helium service stand-in, started once on free ports for the whole run, and the client
    /// pointed at it (HELIUM_ENDPOINT) with its preferences in a scratch folder; plus running code
    /// on a UI thread and answering the dialogs it opens.
    /// </summary>
    static class StandIn
    {
        private static ClientHelper helper;
        private static System.Diagnostics.Process server;

        public static string UpdateUri { get; private set; }

        public static ClientHelper Helper
        {
            get
            {
                lock (typeof(StandIn))
                {
                    if (helper == null)
                    {
                        string home = Programs.NewFolder();
                        Environment.SetEnvironmentVariable("HOME", home);
                        Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
                        string serviceUri = "http://localhost:" + Programs.FreePort() + "/IHeliumService";
                        UpdateUri = "http://localhost:" + Programs.FreePort() + "/HeliumUpdate";
                        server = Programs.Start("mono", "HeliumServer.exe " + serviceUri + " " + UpdateUri);
                        server.BeginOutputReadLine();
                        server.BeginErrorReadLine();
                        Environment.SetEnvironmentVariable("HELIUM_ENDPOINT", serviceUri);

                        helper = ClientHelper.Instance;
                        helper.Preferences.AddPropertyValue("helium.client.ServerUpdateEndpointUri", UpdateUri);
                        Assert.True(helper.WaitHeliumReady());
                    }
                    return helper;
                }
            }
        }

        /// <summary>
        /// Stops the service stand-in once the "Client" collection has run.
        /// </summary>
        public static void Stop()
        {
            server?.Kill();
        }

        private static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();
        private static Thread uiThread;

        /// <summary>
        /// Runs test on the one UI thread (WinForms synchronization context), as in the host: the
        /// client keeps the dialogs it loads and shows them again.
        /// </summary>
        public static void OnUiThread(Action test)
        {
            lock (uiWork)
            {
                if (uiThread == null)
                {
                    uiThread = new Thread(() =>
                    {
                        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                        foreach (Action work in uiWork.GetConsumingEnumerable())
                        {
                            work();
                        }
                    }) { IsBackground = true };
                    uiThread.SetApartmentState(ApartmentState.STA);
                    uiThread.Start();
                }
            }
            Exception error = null;
            var done = new ManualResetEventSlim();
            uiWork.Add(() =>
            {
                try
                {
                    // a dialog nobody answers is closed after 30 seconds rather than hanging the run
                    using (When<Form>(f => false))
                    {
                        test();
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                done.Set();
            });
            done.Wait();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// While the UI thread's loop runs, calls answer on each open form of type T until it
        /// returns true; after 30 seconds closes every open form instead. Dispose to stop.
        /// </summary>
        public static IDisposable When<T>(Func<T, bool> answer) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            DateTime giveUp = DateTime.Now.AddSeconds(30);
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form != null && answer(form))
                {
                    timer.Stop();
                }
                else if (DateTime.Now > giveUp)
                {
                    timer.Stop();
                    Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Clicks the button of form with that text; true when there is one.
        /// </summary>
        public static bool Click(Control form, string text)
        {
            Button button = Controls(form).OfType<Button>().FirstOrDefault(b => b.Text == text);
            button?.PerformClick();
            return button != null;
        }

        public static System.Collections.Generic.IEnumerable<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        /// <summary>
        /// Runs the UI thread's loop until done is true (at most 30 seconds).
        /// </summary>
        public static void PumpUntil(Func<bool> done)
        {
            bool ok = false;
            for (int i = 0; i < 1500 && !(ok = done()); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(ok);
        }
    }
}
