// Stands in for Excel's Shapes and Shape (Microsoft.Office.Interop.Excel): the pictures of a sheet,
// each keeping the bytes of the image file it was added from.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public class Shapes : IEnumerable
    {
        private readonly List<Shape> list = new List<Shape>();
        private int counter;

        internal Shapes()
        {
        }

        public int Count => list.Count;

        public Shape AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height)
        {
            var shape = new Shape(list, "Picture " + ++counter, File.ReadAllBytes(Filename)) { Left = Left, Top = Top, Width = Width, Height = Height };
            list.Add(shape);
            return shape;
        }

        /// <summary>By name or 1-based position; ArgumentException when there is no such shape, as from Excel.</summary>
        public Shape Item(object Index)
        {
            return (Index is string s ? list.FirstOrDefault(x => Worksheet.Same(x.Name, s)) : list.ElementAtOrDefault(Convert.ToInt32(Index) - 1))
                ?? throw new ArgumentException("The item with the specified name wasn't found.");
        }

        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
    }

    public class Shape
    {
        private readonly List<Shape> owner;

        internal Shape(List<Shape> owner, string name, byte[] picture)
        {
            this.owner = owner;
            Name = name;
            Picture = picture;
        }

        public string Name { get; set; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public XlPlacement Placement { get; set; } = XlPlacement.xlMoveAndSize;
        public string OnAction { get; set; } = "";

        /// <summary>Stand-in only: the picture file's bytes, for a host to show.</summary>
        public byte[] Picture { get; }

        public void Delete()
        {
            owner.Remove(this);
        }
    }
}
