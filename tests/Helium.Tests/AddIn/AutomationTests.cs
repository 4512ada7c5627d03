/*
 * Drives one Excel host session through the add-in's automation object. It sends "call" commands
 * by method name and checks their effects with other session commands that read back cells,
 * sheets, names, the task pane and dialogs. Later steps rest on earlier ones: the values written
 * to A1:A3 are what the pane types, what the function acts on and what the defined name refers to.
 */
using System.Linq;
using Lanvinia.Helium.Common;
using Xunit;

namespace Helium.Tests.AddIn
{
    /// <summary>The automation object the add-in hands to Excel (AddinUtilities), called through the Excel host.</summary>
    public class AutomationTests
    {
        [Fact]
        public void EveryAutomationMethodDrivesTheAddIn()
        {
            using (var excel = new HostSession())
            {
                Assert.Equal(new[] { "True" }, excel.Do("call WaitHeliumReady"));
                Assert.Equal(new[] { "True" }, excel.Do("call IsHeliumEnabled"));
                Assert.Equal(new[] { "tabHeliumR2" }, excel.Do("call GetTabs"));

                // ranges of the first sheet
                excel.Do("call SetRangeValues A1:A3 1.5;2;4");
                Assert.Equal(new[] { "1.5", "2", "4" }, excel.Do("call GetRangeValues A1:A3"));
                Assert.Equal(new[] { "1.5" }, excel.Do("call GetRangeValues A1"));

                // the panel, the selection it types, and the functions it offers
                excel.Do("call OpenTaskPane");
                excel.Do("call SetSelection A1:A3");
                Assert.Equal("Data type: Decimal", excel.Do("pane")[0]);
                IHeliumService service = excel.Service();
                // Describes three cells typed as Decimal, matching the A1:A3 selection made above.
                // The expected function list comes straight from the service for that descriptor.
                var descriptor = new DataDescriptorDto { DataType = service.GetDataTypeByName("Decimal"), DataLength = 3 };
                Assert.Equal(service.GetMatchingFunctions(excel.User, "", descriptor).Select(f => f.DisplayName), excel.Do("call GetAvailableFunctions"));

                // a function run as its link runs it, then undone
                excel.Do("call TestFunctionClickEvent SquareRoot NewSheet");
                // The new sheet holds a heading, then the square roots of 1.5, 2 and 4.
                Assert.Equal(new[] { "Square Root", "1.22474487139159", "1.4142135623731", "2" }, excel.Do("print"));
                excel.Do("call InvokeUndoButton");
                Assert.Equal(new[] { "* Sheet1" }, excel.Do("sheets"));

                excel.Do("call InvokeChangeTypeButton Integer");
                // Exactly one name is defined, pointing at R1C1:R3C1, which is the A1:A3 range now
                // typed as Integer.
                Assert.Matches("^__he__Integer__\\d+\t=Sheet1!R1C1:R3C1$", excel.Do("names").Single());
                Assert.Equal("Data type: Integer", excel.Do("pane")[0]);

                // SetRangeValue writes into the first sheet, as SetRangeValues does
                excel.Do("call SetRangeValue C1 hello");
                Assert.Equal(new[] { "* Sheet1" }, excel.Do("sheets"));
                // Row 1 prints tab-separated: 1.5 in A1, an empty B1, and hello in C1.
                Assert.Equal("1.5\t\thello", excel.Do("print Sheet1")[0]);

                excel.Do("call InvokeAboutButton");
                Assert.Equal("About Helium", excel.Do("dialog")[0]);
                excel.Do("close");
                excel.Do("call InvokeMergeButton");
                Assert.Contains("TextBox\ttxtSourceSheet\tSheet1\tread-only", excel.Do("dialog"));
                excel.Do("close");
            }
        }
    }
}
