/*
 * Runs functions from the panel end to end. Most tests start through Show, which opens the panel,
 * types values down column A and selects them; link commands then run functions, and the tests
 * check the sheets, cells, names and dialogs that result. Commands that open a modal dialog are
 * sent with Send, then Until polls the top-most window and Finish presses a button and waits for
 * the sending command's ok line. Some checks query the service directly under excel.User to see
 * the processes, partial functions and workflows behind the panel's actions.
 */
using System.Collections.Generic;
using Lanvinia.Helium.Common;
using Xunit;

namespace Helium.Tests.AddIn
{
    /// <summary>Running functions from the Helium panel, with the service stand-in: where the results land, the dialogs on the way.</summary>
    public class RunTests
    {
        [Fact]
        public void OneToOneFunctionGoesToANewSheet()
        {
            using (var excel = new HostSession().Show("4", "9", "16", "25"))
            {
                // A one-to-one function runs without a dialog and writes to a new sheet named
                // after it, which becomes active.
                excel.Do("link Square Root");
                Assert.Equal(new[] { "  Sheet1", "* Square Root" }, excel.Do("sheets"));
                // The header is the output's name, then one root per input: 4, 9, 16, 25 give 2,
                // 3, 4, 5.
                Assert.Equal(new[] { "Square Root", "2", "3", "4", "5" }, excel.Do("print"));
                Assert.Equal(new[] { "True" }, excel.Do("bold A1"));
                Assert.Equal(new[] { "False" }, excel.Do("bold A2:A5"));
                // One workbook name per output column, covering rows 1 to 5 of the new sheet,
                // header included.
                Assert.Equal(new[] { "__he__Decimal_SquareRoot_0\t='Square Root'!R1C1:R5C1" }, excel.Do("names"));
                // Only the results, not the header, are left selected.
                Assert.Equal(new[] { "Square Root!A2:A5" }, excel.Do("selection"));

                // the automation object runs the function named as a click does
                excel.Do("sheet Sheet1");
                excel.Do("select A1:A2");
                // The same run through the automation object; with two inputs selected the sheet
                // gets three rows, and its name, already taken, gets " 1".
                excel.Do("call TestFunctionClickEvent \"Square Root\" NewSheet");
                Assert.Equal(new[] { "Square Root", "2", "3" }, excel.Do("print"));
                Assert.Equal("* Square Root 1", excel.Do("sheets")[2]);
            }
        }

