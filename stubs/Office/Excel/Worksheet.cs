// Stands in for Excel's Worksheet (Microsoft.Office.Interop.Excel): a plain in-memory sheet of
// cells (value, formula, bold, alignment), row heights, column widths and pictures. Inserting or
// deleting rows and columns moves the cells and every live reference (ranges, names) to them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    internal sealed class Cell
    {
        internal object Value;      // double, bool or string; null when empty or when only a formula
        internal string Formula;    // "=..." as typed; formulas are kept, not calculated
        internal bool Bold;
        internal object Align;

        internal bool HasContent => Value != null || Formula != null;
    }

    /// <summary>
    /// One rectangle of a range. Areas are live: the sheet moves them when rows or columns are
    /// inserted or deleted, as Excel moves its references; Deleted once all their cells are gone.
    /// </summary>
    internal sealed class Area
    {
        internal int R1, C1, R2, C2;
        internal bool Deleted;

        internal Area(int r1, int c1, int r2, int c2)
        {
            if (r1 < 1 || c1 < 1 || r2 < r1 || c2 < c1 || r2 > Worksheet.MaxRows || c2 > Worksheet.MaxColumns)
            {
                throw new COMException("The range does not fit on the sheet.");
            }
            R1 = r1; C1 = c1; R2 = r2; C2 = c2;
        }

        internal int Rows => R2 - R1 + 1;
        internal int Columns => C2 - C1 + 1;
        internal bool WholeRows => C1 == 1 && C2 == Worksheet.MaxColumns;
        internal bool WholeColumns => R1 == 1 && R2 == Worksheet.MaxRows;
        internal bool Contains(int r, int c) => !Deleted && r >= R1 && r <= R2 && c >= C1 && c <= C2;

        /// <summary>"$A$1", "$A$1:$B$4", "$A:$B", "$1:$4"; R1C1: "R1C1", "R1C1:R4C2", "C1:C2", "R1".</summary>
        internal string Text(bool r1c1, bool rowAbsolute = true, bool columnAbsolute = true)
        {
            if (Deleted)
            {
                return "#REF!";
            }
            if (r1c1)
            {
                if (WholeRows) return Span("R", R1, R2);
                if (WholeColumns) return Span("C", C1, C2);
                string first = "R" + R1 + "C" + C1;
                return R1 == R2 && C1 == C2 ? first : first + ":R" + R2 + "C" + C2;
            }
            string r = rowAbsolute ? "$" : "", c = columnAbsolute ? "$" : "";
            if (WholeRows) return r + R1 + ":" + r + R2;
            if (WholeColumns) return c + Worksheet.Letters(C1) + ":" + c + Worksheet.Letters(C2);
            string topLeft = c + Worksheet.Letters(C1) + r + R1;
            return R1 == R2 && C1 == C2 ? topLeft : topLeft + ":" + c + Worksheet.Letters(C2) + r + R2;
        }

        private static string Span(string p, int a, int b) => a == b ? p + a : p + a + ":" + p + b;
    }

    public class Worksheet
    {
        internal const int MaxRows = 1048576, MaxColumns = 16384;
        internal const double StandardHeight = 15, StandardWidth = 8.43;
        internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal readonly Workbook Book;
        internal Dictionary<(int, int), Cell> store = new Dictionary<(int, int), Cell>();
        internal readonly Dictionary<int, double> heights = new Dictionary<int, double>();
        internal readonly Dictionary<int, double> widths = new Dictionary<int, double>();
        private readonly List<WeakReference<Area>> live = new List<WeakReference<Area>>();
        private int pruneAt = 1024;
        internal Range selection;
        internal bool deleted;
        private string name;

        internal Worksheet(Workbook book, string name)
        {
            Book = book;
            this.name = name;
            Shapes = new Shapes();
            selection = Rect(1, 1, 1, 1);
        }

        public string Name
        {
            get { return name; }
            set
            {
                // Excel also rejects a sheet name that begins or ends with an apostrophe, but this
                // stub accepts one.
                if (string.IsNullOrEmpty(value) || value.Length > 31 || value.IndexOfAny(@":\/?*[]".ToCharArray()) >= 0)
                {
                    throw new COMException("'" + value + "' is not a valid sheet name.");
                }
                if (Book.sheets.Any(s => s != this && Same(s.name, value)))
                {
                    throw new COMException("That name is already taken. Try a different one.");
                }
                name = value;
            }
        }

        public int Index => Book.sheets.IndexOf(this) + 1;
        public Range Cells => new Range(this, Kind.Cells, NewArea(1, 1, MaxRows, MaxColumns));
        public Range Rows => new Range(this, Kind.Rows, NewArea(1, 1, MaxRows, MaxColumns));
        public Range Columns => new Range(this, Kind.Columns, NewArea(1, 1, MaxRows, MaxColumns));
        public Shapes Shapes { get; }

        /// <summary>Range["A1:B4,D1"], Range["A1", "B4"], Range[cell, cell].</summary>
        public RangeIndexer Range => new RangeIndexer(get_Range);

        public Range get_Range(object Cell1, [Optional] object Cell2)
        {
            Range first = Cell1 as Range ?? new Range(this, Kind.Cells, Convert.ToString(Cell1, Inv).Split(',').Select(ParseArea).ToArray());
            if (!Given(Cell2))
            {
                return first;
            }
            Area a = first.First, b = get_Range(Cell2).First;
            return Rect(Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2));
        }

        /// <summary>From the first to the last row and column holding a value or formula; A1 when empty.</summary>
        public Range UsedRange
        {
            get
            {
                // Excel's used range also takes in cells that carry only formatting. Here a cell
                // counts only when it holds a value or a formula, so cells that are only bold or
                // aligned are left out.
                var used = store.Where(kv => kv.Value.HasContent).Select(kv => kv.Key).ToList();
                if (used.Count == 0)
                {
                    return Rect(1, 1, 1, 1);
                }
                return Rect(used.Min(k => k.Item1), used.Min(k => k.Item2), used.Max(k => k.Item1), used.Max(k => k.Item2));
            }
        }

        /// <summary>Activates the workbook too; raises SheetActivate when the sheet was not active.</summary>
        public void Activate()
        {
            Book.Activate();
            if (Book.active != this)
            {
                Book.active = this;
                Book.App.OnSheetActivate(this);
            }
        }

        /// <summary>
        /// Replace is ignored. In Excel, passing false adds the sheet to the current group of
        /// selected sheets; here the sheet is only activated.
        /// </summary>
        public void Select([Optional] object Replace)
        {
            Activate();
        }

        /// <summary>Moves the sheet before or after another sheet of its workbook.</summary>
        public void Move([Optional] object Before, [Optional] object After)
        {
            // Excel moves the sheet into a new workbook when neither Before nor After is given,
            // and it can move a sheet to another workbook. This stub only reorders its own
            // workbook's list and expects a sheet of that workbook.
            var other = (Worksheet)(Given(Before) ? Before : After);
            if (other == this)
            {
                return;
            }
            Book.sheets.Remove(this);
            Book.sheets.Insert(Book.sheets.IndexOf(other) + (Given(Before) ? 0 : 1), this);
        }

        /// <summary>Removes the sheet (no prompt); the next sheet becomes active if this one was.</summary>
        public void Delete()
        {
            if (Book.sheets.Count == 1)
            {
                throw new COMException("A workbook must contain at least one visible worksheet.");
            }
            int i = Book.sheets.IndexOf(this);
            Book.sheets.RemoveAt(i);
            deleted = true;
            if (Book.active == this)
            {
                Book.active = null;
                Book.sheets[Math.Min(i, Book.sheets.Count - 1)].Activate();
            }
        }

        internal static bool Given(object o) => o != null && o != Type.Missing;
        internal static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        internal Area NewArea(int r1, int c1, int r2, int c2)
        {
            var area = new Area(r1, c1, r2, c2);
            if (live.Count > pruneAt)
            {
                live.RemoveAll(w => !w.TryGetTarget(out _));
                pruneAt = Math.Max(1024, live.Count * 2);
            }
            live.Add(new WeakReference<Area>(area));
            return area;
        }

        internal Range Rect(int r1, int c1, int r2, int c2, Kind kind = Kind.Cells) => new Range(this, kind, NewArea(r1, c1, r2, c2));

        internal Cell Find(int r, int c) => store.TryGetValue((r, c), out Cell cell) ? cell : null;

        internal void Edit(int r, int c, Action<Cell> change)
        {
            if (!store.TryGetValue((r, c), out Cell cell))
            {
                cell = new Cell();
            }
            change(cell);
            if (cell.HasContent || cell.Bold || cell.Align != null)
            {
                store[(r, c)] = cell;
            }
            else
            {
                store.Remove((r, c));
            }
        }

        /// <summary>Stores a value as Excel stores one typed in: "=..." is a formula, a number is a double.</summary>
        internal void Put(int r, int c, object v)
        {
            Edit(r, c, cell =>
            {
                cell.Value = null;
                cell.Formula = null;
                if (v is string s)
                {
                    // Excel turns typed text such as "50%" or a date into a number. Here only text
                    // that parses as an invariant-culture number becomes a double, and everything
                    // else stays text.
                    if (s.Length > 1 && s[0] == '=')
                        cell.Formula = s;
                    else if (double.TryParse(s, NumberStyles.Float, Inv, out double d) && !double.IsNaN(d) && !double.IsInfinity(d))
                        cell.Value = d;
                    else if (s.Length > 0)
                        cell.Value = s;
                }
                else if (v is bool)
                    cell.Value = v;
                else if (v is DateTime t)
                    cell.Value = t.ToOADate();
                else if (Given(v) && !(v is DBNull))
                    cell.Value = Convert.ToDouble(v, Inv);
            });
        }

        /// <summary>The text a cell shows (numbers in a general format of up to 10 digits).</summary>
        internal static string Shown(Cell cell)
        {
            // Excel's Text also follows the cell's number format and shows "####" when a number is
            // too wide for its column. Here a number always gets the invariant G10 form, whatever
            // the width.
            object v = cell?.Value;
            return v is double d ? d.ToString("G10", Inv) : v is bool b ? (b ? "TRUE" : "FALSE") : (string)v ?? "";
        }

        /// <summary>The formula, or the constant as it would be typed; "" when empty.</summary>
        internal static string Typed(Cell cell) => cell?.Formula ?? (cell?.Value is double d ? d.ToString("G15", Inv) : Shown(cell));

        /// <summary>Points from a column width in characters (7 pixels a character plus 5, whole pixels of 0.75 points).</summary>
        internal static double WidthPoints(double w) => w <= 0 ? 0 : 0.75 * Math.Round(7 * w + 5);

        internal static string Letters(int column)
        {
            string s = "";
            for (; column > 0; column = (column - 1) / 26)
            {
                s = (char)('A' + (column - 1) % 26) + s;
            }
            return s;
        }

        private static (int row, int col) Reference(string s)
        {
            // Only column letters and row digits are matched, so a defined name, which Excel's
            // Range accepts, fails here unless it happens to look like a reference.
            Match m = Regex.Match(s.Trim(), @"^\$?([A-Za-z]{0,3})\$?(\d{0,7})$");
            if (!m.Success || m.Length == 0)
            {
                throw new COMException("'" + s + "' is not a cell reference.");
            }
            int col = m.Groups[1].Value.ToUpperInvariant().Aggregate(0, (n, ch) => n * 26 + ch - 'A' + 1);
            return (m.Groups[2].Length > 0 ? int.Parse(m.Groups[2].Value, Inv) : 0, col);
        }

        /// <summary>"A1", "$A$1:$B$4", "A:B" (whole columns), "2:3" (whole rows).</summary>
        private Area ParseArea(string text)
        {
            string[] ends = text.Split(':');
            var a = Reference(ends[0]);
            var b = ends.Length > 1 ? Reference(ends[1]) : a;
            // A lone column or row such as "A" or "2" gives the whole column or row here, where
            // Excel's Range rejects it.
            return NewArea(a.row == 0 ? 1 : Math.Min(a.row, b.row), a.col == 0 ? 1 : Math.Min(a.col, b.col),
                b.row == 0 ? MaxRows : Math.Max(a.row, b.row), b.col == 0 ? MaxColumns : Math.Max(a.col, b.col));
        }

        /// <summary>
        /// Inserts n rows (or columns) before line at, or deletes -n of them from line at: cells,
        /// sizes and live areas move; areas whose lines all go are marked deleted.
        /// </summary>
        internal void Shift(bool rows, int at, int n)
        {
            int max = rows ? MaxRows : MaxColumns;
            if (n > 0 && store.Keys.Any(k => (rows ? k.Item1 : k.Item2) > max - n))
            {
                throw new COMException("To prevent possible loss of data, Excel cannot shift nonblank cells off of the worksheet.");
            }
            Func<int, int> moved = line => line < at ? line : n > 0 ? line + n : line < at - n ? 0 : line + n;
            var cells = new Dictionary<(int, int), Cell>();
            foreach (var kv in store)
            {
                int to = moved(rows ? kv.Key.Item1 : kv.Key.Item2);
                if (to >= 1 && to <= max)
                {
                    cells[rows ? (to, kv.Key.Item2) : (kv.Key.Item1, to)] = kv.Value;
                }
            }
            store = cells;
            var sizes = rows ? heights : widths;
            foreach (var kv in sizes.ToList())
            {
                sizes.Remove(kv.Key);
                int to = moved(kv.Key);
                if (to >= 1 && to <= max)
                {
                    sizes[to] = kv.Value;
                }
            }
            foreach (var w in live)
            {
                if (w.TryGetTarget(out Area a) && !a.Deleted)
                {
                    a.Deleted = !(rows ? Adjust(ref a.R1, ref a.R2, max, at, n) : Adjust(ref a.C1, ref a.C2, max, at, n));
                }
            }
        }

        private static bool Adjust(ref int lo, ref int hi, int max, int at, int n)
        {
            if ((lo == 1 && hi == max) || hi < at)
            {
                return true;
            }
            if (n > 0)
            {
                if (lo >= at) lo += n;
                hi = Math.Min(max, hi + n);
                return lo <= max;
            }
            int end = at - n - 1;
            if (lo > end)
            {
                lo += n;
                hi += n;
                return true;
            }
            if (lo >= at && hi <= end)
            {
                return false;
            }
            hi = hi > end ? hi + n : at - 1;
            lo = Math.Min(lo, at);
            return true;
        }
    }
}
