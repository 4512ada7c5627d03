// Stands in for Excel's Application, Workbooks, Workbook and Sheets (Microsoft.Office.Interop.Excel):
// an in-memory Excel with its active workbook, sheet and selection, raising the application events
// as Excel raises them (none while EnableEvents is false).
//
// A host drives it as a user would: new Application(), Workbooks.Add(), then for instance
// ((Worksheet)app.ActiveSheet).Range["A1"].Value2 = "text" (typing; raises SheetChange),
// sheet.Range["A1:A4"].Select() (raises SheetSelectionChange), sheet.Activate() (SheetActivate),
// app.ActiveWorkbook.Save() (WorkbookBeforeSave).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Vbe.Interop;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_SheetActivateEventHandler(object Sh);
    public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookDeactivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);

    public class Application
    {
        /// <summary>An Excel with no workbook open; Workbooks.Add() opens one.</summary>
        public Application()
        {
            Workbooks = new Workbooks(this);
        }

        public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
        public event AppEvents_SheetActivateEventHandler SheetActivate;
        public event AppEvents_SheetChangeEventHandler SheetChange;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;

        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook { get; internal set; }
        public dynamic ActiveSheet => ActiveWorkbook?.active;
        public dynamic Selection => ActiveWorkbook?.active.selection;
        public Sheets Worksheets => ActiveWorkbook.Worksheets;
        public Names Names => ActiveWorkbook.Names;
        public bool ScreenUpdating { get; set; } = true;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
        public bool EnableEvents { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public XlEnableCancelKey EnableCancelKey { get; set; } = XlEnableCancelKey.xlInterrupt;

        /// <summary>The text shown, or false while Excel shows its own.</summary>
        public dynamic StatusBar { get; set; } = false;

        /// <summary>The folder of the program running this Excel.</summary>
        public string Path => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');

        /// <summary>The cells the ranges share, or null when they share none.</summary>
        public Range Intersect(Range Arg1, Range Arg2, params object[] Args)
        {
            Range result = Arg1;
            foreach (Range other in new object[] { Arg2 }.Concat(Args).OfType<Range>())
            {
                Worksheet sheet = SameSheet(result, other);
                var areas = (from a in result.areas from b in other.areas
                             where !a.Deleted && !b.Deleted && Math.Max(a.R1, b.R1) <= Math.Min(a.R2, b.R2) && Math.Max(a.C1, b.C1) <= Math.Min(a.C2, b.C2)
                             select sheet.NewArea(Math.Max(a.R1, b.R1), Math.Max(a.C1, b.C1), Math.Min(a.R2, b.R2), Math.Min(a.C2, b.C2))).ToArray();
                if (areas.Length == 0)
                {
                    return null;
                }
                result = new Range(sheet, Kind.Cells, areas);
            }
            return result;
        }

        /// <summary>The areas of all the ranges; areas that together make one rectangle are joined, as Excel joins them.</summary>
        public Range Union(Range Arg1, Range Arg2, params object[] Args)
        {
            var ranges = new[] { Arg1, Arg2 }.Concat(Args.OfType<Range>()).ToList();
            Worksheet sheet = ranges.Select(r => SameSheet(Arg1, r)).Last();
            var list = ranges.SelectMany(r => r.areas).Where(a => !a.Deleted).Select(a => (r1: a.R1, c1: a.C1, r2: a.R2, c2: a.C2)).ToList();
            for (bool joined = true; joined;)
            {
                joined = false;
                for (int i = 0; i < list.Count && !joined; i++)
                    for (int j = i + 1; j < list.Count && !joined; j++)
                    {
                        var p = list[i];
                        var q = list[j];
                        joined = (p.c1 == q.c1 && p.c2 == q.c2 && q.r1 <= p.r2 + 1 && p.r1 <= q.r2 + 1)
                            || (p.r1 == q.r1 && p.r2 == q.r2 && q.c1 <= p.c2 + 1 && p.c1 <= q.c2 + 1);
                        if (joined)
                        {
                            list[i] = (Math.Min(p.r1, q.r1), Math.Min(p.c1, q.c1), Math.Max(p.r2, q.r2), Math.Max(p.c2, q.c2));
                            list.RemoveAt(j);
                        }
                    }
            }
            return new Range(sheet, Kind.Cells, list.Select(t => sheet.NewArea(t.r1, t.c1, t.r2, t.c2)).ToArray());
        }

        private static Worksheet SameSheet(Range a, Range b)
        {
            if (a.sheet != b.sheet)
            {
                throw new COMException("The ranges are on different sheets.");
            }
            return a.sheet;
        }

        internal void OnSheetSelectionChange(Worksheet sheet, Range target)
        {
            if (EnableEvents) SheetSelectionChange?.Invoke(sheet, target);
        }

        internal void OnSheetActivate(Worksheet sheet)
        {
            if (EnableEvents) SheetActivate?.Invoke(sheet);
        }

        internal void OnSheetChange(Worksheet sheet, Range target)
        {
            if (EnableEvents) SheetChange?.Invoke(sheet, target);
        }

        internal void OnWorkbookActivate(Workbook book)
        {
            if (EnableEvents) WorkbookActivate?.Invoke(book);
        }

        internal void OnWorkbookDeactivate(Workbook book)
        {
            if (EnableEvents) WorkbookDeactivate?.Invoke(book);
        }

        internal void OnWorkbookBeforeSave(Workbook book, ref bool cancel)
        {
            if (EnableEvents) WorkbookBeforeSave?.Invoke(book, false, ref cancel);
        }

        internal static COMException BadIndex(object index) => new COMException("Invalid index: " + index);
    }

    public class Workbooks : IEnumerable
    {
        private readonly Application app;
        internal readonly List<Workbook> list = new List<Workbook>();
        private int counter;

        internal Workbooks(Application app)
        {
            this.app = app;
        }

        public int Count => list.Count;

        /// <summary>By name ("Book1") or 1-based position.</summary>
        public Workbook this[object Index] => Index is string s
            ? list.FirstOrDefault(b => Worksheet.Same(b.Name, s)) ?? throw Application.BadIndex(Index)
            : list.ElementAtOrDefault(Convert.ToInt32(Index) - 1) ?? throw Application.BadIndex(Index);

        /// <summary>Opens a new workbook "BookN" with one sheet "Sheet1" and activates it.</summary>
        public Workbook Add([Optional] object Template)
        {
            // The Template argument is ignored here, so every new workbook starts as one empty
            // sheet; Excel instead bases the new workbook on the given template file or workbook
            // type.
            var book = new Workbook(app, "Book" + ++counter);
            list.Add(book);
            book.Activate();
            return book;
        }

        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
    }

    public class Workbook
    {
        internal readonly Application App;
        internal readonly List<Worksheet> sheets = new List<Worksheet>();
        internal Worksheet active;
        private int counter = 1;

        internal Workbook(Application app, string name)
        {
            App = app;
            Name = name;
            Worksheets = new Sheets(this);
            Names = new Names();
            CustomXMLParts = new CustomXMLParts();
            VBProject = new VBProject();
            sheets.Add(active = new Worksheet(this, "Sheet1"));
        }

        public string Name { get; }

        /// <summary>The folder the workbook was saved in: empty, as the stand-in writes no files.</summary>
        public string Path => "";

        public Sheets Sheets => Worksheets;
        public Sheets Worksheets { get; }
        public dynamic ActiveSheet => active;
        public Names Names { get; }
        public CustomXMLParts CustomXMLParts { get; }
        public VBProject VBProject { get; }

        /// <summary>Raises WorkbookDeactivate for the workbook that was active, then WorkbookActivate.</summary>
        public void Activate()
        {
            Workbook old = App.ActiveWorkbook;
            if (old == this)
            {
                return;
            }
            App.ActiveWorkbook = this;
            if (old != null)
            {
                App.OnWorkbookDeactivate(old);
            }
            App.OnWorkbookActivate(this);
        }

        /// <summary>Raises WorkbookBeforeSave; the stand-in keeps the workbook in memory only.</summary>
        public void Save()
        {
            // Excel skips the save when a handler sets Cancel to true, but here the flag is never
            // read after the event, since nothing is written either way.
            bool cancel = false;
            App.OnWorkbookBeforeSave(this, ref cancel);
        }

        /// <summary>A new sheet with the next free "SheetN" name, before the active sheet unless told, activated.</summary>
        internal Worksheet AddSheet(Worksheet before, Worksheet after)
        {
            string name;
            do
            {
                name = "Sheet" + ++counter;
            }
            while (sheets.Any(s => Worksheet.Same(s.Name, name)));
            var sheet = new Worksheet(this, name);
            sheets.Insert(after != null ? sheets.IndexOf(after) + 1 : sheets.IndexOf(before ?? active), sheet);
            sheet.Activate();
            return sheet;
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly Workbook book;

        internal Sheets(Workbook book)
        {
            this.book = book;
        }

        public int Count => book.sheets.Count;

        /// <summary>By name or 1-based position.</summary>
        public dynamic this[object Index] => Index is string s
            ? book.sheets.FirstOrDefault(w => Worksheet.Same(w.Name, s)) ?? throw Application.BadIndex(Index)
            : book.sheets.ElementAtOrDefault(Convert.ToInt32(Index) - 1) ?? throw Application.BadIndex(Index);

        /// <summary>Adds one worksheet (Count and Type are not modelled).</summary>
        public dynamic Add([Optional] object Before, [Optional] object After, [Optional] object Count, [Optional] object Type)
        {
            return book.AddSheet(Before as Worksheet, After as Worksheet);
        }

        public IEnumerator GetEnumerator() => book.sheets.ToList().GetEnumerator();
    }
}