        [Fact]
        public void PlacementDialogPlacesInANewSheetInsertsOverwritesOrCancels()
        {
            using (var excel = new HostSession().Show("2020-01-15", "2021-06-30"))
            {
                excel.Fill("H1", "Birthday (Date)", "2020-01-15", "2021-06-30");
                excel.Fill("I1", "old", "=H2");
                excel.Fill("J3", "7");
                excel.Fill("T3", "2019-03-01", "2018-12-24", "", "2021-06-30", "2020-01-15");

                // a one-to-many function asks; Cancel deletes the process (not left for Job Control)
                excel.Send("link Split Date");
                // The dialog opens with Insert after selection checked.
                Assert.Contains("RadioButton\trbInsert\tInsert after selection\tchecked", excel.Until("DataPlacementDialog"));
                excel.Finish("Cancel");
                // After Cancel the service holds no finished process for this user and no sheet
                // was added.
                Assert.Empty(excel.Service().GetFinishedBackgroundProcesses(excel.User));
                Assert.Equal(new[] { "* Sheet1" }, excel.Do("sheets"));

                // a new sheet holds the inputs beside the outputs, its columns but the String one tagged
                excel.Send("link Split Date");
                excel.Until("DataPlacementDialog");
                // Pressing New sheet picks that option; OK in Finish runs the function.
                excel.Do("press New sheet");
                excel.Finish("OK");
                Assert.Equal(new[] { "Date\tYear\tMonth\tDay\tWeekday", "2020-01-15\t2020\t1\t15\tWednesday", "2021-06-30\t2021\t6\t30\tWednesday" },
                    excel.Do("print"));
                // Names come back sorted, so Day precedes Month and Year; the Weekday column has
                // none.
                Assert.Equal(new[] { "__he__Date_Date_0\t='Split Date'!R1C1:R3C1", "__he__Integer_Day_3\t='Split Date'!R1C4:R3C4",
                    "__he__Integer_Month_2\t='Split Date'!R1C3:R3C3", "__he__Integer_Year_1\t='Split Date'!R1C2:R3C2" }, excel.Do("names"));

                // over the next columns; a header naming the type stays the header row, results from row 2
                excel.Do("sheet Sheet1");
                excel.Do("select H1:H3");
                excel.Send("link Split Date");
                excel.Until("DataPlacementDialog");
                excel.Do("press Overwrite after selection");
                excel.Finish("OK");
                Assert.Equal(new[] { "Birthday (Date)\tYear\tMonth\tDay\tWeekday", "2020-01-15\t2020\t1\t15\tWednesday", "2021-06-30\t2021\t6\t30\tWednesday" },
                    excel.Values("H1:L3"));

                // columns inserted after a selection of two areas, each area's results beside it
                excel.Do("select T3:T4,T6:T7");
                excel.Send("link Split Date");
                excel.Until("DataPlacementDialog");
                excel.Finish("OK");
                // Four columns are inserted after T, each area's results beside it; the headers go
                // to row 1 and rows 2 and 5 stay empty.
                Assert.Equal(new[] { "\tYear\tMonth\tDay\tWeekday\t", "\t\t\t\t\t", "2019-03-01\t2019\t3\t1\tFriday\t", "2018-12-24\t2018\t12\t24\tMonday\t",
                    "\t\t\t\t\t", "2021-06-30\t2021\t6\t30\tWednesday\t", "2020-01-15\t2020\t1\t15\tWednesday\t" }, excel.Values("T1:Y7"));

                // inserted beside a selection without a header: a header row is inserted above
                excel.Do("select A1:A2");
                excel.Send("link Split Date");
                excel.Until("DataPlacementDialog");
                excel.Finish("OK");
                // The selection starts in row 1 without a header, so a row is inserted above: the
                // dates move to rows 2 and 3 and the headers take row 1.
                Assert.Equal(new[] { "\tYear\tMonth\tDay\tWeekday\t", "2020-01-15\t2020\t1\t15\tWednesday\t", "2021-06-30\t2021\t6\t30\tWednesday\t" },
                    excel.Values("A1:F3"));
                // The earlier H1 header: four columns inserted after A move it to L, and the
                // inserted row moves it to L2.
                Assert.Equal(new[] { "Birthday (Date)", "2020-01-15" }, excel.Values("L2:L3"));
            }
        }

        [Fact]
        public void ColumnsPastTheSixthAreInputsToo()
        {
            using (var excel = new HostSession().Show("4", "9"))
            {
                excel.Fill("G1", "1", "2");
                // B to F are empty; the sums 4 + 1 = 5 and 9 + 2 = 11 show G is read as an input.
                excel.Do("select A1:G2");
                excel.Do("link Add");
                Assert.Equal(new[] { "Sum", "5", "11" }, excel.Do("print"));
            }
        }

        [Fact]
        public void MissingInputIsAskedForInTheServicesDialog()
        {
            using (var excel = new HostSession().Show("1.234", "2.345"))
            {
                excel.Send("link Round");
                // The service's dialog shows the given values joined by "; " and read-only, and an
                // empty box #4 for Decimal Places.
                Assert.Equal(new[] { "Round", "Label\t#1\t (Decimal)", "TextBox\t#2\t1.234; 2.345\tread-only", "Label\t#3\tDecimal Places (Integer)",
                    "TextBox\t#4\t", "Button\t#5\tOK", "Button\t#6\tCancel" }, excel.Until("Round"));
                excel.Do("fill #4 2");
                excel.Finish("OK");
                // Two places: 1.234 becomes 1.23 and 2.345 becomes 2.35.
                Assert.Equal(new[] { "Rounded", "1.23", "2.35" }, excel.Do("print"));

                // Cancel runs nothing
                excel.Do("sheet Sheet1");
                excel.Send("link Round");
                excel.Until("Round");
                excel.Finish("Cancel");
                // No second Round sheet after Cancel, and Sheet1 stays active.
                Assert.Equal(new[] { "* Sheet1", "  Round" }, excel.Do("sheets"));
            }
        }

