/*
 * Start-up and panel tests: each test opens its own HostSession, which starts the service and the
 * host with a scratch profile, and drives the host through its text commands. Expected lists are
 * built from the service's own answers (data types, matching functions), so the panel is compared
 * against the service rather than against fixed names. Disposing the session at the end of each
 * test quits the host and stops the service if it still runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanvinia.Helium.Common;
using Xunit;

namespace Helium.Tests.AddIn
{
    /// <summary>The add-in's start-up and its Helium panel, driven through the Excel host.</summary>
    public class PanelTests
    {
        [Fact]
        public void StartUpEnablesTheRibbonAndFillsChangeTypeWithTheServicesTypes()
        {
            using (var excel = new HostSession())
            {
                // "call" reaches the add-in's automation object; Do returns the output lines
                // before "ok call", so one "True" line is the whole answer.
                Assert.Equal(new[] { "True" }, excel.Do("call IsHeliumEnabled"));
                // Every display name the service returns, sorted in the current culture and
                // indented two spaces; Assert.Equal compares element by element, so order and
                // indent must match exactly.
                IEnumerable<string> types = excel.Service().GetAllDataTypes().Select(t => t.DisplayName).OrderBy(n => n, StringComparer.CurrentCulture);
                Assert.Equal(types.Select(n => "  " + n), excel.Do("menu menuChangeType"));
            }
        }

        [Fact]
        public void PanelShowsTheTypeOfTheSelectionAndTheFunctionsThatFit()
        {
            using (var excel = new HostSession())
            {
                IHeliumService service = excel.Service();
                var places = new HeliumDataDto { Name = "Decimal Places", DataType = service.GetDataTypeByName("Integer"), Data = new List<string> { "2" } };
                // The partial is stored under excel.User, the id read from the preference file;
                // its first input is null and its second fixes Decimal Places at 2.
                Assert.True(service.SavePartialFunction(excel.User, "Round to 2", "Round", new[] { null, places }));

                excel.Do("click toggleButton1");
                // ribbon prints each control as indent, name, tab and label, with " checked" after
                // the label while the toggle is down.
                Assert.Contains("  toggleButton1\tHelium Panel checked", excel.Do("ribbon"));
                string[] values = { "1.5", "2", "3.25", "4" };
                for (int i = 0; i < values.Length; i++)
                {
                    excel.Do("type A" + (i + 1) + " " + values[i]);
                }
                excel.Do("select A1:A4");

                // the functions the service fits to the type, by name, each with its multiplicity
                // icon, partial functions under their base
                var descriptor = new DataDescriptorDto { DataType = service.GetDataTypeByName("Decimal"), DataLength = 4 };
                // The descriptor mirrors A1:A4, four values the panel types as Decimal, so the
                // service's answer for it is what the pane should list.
                FunctionDto[] fits = service.GetMatchingFunctions(excel.User, "", descriptor);
                // Non-partials sorted by display name, each marked [1:n] if OneToMany and [1:1]
                // otherwise, followed by the partials whose BaseName equals its Name, indented six
                // spaces; so "Round to 2" follows Round.
                IEnumerable<string> links = fits.Where(f => f.FunctionType != FunctionType.Partial).OrderBy(f => f.DisplayName, StringComparer.CurrentCulture)
                    .SelectMany(f => new[] { (f.Multiplicity == FunctionMultiplicity.OneToMany ? "[1:n] " : "[1:1] ") + f.DisplayName }
                        .Concat(fits.Where(p => p.FunctionType == FunctionType.Partial && p.BaseName == f.Name).Select(p => "      " + p.DisplayName)));
                string[] pane = excel.Do("pane");
                Assert.Equal(new[] { "Data type: Decimal" }.Concat(links), pane);
                // Checked on its own as well, so the test fails if the saved partial were missing
                // from both lists.
                Assert.Contains("      Round to 2", pane);

                excel.Do("type B1 red");
                excel.Do("type B2 green");
                excel.Do("select A1:B4");
                // Column A holds Decimals and column B text, so a two-column selection reports
                // both types in brackets.
                Assert.Equal("Data type: [Decimal,String]", excel.Do("pane")[0]);

                excel.Do("select D2");
                // An empty cell types as Null and no functions are listed.
                Assert.Equal(new[] { "Data type: Null" }, excel.Do("pane"));
            }
        }

        [Fact]
        public void ClosingThePanelUnticksItsToggle()
        {
            using (var excel = new HostSession())
            {
                excel.Do("click toggleButton1");
                excel.Do("close");
                Assert.Contains("  toggleButton1\tHelium Panel", excel.Do("ribbon"));
                // With the panel closed, pane ends in an error line; Try returns it where Do would
                // fail the test.
                Assert.StartsWith("error pane", excel.Try("pane", out _));

                excel.Do("click toggleButton1");
                Assert.Equal(new[] { "Data type: Null" }, excel.Do("pane"));
            }
        }

        [Fact]
        public void PanelSaysWhenTheServiceIsStopped()
        {
            using (var excel = new HostSession())
            {
                excel.Do("click toggleButton1");
                excel.Do("type A1 1");
                excel.Do("type A2 2");
                excel.Do("select A1:A2");
                Assert.Equal("Data type: Integer", excel.Do("pane")[0]);

                // StopService kills the service process and waits for it; the selection is then
                // changed so the pane is read after the kill.
                excel.StopService();
                excel.Do("type A3 3");
                excel.Do("select A1:A3");
                Assert.Equal(new[] { "Problem connecting to Helium server" }, excel.Do("pane"));
            }
        }
    }
}
