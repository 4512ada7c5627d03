/*
 * Tests the rules that the client's jobs rest on, running in the same "Client" collection as
 * ClientJobTests so the two never overlap. The shared helper and Data come in through the static
 * import. Preferences are checked against a fresh file in a new folder. BaseFunctionDialog,
 * FunctionSelectorControl and ErrorDialog are built directly on the UI thread, and each modal
 * dialog is closed through StandIn.When. Partial functions, workflows, config functions and the
 * help base preference are created per test and removed or restored in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Lanvinia.Helium.Client;
using Lanvinia.Helium.Common;
using Xunit;
using static Helium.Tests.Client.ClientJobTests;

namespace Helium.Tests.Client
{
    /// <summary>
    /// The rules the client's jobs rest on: preferences, last used data, partial function data,
    /// the function list and the error dialog.
    /// </summary>
    [Collection("Client")]
    public class ClientRuleTests
    {
        [Fact]
        public void PreferencesAreFoundIgnoringCaseFallBackToDefaultsAndAreSaved()
        {
            // A new folder holding the default preferences gives known starting values without
            // touching the helper's own preference file.
            string file = Path.Combine(Programs.NewFolder(), "UserPreferences.xml");
            File.WriteAllText(file, Preferences.DefaultUserPreferences);
            var preferences = new Preferences(file);
            string[] read = { "Helium.Client.ServiceEndpointUri", "Helium.Client.ServiceHostExePath", "Helium.Client.UniqueClientIdentifier",
                "helium.preference.version", "helium.preference.updatefunction", "helium.client.ServerUpdateEndpointUri",
                "Helium.Excel.InstallerDownloadUrl", "Helium.Client.CommunityEditionVersionCheckUrl", "Helium.Excel.DataTypingSampleSize" };
            // Names are matched ignoring case, so the lower-case spellings read the same settings.
            // Every listed default must be present.
            Assert.DoesNotContain(null, read.Select(name => preferences.GetStringProperty(name)));
            Assert.Equal(300, preferences.GetIntProperty("helium.CLIENT.serviceretryattempts", 0));
            // The stored false wins over the caller's default of true.
            Assert.False(preferences.GetBooleanProperty("Helium.Preference.CheckForUpdates", true));
            Assert.Equal("fallback", preferences.GetStringProperty("Helium.Client.NoSuchProperty", "fallback"));
            // A setting in an unknown section gives null when no default is passed.
            Assert.Null(preferences.GetStringProperty("Helium.NoSuchSection.Property"));

            // A value that does not parse as a number makes GetIntProperty fall back to the
            // caller's default, here 7.
            preferences.AddPropertyValue("Helium.Client.ServiceRetryAttempts", "many");
            Assert.Equal(7, preferences.GetIntProperty("Helium.Client.ServiceRetryAttempts", 7));
            // The lower-case name updates the existing attribute instead of adding a second one,
            // which the attribute count below confirms.
            preferences.AddPropertyValue("helium.client.serviceretryattempts", "5");
            preferences.AddPropertyValue("Helium.Added.Flag", "true");
            // Changes stay in memory until SavePreferenceFileChanges, so a new reader of the same
            // file still sees 300.
            Assert.Equal(300, new Preferences(file).GetIntProperty("Helium.Client.ServiceRetryAttempts", 0));
            preferences.SavePreferenceFileChanges();

            var reread = new Preferences(file);
            Assert.Equal(5, reread.GetIntProperty("Helium.Client.ServiceRetryAttempts", 0));
            Assert.True(reread.GetBooleanProperty("Helium.Added.Flag", false));
            Assert.Single(XDocument.Load(file).Root.Element("Client").Attributes(), a => a.Name.LocalName == "ServiceRetryAttempts");
            // A file that does not exist gives the caller's defaults.
            Assert.Equal(3, new Preferences(file + ".missing").GetIntProperty("Helium.Client.ServiceRetryAttempts", 3));
        }

        /// <summary>
        /// Setting DialogResult ends the modal ShowDialog. The method returns true so it can serve
        /// directly as the When handler's result.
        /// </summary>
        private static bool Close(Form form, DialogResult result)
        {
            form.DialogResult = result;
            return true;
        }

        [Fact]
        public void FunctionDialogFillsMissingInputsFromLastUsedDataAndKeepsWhatIsEnteredOnOK()
        {
            StandIn.OnUiThread(() =>
            {
                FunctionDto convert = Helper.GetFunctionByName("ConvertLength");
                HeliumDataDto lengths = Data("Decimal", "Lengths", "1.5");
                // Mapping {0, -1, -1} fills Lengths from item 0 and marks both units as missing.
                // The dialog therefore appends two empty LengthUnit items after the supplied one.
                var mapping = new ParameterMappingDto { Mapping = new[] { 0, -1, -1 } };
                var dialog = new BaseFunctionDialog();
                dialog.SetInputDataAndFunction(new[] { lengths }, convert, mapping);
                // The supplied item is kept by reference, not copied.
                Assert.Same(lengths, dialog.Data[0]);
                Assert.Equal(new[] { "From Unit", "To Unit" }, dialog.Data.Skip(1).Select(d => d.Name));
                Assert.All(dialog.Data.Skip(1), d => Assert.Equal("LengthUnit", d.DataType.TypeName));
                Assert.All(dialog.Data.Skip(1), d => Assert.Empty(d.Data));

                // A value entered before Cancel is thrown away and is not offered the next time.
                dialog.Data[1].Data.Add("cm");
                using (StandIn.When<BaseFunctionDialog>(d => Close(d, DialogResult.Cancel)))
                {
                    dialog.ShowDialog();
                }
                dialog.SetInputDataAndFunction(new[] { lengths }, convert, mapping);
                Assert.Empty(dialog.Data[1].Data);

                // After OK the entered cm is kept and offered for From Unit next time. To Unit
                // stays empty because nothing was entered for it.
                dialog.Data[1].Data.Add("cm");
                using (StandIn.When<BaseFunctionDialog>(d => Close(d, DialogResult.OK)))
                {
                    dialog.ShowDialog();
                }
                dialog.SetInputDataAndFunction(new[] { lengths }, convert, mapping);
                Assert.Equal(new[] { "cm" }, dialog.Data[1].Data);
                Assert.Empty(dialog.Data[2].Data);
                // Supplied data takes priority over last used data: mapping {0, 1, -1} fills From
                // Unit with "in" instead of the kept cm.
                dialog.SetInputDataAndFunction(new[] { lengths, Data("LengthUnit", "Unit", "in") }, convert, new ParameterMappingDto { Mapping = new[] { 0, 1, -1 } });
                Assert.Equal(new[] { "in" }, dialog.Data[1].Data);

                // The last used data is saved in LastUsedData.xml under the preferences folder,
                // one Data element per input. The supplied Lengths slot has no type recorded,
                // while both unit slots record LengthUnit.
                XElement saved = XDocument.Load(Path.Combine(Preferences.UserPreferencesDirectory, "LastUsedData.xml")).Descendants("Function")
                    .Single(f => f.Attribute("name").Value == "ConvertLength");
                Assert.Equal(new[] { "", "LengthUnit", "LengthUnit" }, saved.Elements("Data").Select(d => d.Attribute("dataType").Value));
            });
        }

        [Fact]
        public void PartialFunctionDialogListsOpenInputsThenSavedOnesAndReturnsWhatWasEntered()
        {
            // Only To Unit is fixed, at ft; Lengths and From Unit are left open.
            Assert.True(Helper.SavePartialFunction("Lengths in feet", "ConvertLength", new[] { null, null, Data("LengthUnit", "To Unit", "ft") }));
            try
            {
                StandIn.OnUiThread(() =>
                {
                    FunctionDto partial = Helper.GetPartialFunctionByName("Lengths in feet", "ConvertLength");
                    var dialog = new BaseFunctionDialog();
                    // With no data given, the dialog lists all three inputs, putting the saved ft
                    // last. Mapping {0, 1} covers only the two open inputs.
                    dialog.SetPartialInputDataAndFunction(new List<HeliumDataDto>(), partial);
                    Assert.Equal(new[] { "Lengths", "From Unit", "To Unit" }, dialog.Data.Select(d => d.Name));
                    Assert.Equal(new[] { "ft" }, dialog.Data[2].Data);
                    Assert.Equal(new[] { 0, 1 }, dialog.Mapping.Mapping);
                    dialog.Data[1].Data.Add("m");
                    // Only entered data comes back: null for Lengths, where nothing was entered,
                    // and items for From Unit and the saved To Unit. The partial itself still has
                    // three inputs.
                    Assert.Equal(new[] { false, true, true }, dialog.GetUserEnteredData().Select(d => d != null));
                    Assert.Equal(3, partial.PartialInputs.Length);

                    // Here the mapping indexes the partial's open inputs. From Unit starts empty
                    // because the earlier m was never confirmed with OK.
                    dialog.SetInputDataAndFunction(new[] { Data("Decimal", "Lengths", "1") }, partial, new ParameterMappingDto { Mapping = new[] { 0, -1 } });
                    Assert.Equal(new[] { "Lengths", "From Unit", "To Unit" }, dialog.Data.Select(d => d.Name));
                    Assert.Empty(dialog.Data[1].Data);
                    Assert.Equal(new[] { "ft" }, dialog.Data[2].Data);
                });
            }
            finally
            {
                Helper.DeletePartialFunction("Lengths in feet");
            }
        }

        [Fact]
        public void FunctionListShowsTheTypesAndTheMatchingFunctionsSortedAndRaisesClicks()
        {
            Assert.True(Helper.SavePartialFunction("Round to 2", "Round", new[] { null, Data("Integer", "Decimal Places", "2") }));
            try
            {
                StandIn.OnUiThread(() =>
                {
                    // A fixed width gives the layout a known size to check the height against.
                    var list = new FunctionSelectorControl { Width = 300 };
                    FunctionClickedArgs clicked = null;
                    list.FunctionClicked += (s, e) => clicked = e;
                    DataDescriptorDto[] descriptors = { Data("Decimal", "Values", "1.5").ToDataDescriptorDto() };
                    // Setting DataDescriptors rebuilds the list: a header label comes first, then
                    // one panel per function, each tagged with its FunctionDto.
                    list.DataDescriptors = descriptors;

                    Assert.Equal("Data type: Decimal", list.Controls[0].Text);
                    FunctionDto[] shown = list.Controls.OfType<Panel>().Select(p => (FunctionDto)p.Tag).ToArray();
                    string[] bases = shown.Where(f => f.FunctionType != FunctionType.Partial).Select(f => f.DisplayName).ToArray();
                    // Non-partial functions appear in current-culture order, and a partial follows
                    // its base function, so Round to 2 sits directly after Round.
                    Assert.Equal(bases.OrderBy(n => n, StringComparer.CurrentCulture), bases);
                    int round = Array.FindIndex(shown, f => f.Name == "Round");
                    Assert.Equal("Round to 2", shown[round + 1].Name);
                    Control last = list.Controls[list.Controls.Count - 1];
                    // The list's height must end between 5 pixels below the last control's top and
                    // 5 pixels below its bottom.
                    Assert.InRange(list.Height, last.Top + 5, last.Bottom + 5);

                    // Controls[0] is the header, so a function at position i in shown sits at
                    // Controls[i + 1]. The partial after Round is therefore at round + 2, indented
                    // to 30 and drawn without a picture box.
                    LinkLabel partialLink = list.Controls[round + 2].Controls.OfType<LinkLabel>().Single();
                    Assert.Equal(30, partialLink.Left);
                    Assert.Empty(list.Controls[round + 2].Controls.OfType<PictureBox>());
                    LinkLabel squareRoot = list.Controls.OfType<Panel>().Single(p => ((FunctionDto)p.Tag).Name == "SquareRoot").Controls.OfType<LinkLabel>().Single();
                    Assert.Equal(18, squareRoot.Left);
                    // OnLinkClicked is protected, so it is invoked by reflection to raise the
                    // click as a user would. The FunctionClicked event carries the same descriptor
                    // array.
                    typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(squareRoot, new object[] { new LinkLabelLinkClickedEventArgs(squareRoot.Links[0], MouseButtons.Left) });
                    Assert.Equal("SquareRoot", clicked.Function.Name);
                    Assert.Same(descriptors, clicked.DataDescriptors);

                    Helper.DeletePartialFunction("Round to 2");
                    // Calling OnFunctionsChanged directly makes the list drop the deleted partial.
                    Helper.OnFunctionsChanged(null, null);
                    Assert.DoesNotContain(list.Controls.OfType<Panel>(), p => ((FunctionDto)p.Tag).Name == "Round to 2");

                    list.DataDescriptors = new[] { descriptors[0], Data("Integer", "Count", "2").ToDataDescriptorDto() };
                    // With several descriptors, the types are shown in brackets separated by
                    // commas.
                    Assert.Equal("Data type: [Decimal,Integer]", list.Controls[0].Text);
                });
            }
            finally
            {
                // Deleting again here covers a failure before the in-test delete.
                Helper.DeletePartialFunction("Round to 2");
            }
        }

        [Fact]
        public void FunctionListPutsAPartialFunctionAfterTheWorkflowItIsBasedOnInAnyOrderServed()
        {
            Assert.True(Helper.SaveWorkflow("Roots", "SquareRoot"));
            Assert.True(Helper.SavePartialFunction("Root of 4", "Roots", new[] { Data("Integer", "Values", "4") }));
            try
            {
                // Reversing the served order checks that the partial's placement does not depend
                // on the order the server returns functions in.
                FunctionDto[] served = Enumerable.Reverse(Helper.GetMatchingFunctions(new[] { Data("Integer", "Values", "1").ToDataDescriptorDto() })).ToArray();
                using (var list = new FunctionSelectorControl())
                {
                    // SortFunctions is private and is invoked by reflection on an unshown list.
                    var sorted = (FunctionDto[])typeof(FunctionSelectorControl).GetMethod("SortFunctions", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { served });
                    Assert.Equal("Root of 4", sorted[Array.FindIndex(sorted, f => f.Name == "Roots") + 1].Name);
                }
            }
            finally
            {
                Helper.DeletePartialFunction("Root of 4");
                Helper.DeleteWorkflow("Roots");
            }
        }

        [Fact]
        public void FunctionHelpOpensThePageInTheHelpFoldersFunctionsOnly()
        {
            // Each page is written as a shell script that appends its own name to a file called
            // opened, then marked executable. Any page that gets opened therefore leaves a line in
            // that file.
            string folder = Programs.NewFolder(), helpBase = Helper.Preferences.GetBaseHelpUri();
            foreach (string page in new[] { "Functions/SquareRoot.html", "Elsewhere.html" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, page)));
                File.WriteAllText(Path.Combine(folder, page), "#!/bin/sh\necho " + page + " >> '" + folder + "/opened'\n");
                Programs.Run("chmod", "+x '" + Path.Combine(folder, page) + "'");
            }
            // This config function's HelpUri points outside the Functions folder.
            var config = new FunctionDto { Name = "RootedHelp", BaseName = "SquareRoot", HelpUri = Path.Combine(folder, "Elsewhere.html") };
            Assert.True(Helper.AddOrReplaceConfigFunction(config));
            Helper.Preferences.AddPropertyValue("Helium.Client.HelpBaseUri", folder);
            try
            {
                StandIn.OnUiThread(() =>
                {
                    using (var list = new FunctionSelectorControl { DataDescriptors = new[] { Data("Integer", "Values", "4").ToDataDescriptorDto() } })
                    {
                        foreach (string name in new[] { "RootedHelp", "SquareRoot" })
                        {
                            // The first context-menu item on each function's link opens its help.
                            // It is clicked for RootedHelp first, then for SquareRoot.
                            list.Controls.OfType<Panel>().Single(p => ((FunctionDto)p.Tag).Name == name).Controls.OfType<LinkLabel>().Single().ContextMenu.MenuItems[0].PerformClick();
                        }
                    }
                });
                string opened = Path.Combine(folder, "opened");
                StandIn.PumpUntil(() => File.Exists(opened));
                // The half-second pause after the file appears gives a late second opening time to
                // write, so the single-line check below would catch it.
                System.Threading.Thread.Sleep(500);
                // Only SquareRoot's page inside Functions was opened; RootedHelp's page outside
                // that folder was not.
                Assert.Equal(new[] { "Functions/SquareRoot.html" }, File.ReadAllLines(opened));
            }
            finally
            {
                // Restores the help base and removes the config function even if the test fails.
                Helper.Preferences.AddPropertyValue("Helium.Client.HelpBaseUri", helpBase);
                Helper.DeleteConfigFunction(config);
            }
        }

        [Fact]
        public void ErrorDialogShowsTheSummaryWithTheDetailsHiddenUntilAsked()
        {
            StandIn.OnUiThread(() =>
            {
                var dialog = new ErrorDialog("Something failed", "at line 1");
                // The dialog's only TextBox holds the details, while the RichTextBox holds the
                // summary.
                TextBox details = StandIn.Controls(dialog).OfType<TextBox>().Single();
                var seen = new List<bool>();
                using (StandIn.When<ErrorDialog>(d =>
                {
                    // Visibility is recorded three times: on opening, after Details, and after
                    // Hide.
                    seen.Add(details.Visible);
                    StandIn.Click(d, "Details >>");
                    seen.Add(details.Visible);
                    StandIn.Click(d, "<< Hide");
                    seen.Add(details.Visible);
                    return StandIn.Click(d, "Close");
                }))
                {
                    // Closing with the Close button gives OK.
                    Assert.Equal(DialogResult.OK, dialog.ShowDialog());
                }
                Assert.Equal(new[] { false, true, false }, seen);
                Assert.Equal("Something failed", StandIn.Controls(dialog).OfType<RichTextBox>().Single().Text);
                Assert.Equal("at line 1", details.Text);
            });
        }
    }
}
