// Stands in for Excel's Range, Areas and Font (Microsoft.Office.Interop.Excel) over the in-memory
// Worksheet. Variant members are typed dynamic, as the embedded interop types present them; the
// indexed properties (Address, Offset, Resize, Worksheet.Range) are small indexer objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>What Count, a single index and enumeration step over: cells, rows or columns.</summary>
    internal enum Kind { Cells, Rows, Columns }

    public class Range : IEnumerable
    {
        internal readonly Worksheet sheet;
        internal readonly Area[] areas;
        internal readonly Kind kind;

        internal Range(Worksheet sheet, Kind kind, params Area[] areas)
        {
            this.sheet = sheet;
            this.kind = kind;
            this.areas = areas;
        }

        internal Area First => Live(areas[0]);

        private static Area Live(Area a) => a.Deleted ? throw new COMException("The range's cells have been deleted.") : a;

        private Area[] Each(Func<Area, Area> f) => areas.Select(a => f(Live(a))).ToArray();

        private Area[] LiveAreas => Each(a => a);

        private static int Number(object o, int missing) => Worksheet.Given(o) ? Convert.ToInt32(o) : missing;

        public Worksheet Worksheet => sheet;
        public int Row => First.R1;
        public int Column => First.C1;
        public int Count => checked((int)areas.Sum(a => kind == Kind.Rows ? a.Rows : kind == Kind.Columns ? a.Columns : (long)a.Rows * a.Columns));
        public Areas Areas => new Areas(this);

        // As in Excel, Rows and Columns of a multi-area range cover its first area only.
        public Range Rows => new Range(sheet, Kind.Rows, First);
        public Range Columns => new Range(sheet, Kind.Columns, First);
        public Range Cells => new Range(sheet, Kind.Cells, areas);
        public Range EntireRow => new Range(sheet, Kind.Rows, Each(a => sheet.NewArea(a.R1, 1, a.R2, Worksheet.MaxColumns)));
        public Range EntireColumn => new Range(sheet, Kind.Columns, Each(a => sheet.NewArea(1, a.C1, Worksheet.MaxRows, a.C2)));

        /// <summary>
        /// [row, column]: the cell relative to the first area's top-left cell. [i] alone: the i-th
        /// row or column of a Rows or Columns range, or the i-th cell counted along the rows.
        /// </summary>
        public dynamic this[object RowIndex, [Optional] object ColumnIndex]
        {
            get { return At(RowIndex, ColumnIndex); }
            set { At(RowIndex, ColumnIndex).Value2 = value; }
        }

        private Range At(object rowIndex, object columnIndex)
        {
            Area a = First;
            int i = Convert.ToInt32(rowIndex) - 1;
            if (Worksheet.Given(columnIndex))
            {
                return sheet.Rect(a.R1 + i, a.C1 + Convert.ToInt32(columnIndex) - 1, a.R1 + i, a.C1 + Convert.ToInt32(columnIndex) - 1);
            }
            if (kind == Kind.Rows)
            {
                return sheet.Rect(a.R1 + i, a.C1, a.R1 + i, a.C2, Kind.Rows);
            }
            if (kind == Kind.Columns)
            {
                return sheet.Rect(a.R1, a.C1 + i, a.R2, a.C1 + i, Kind.Columns);
            }
            return sheet.Rect(a.R1 + i / a.Columns, a.C1 + i % a.Columns, a.R1 + i / a.Columns, a.C1 + i % a.Columns);
        }

        public RangeAddress Address => new RangeAddress(this);

        /// <summary>Areas joined with ","; External and RelativeTo are not modelled.</summary>
        public string get_Address([Optional] object RowAbsolute, [Optional] object ColumnAbsolute, [Optional] XlReferenceStyle ReferenceStyle, [Optional] object External, [Optional] object RelativeTo)
        {
            bool rows = !(RowAbsolute is bool r) || r, columns = !(ColumnAbsolute is bool c) || c;
            return string.Join(",", areas.Select(a => a.Text(ReferenceStyle == XlReferenceStyle.xlR1C1, rows, columns)));
        }

        public RangeIndexer Offset => new RangeIndexer((r, c) =>
            new Range(sheet, kind, Each(a => sheet.NewArea(a.R1 + Number(r, 0), a.C1 + Number(c, 0), a.R2 + Number(r, 0), a.C2 + Number(c, 0)))));

        public RangeIndexer Resize => new RangeIndexer((r, c) =>
        {
            Area a = First;
            return sheet.Rect(a.R1, a.C1, a.R1 + Number(r, a.Rows) - 1, a.C1 + Number(c, a.Columns) - 1);
        });

        /// <summary>A scalar for one cell, else a 1-based object[,] of the first area.</summary>
        public dynamic Value2
        {
            get { return Read(false); }
            set { Write(value); }
        }

        /// <summary>Formulas, or the constants as typed ("" when empty); set as Value2 is.</summary>
        public dynamic Formula
        {
            get { return Read(true); }
            set { Write(value); }
        }

        public dynamic get_Value([Optional] object RangeValueDataType) => Read(false);

        /// <summary>The shown text; for several cells the text they share, else null.</summary>
        public dynamic Text => Shared(cell => Worksheet.Shown(cell));

        public dynamic HasFormula => Shared(cell => cell?.Formula != null);

        public Font Font => new Font(this);

        public dynamic HorizontalAlignment
        {
            get { return Shared(cell => cell?.Align ?? (int)XlHAlign.xlHAlignGeneral); }
            set { ForCells(cell => cell.Align = Convert.ToInt32((object)value)); }
        }

        /// <summary>Points; null when the rows differ.</summary>
        public dynamic RowHeight
        {
            get { return SharedSize(sheet.heights, First.R1, First.R2, Worksheet.StandardHeight); }
            set { SetSize(true, (object)value); }
        }

        /// <summary>Characters; null when the columns differ.</summary>
        public dynamic ColumnWidth
        {
            get { return SharedSize(sheet.widths, First.C1, First.C2, Worksheet.StandardWidth); }
            set { SetSize(false, (object)value); }
        }

        public dynamic Height => Points(sheet.heights, First.R1, First.R2, Worksheet.StandardHeight, h => h);
        public dynamic Width => Points(sheet.widths, First.C1, First.C2, Worksheet.StandardWidth, Worksheet.WidthPoints);
        public dynamic Top => Points(sheet.heights, 1, First.R1 - 1, Worksheet.StandardHeight, h => h);
        public dynamic Left => Points(sheet.widths, 1, First.C1 - 1, Worksheet.StandardWidth, Worksheet.WidthPoints);

        /// <summary>
        /// Fits whole rows (15 points a line) or columns (the longest text plus one character; an
        /// empty column goes back to the standard width); fails on other ranges, as in Excel.
        /// </summary>
        public dynamic AutoFit()
        {
            bool rows = kind == Kind.Rows || (kind != Kind.Columns && First.WholeRows);
            if (!rows && kind != Kind.Columns && !First.WholeColumns)
            {
                throw new COMException("AutoFit method of Range class failed");
            }
            var sizes = rows ? sheet.heights : sheet.widths;
            foreach (Area a in LiveAreas)
            {
                var fit = new Dictionary<int, int>();
                foreach (var kv in sheet.store.Where(kv => kv.Value.HasContent && a.Contains(kv.Key.Item1, kv.Key.Item2)))
                {
                    string[] lines = Worksheet.Shown(kv.Value).Split('\n');
                    int line = rows ? kv.Key.Item1 : kv.Key.Item2, need = rows ? lines.Length : lines.Max(l => l.Length);
                    fit[line] = Math.Max(need, fit.TryGetValue(line, out int had) ? had : 0);
                }
                for (int line = rows ? a.R1 : a.C1; line <= (rows ? a.R2 : a.C2); line++)
                {
                    if (fit.TryGetValue(line, out int need) && need > 0)
                        sizes[line] = rows ? Math.Min(409.5, Worksheet.StandardHeight * need) : Math.Min(255, need + 1);
                    else
                        sizes.Remove(line);
                }
            }
            return null;
        }

        /// <summary>Inserts whole rows or columns before the range's; cells, names and ranges move.</summary>
        public dynamic Insert([Optional] object Shift, [Optional] object CopyOrigin)
        {
            return Lines(1);
        }

        /// <summary>Deletes the range's whole rows or columns; names to them turn to #REF!.</summary>
        public dynamic Delete([Optional] object Shift)
        {
            return Lines(-1);
        }

        private dynamic Lines(int sign)
        {
            bool rows = First.WholeRows;
            if (!rows && !First.WholeColumns)
            {
                throw new NotSupportedException("The Excel stand-in inserts and deletes whole rows or columns only.");
            }
            var spans = LiveAreas.Select(a => rows ? (at: a.R1, n: a.Rows) : (at: a.C1, n: a.Columns)).OrderByDescending(s => s.at).ToList();
            foreach (var s in spans)
            {
                sheet.Shift(rows, s.at, sign * s.n);
            }
            sheet.Book.App.OnSheetChange(sheet, new Range(sheet, rows ? Kind.Rows : Kind.Columns, spans.Select(s => rows
                ? sheet.NewArea(s.at, 1, s.at + s.n - 1, Worksheet.MaxColumns)
                : sheet.NewArea(1, s.at, Worksheet.MaxRows, s.at + s.n - 1)).ToArray()));
            return true;
        }

        /// <summary>Makes the range the selection of its sheet, which must be the active one.</summary>
        public dynamic Select()
        {
            if (sheet.Book.App.ActiveWorkbook?.active != sheet)
            {
                throw new COMException("Select method of Range class failed");
            }
            sheet.selection = new Range(sheet, Kind.Cells, areas);
            sheet.Book.App.OnSheetSelectionChange(sheet, sheet.selection);
            return true;
        }

        public dynamic Activate()
        {
            return Select();
        }

        /// <summary>Only the last cell is modelled: the used range's last row and last column.</summary>
        public Range SpecialCells(XlCellType Type, [Optional] object Value)
        {
            Area used = sheet.UsedRange.First;
            return sheet.Rect(used.R2, used.C2, used.R2, used.C2);
        }

        /// <summary>
        /// Finds a non-empty cell whose value (xlValues) or formula (xlFormulas) matches What, with
        /// the * and ? wildcards; the search starts after the range's first cell, so xlPrevious
        /// gives the last match. After, MatchByte and SearchFormat are not modelled.
        /// </summary>
        public Range Find(object What, [Optional] object After, [Optional] object LookIn, [Optional] object LookAt, [Optional] object SearchOrder,
            [Optional] XlSearchDirection SearchDirection, [Optional] object MatchCase, [Optional] object MatchByte, [Optional] object SearchFormat)
        {
            string pattern = Regex.Escape(Convert.ToString(What, Worksheet.Inv)).Replace(@"\*", ".*").Replace(@"\?", ".");
            if (Number(LookAt, (int)XlLookAt.xlPart) == (int)XlLookAt.xlWhole)
            {
                pattern = "^" + pattern + "$";
            }
            var regex = new Regex(pattern, MatchCase is bool matchCase && matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            bool values = Number(LookIn, (int)XlFindLookIn.xlFormulas) == (int)XlFindLookIn.xlValues;
            bool byColumns = Number(SearchOrder, (int)XlSearchOrder.xlByRows) == (int)XlSearchOrder.xlByColumns;
            var hits = sheet.store
                .Where(kv => (values ? kv.Value.Value != null : kv.Value.HasContent) && areas.Any(a => a.Contains(kv.Key.Item1, kv.Key.Item2)))
                .Where(kv => regex.IsMatch(values ? Worksheet.Shown(kv.Value) : Worksheet.Typed(kv.Value)))
                .Select(kv => kv.Key)
                .OrderBy(k => byColumns ? k.Item2 : k.Item1).ThenBy(k => byColumns ? k.Item1 : k.Item2)
                .ToList();
            if (hits.Count == 0)
            {
                return null;
            }
            var hit = SearchDirection == XlSearchDirection.xlPrevious ? hits[hits.Count - 1]
                : hits.Count > 1 && hits[0] == (First.R1, First.C1) ? hits[1] : hits[0];
            return sheet.Rect(hit.Item1, hit.Item2, hit.Item1, hit.Item2);
        }

        /// <summary>Cells (row by row), rows or columns, area after area.</summary>
        public IEnumerator GetEnumerator()
        {
            foreach (Area a in LiveAreas)
            {
                if (kind == Kind.Columns)
                {
                    for (int c = a.C1; c <= a.C2; c++) yield return sheet.Rect(a.R1, c, a.R2, c, Kind.Columns);
                }
                else if (kind == Kind.Rows)
                {
                    for (int r = a.R1; r <= a.R2; r++) yield return sheet.Rect(r, a.C1, r, a.C2, Kind.Rows);
                }
                else
                {
                    for (int r = a.R1; r <= a.R2; r++)
                        for (int c = a.C1; c <= a.C2; c++) yield return sheet.Rect(r, c, r, c);
                }
            }
        }

        private object Read(bool formula)
        {
            Area a = First;
            Func<int, int, object> read = (r, c) => formula ? Worksheet.Typed(sheet.Find(r, c)) : sheet.Find(r, c)?.Value;
            if (a.Rows == 1 && a.Columns == 1)
            {
                return read(a.R1, a.C1);
            }
            var values = (object[,])Array.CreateInstance(typeof(object), new[] { a.Rows, a.Columns }, new[] { 1, 1 });
            for (int i = 1; i <= a.Rows; i++)
                for (int j = 1; j <= a.Columns; j++) values[i, j] = read(a.R1 + i - 1, a.C1 + j - 1);
            return values;
        }

        /// <summary>
        /// A 2-D array fills each area from its top-left cell (cells past the array's end are left
        /// as they are; Excel writes #N/A there); anything else goes into every cell. Raises SheetChange.
        /// </summary>
        private void Write(object value)
        {
            var array = value as Array;
            foreach (Area a in LiveAreas)
            {
                for (int i = 0; i < a.Rows; i++)
                    for (int j = 0; j < a.Columns; j++)
                    {
                        if (array == null)
                            sheet.Put(a.R1 + i, a.C1 + j, value);
                        else if (i < array.GetLength(0) && j < array.GetLength(1))
                            sheet.Put(a.R1 + i, a.C1 + j, array.GetValue(array.GetLowerBound(0) + i, array.GetLowerBound(1) + j));
                    }
            }
            sheet.Book.App.OnSheetChange(sheet, this);
        }

        /// <summary>The value every cell of the first area shares, else null (as Excel's Null).</summary>
        internal object Shared(Func<Cell, object> f)
        {
            Area a = First;
            object first = f(sheet.Find(a.R1, a.C1));
            for (int r = a.R1; r <= a.R2; r++)
                for (int c = a.C1; c <= a.C2; c++)
                    if (!Equals(first, f(sheet.Find(r, c)))) return null;
            return first;
        }

        internal void ForCells(Action<Cell> change)
        {
            foreach (Area a in LiveAreas)
                for (int r = a.R1; r <= a.R2; r++)
                    for (int c = a.C1; c <= a.C2; c++) sheet.Edit(r, c, change);
        }

        private static object SharedSize(Dictionary<int, double> sizes, int from, int to, double standard)
        {
            var set = sizes.Where(kv => kv.Key >= from && kv.Key <= to).Select(kv => kv.Value).ToList();
            if (set.Count < to - from + 1)
            {
                set.Add(standard);
            }
            return set.Distinct().Count() == 1 ? (object)set[0] : null;
        }

        private void SetSize(bool rows, object value)
        {
            foreach (Area a in LiveAreas)
                for (int line = rows ? a.R1 : a.C1; line <= (rows ? a.R2 : a.C2); line++)
                    (rows ? sheet.heights : sheet.widths)[line] = Convert.ToDouble(value);
        }

        private static double Points(Dictionary<int, double> sizes, int from, int to, double standard, Func<double, double> points)
        {
            return Math.Max(0, to - from + 1) * points(standard)
                + sizes.Where(kv => kv.Key >= from && kv.Key <= to).Sum(kv => points(kv.Value) - points(standard));
        }
    }

    public class Areas : IEnumerable
    {
        private readonly Range range;

        internal Areas(Range range)
        {
            this.range = range;
        }

        public int Count => range.areas.Length;

        public Range this[int Index] => new Range(range.sheet, Kind.Cells, range.areas[Index - 1]);

        public IEnumerator GetEnumerator() => Enumerable.Range(1, Count).Select(i => this[i]).GetEnumerator();
    }

    public class Font
    {
        private readonly Range range;

        internal Font(Range range)
        {
            this.range = range;
        }

        /// <summary>True or false, or null when the cells differ.</summary>
        public dynamic Bold
        {
            get { return range.Shared(cell => cell != null && cell.Bold); }
            set { range.ForCells(cell => cell.Bold = Convert.ToBoolean((object)value)); }
        }
    }

    /// <summary>The indexed properties Offset[rows, columns], Resize[rows, columns] and Worksheet.Range[cell1, cell2].</summary>
    public sealed class RangeIndexer
    {
        private readonly Func<object, object, Range> get;

        internal RangeIndexer(Func<object, object, Range> get)
        {
            this.get = get;
        }

        public Range this[[Optional] object First, [Optional] object Second] => get(First, Second);
    }

    /// <summary>The indexed property Address[RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo].</summary>
    public sealed class RangeAddress
    {
        private readonly Range range;

        internal RangeAddress(Range range)
        {
            this.range = range;
        }

        public string this[[Optional] object RowAbsolute, [Optional] object ColumnAbsolute, [Optional] XlReferenceStyle ReferenceStyle, [Optional] object External, [Optional] object RelativeTo]
            => range.get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);

        public static implicit operator string(RangeAddress address) => address.range.get_Address();

        public override string ToString() => this;
    }
}