        [Fact]
        public void EmptyResultsErrorsAndOutputDialogsAreShown()
        {
            using (var excel = new HostSession().Show("4", "", "0"))
            {
                // an output with some values is placed; one with none is not
                excel.Do("link Square Root");
                // The empty input gives an empty result and 0 gives 0; the output has values, so
                // the sheet is made.
                Assert.Equal(new[] { "Square Root", "2", "", "0" }, excel.Do("print"));
                excel.Do("sheet Sheet1");
                excel.Send("link Duplicates");
                // Duplicates returns nothing for these inputs, so a message shows instead of a
                // sheet.
                Assert.Contains("Label\tlblMessage\tDuplicates returned no data.", excel.Until("Information"));
                excel.Finish("OK");

                excel.Send("link Reciprocal");
                // The summary counts the zero inputs; the details name row 3, where the 0 is.
                Assert.Contains("RichTextBox\trtbSummary\tReciprocal: 1 of the values are zero\tread-only", excel.Until("Error"));
                excel.Do("press Details >>");
                Assert.Contains("TextBox\ttxtDetails\tThe reciprocal of zero is undefined. Rows holding zero: 3\tread-only", excel.Do("dialog"));
                excel.Finish("Close");

                excel.Send("link Statistics");
                // The pattern is a regular expression, hence the escaped | and dot; for 4 and 0,
                // count 2, sum 4, mean 2, and the sample deviation is √((4 + 4) / 1) ≈ 2.828.
                excel.Until("Results", "rows: Count,2\\|Sum,4\\|Mean,2\\|Minimum,0\\|Maximum,4\\|Standard Deviation,2\\.828");
                excel.Finish("Close");
                // Only the first Square Root made a sheet; the three dialogs added none.
                Assert.Equal(new[] { "* Sheet1", "  Square Root" }, excel.Do("sheets"));
            }
        }

        [Fact]
        public void ProgressDialogFollowsTheProcessCancelsItOrLeavesItToJobControl()
        {
            using (var excel = new HostSession().Show("3000000", "2000000"))
            {
                IHeliumService service = excel.Service();
                excel.Send("link Count Primes (slow)");
                // Waits until the progress label shows a nonzero digit after "Running...".
                excel.Until("Helium", "lblProgress\tRunning\\.\\.\\. [1-9]");
                excel.Finish("Cancel");
                // Cancel on the progress dialog leaves a finished process in state Cancelled.
                ProcessDto cancelled = Assert.Single(service.GetFinishedBackgroundProcesses(excel.User));
                Assert.Equal(ProcessState.Cancelled, cancelled.State);

                excel.Send("link Count Primes (slow)");
                excel.Until("Helium", "lblProgress\tRunning\\.\\.\\. [1-9]");
                excel.Finish("Run in Background");
                Assert.Equal(new[] { "* Sheet1" }, excel.Do("sheets"));
                // The test waits on process 2, the second run, polling at most 300 × 200 ms while
                // it is Running.
                for (int i = 0; i < 300 && service.GetProcessStatus(2).State == ProcessState.Running; i++)
                {
                    System.Threading.Thread.Sleep(200);
                }

                excel.Send("click butBackground");
                Assert.Contains("ListView\tlvProcesses\t\titems: 2 Count Primes (slow) Finished", excel.Until("Helium Job Control"));
                // The click on butBackground opened Job Control, so Finish waits for "ok click".
                excel.Finish("Get Results", "click");
                Assert.Equal(new[] { "Prime Count", "216816", "148933" }, excel.Do("print"));

                // results whose first row is empty lose that row
                var values = new HeliumDataDto { Name = "Values", DataType = service.GetDataTypeByName("Decimal"), Data = new List<string> { "", "4", "9" } };
                // Created directly under excel.User, so Job Control lists it like a run from the
                // panel.
                int pid = service.CreateProcess(excel.User, "SquareRoot", "test", new[] { values }).Pid;
                service.StartProcess(pid);
                for (int i = 0; i < 300 && service.GetProcessStatus(pid).State == ProcessState.Running; i++)
                {
                    System.Threading.Thread.Sleep(200);
                }
                excel.Send("click butBackground");
                excel.Until("Helium Job Control");
                excel.Finish("Get Results", "click");
                Assert.Equal(new[] { "Square Root", "2", "3" }, excel.Do("print"));
            }
        }

