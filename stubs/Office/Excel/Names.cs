// Stands in for Excel's Names and Name (Microsoft.Office.Interop.Excel): the workbook's defined
// names, each referring to a live range or to a constant ("=5"), kept in name order as Excel keeps them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public interface Name
    {
        string Name { get; }

        /// <summary>"=Sheet1!R2C3:R10C3", "='Sheet 1'!C3"; "=Sheet1!#REF!" once the cells are deleted; "=5" for a constant.</summary>
        dynamic RefersToR1C1 { get; }

        void Delete();
    }

    public class Names : IEnumerable
    {
        private readonly List<Name> list = new List<Name>();

        internal Names()
        {
        }

        public int Count => list.Count;

        /// <summary>By name or 1-based position.</summary>
        public Name Item([Optional] object Index, [Optional] object IndexLocal, [Optional] object RefersTo)
        {
            return Index is string s
                ? list.FirstOrDefault(n => Worksheet.Same(n.Name, s)) ?? throw Application.BadIndex(Index)
                : list.ElementAtOrDefault(Convert.ToInt32(Index) - 1) ?? throw Application.BadIndex(Index);
        }

        /// <summary>Adds (or redefines) a name referring to a range, or to a constant given as text ("=5").</summary>
        public Name Add(object Name, object RefersTo, [Optional] object Visible)
        {
            string text = (string)Name;
            list.RemoveAll(n => Worksheet.Same(n.Name, text));
            var added = new DefinedName(this, text, RefersTo as Range, RefersTo as string);
            list.Add(added);
            list.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            return added;
        }

        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();

        private sealed class DefinedName : Name
        {
            private readonly Names owner;
            private readonly Range range;
            private readonly string constant;

            internal DefinedName(Names owner, string name, Range range, string constant)
            {
                this.owner = owner;
                Name = name;
                this.range = range;
                this.constant = constant;
            }

            public string Name { get; }

            public dynamic RefersToR1C1 => range == null ? constant : "=" + string.Join(",", range.areas.Select(a => Sheet() + "!" + a.Text(true)));

            public void Delete()
            {
                owner.list.Remove(this);
            }

            private string Sheet()
            {
                string name = range.sheet.Name;
                return range.sheet.deleted ? "#REF" : Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_.]*$") ? name : "'" + name.Replace("'", "''") + "'";
            }
        }
    }
}
