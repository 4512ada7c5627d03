/*
 * Tests each public job of the shared ClientHelper taken from StandIn.Helper, one test per job.
 * Tests that open a dialog run inside StandIn.OnUiThread. They pass the action that fills in or
 * closes the dialog to StandIn.When, in a using block placed around the call that shows it.
 * Outputs starts a silent wait and keeps pumping until the completion callback has fired. All
 * tests share one helper, one set of preference files and one set of saved functions. So a test
 * that changes any of them puts them back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Windows.Forms;
using Lanvinia.Helium.Client;
using Lanvinia.Helium.Common;
using Xunit;

namespace Helium.Tests.Client
{
    /// <summary>
    /// Turning off parallel runs keeps these tests and ClientRuleTests from overlapping, since both
    /// drive the same helper, preference files and saved functions. The fixture below is created
    /// once for the whole collection.
    /// </summary>
    [CollectionDefinition("Client", DisableParallelization = true)]
    public class ClientCollection : ICollectionFixture<ClientCollection.StandInStopper>
    {
        /// <summary>
        /// This fixture exists only for its disposal. xUnit disposes a collection fixture after the
        /// collection's last test, so StandIn.Stop runs once at the very end.
        /// </summary>
        public class StandInStopper : IDisposable
        {
            public void Dispose()
            {
                StandIn.Stop();
            }
        }
    }

    /// <summary>
    /// Each public job of ClientHelper, against the service stand-in.
    /// </summary>
    [Collection("Client")]
    public class ClientJobTests
    {
        /// <summary>
        /// Every test uses this single instance, so preferences or functions that one test changes
        /// on it stay for later tests unless that test restores them.
        /// </summary>
        internal static ClientHelper Helper => StandIn.Helper;

        /// <summary>
        /// Shorthand also used by ClientRuleTests through its static import. It takes the type
        /// name, then the data name, then the values in order.
        /// </summary>
        internal static HeliumDataDto Data(string type, string name, params string[] values)
        {
            return Helper.CreateHeliumData(type, name, values);
        }

        /// <summary>
        /// Runs the started process silently, pumping the UI thread until the outputs arrive.
        /// </summary>
        internal static IList<HeliumDataDto> Outputs(ProcessDto process)
        {
            IList<HeliumDataDto> outputs = null;
            bool done = false;
            // The callback only records its argument and raises the flag. PumpUntil then keeps the
            // thread processing until the flag is set, so whatever the callback received comes
            // back unchanged, including null, as the Statistics run in the paging test expects.
            Helper.WaitForCompletion(process, o =>
            {
                outputs = o;
                done = true;
            });
            StandIn.PumpUntil(() => done);
            return outputs;
        }

        [Fact]
        public void GetsReadyWithDependenciesClientIdAndFirstRunPreferences()
        {
            // The dependency checks below assume the helper is ready and the service reachable.
            Assert.True(Helper.WaitHeliumReady());
            Assert.True(Helper.IsServiceAvailable());
            Assert.NotEqual(string.Empty, Helper.UUID);

            // A fresh Preferences object reads the file from disk, so this checks what was saved
            // rather than the helper's in-memory copy.
            var saved = new Preferences(Preferences.UserPreferenceFileName);
            Assert.Equal(Helper.UUID, saved.GetStringProperty("Helium.Client.UniqueClientIdentifier"));
            Assert.Equal(100000, saved.GetIntProperty("Helium.Excel.MaxSelection", 0));
            Assert.True(File.Exists(Path.Combine(Preferences.UserPreferencesDirectory, "lib", "Lanvinia.HeliumDialogs.dll")));
        }

        [Fact]
        public void ReachesAServiceOnAnotherMachineOverHttpsOnly()
        {
            // CreateFactory is private, so it is reached by reflection. Reflection wraps whatever
            // the method throws in TargetInvocationException, which is why the plain http address
            // is checked through InnerException.
            MethodInfo factory = typeof(ClientHelper).GetMethod("CreateFactory", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.IsType<HeliumException>(Assert.Throws<TargetInvocationException>(() => factory.Invoke(Helper, new object[] { "http://helium.example/IHeliumService" })).InnerException);
            // An https address must produce a factory whose binding uses transport security.
            var https = (ChannelFactory<IHeliumService>)factory.Invoke(Helper, new object[] { "https://helium.example/IHeliumService" });
            Assert.Equal(BasicHttpSecurityMode.Transport, ((BasicHttpBinding)https.Endpoint.Binding).Security.Mode);
        }

        [Fact]
        public void TakesTheServicesNewerPreferenceFile()
        {
            // held is a copy of the user preferences placed beside the server program. It is
            // rewritten with version 2 and a selection limit of 500, so taking it over is visible
            // as MaxSelection changing from 100000 to 500.
            string file = Helper.GetUserPreferenceFileName(), user = File.ReadAllText(file), held = Path.Combine(Programs.Bin, "HeliumServer.user-preferences.xml");
            File.WriteAllText(held, user.Replace("Version=\"\"", "Version=\"2\"").Replace("MaxSelection=\"100000\"", "MaxSelection=\"500\""));
            // These three settings enable the update check, set the client's own preference
            // version to 1, below the held file's 2, and name the update function to run.
            Helper.Preferences.AddPropertyValue("Helium.Preference.CheckForUpdates", "true");
            Helper.Preferences.AddPropertyValue("Helium.Preference.Version", "1");
            Helper.Preferences.AddPropertyValue("Helium.Preference.UpdateFunction", "UpdatePreferences");
            try
            {
                // CheckForPreferenceUpdate is private and is called through reflection.
                typeof(ClientHelper).GetMethod("CheckForPreferenceUpdate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Helper, null);
                // the preferences are read again once the update has run (the check repeats after 30 seconds)
                for (int i = 0; i < 400 && Helper.Preferences.GetBooleanProperty("Helium.Preference.CheckForUpdates", false); i++)
                {
                    // 400 polls of 100 ms give about 40 seconds, longer than one 30-second repeat
                    // of the check. If the flag never clears, the assertion below decides the
                    // result.
                    System.Threading.Thread.Sleep(100);
                }
                Assert.Equal(500, Helper.Preferences.GetIntProperty("Helium.Excel.MaxSelection", 0));
            }
            finally
            {
                // Removes the held copy, writes back the original user file and reloads it, so
                // later tests see the 100000 limit again.
                File.Delete(held);
                File.WriteAllText(file, user);
                Helper.ReloadUserPreferences();
            }
        }

        [Fact]
        public void FindsTheFunctionsThatMatchTheData()
        {
            // A single Date column must match SplitDate but not SquareRoot. SquareRoot must still
            // appear in the full function list.
            DataDescriptorDto[] dates = { Data("Date", "Born", "2001-02-03").ToDataDescriptorDto() };
            string[] matching = Helper.GetMatchingFunctions(dates).Select(f => f.Name).ToArray();
            Assert.Contains("SplitDate", matching);
            Assert.DoesNotContain("SquareRoot", matching);
            Assert.Contains("SquareRoot", Helper.GetAllFunctions(false).Select(f => f.Name));

            Assert.Equal(new[] { "Values", "Decimal Places" }, Helper.GetFunctionByName("Round").InputParameters.Select(p => p.Name));
            // The mapping gives, for each Round parameter, the index of the supplied data item
            // that fills it. With only Values supplied, Values takes item 0 and Decimal Places
            // gets -1, meaning not supplied.
            Assert.Equal(new[] { 0, -1 }, Helper.GetParameterMapping("Round", new[] { Data("Decimal", "Values", "1.5").ToDataDescriptorDto() }).Mapping);
        }

        [Fact]
        public void TypesDataFromValuesHeadersAndNames()
        {
            Assert.Equal("Integer", Helper.GuessDataTypeForData(new[] { "1", "20" }).TypeName);
            // Equal inputs give back the very same type object, not merely an equal one.
            Assert.Same(Helper.GuessDataTypeForData(new[] { "1", "20" }), Helper.GuessDataTypeForData(new[] { "1", "20" }));
            Assert.Equal("Null", Helper.GuessDataTypeForData(new[] { "" }).TypeName);
            Assert.Equal("Date", Helper.GuessTypeFromHeader("Born (Date)").TypeName);
            // A header with no bracketed type, such as "Name", falls back to String.
            Assert.Equal(new[] { "Decimal", "String" }, Helper.GuessTypesFromHeaders(new[] { "Weight (Decimal)", "Name" }).Select(t => t.TypeName));
            Assert.True(Helper.GetDataTypeByName("LengthUnit").IsEnumeratedType);
            Assert.Contains("m", Helper.GetEnumeration("LengthUnit"));
            Assert.Contains("Smiles", Helper.GetAllDataTypes().Select(t => t.TypeName));
            Assert.Null(Helper.GetDataTypeByName("NoSuchType"));
            // Looking up an unknown type gives null, yet the full list of types holds no null
            // entries.
            Assert.DoesNotContain(null, Helper.GetAllDataTypes());
        }

        /// <summary>
        /// The function dialog must hold exactly one editable text box, the field for the missing
        /// input. Single throws if there are none or several.
        /// </summary>
        private static TextBox Field(Form dialog)
        {
            return StandIn.Controls(dialog).OfType<TextBox>().Single(t => !t.ReadOnly);
        }

        [Fact]
        public void AsksForTheInputsTheDataLacksInTheFunctionDialogOfferingTheLastUsed()
        {
            // The helper shows its dialogs modally from inside these calls, so the whole test runs
            // on the UI thread.
            StandIn.OnUiThread(() =>
            {
                HeliumDataDto values = Data("Decimal", "Values", "2.25", "1.3333");
                // The assignment inside the condition sets the field to 3, and its null check
                // always passes, so the handler goes on to click OK. With 3 places, 1.3333 becomes
                // 1.333 and 2.25 stays 2.25.
                using (StandIn.When<BaseFunctionDialog>(d => (Field(d).Text = "3") != null && StandIn.Click(d, "OK")))
                {
                    Assert.Equal(new[] { "2.25", "1.333" }, Outputs(Helper.StartInitializedProcess("Round", new[] { values }))[0].Data);
                }
                string offered = null;
                // The second run enters nothing and only records the field's starting text, which
                // shows the last value used, 3, being offered.
                using (StandIn.When<BaseFunctionDialog>(d => (offered = Field(d).Text) != null && StandIn.Click(d, "OK")))
                {
                    Assert.Equal(new[] { "2.25", "1.333" }, Outputs(Helper.StartInitializedProcess("Round", new[] { values }))[0].Data);
                }
                Assert.Equal("3", offered);
                using (StandIn.When<BaseFunctionDialog>(d => StandIn.Click(d, "Cancel")))
                {
                    // Cancelling the function dialog makes StartInitializedProcess return null
                    // instead of a process.
                    Assert.Null(Helper.StartInitializedProcess("Round", new[] { values }));
                }
            });
        }

        [Fact]
        public void EditsAPartialFunctionIntoATemporaryOneThatRuns()
        {
            // The null leaves Values open, and only Decimal Places is fixed at 2.
            Assert.True(Helper.SavePartialFunction("Round to 2", "Round", new[] { null, Data("Integer", "Decimal Places", "2") }));
            try
            {
                StandIn.OnUiThread(() =>
                {
                    HeliumDataDto values = Data("Decimal", "Values", "2.25", "1.3333");
                    DataDescriptorDto[] descriptors = { values.ToDataDescriptorDto() };
                    FunctionDto partial = Helper.GetMatchingFunctions(descriptors).Single(f => f.Name == "Round to 2");
                    FunctionClickedArgs edited;
                    using (StandIn.When<BaseFunctionDialog>(d =>
                    {
                        // The dialog must show exactly one text box holding the saved 2. Changing
                        // it to 3 is what makes the edit produce a new function.
                        StandIn.Controls(d).OfType<TextBox>().Single(t => t.Text == "2").Text = "3";
                        return StandIn.Click(d, "OK");
                    }))
                    {
                        edited = Helper.EditPartialFunction(new FunctionClickedArgs(partial, descriptors), new List<HeliumDataDto> { values });
                    }
                    // The edited function's display name carries the _temp suffix, and the
                    // returned args keep the caller's descriptor array instance.
                    Assert.Equal("Round to 2_temp", edited.Function.DisplayName);
                    Assert.Same(descriptors, edited.DataDescriptors);
                    // Three places in the output (1.333) show the edited value was used rather
                    // than the saved 2.
                    Assert.Equal(new[] { "2.25", "1.333" }, Outputs(Helper.StartInitializedProcess(edited.Function, new[] { values }))[0].Data);
                    Helper.DeletePartialFunction(edited.Function.Name);
                });
            }
            finally
            {
                // Runs even when the test fails, so the saved partial never leaks into later
                // tests' function lists.
                Helper.DeletePartialFunction("Round to 2");
            }
        }

        [Fact]
        public void RunsAFunctionThroughAProcessReadingInputsAndOutputsInPages()
        {
            // A page size of 2 splits the five values into three pages (2, 2, 1), so reading
            // inputs and outputs has to cross page boundaries.
            Helper.Preferences.AddPropertyValue("Helium.Client.AutoPagingCount", "2");
            try
            {
                StandIn.OnUiThread(() =>
                {
                    ProcessDto process = Helper.StartInitializedProcess("SquareRoot", new[] { Data("Integer", "Values", "1", "4", "9", "16", "25") });
                    Assert.Equal(new[] { "1", "4", "9", "16", "25" }, Helper.GetProcessInputs(process)[0].Data);
                    Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Outputs(process)[0].Data);
                    // Once its outputs have been read, the process is reported as Deleted.
                    Assert.Equal(ProcessState.Deleted, Helper.GetProcessStatus(process.Pid).State);
                    // Run silently, Statistics hands the callback null. In the progress-dialog
                    // test the same run opens a dialog showing its results instead.
                    Assert.Null(Outputs(Helper.StartInitializedProcess("Statistics", new[] { Data("Integer", "Values", "1", "3") })));
                });
            }
            finally
            {
                // int.MaxValue restores effectively unpaged reads for the tests that follow.
                Helper.Preferences.AddPropertyValue("Helium.Client.AutoPagingCount", int.MaxValue.ToString());
            }
            // Runs off the UI thread with a time limit of 10000; 1 + 2 must give 3.
            Assert.Equal(new[] { "3" }, Helper.CreateProcessAndRunToCompletion("Add", new[] { Data("Integer", "First", "1"), Data("Integer", "Second", "2") }, 10000)[0].Data);
        }

        [Fact]
        public void WaitsWithAProgressDialogForResultsErrorsOutputDialogsAndCancelling()
        {
            StandIn.OnUiThread(() =>
            {
                IList<HeliumDataDto> outputs = null;
                // The assertion straight after the call, with no pumping, shows the callback has
                // already run by the time this method returns.
                Helper.WaitForCompletionWithProgressDialog(Helper.StartInitializedProcess("SquareRoot", new[] { Data("Integer", "Values", "9") }), o => outputs = o);
                Assert.Equal(new[] { "3" }, outputs[0].Data);

                string error = null;
                // The handler copies the error summary from the rich text box and closes the
                // dialog. PumpUntil waits until that text has been recorded.
                using (StandIn.When<ErrorDialog>(d => (error = StandIn.Controls(d).OfType<RichTextBox>().Single().Text) != null && StandIn.Click(d, "Close")))
                {
                    Helper.WaitForCompletionWithProgressDialog(Helper.StartInitializedProcess("Reciprocal", new[] { Data("Integer", "Values", "0") }), o => outputs = o);
                    StandIn.PumpUntil(() => error != null);
                }
                // outputs held "3" from the previous run, so null here proves a failed process
                // calls back with null.
                Assert.Null(outputs);
                Assert.StartsWith("Reciprocal: 1 of the values are zero", error);

                string[] shown = null;
                using (StandIn.When<BaseFunctionDialog>(d =>
                {
                    // The handler reads the first column of the output dialog and closes it with
                    // OK. The first value shown is the "Count" label.
                    shown = d.Data[0].Data.ToArray();
                    d.DialogResult = DialogResult.OK;
                    return true;
                }))
                {
                    Helper.WaitForCompletionWithProgressDialog(Helper.StartInitializedProcess("Statistics", new[] { Data("Integer", "Values", "1", "3") }), o => outputs = o);
                }
                Assert.Equal("Count", shown[0]);

                ProcessDto slow = Helper.StartInitializedProcess("CountPrimes", new[] { Data("Integer", "Values", "10") });
                // Starting from an empty array rather than null means the null check below proves
                // the callback really ran on cancel.
                outputs = new HeliumDataDto[0];
                // Waiting for progress above zero makes the cancel arrive while the process is
                // actually running.
                using (StandIn.When<ProgressDialog>(d => d.ProgressPercentage > 0 && StandIn.Click(d, "Cancel")))
                {
                    Helper.WaitForCompletionWithProgressDialog(slow, o => outputs = o);
                }
                Assert.Null(outputs);
                Assert.Equal(ProcessState.Cancelled, Helper.GetProcessStatus(slow.Pid).State);
                // A cancelled process still has to be deleted explicitly.
                Helper.DeleteProcess(slow.Pid);
            });
        }

        [Fact]
        public void SendsASlowProcessToTheBackgroundAndGetsItsResultsFromJobControl()
        {
            StandIn.OnUiThread(() =>
            {
                ProcessDto process = Helper.StartInitializedProcess("CountPrimes", new[] { Data("Integer", "Values", "10", "100") });
                // The same empty-array start proves that Run in Background calls back with null.
                IList<HeliumDataDto> outputs = new HeliumDataDto[0];
                using (StandIn.When<ProgressDialog>(d => d.ProgressPercentage > 0 && StandIn.Click(d, "Run in Background")))
                {
                    Helper.WaitForCompletionWithProgressDialog(process, o => outputs = o);
                }
                Assert.Null(outputs);

                ProcessDto[] finished = new ProcessDto[0];
                // Keeps pumping until at least one background process has finished.
                StandIn.PumpUntil(() => (finished = Helper.GetFinishedBackgroundProcesses()).Length > 0);
                var selector = new BackgroundProcessSelector { Processes = finished };
                using (StandIn.When<BackgroundProcessSelector>(d => StandIn.Click(d, "Get Results")))
                {
                    // Clicking Get Results closes the selector with OK and stores the chosen
                    // process in selector.Process.
                    Assert.Equal(DialogResult.OK, selector.ShowDialog());
                }
                Assert.Equal(process.Pid, selector.Process.Pid);
                // There are 4 primes up to 10 and 25 up to 100.
                Assert.Equal(new[] { "4", "25" }, Helper.GetProcessOutputs(selector.Process)[0].Data);
                Helper.DeleteProcess(process.Pid);
            });
        }

        [Fact]
        public void AddsRunsAndDeletesAConfigFunction()
        {
            // The null leaves Values open and fixes Decimal Places at 1, so 2.25 comes out as 2.3.
            var config = new FunctionDto { Name = "RoundToOnePlace", BaseName = "Round", PartialInputs = new[] { null, Data("Integer", "Decimal Places", "1") } };
            Assert.True(Helper.AddOrReplaceConfigFunction(config));
            StandIn.OnUiThread(() =>
            {
                ProcessDto process = Helper.StartInitializedConfigProcess(Helper.GetFunctionByName(config.Name), new[] { Data("Decimal", "Values", "2.25") });
                Assert.Equal(new[] { "2.3" }, Outputs(process)[0].Data);
            });
            Assert.True(Helper.DeleteConfigFunction(config));
            // Once the config function is deleted, looking it up by name gives null.
            Assert.Null(Helper.GetFunctionByName(config.Name));
        }

        [Fact]
        public void RecordsAWorkflowThenSavesRunsAndDeletesIt()
        {
            StandIn.OnUiThread(() =>
            {
                HeliumDataDto values = Data("Integer", "Values", "4");
                // Both processes between start and stop are recorded. Stopping opens a
                // WorkflowInfoDialog whose single text box lists the steps joined by "|".
                Helper.StartWorkflowRecording();
                Outputs(Helper.StartInitializedProcess("SquareRoot", new[] { values }));
                Outputs(Helper.StartInitializedProcess("Reciprocal", new[] { values }));
                string steps = null;
                using (StandIn.When<WorkflowInfoDialog>(d => (steps = StandIn.Controls(d).OfType<TextBox>().Single().Text) != null && StandIn.Click(d, "Close")))
                {
                    Helper.StopWorkflowRecording();
                }
                Assert.Equal("SquareRoot|Reciprocal", steps);

                Assert.True(Helper.SaveWorkflow("Root then reciprocal", steps));
                Assert.Equal(FunctionType.Workflow, Helper.GetWorkflowByName("Root then reciprocal").FunctionType);
                // The square root of 4 is 2, and its reciprocal is 0.5.
                Assert.Equal(new[] { "0.5" }, Helper.CreateProcessAndRunToCompletion("Root then reciprocal", new[] { values }, 10000)[0].Data);
                Helper.DeleteWorkflow("Root then reciprocal");
                Assert.Null(Helper.GetWorkflowByName("Root then reciprocal"));
            });
        }

        [Fact]
        public void DrawsImagesOfTheTypesThatHaveThem()
        {
            // Smiles draws an image at the requested 120 by 40 size. A type without images, such
            // as String, gives null.
            using (Image image = Helper.GetImage("Smiles", "CCO", 120, 40))
            {
                Assert.Equal(new Size(120, 40), image.Size);
            }
            Assert.Null(Helper.GetImage("String", "CCO", 120, 40));
        }

        [Fact]
        public void EditsDataWithTheEditorServedForItsType()
        {
            string[] editors = Helper.GetEditorNamesForType(Helper.GetDataTypeByName("Smiles"));
            // The editor names returned are full type names; EditData is given the first one.
            Assert.Equal(new[] { "Lanvinia.HeliumDialogs.SmilesEditor" }, editors);
            HeliumDataDto smiles = Data("Smiles", "Structure", "CCO");
            StandIn.OnUiThread(() =>
            {
                // The editor form is found by its title. Its single text box is given the new
                // structure and OK is clicked, after which EditData returns true and the change
                // shows up in smiles.Data.
                using (StandIn.When<Form>(f => f.Text == "Edit Smiles" && (StandIn.Controls(f).OfType<TextBox>().Single().Text = "c1ccccc1") != null && StandIn.Click(f, "OK")))
                {
                    Assert.True(Helper.EditData(smiles, editors[0]));
                }
            });
            Assert.Equal(new[] { "c1ccccc1" }, smiles.Data);
        }

        [Fact]
        public void UpdatesRestartsAndPingsTheServer()
        {
            // The published version string must parse as a Version.
            Version running = new Version(Helper.GetPublishedVersion());
            // With no update file in the server's folder, the status check reports nothing to
            // update.
            Assert.False(Helper.ServerUpdate("status").Status);
            string newer = new Version(running.Major, running.Minor, running.Build, running.Revision + 1).ToString();
            // Writing this file into the server's folder is what makes the status check report an
            // update.
            File.WriteAllText(Path.Combine(Programs.Bin, "HeliumServer.update"), newer);
            try
            {
                Assert.True(Helper.ServerUpdate("status").Status);
                Assert.True(Helper.ServerUpdate("server").Status);
                Assert.Equal(newer, Helper.GetPublishedVersion());
            }
            finally
            {
                File.Delete(Path.Combine(Programs.Bin, "HeliumServer.version"));
            }

            Helper.ServerRestart("restart");
            // After a restart the service must be reachable again.
            Assert.True(Helper.IsServiceAvailable());

            // Port 1 on localhost makes the update call fail. The endpoint is put back before the
            // asserts, so a failing assert cannot leave later tests pointing at the dead address.
            Helper.Preferences.AddPropertyValue("helium.client.ServerUpdateEndpointUri", "http://localhost:1/HeliumUpdate");
            ServerStatusDto unreachable = Helper.ServerUpdate("status");
            Helper.Preferences.AddPropertyValue("helium.client.ServerUpdateEndpointUri", StandIn.UpdateUri);
            Assert.False(unreachable.Status);
            Assert.StartsWith("An error occured contacting the Helium Server", unreachable.Message);
        }
    }
}