        [Fact]
        public void PanelEditsAndDeletesPartialFunctionsAndDeletesWorkflows()
        {
            using (var excel = new HostSession())
            {
                IHeliumService service = excel.Service();
                var places = new HeliumDataDto { Name = "Decimal Places", DataType = service.GetDataTypeByName("Integer"), Data = new List<string> { "2" } };
                Assert.True(service.SavePartialFunction(excel.User, "Round to 2", "Round", new[] { null, places }));
                Assert.True(service.SaveWorkflow(excel.User, "Root then round", "SquareRoot|Round"));
                excel.Show("1.234", "2.345");
                // rlink shows a panel link's context menu; partials and workflows both offer Edit
                // and Delete.
                Assert.Equal(new[] { "Edit", "Delete" }, excel.Do("rlink Round to 2"));
                Assert.Equal(new[] { "Edit", "Delete" }, excel.Do("rlink Root then round"));

                // Edit runs an edited copy, then removes the copy
                excel.Send("rlink Round to 2 Edit");
                excel.Until("Round to 2");
                excel.Do("fill #4 1");
                // One place this time: 1.234 becomes 1.2 and 2.345 becomes 2.3; Finish waits for
                // the rlink command.
                excel.Finish("OK", "rlink");
                Assert.Equal(new[] { "Rounded", "1.2", "2.3" }, excel.Do("print"));
                Assert.Null(service.GetPartialFunctionByName(excel.User, "Round to 2_temp", "Round"));
                // The stored partial still holds 2 in its second input.
                Assert.Equal("2", service.GetPartialFunctionByName(excel.User, "Round to 2", "Round").PartialInputs[1].Data[0]);

                excel.Do("sheet Sheet1");
                excel.Do("rlink Round to 2 Delete");
                Assert.Null(service.GetPartialFunctionByName(excel.User, "Round to 2", "Round"));
                excel.Do("rlink Root then round Delete");
                Assert.Null(service.GetWorkflowByName(excel.User, "Root then round"));
                // After the deletes the pane no longer lists either entry.
                string[] pane = excel.Do("pane");
                Assert.DoesNotContain("      Round to 2", pane);
                Assert.DoesNotContain("[1:1] Root then round", pane);
            }
        }

        [Fact]
        public void RecordShowsTheChainOfFunctionsRunBetweenTheClicks()
        {
            using (var excel = new HostSession().Show("1.5", "2.25"))
            {
                excel.Do("link Square Root");
                // Recording starts after the first Square Root, so only the later Square Root and
                // Round form the chain.
                excel.Do("click togButRecordWorkflow");
                excel.Do("sheet Sheet1");
                excel.Do("link Square Root");
                excel.Do("sheet Sheet1");
                excel.Send("link Round");
                excel.Until("Round");
                excel.Do("fill #4 1");
                excel.Finish("OK");

                // This click stops recording and opens the modal Workflow dialog, hence Send.
                excel.Send("click togButRecordWorkflow");
                Assert.Contains("TextBox\ttxtWorkflow\tSquareRoot|Round\tread-only", excel.Until("Workflow"));
                excel.Finish("Close", "click");
                // The toggle's label shows no " checked" once recording stops.
                Assert.Contains("  togButRecordWorkflow\tRecord", excel.Do("ribbon"));
            }
        }
    }
}
