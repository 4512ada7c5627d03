/*
 * Manages hidden workbook-level Excel names that tag a column range with a type name and a header,
 * all starting with the "__he__" prefix. The first constructor builds a fresh unique name from
 * cleaned type and header text plus a sequence number; the second parses those parts back out of
 * an existing name. AddHeliumName and AddHeliumNames first sweep the workbook's names, deleting
 * broken "REF!" names and any name on the same sheet and column as a range being tagged, and then
 * add the new hidden names. HeliumNameIntersectingRange runs the same sheet-and-column match to
 * find the tag for a range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Excel;
using Lanvinia.Helium.Common;

namespace HeliumExcelAddin
{
    class HeliumExcelName
    {
        // NOTE: Name constants must be the same as they were in the HeliumExcelAdd-in 1.0 code,
        //  since there are live spreadsheets in use. For the same reason, if this is updated such
        //  that names can refer to columns outside of an ETL, it must handle these names in a
        //  backwards compatible manner 
        #region Constants

        private const string heliumNamePrefix = "__he__";

        #endregion

        private string name;
        private string typeName;
        private string header;

        /// <summary>
        /// Counts up from 0 each time the add-in loads; a number whose name the workbook already
        /// holds (from an earlier load) is passed over.
        /// </summary>
        private static int nextSequence;

        public HeliumExcelName(string typeName, string header)
        {
            this.typeName = typeName;
            this.header = header;

            // Retries with the next sequence number while any existing name matches
            // case-insensitively. For example, type "Temp" and header "Max (C)" give
            // "__he__Temp_MaxC_0", or "_1" if that name is taken.
            do
            {
                name = heliumNamePrefix + makeValid(typeName) + "_" + makeValid(header) + "_" + nextSequence++;
            }
            while (Globals.ThisAddIn.Application.Names.Cast<Name>().Any(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)));
        }

        public HeliumExcelName(string name)
        {
            this.name = name;

            // Expects the generated format: "__he__Temp_MaxC_0" splits into "", "", "he", "",
            // "Temp", "MaxC", "0", so parts 4 and 5 are the type and header. An empty header
            // yields "" at part 5, and a name with fewer parts throws.
            string[] nameParts = name.Split('_');

            typeName = nameParts[4];
            header = nameParts[5];
        }

        private string makeValid(string namePart)
        {
            // Keeps only letters, digits and dots, which also strips underscores so the parser's
            // split on '_' stays aligned.
            return Regex.Replace(namePart, "[^.a-zA-Z0-9]", "");
        }

        public static bool IsValidName(string name)
        {
            return name.StartsWith(heliumNamePrefix);
        }

        public string Name
        {
            get { return name; }
        }

        public string TypeName
        {
            get { return typeName; }
        }

        public string Header
        {
            get { return header; }
        }

        public bool HasHeader
        {
            get { return !string.IsNullOrEmpty(header); }
        }

        private static int AddressColumn (string address)
        {
            
            try
            {
                // Reads the number after the first 'C' in an R1C1 cell address, so "R2C3" gives 3;
                // text that does not parse gives -1.
                return Convert.ToInt32(address.Substring(address.IndexOf('C') + 1));
            } catch
            {
                return -1;
            }
        }

        public static void AddHeliumName(string typeName, string header, Microsoft.Office.Interop.Excel.Range range)
        {
            Names names = Globals.ThisAddIn.Application.Names;

            // This is the first cell of the range in R1C1 form, e.g. "R2C3" from "R2C3:R10C3".
            string address = range.get_Address(ReferenceStyle: Microsoft.Office.Interop.Excel.XlReferenceStyle.xlR1C1).Split(':')[0];
            // The leading "=" matches the first part of RefersToR1C1. For example,
            // "='Sheet1'!R2C3:R10C3" splits on '!' and ':' into "='Sheet1'", "R2C3" and "R10C3",
            // and the quotes are removed before comparing.
            string sheetname = "="+range.Worksheet.Name;

            int i = 1;
            // The index advances only when nothing was deleted, because a deletion shifts the
            // following names down to index i.
            while (i <= names.Count)
            {
                Name aName = names.Item(i);
                string refersToR1C1 = aName.RefersToR1C1.ToString();
                string[] refersToParts = refersToR1C1.Split(new char[] { '!',':'});
                if (refersToR1C1.Contains("REF!"))
                {
                    names.Item(i).Delete();
                } 
                else
                if (sheetname == refersToParts[0].Replace("'", "") && AddressColumn(address) == AddressColumn(refersToParts[1]))
                {
                    names.Item(i).Delete();
                }
                else
                {
                    i++;
                }
                
            }
            
            names = null;
            // The third argument hides the new name, and adding it after the sweep keeps the sweep
            // from deleting it.
            Globals.ThisAddIn.Application.Names.Add(new HeliumExcelName(typeName, header).Name, range, false);
        }

        public static void AddHeliumNames (List<Tuple<string, string, Microsoft.Office.Interop.Excel.Range>> records)
        {
            Names names = Globals.ThisAddIn.Application.Names;
            

            int i = 1;
            while (i <= names.Count)
            {
                Name aName = names.Item(i);
                string refers = aName.RefersToR1C1.ToString();
                if (refers.Contains("REF!"))
                {
                    names.Item(i).Delete();
                }
                else
                {
                    String[] splitString = refers.Split(new char[] { '!', ':' });
                    // A name to a constant ("=5") has no sheet part and is kept.
                    if (splitString.Length > 1 && Overlaps(splitString[0].Replace("'", ""), splitString[1], records))
                    {
                        names.Item(i).Delete();
                    }
                    else
                    {
                        i++;
                    }
                }
            }

            names = null;
            for (int j = 0; j < records.Count; j++)
            {
                // Names are added only after the sweep, so the sweep cannot match and delete them;
                // each record gets its own sequence-numbered name.
                Globals.ThisAddIn.Application.Names.Add(new HeliumExcelName(records[j].Item1, records[j].Item2).Name, records[j].Item3, false);
            }
        }

        /// <summary>
        /// Returns true when any record's range is on the given sheet and has the same first column
        /// as the address. Rows are ignored, so R2C3 and R50C3 overlap.
        /// </summary>
        private static bool Overlaps (string sheetName, string address, List<Tuple<string, string, Microsoft.Office.Interop.Excel.Range>> records)
        {
            for (int i = 0; i < records.Count; i++)
            {
                Microsoft.Office.Interop.Excel.Range range = records[i].Item3;
                string recordAddress = range.get_Address(ReferenceStyle: Microsoft.Office.Interop.Excel.XlReferenceStyle.xlR1C1).Split(':')[0];
                string recordsSheetName = "=" + range.Worksheet.Name;
                if (recordsSheetName == sheetName.Replace("'", "") && AddressColumn(recordAddress) == AddressColumn(address))
                {
                    return true;
                }
            }
            return false;
        }

        public static HeliumExcelName HeliumNameIntersectingRange(Microsoft.Office.Interop.Excel.Range range)
        {
            Names names = Globals.ThisAddIn.Application.Names;
            string address = range.get_Address(ReferenceStyle: Microsoft.Office.Interop.Excel.XlReferenceStyle.xlR1C1).Split(':')[0];
            string sheetname = "=" + range.Worksheet.Name;
            // The address when I do this would be "='Sheet1(3)'!R2C3:R1048575C3" or a specified row "='Sheet1(3)'!R2C3:R10C3"

            for (int i = 1; i <= names.Count; i++)
            {
                Name aName = names.Item(i);
                string refersToR1C1 = aName.RefersToR1C1.ToString();
                string[] refersToParts = refersToR1C1.Split(new char[] { '!', ':' });
                if (refersToR1C1.Contains("REF!"))
                {
                    names.Item(i).Delete();
                    aName = null;
                    // The next name moves down to this index, so it is read again.
                    i--;
                }
                else
                if (sheetname == refersToParts[0].Replace("'", "") && AddressColumn(address) == AddressColumn(refersToParts[1]))
                {
                    // A matching name without the prefix is skipped and the search goes on; null
                    // comes back if no prefixed name matches.
                    string name = aName.Name;
                    if (IsValidName(name))
                    {
                        HeliumExcelName heName = new HeliumExcelName(name);

                        // A range whose first cell is in row 1 gets an empty header, so HasHeader
                        // is false.
                        if (address.Contains("R1C"))
                        {
                            heName.header = "";
                        }
                        names = null;
                        return heName;
                    }
                }
            }
            names = null;
            return null;
        }
    }
}
