/*
 * Placement rules: two sessions compare where Split Date writes its columns with header row
 * inserts on and off, and one session checks the sheet names made for a long, odd-charactered
 * partial and for repeated runs. The last test needs no process: it loads the add-in assembly and
 * calls its memory-size and column-letter helpers by reflection, so it depends on the member names
 * GetMBRange and GetExcelColumnName. InsertSplitDate carries the dialog sequence the session tests
 * share.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Lanvinia.Helium.Common;
using Xunit;

namespace Helium.Tests.AddIn
{
    /// <summary>The rules the placement of results rests on: header rows, sheet names, sizes, column letters.</summary>
    public class PlacementRuleTests
    {
        /// <summary>
        /// Send, not Do, because link does not end while its modal placement dialog is open; Until
        /// waits for the dialog, and Finish presses OK and then waits for "ok link".
        /// </summary>
        private static void InsertSplitDate(HostSession excel, string range)
        {
            excel.Do("select " + range);
            excel.Send("link Split Date");
            excel.Until("DataPlacementDialog");
            excel.Finish("OK");
        }

        [Fact]
        public void HeaderRowIsInsertedOnlyAboveASelectionFromRowOneWithoutAHeader()
        {
            // a selection from a lower row keeps its rows: the header goes into row 1
            using (var excel = new HostSession().Show("x"))
            {
                // Show put "x" in A1, so the dates in A5:A6 form a selection that does not start
                // in row 1.
                excel.Fill("A5", "2020-01-15", "2021-06-30");
                InsertSplitDate(excel, "A5:A6");
                // With the dialog's default choice, four columns are inserted after A; the headers
                // land in row 1 beside x and rows 2 to 4 stay empty, as no row is inserted.
                Assert.Equal(new[] { "x\tYear\tMonth\tDay\tWeekday", "\t\t\t\t", "\t\t\t\t", "\t\t\t\t", "2020-01-15\t2020\t1\t15\tWednesday", "2021-06-30\t2021\t6\t30\tWednesday" },
                    excel.Do("print"));
            }

            // with header row inserts off no row is inserted and no header written; a header
            // naming the type still keeps the results from row 2
            using (var excel = new HostSession(p => p.Replace("EnableHeaderRowInserts=\"true\"", "EnableHeaderRowInserts=\"false\"")).Show("2020-01-15", "2021-06-30"))
            {
                excel.Fill("H1", "Birthday (Date)", "2020-01-15");
                // The first run inserts four columns after A, which moves H to L, so the second
                // run selects L1:L2.
                InsertSplitDate(excel, "A1:A2");
                InsertSplitDate(excel, "L1:L2");
                // Inserts off: row 1 holds data and gets results, and no header is written; F is
                // the old, empty B.
                Assert.Equal(new[] { "2020-01-15\t2020\t1\t15\tWednesday\t", "2021-06-30\t2021\t6\t30\tWednesday\t" }, excel.Values("A1:F2"));
                // L1 stays the header with no result names beside it; results start in row 2.
                Assert.Equal(new[] { "Birthday (Date)\t\t\t\t", "2020-01-15\t2020\t1\t15\tWednesday" }, excel.Values("L1:P2"));
            }
        }

        [Fact]
        public void NewSheetsGetUniqueNamesOfAtMost28Characters()
        {
            using (var excel = new HostSession())
            {
                IHeliumService service = excel.Service();
                var places = new HeliumDataDto { Name = "Decimal Places", DataType = service.GetDataTypeByName("Integer"), Data = new List<string> { "1" } };
                // The name holds ':', '/', '[' and ']' and is too long; they are dropped and the
                // rest cut to 28 characters, e.g. "Round to1 place for the mont".
                Assert.True(service.SavePartialFunction(excel.User, "Round: to/1 [place] for the monthly report", "Round", new[] { null, places }));
                excel.Show("1.25", "2.5");
                excel.Do("link Round: to/1 [place] for the monthly report");
                // Each link leaves its new sheet active, so Sheet1 is reactivated before the same
                // inputs are run again.
                excel.Do("sheet Sheet1");
                excel.Do("link Round: to/1 [place] for the monthly report");
                excel.Do("sheet Sheet1");
                excel.Do("link Square Root");
                excel.Do("sheet Sheet1");
                excel.Do("link Square Root");
                // '*' marks the active sheet; a name already taken gets " 1" appended.
                Assert.Equal(new[] { "  Sheet1", "  Round to1 place for the mont", "  Round to1 place for the mont 1", "  Square Root", "* Square Root 1" },
                    excel.Do("sheets"));
            }
        }

        [Fact]
        public void MemoryAskedForGrowsWithTheResultsAndColumnsAreLettered()
        {
            Assembly addIn = Assembly.LoadFrom(Path.Combine(Programs.Bin, "HeliumExcelAddin.dll"));
            // the memory the add-in makes sure of before placing results: 1 MB, and 1 MB more for
            // each 52,429 values (20 bytes each), counting every data as long as the first
            System.Type type = addIn.GetType("HeliumExcelAddin.ThisAddIn");
            MethodInfo getMBRange = type.GetMethod("GetMBRange", BindingFlags.Instance | BindingFlags.NonPublic);
            // Creates the instance without running any constructor.
            object instance = FormatterServices.GetUninitializedObject(type);
            System.Func<int, int, int> megabytes = (count, length) =>
            {
                var data = new List<HeliumDataDto>();
                for (int i = 0; i < count; i++)
                {
                    // The strings are null; only the list lengths vary.
                    data.Add(new HeliumDataDto { Data = new List<string>(new string[length]) });
                }
                return (int)getMBRange.Invoke(instance, new object[] { data });
            };
            // Traced by that rule: 4 values give 1; 3 × 20,000 = 60,000 give 1 + 1 = 2; 2,000,000
            // / 52,429 = 38 whole steps, so 39.
            Assert.Equal(1, megabytes(1, 4));
            Assert.Equal(2, megabytes(3, 20000));
            Assert.Equal(39, megabytes(2, 1000000));

            // Found by the default public lookup and invoked with a null target, so it is static;
            // 0 gives "", and letters count base 26 without a zero: 27 = AA, 53 = BA, 703 = AAA.
            MethodInfo letters = addIn.GetType("HeliumAddin.Undo.UndoManager").GetMethod("GetExcelColumnName");
            var expected = new Dictionary<int, string> { { 0, "" }, { 1, "A" }, { 26, "Z" }, { 27, "AA" }, { 52, "AZ" }, { 53, "BA" }, { 702, "ZZ" }, { 703, "AAA" }, { 16384, "XFD" } };
            foreach (var pair in expected)
            {
                Assert.Equal(pair.Value, letters.Invoke(null, new object[] { pair.Key }));
            }
        }
    }
}
