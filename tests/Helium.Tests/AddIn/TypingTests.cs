using Xunit;

namespace Helium.Tests.AddIn
{
    /// <summary>How the add-in types a selection: from Helium names, headers and data, over the used cells.</summary>
    public class TypingTests
    {
        private static string TypeOf(HostSession excel, string range)
        {
            excel.Do("select " + range);
            return excel.Do("pane")[0];
        }

        private static void Fill(HostSession excel, string column, params string[] cells)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                excel.Do("type " + column + (i + 1) + " " + cells[i]);
            }
        }

        [Fact]
        public void TypesComeFromTheHeliumNameThenTheHeaderThenTheData()
        {
            using (var excel = new HostSession())
            {
                excel.Do("click toggleButton1");
                Fill(excel, "A", "1", "2");
                Fill(excel, "B", "1.5", "2");
                Fill(excel, "C", "TRUE", "false");
                Fill(excel, "D", "2024-01-05", "2024-02-29");
                Fill(excel, "E", "red", "2");
                Fill(excel, "F", "Length (Length Unit)", "3", "4");
                Fill(excel, "G", "Weight (Decimal)", "5", "6");
                Assert.Equal("Data type: [Integer,Decimal,Boolean,Date,String]", TypeOf(excel, "A1:E2"));

                // the header is the column's first row, also when the selection starts below it
                Assert.Equal("Data type: Length Unit", TypeOf(excel, "F1:F3"));
                Assert.Equal("Data type: Decimal", TypeOf(excel, "G2:G3"));

                // Change Type tags the column with a Helium name: __he__<type>_<header>_<count>;
                // a new tag replaces the column's older one
                excel.Do("menu menuChangeType String");
                Assert.Equal(new[] { "__he__String__0\t=Sheet1!R2C7:R3C7" }, excel.Do("names"));
                excel.Do("select G1:G3");
                excel.Do("menu menuChangeType Smiles");
                Assert.Equal(new[] { "__he__Smiles__1\t=Sheet1!R1C7:R3C7" }, excel.Do("names"));
                Assert.Equal("Data type: Smiles", TypeOf(excel, "G2:G3"));
            }
        }

        [Fact]
        public void HeliumNamesGetPastEarlierBrokenAndConstantNames()
        {
            using (var excel = new HostSession())
            {
                excel.Do("click toggleButton1");
                // a workbook tagged before this load (column B), holding a constant too
                excel.Do("name __he__Integer__0 B1:B2");
                excel.Do("name Rate =5");
                Fill(excel, "A", "1", "2");
                Fill(excel, "B", "red", "blue");
                excel.Do("select A1:A2");
                excel.Do("menu menuChangeType Integer");
                Assert.Equal(new[] { "Rate\t=5", "__he__Integer__0\t=Sheet1!R1C2:R2C2", "__he__Integer__1\t=Sheet1!R1C1:R2C1" }, excel.Do("names"));

                // a broken name just before column B's is passed over (Sheet1 comes back with B selected)
                excel.Do("select B1:B2");
                excel.Do("newsheet Other");
                Fill(excel, "A", "TRUE", "false");
                excel.Do("select A1:A2");
                excel.Do("menu menuChangeType Boolean");
                excel.Do("delete Other");
                Assert.Equal("Data type: Integer", excel.Do("pane")[0]);

                // a run's results are tagged
                excel.Do("select A1:A2");
                excel.Do("call TestFunctionClickEvent SquareRoot NewSheet");
                Assert.Contains("__he__Decimal_SquareRoot_3\t='Square Root'!R1C1:R3C1", excel.Do("names"));
            }
        }

        [Fact]
        public void SelectionsAreCroppedToTheUsedCells()
        {
            using (var excel = new HostSession())
            {
                excel.Do("click toggleButton1");
                // an empty sheet holds nothing, however much is selected
                Assert.Equal("Data type: Null", TypeOf(excel, "C3"));
                Assert.Equal("Data type: Null", TypeOf(excel, "A:B"));

                Fill(excel, "A", "1", "2", "3");
                Fill(excel, "B", "a", "b", "c", "d", "e");
                Assert.Equal("Data type: Integer", TypeOf(excel, "A:A"));
                Assert.Equal("Data type: [Integer,String]", TypeOf(excel, "2:4"));
                Assert.Equal("Data type: [Integer,String]", TypeOf(excel, "A1:F100"));
                Assert.Equal("Data type: [Null,Null]", TypeOf(excel, "D1:E3"));
            }
        }
    }
}
