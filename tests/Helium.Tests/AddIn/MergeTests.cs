using System;
using System.Linq;
using Xunit;

namespace Helium.Tests.AddIn
{
    /// <summary>Merge Worksheets, driven through the Excel host.</summary>
    public class MergeTests
    {
        /// <summary>Types the rows (cells split by '|') into the active sheet from A1.</summary>
        private static void Rows(HostSession excel, params string[] rows)
        {
            for (int r = 0; r < rows.Length; r++)
            {
                string[] cells = rows[r].Split('|');
                for (int c = 0; c < cells.Length; c++)
                {
                    if (cells[c].Length > 0)
                    {
                        excel.Do("type " + Letters(c + 1) + (r + 1) + " " + cells[c]);
                    }
                }
            }
        }

        private static string Letters(int column)
        {
            return column > 26 ? Letters((column - 1) / 26) + Letters((column - 1) % 26 + 1) : ((char)('A' + column - 1)).ToString();
        }

        /// <summary>Opens the dialog on the active sheet and picks the sheet and key columns; the caller presses OK.</summary>
        private static void Merge(HostSession excel, string sheet, string sourceKey, string mergeKey)
        {
            excel.Do("click buttonMerge");
            excel.Do("pick cbMergedSheet " + sheet);
            excel.Do("pick cbSourceKeyColumn " + sourceKey);
            excel.Do("pick cbMergedKeyColumn " + mergeKey);
        }

        [Fact]
        public void MergeWritesOneRowPerKeyAndRefusesKeysOfDifferentTypes()
        {
            using (var excel = new HostSession())
            {
                excel.Do("click toggleButton1");
                Rows(excel, "Id|Colour", "1|red", "2|blue", "1|green", "3|yellow");
                excel.Do("newsheet Parts");
                Rows(excel, "Weight|Id|Made (Date)", "5.5|2|2024-01-05", "7|1|2024-02-29", "1|4|2024-03-01");
                excel.Do("sheet Sheet1");

                // the dialog offers the source sheet's columns and the other sheets
                Merge(excel, "Parts", "A - Id", "B - Id");
                string[] dialog = excel.Do("dialog");
                Assert.Equal("Merge Dialog", dialog[0]);
                Assert.Contains("ComboBox\tcbSourceKeyColumn\tA - Id\titems: A - Id|B - Colour", dialog);
                Assert.Contains("ComboBox\tcbMergedSheet\tParts\titems: Parts", dialog);
                Assert.Contains("ComboBox\tcbMergedKeyColumn\tB - Id\titems: A - Weight|B - Id|C - Made (Date)", dialog);
                excel.Do("press OK");

                Assert.Equal(new[] { "  Sheet1", "  Parts", "* Merge Sheet1" }, excel.Do("sheets"));
                Assert.Equal(new[] { "Id\tSheet1.Colour\tParts.Weight\tParts.Made (Date)", "1\tred,green\t7\t29-Feb-2024", "2\tblue\t5.5\t05-Jan-2024",
                    "3\tyellow\t\t", "4\t\t1\t01-Mar-2024" }, excel.Do("print"));
                // each column is typed from its data
                Assert.Equal(new[] { "Integer\t='Merge Sheet1'!R1C1:R5C1", "String\t='Merge Sheet1'!R1C2:R5C2", "Decimal\t='Merge Sheet1'!R1C3:R5C3",
                    "Date\t='Merge Sheet1'!R1C4:R5C4" }, excel.Do("names").Select(n => n.Split('_')[4] + "\t" + n.Split('\t')[1]).OrderBy(n => n.Split('\t')[1]));

                excel.Do("sheet Sheet1");
                Merge(excel, "Parts", "A - Id", "B - Id");
                excel.Do("press OK");
                Assert.Equal("* Merge Sheet2", excel.Do("sheets").Last());

                // an Id against a date: the message, and the dialog stays for another choice
                excel.Do("sheet Sheet1");
                Merge(excel, "Parts", "A - Id", "C - Made (Date)");
                excel.Send("press OK");
                Assert.Equal(new[] { "Error", "message\tThe selected Columns DataTypes are not similar. Please try again selecting the correct columns", "Button\t#1\tOK" },
                    excel.Do("dialog"));
                excel.Do("press OK");
                Assert.StartsWith("ok ", excel.Wait("press", out _));
                Assert.Equal("Merge Dialog", excel.Do("dialog")[0]);
                excel.Do("press Cancel");
                Assert.Equal(4, excel.Do("sheets").Length);

                // a merge that fails (two columns headed alike) says so, and the dialog stays
                excel.Do("type C1 Colour");
                Merge(excel, "Parts", "A - Id", "B - Id");
                excel.Send("press OK");
                Assert.Equal(new[] { "Error", "message\tError occurred during merging.", "Button\t#1\tOK" }, excel.Do("dialog"));
                excel.Do("press OK");
                Assert.StartsWith("ok ", excel.Wait("press", out _));
                Assert.Equal("Merge Dialog", excel.Do("dialog")[0]);
                excel.Do("press Cancel");
                Assert.Equal(4, excel.Do("sheets").Length);
            }
        }

        [Fact]
        public void MergeNormalisesDatesFoldsKeysAndCapsJoinedValuesAt8200Characters()
        {
            string a = new string('a', 4000), b = new string('b', 4198);
            using (var excel = new HostSession())
            {
                // dates are written alike before keys are compared; a column whose first value is
                // a number, or text that is no date, keeps its values as typed
                Rows(excel, "Day|Note|Qty", "2024-01-05|" + a + "|7", "5 Jan 2024|" + b + "|2024-03-01", "2024-01-05|c|", "2024-02-29|d|x");
                // the merge sheet's key in its 28th column, named AB in the dialog
                excel.Do("newsheet Parts");
                Rows(excel, string.Join("|", Enumerable.Range(1, 27).Select(i => "P" + i)) + "|Date|Note",
                    new string('|', 27) + "2024-02-29|q", new string('|', 27) + "2024-01-05|p");
                excel.Do("sheet Sheet1");
                Merge(excel, "Parts", "A - Day", "AB - Date");
                string[] items = excel.Do("dialog").Single(l => l.StartsWith("ComboBox\tcbMergedKeyColumn")).Split(new[] { "items: " }, StringSplitOptions.None)[1].Split('|');
                Assert.Equal(new[] { "A - P1", "Z - P26", "AA - P27", "AB - Date", "AC - Note" }, new[] { items[0], items[25], items[26], items[27], items[28] });
                excel.Do("press OK");

                // the merge sheet's key header names the key; other columns are Sheet.Header
                string[] print = excel.Do("print");
                string[] headers = print[0].Split('\t');
                Assert.Equal(new[] { "Date", "Sheet1.Note", "Sheet1.Qty", "Parts.P1" }, headers.Take(4));
                Assert.Equal("Parts.Note", headers.Last());
                var rows = print.Skip(1).Select(r => r.Split('\t')).ToDictionary(r => r[0], r => new[] { r[1], r[2], r.Last() });

                // one row per key; a repeated key's values joined with commas, empty ones skipped,
                // while the joined text stays under 8200 characters
                Assert.Equal(new[] { "05-Jan-2024", "29-Feb-2024" }, rows.Keys);
                Assert.Equal(new[] { a + "," + b, "7,2024-03-01", "p" }, rows["05-Jan-2024"]);
                Assert.Equal(new[] { "d", "x", "q" }, rows["29-Feb-2024"]);
            }
        }
    }
}
