// Stands in for Excel, the host program: starts the Excel stand-in (OfficeStandIn.dll) with no
// workbook, loads the add-in class marked StartupObject from HeliumExcelAddin.dll and runs its life
// cycle as VSTO does, opens Book1, prints "ready", then does what a user does in Excel, one command
// a line from standard input (README.md lists them). Each command runs on the UI thread, posted with
// BeginInvoke, so a command that opens a modal dialog does not stop the reading: the commands after
// it run inside that dialog's loop. A command prints its output lines, then "ok <verb>" or
// "error <verb>: <message>".
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Lanvinia.Helium.Client;
using Lanvinia.Helium.Common;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelHost
{
    static class Program
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static Control ui;
        static Excel.Application excel;
        static Factory factory;
        static IStartup addIn;
        static RibbonBase[] ribbons;
        static object automation;
        static readonly ConcurrentQueue<string> pending = new ConcurrentQueue<string>();

        static readonly Dictionary<string, Action<string>> commands = new Dictionary<string, Action<string>>
        {
            ["type"] = a => Sheet.Range[Head(a, out string text)].Value2 = text,
            ["select"] = a => Sheet.Range[a].Select(),
            ["size"] = Size,
            ["sheet"] = a => ((Excel.Worksheet)excel.ActiveWorkbook.Worksheets[a]).Activate(),
            ["delete"] = a => ((Excel.Worksheet)excel.ActiveWorkbook.Worksheets[a]).Delete(),
            ["selection"] = a => Out(Sheet.Name + "!" + ((Excel.Range)excel.Selection).Address[false, false]),
            ["bold"] = a => Out(Convert.ToString(Sheet.Range[a].Font.Bold, Inv)),
            ["newsheet"] = NewSheet,
            ["click"] = a => Press(Ribbon(a), a),
            ["menu"] = Menu,
            ["ribbon"] = a => Ribbon(),
            ["pane"] = a => Pane(),
            ["grid"] = a => Grid(),
            ["link"] = a => Click(Link(a), MouseButtons.Left),
            ["rlink"] = RightLink,
            ["call"] = Call,
            ["print"] = Print,
            ["name"] = a => excel.ActiveWorkbook.Names.Add(Head(a, out string to), to.StartsWith("=") ? (object)to : Sheet.Range[to]),
            ["names"] = a => Each(excel.ActiveWorkbook.Names, (Excel.Name n) => n.Name + "\t" + n.RefersToR1C1),
            ["sheets"] = a => Each(excel.ActiveWorkbook.Worksheets, (Excel.Worksheet s) => (s == Sheet ? "* " : "  ") + s.Name),
            ["xml"] = a => Each(excel.ActiveWorkbook.CustomXMLParts, (Microsoft.Office.Core.CustomXMLPart p) => p.XML),
            ["shapes"] = a => Each(Sheet.Shapes, (Excel.Shape s) => string.Format(Inv, "{0}\t{1},{2},{3},{4}", s.Name, s.Left, s.Top, s.Width, s.Height)),
            ["save"] = a => excel.ActiveWorkbook.Save(),
            ["quit"] = a => Quit(),
            ["dialog"] = a => Dialog(),
            ["press"] = Press,
            ["close"] = a => TopForm().Close(),
            ["bounds"] = Bounds,
            ["fill"] = Fill,
            ["pick"] = Pick,
        };

        [STAThread]
        static void Main()
        {
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += (sender, e) => Console.Error.WriteLine("exception: " + e.Exception);
            ui = new Control();
            IntPtr handle = ui.Handle;
            ui.BeginInvoke((Action)Start);
            new Thread(Read) { IsBackground = true }.Start();
            Application.Run();
        }

        /// <summary>
        /// Posts each line to the UI thread without waiting for it; the end of the input quits. Each post
        /// runs the oldest line not yet run: Mono does not always run posts from another thread in order.
        /// </summary>
        static void Read()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string command = line.Trim();
                if (command.Length > 0)
                {
                    Post(command);
                }
            }
            Post("quit");
        }

        static void Post(string command)
        {
            pending.Enqueue(command);
            ui.BeginInvoke((Action)(() =>
            {
                pending.TryDequeue(out string next);
                Run(next);
            }));
        }

        /// <summary>Excel's start: the add-in is loaded (VSTO's order) before the first workbook opens.</summary>
        static void Start()
        {
            try
            {
                excel = new Excel.Application();
                factory = new Factory();
                var services = new ServiceContainer();
                services.AddService(typeof(Excel.Application), excel);
                Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HeliumExcelAddin.dll"));
                Type type = assembly.GetTypes().First(t => t.IsDefined(typeof(StartupObjectAttribute), false));
                addIn = (IStartup)Activator.CreateInstance(type, factory, services);
                addIn.Initialize();
                addIn.InitializeDataBindings();
                ribbons = addIn.CreateRibbonObjects().OfType<RibbonBase>().ToArray();
                automation = addIn.RequestComAddInAutomationService();
                addIn.FinishInitialization();
                excel.Workbooks.Add();
                Out("ready");
            }
            catch (Exception e)
            {
                Out("error start: " + Message(e));
                Environment.Exit(1);
            }
        }

        static void Run(string line)
        {
            string verb = Head(line, out string rest);
            try
            {
                if (!commands.TryGetValue(verb, out Action<string> command))
                {
                    throw new ArgumentException("unknown command");
                }
                command(rest);
                Out("ok " + verb);
            }
            catch (Exception e)
            {
                Out("error " + verb + ": " + Message(e));
            }
        }

        static void Quit()
        {
            addIn.OnShutdown();
            Out("ok quit");
            Environment.Exit(0);
        }

        static void Out(string line)
        {
            Console.WriteLine(line);
            Console.Out.Flush();
        }

        static string Message(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            return OneLine(e.Message);
        }

        static string OneLine(string text) => (text ?? "").Replace("\r", "").Replace("\n", "\\n");

        /// <summary>The first word; the rest (trimmed) goes to rest.</summary>
        static string Head(string text, out string rest)
        {
            int space = text.IndexOf(' ');
            rest = space < 0 ? "" : text.Substring(space + 1).Trim();
            return space < 0 ? text : text.Substring(0, space);
        }

        static void Each<T>(IEnumerable items, Func<T, string> line)
        {
            foreach (T item in items)
            {
                Out(line(item));
            }
        }

        static Excel.Worksheet Sheet => (Excel.Worksheet)excel.ActiveSheet;

        #region Ribbon

        static RibbonControl Ribbon(string name)
        {
            return ribbons.Select(r => r.FindControl(name)).FirstOrDefault(c => c != null) ?? throw new ArgumentException("no ribbon control " + name);
        }

        /// <summary>A user's click; a disabled control does not take it.</summary>
        static void Press(RibbonControl control, string name)
        {
            if (!control.PerformClick())
            {
                throw new InvalidOperationException(name + " is disabled");
            }
        }

        /// <summary>Without a label lists the items ("* " marks the one with an image); with one clicks it.</summary>
        static void Menu(string a)
        {
            var menu = Ribbon(Head(a, out string label)) as RibbonMenu ?? throw new ArgumentException("not a menu");
            if (!menu.Enabled)
            {
                throw new InvalidOperationException(menu.Name + " is disabled");
            }
            if (label.Length == 0)
            {
                Each(menu.Items, (RibbonControl item) => (string.IsNullOrEmpty(item.OfficeImageId) ? "  " : "* ") + item.Label);
                return;
            }
            Press(menu.Items.FirstOrDefault(i => i.Label == label) ?? throw new ArgumentException("no item " + label), label);
        }

        /// <summary>Each group, then its controls: name, label and what differs from the usual (hidden, disabled, checked).</summary>
        static void Ribbon()
        {
            Func<RibbonComponent, string> state = c => (c.Visible ? "" : " hidden") + (c is RibbonControl rc && !rc.Enabled ? " disabled" : "")
                + (c is RibbonToggleButton t && t.Checked ? " checked" : "");
            foreach (RibbonGroup group in ribbons.SelectMany(r => r.Tabs).SelectMany(t => t.Groups))
            {
                Out(group.Name + "\t" + group.Label + state(group));
                Each(group.Items, (RibbonControl c) => "  " + c.Name + "\t" + c.Label + state(c));
            }
        }

        #endregion

        #region Helium panel

        static FunctionSelectorControl Selector()
        {
            CustomTaskPane pane = factory.TaskPanes.FirstOrDefault(p => p.Title == "Helium");
            if (pane == null || !pane.Visible)
            {
                throw new InvalidOperationException("the Helium panel is not shown");
            }
            return pane.Control.Controls.OfType<FunctionSelectorControl>().First();
        }

        /// <summary>
        /// The type label (or the connection problem), then each function's link: "[1:1]" or "[1:n]"
        /// where the panel loaded its multiplicity icon, a partial function indented instead.
        /// </summary>
        static void Pane()
        {
            foreach (Control c in Selector().Controls)
            {
                if (c is Panel panel)
                {
                    LinkLabel link = panel.Controls.OfType<LinkLabel>().First();
                    bool icon = panel.Controls.OfType<PictureBox>().Any(p => p.Image != null);
                    var function = (FunctionDto)link.Tag;
                    Out((icon ? (function.Multiplicity == FunctionMultiplicity.OneToMany ? "[1:n] " : "[1:1] ") : "      ") + link.Text);
                }
                else
                {
                    Out(OneLine(c.Text));
                }
            }
        }

        /// <summary>The Image Visualiser's grid: the column headers, then each row, a picture as "image WxH".</summary>
        static void Grid()
        {
            CustomTaskPane pane = factory.TaskPanes.FirstOrDefault(p => p.Title == "Image Visualiser" && p.Visible)
                ?? throw new InvalidOperationException("the Image Visualiser is not shown");
            DataGridView grid = Controls(pane.Control).OfType<DataGridView>().First();
            Out(string.Join("\t", grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText)));
            foreach (DataGridViewRow row in grid.Rows)
            {
                Out(string.Join("\t", row.Cells.Cast<DataGridViewCell>().Select(c => c.FormattedValue is System.Drawing.Image i ? "image " + i.Width + "x" + i.Height : OneLine(Convert.ToString(c.FormattedValue, Inv)))));
            }
        }

        static LinkLabel Link(string name)
        {
            return Selector().Controls.OfType<Panel>().SelectMany(p => p.Controls.OfType<LinkLabel>()).FirstOrDefault(l => l.Text == name)
                ?? throw new ArgumentException("no function " + name + " in the panel");
        }

        /// <summary>A click on the link with that mouse button, through the link's own LinkClicked.</summary>
        static void Click(LinkLabel link, MouseButtons button)
        {
            typeof(LinkLabel).GetMethod("OnLinkClicked", Hidden).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0], button) });
        }

        /// <summary>
        /// A right click on a function's link: the menu it opens (Mono's ContextMenu.Show runs its own
        /// loop while the menu is up) is read and closed from inside that loop; its items are listed,
        /// or the one named (the last word) is clicked.
        /// </summary>
        static void RightLink(string a)
        {
            string item = null;
            LinkLabel link;
            try
            {
                link = Link(a);
            }
            catch (ArgumentException) when (a.LastIndexOf(' ') > 0)
            {
                link = Link(a.Substring(0, a.LastIndexOf(' ')));
                item = a.Substring(a.LastIndexOf(' ') + 1);
            }
            Menu menu = null;
            bool done = false;
            ui.BeginInvoke((Action)(() =>
            {
                object tracker = done ? null : typeof(Control).GetProperty("ActiveTracker", Hidden).GetValue(link.FindForm());
                if (tracker != null)
                {
                    menu = (Menu)tracker.GetType().GetField("TopMenu").GetValue(tracker);
                    typeof(ContextMenu).GetMethod("Hide", Hidden).Invoke(menu, null);
                }
            }));
            Click(link, MouseButtons.Right);
            done = true;
            List<MenuItem> items = menu?.MenuItems.Cast<MenuItem>().ToList() ?? new List<MenuItem>();
            if (item == null)
            {
                items.ForEach(i => Out(i.Text));
                return;
            }
            (items.FirstOrDefault(i => i.Text == item) ?? throw new ArgumentException("no menu item " + item)).PerformClick();
        }

        #endregion

        #region Automation object and workbook

        /// <summary>
        /// A method of the automation object with string, bool or int arguments ("..." holds spaces),
        /// or a 2-D array written a,b;c,d. Prints the result, an array one row a line, tab-separated.
        /// </summary>
        static void Call(string a)
        {
            string name = Head(a, out string rest);
            string[] args = Regex.Matches(rest, "\"([^\"]*)\"|(\\S+)").Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
            MethodInfo method = automation.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length)
                ?? throw new ArgumentException("no method " + name + " taking " + args.Length + " arguments");
            object[] values = method.GetParameters().Select((p, i) => Value(args[i], p.ParameterType)).ToArray();
            object result = method.Invoke(automation, values);
            if (result is Array array && array.Rank == 2)
            {
                for (int i = array.GetLowerBound(0); i <= array.GetUpperBound(0); i++)
                {
                    Out(string.Join("\t", Enumerable.Range(array.GetLowerBound(1), array.GetLength(1)).Select(j => Convert.ToString(array.GetValue(i, j), Inv))));
                }
            }
            else if (result is Array list)
            {
                Each(list, (object o) => Convert.ToString(o, Inv));
            }
            else if (result != null)
            {
                Out(Convert.ToString(result, Inv));
            }
        }

        static object Value(string text, Type type)
        {
            if (type != typeof(object[,]))
            {
                return Convert.ChangeType(text, type, Inv);
            }
            string[][] rows = text.Split(';').Select(r => r.Split(',')).ToArray();
            var values = new object[rows.Length, rows.Max(r => r.Length)];
            for (int i = 0; i < rows.Length; i++)
            {
                for (int j = 0; j < rows[i].Length; j++)
                {
                    values[i, j] = rows[i][j];
                }
            }
            return values;
        }

        /// <summary>Sets the width (characters) of the cell's column and the height (points) of its row, as a user drags them.</summary>
        static void Size(string a)
        {
            string[] words = a.Split(' ');
            Excel.Range cell = Sheet.Range[words[0]];
            cell.ColumnWidth = double.Parse(words[1], Inv);
            cell.RowHeight = double.Parse(words[2], Inv);
        }

        /// <summary>Adds a sheet after the last one (named as given, else Excel's next "SheetN") and activates it.</summary>
        static void NewSheet(string name)
        {
            Excel.Sheets sheets = excel.ActiveWorkbook.Worksheets;
            Excel.Worksheet sheet = sheets.Add(After: sheets[sheets.Count]);
            if (name.Length > 0)
            {
                sheet.Name = name;
            }
        }

        /// <summary>From A1 to the used range's last cell, tab-separated: each cell's formula, or its constant as typed.</summary>
        static void Print(string a)
        {
            Excel.Worksheet sheet = a.Length > 0 ? (Excel.Worksheet)excel.ActiveWorkbook.Worksheets[a] : Sheet;
            Excel.Range used = sheet.UsedRange;
            object formulas = sheet.Range["A1", sheet.Cells[used.Row + used.Rows.Count - 1, used.Column + used.Columns.Count - 1]].Formula;
            if (formulas is object[,] cells)
            {
                for (int i = 1; i <= cells.GetLength(0); i++)
                {
                    Out(string.Join("\t", Enumerable.Range(1, cells.GetLength(1)).Select(j => OneLine((string)cells[i, j]))));
                }
            }
            else if ((string)formulas != "")
            {
                Out(OneLine((string)formulas));
            }
        }

        #endregion

        #region Windows

        /// <summary>The last opened form that is shown (a modal dialog is the last one).</summary>
        static Form TopForm()
        {
            return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible) ?? throw new InvalidOperationException("no window is open");
        }

        /// <summary>The visible controls, those inside containers included, in order.</summary>
        static List<Control> Controls(Control parent)
        {
            return parent.Controls.Cast<Control>().Where(c => c.Visible)
                .SelectMany(c => new[] { c }.Concat(c is Panel || c is GroupBox || c is TabControl || c is UserControl ? Controls(c) : new List<Control>()))
                .ToList();
        }

        /// <summary>A control by its name, or by "#n", its place in the dialog's list.</summary>
        static Control Find(string name)
        {
            List<Control> all = Controls(TopForm());
            int index = all.FindIndex(c => c.Name == name || "#" + (all.IndexOf(c) + 1) == name);
            return index >= 0 ? all[index] : throw new ArgumentException("no control " + name);
        }

        static IList Items(Control c) => c is ListBox list ? list.Items : c is ComboBox combo ? combo.Items : c is ListView view ? (IList)view.Items : null;

        /// <summary>An item's text; a list view's row gives its columns' texts, joined with spaces.</summary>
        static string ItemText(Control c, object item) => item is ListViewItem row
            ? string.Join(" ", row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)) : ((ListControl)c).GetItemText(item);

        /// <summary>The top-most form's title, a message box's message, then each visible control: type, name (or #n), text and state.</summary>
        static void Dialog()
        {
            Form form = TopForm();
            Out(form.Text);
            FieldInfo message = form.GetType().GetField("msgbox_text", Hidden);
            if (message != null)
            {
                Out("message\t" + OneLine((string)message.GetValue(form)));
            }
            List<Control> all = Controls(form);
            for (int i = 0; i < all.Count; i++)
            {
                Control c = all[i];
                IList items = Items(c);
                Out(c.GetType().Name + "\t" + (string.IsNullOrEmpty(c.Name) ? "#" + (i + 1) : c.Name) + "\t" + OneLine(c.Text)
                    + ((c as CheckBox)?.Checked == true || (c as RadioButton)?.Checked == true ? "\tchecked" : "")
                    + (c.Enabled ? "" : "\tdisabled") + ((c as TextBoxBase)?.ReadOnly == true ? "\tread-only" : "")
                    + (items == null ? "" : "\titems: " + string.Join("|", items.Cast<object>().Select(o => ItemText(c, o))))
                    + (c is DataGridView grid ? "\trows: " + string.Join("|", grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join(",", r.Cells.Cast<DataGridViewCell>().Select(v => v.FormattedValue)))) : ""));
            }
        }

        /// <summary>Clicks the button, checks the radio button or clicks the check box with that text (or name) on the top-most form.</summary>
        static void Press(string text)
        {
            ButtonBase button = Controls(TopForm()).OfType<ButtonBase>().FirstOrDefault(b => b.Text.Replace("&", "") == text || b.Name == text)
                ?? throw new ArgumentException("no button " + text);
            if (button is RadioButton radio)
            {
                radio.Checked = true;
            }
            else if (button is CheckBox box)
            {
                box.Checked = !box.Checked;
            }
            else
            {
                ((Button)button).PerformClick();
            }
        }

        /// <summary>Where the control sits: left,top,width,height in its parent, then the parent's client width,height.</summary>
        static void Bounds(string name)
        {
            Control c = Find(name);
            Out(string.Format(Inv, "{0},{1},{2},{3} in {4},{5}", c.Left, c.Top, c.Width, c.Height, c.Parent.ClientSize.Width, c.Parent.ClientSize.Height));
        }

        static void Fill(string a)
        {
            Control c = Find(Head(a, out string text));
            if (!(c is TextBoxBase || c is ComboBox || c is UpDownBase))
            {
                throw new ArgumentException(c.Name + " takes no text");
            }
            c.Text = text;
        }

        static void Pick(string a)
        {
            Control c = Find(Head(a, out string text));
            IList items = Items(c) ?? throw new ArgumentException(c.Name + " has no items");
            int index = items.Cast<object>().ToList().FindIndex(o => ItemText(c, o) == text);
            if (index < 0)
            {
                throw new ArgumentException("no item " + text);
            }
            if (c is ListView view)
            {
                view.SelectedItems.Clear();
                view.Items[index].Selected = true;
                return;
            }
            ((ListControl)c).SelectedIndex = index;
        }

        #endregion
    }
}
