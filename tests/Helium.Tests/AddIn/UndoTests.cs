/*
 * Each test drives a fresh host session through result placements and Undo Last, reading the
 * button's state from the ribbon listing. After an undo, it checks that the sheet list, the
 * printed cells and the selection match what they were before the placement.
 */
using Xunit;

namespace Helium.Tests.AddIn
{
    /// <summary>Undo Last after each kind of placement, and what clears it.</summary>
    public class UndoTests
    {
        /// <summary>
        /// Relies on buttonUndo being the fifth line of the ribbon listing; a disabled button
        /// carries a trailing "disabled".
        /// </summary>
        private static string UndoButton(HostSession excel) => excel.Do("ribbon")[4];

        [Fact]
        public void UndoRemovesTheNewSheetAndKeepsOnlyTheLastPlacement()
        {
            using (var excel = new HostSession().Show("4", "9"))
            {
                Assert.Equal("  buttonUndo\tUndo Last disabled", UndoButton(excel));
                excel.Do("link Square Root");
                excel.Do("sheet Sheet1");
                // Two placements in a row: undo takes back only the second, so the first "Square
                // Root" sheet survives while the selection returns to the source cells.
                excel.Do("link Square Root");
                Assert.Equal("  buttonUndo\tUndo Last", UndoButton(excel));
                excel.Do("click buttonUndo");
                Assert.Equal(new[] { "* Sheet1", "  Square Root" }, excel.Do("sheets"));
                Assert.Equal(new[] { "Sheet1!A1:A2" }, excel.Do("selection"));
                Assert.Equal("  buttonUndo\tUndo Last disabled", UndoButton(excel));

                // typing into a cell, saving, or removing the sheet made clears it
                excel.Do("link Square Root");
                excel.Do("type B1 x");
                Assert.Equal("  buttonUndo\tUndo Last disabled", UndoButton(excel));
                excel.Do("sheet Sheet1");
                excel.Do("link Square Root");
                excel.Do("save");
                Assert.Equal("  buttonUndo\tUndo Last disabled", UndoButton(excel));
                excel.Do("sheet Sheet1");
                excel.Do("link Square Root");
                excel.Do("delete Square Root 3");
                // Once the placed sheet is deleted, the button is disabled and a click fails; the
                // sheets show each later placement got a numbered name.
                Assert.StartsWith("error click: buttonUndo is disabled", excel.Try("click buttonUndo", out _));
                Assert.Equal(new[] { "  Sheet1", "  Square Root", "  Square Root 1", "* Square Root 2" }, excel.Do("sheets"));

                // an undo that fails (its sheet deleted from another) gives the sheet its events back
                excel.Do("sheet Sheet1");
                excel.Fill("B1", "x", "y");
                excel.Do("select A1:A2");
                excel.Do("link Square Root");
                excel.Do("sheet Sheet1");
                excel.Do("delete Square Root 3");
                // Here the undo's sheet is already gone; the pane still typing B1:B2 shows the
                // sheet's selection events work again.
                excel.Try("click buttonUndo", out _);
                excel.Do("select B1:B2");
                Assert.Equal("Data type: String", excel.Do("pane")[0]);
            }
        }

        [Fact]
        public void UndoRemovesInsertedColumnsAndHeaderRowAndRestoresOverwrittenCells()
        {
            using (var excel = new HostSession().Show("2020-01-15", "2021-06-30"))
            {
                // Cells are seeded in and beside the columns Split Date fills, so "before"
                // captures every value and formula that undo must restore.
                excel.Fill("B2", "keep");
                excel.Fill("Z1", "2019-03-01", "2018-12-24");
                excel.Fill("AA1", "old", "=Z1");
                excel.Fill("AD2", "7");
                string[] before = excel.Do("print");

                excel.Do("select A1:A2");
                excel.Send("link Split Date");
                excel.Until("DataPlacementDialog");
                excel.Finish("OK");
                // Default placement inserts a header row above the data and four columns after A,
                // so A1 and F1 stay empty.
                Assert.Equal(new[] { "", "Year", "Month", "Day", "Weekday", "" }, excel.Values("A1:F2")[0].Split('\t'));
                excel.Do("click buttonUndo");
                Assert.Equal(before, excel.Do("print"));

                // the overwritten values and formulas come back in the columns after Z
                excel.Do("select Z1:Z2");
                excel.Send("link Split Date");
                excel.Until("DataPlacementDialog");
                excel.Do("press Overwrite after selection");
                excel.Finish("OK");
                // Overwrite writes into AA:AD instead of inserting, replacing "old", the =Z1
                // formula and 7; the header row still shifts the data down one row.
                Assert.Equal(new[] { "2019-03-01\t2019\t3\t1\tFriday", "2018-12-24\t2018\t12\t24\tMonday" }, excel.Values("Z2:AD3"));
                excel.Do("click buttonUndo");
                Assert.Equal(before, excel.Do("print"));
                Assert.Equal(new[] { "Sheet1!Z1:Z2" }, excel.Do("selection"));
            }
        }
    }
}
