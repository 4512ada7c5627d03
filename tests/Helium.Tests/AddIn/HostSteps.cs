using System;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Helium.Tests.AddIn
{
    /// <summary>Steps the run, undo and placement tests share, done in the Excel host as a user does them.</summary>
    static class HostSteps
    {
        /// <summary>Shows the Helium panel, types the values down column A from A1 and selects them.</summary>
        public static HostSession Show(this HostSession excel, params string[] values)
        {
            excel.Do("click toggleButton1");
            excel.Fill("A1", values);
            excel.Do("select A1:A" + values.Length);
            return excel;
        }

        /// <summary>Types the values down a column from the cell given (A1, T3).</summary>
        public static void Fill(this HostSession excel, string first, params string[] values)
        {
            string column = first.TrimEnd("0123456789".ToCharArray());
            int row = int.Parse(first.Substring(column.Length));
            for (int i = 0; i < values.Length; i++)
            {
                excel.Do("type " + column + (row + i) + " " + values[i]);
            }
        }

        /// <summary>
        /// Asks for the top-most window until it is the one titled so and, if told, shows a line that
        /// matches the pattern (a dialog opens after calls to the service); returns what dialog printed.
        /// </summary>
        public static string[] Until(this HostSession excel, string title, string pattern = null)
        {
            for (int i = 0; i < 300; i++)
            {
                string[] dialog = excel.Do("dialog");
                if (dialog[0] == title && (pattern == null || Array.Exists(dialog, line => Regex.IsMatch(line, pattern))))
                {
                    return dialog;
                }
                Thread.Sleep(200);
            }
            throw new TimeoutException("no window " + title + " showing " + pattern);
        }

        /// <summary>Presses a button of the dialog a command opened, then waits for that command's end.</summary>
        public static void Finish(this HostSession excel, string button, string verb = "link")
        {
            excel.Do("press " + button);
            Assert.StartsWith("ok ", excel.Wait(verb, out _));
        }

        /// <summary>The values of a range of the first sheet, a row a line, tab-separated (a formula's cell is empty).</summary>
        public static string[] Values(this HostSession excel, string range) => excel.Do("call GetRangeValues " + range);
    }
}
