// Stand-in for the Helium service's data types and function plug-ins: the types and the small
// functions the stand-in server (HeliumService.cs) serves, each computed from its inputs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Lanvinia.Helium.Common;

namespace Lanvinia.Helium.Server
{
  static class Functions
  {
    public const string OutputDialog = "Lanvinia.HeliumDialogs.OutputDialog";

    /// <summary>
    /// How a running function reports progress (0-100) and learns it was cancelled
    /// </summary>
    public class Run
    {
      public readonly CancellationToken Token;
      public readonly Action<int> Report;

      public Run(CancellationToken token, Action<int> report)
      {
        Token = token;
        Report = report;
      }
    }

    /// <summary>
    /// A function's own failure: the summary and details the client shows
    /// </summary>
    public class Failure : Exception
    {
      public readonly string Details;

      public Failure(string summary, string details)
        : base(summary)
      {
        Details = details;
      }
    }

    public static readonly DataTypeDto[] DataTypes =
    {
      new DataTypeDto { TypeName = "Null", DisplayName = "Null" },
      new DataTypeDto { TypeName = TypeNames.String, DisplayName = "String", IsVisible = true },
      new DataTypeDto { TypeName = TypeNames.Integer, DisplayName = "Integer", IsVisible = true },
      new DataTypeDto { TypeName = TypeNames.Decimal, DisplayName = "Decimal", IsVisible = true },
      new DataTypeDto { TypeName = TypeNames.Boolean, DisplayName = "Boolean", IsVisible = true },
      new DataTypeDto { TypeName = TypeNames.Date, DisplayName = "Date", IsVisible = true },
      new DataTypeDto { TypeName = "LengthUnit", DisplayName = "Length Unit", IsEnumeratedType = true, IsVisible = true },
      new DataTypeDto { TypeName = "Smiles", DisplayName = "Smiles", HasImageRepresentation = true, IsVisible = true },
    };

    /// <summary>
    /// Length units and their size in metres
    /// </summary>
    static readonly Dictionary<string, double> Metres = new Dictionary<string, double>
    {
      { "mm", 0.001 }, { "cm", 0.01 }, { "m", 1 }, { "km", 1000 }, { "in", 0.0254 }, { "ft", 0.3048 }, { "yd", 0.9144 }, { "mi", 1609.344 }
    };

    public static readonly Dictionary<string, IList<string>> Enumerations = new Dictionary<string, IList<string>>
    {
      { "LengthUnit", Metres.Keys.ToList() }
    };

    public static DataTypeDto Type(string name) =>
      DataTypes.FirstOrDefault(t => string.Equals(t.TypeName, name, StringComparison.OrdinalIgnoreCase));

    public static readonly Dictionary<string, FunctionDto> All = new Dictionary<string, FunctionDto>(StringComparer.OrdinalIgnoreCase);
    public static readonly Dictionary<string, Func<Run, HeliumDataDto[], HeliumDataDto[]>> Bodies =
      new Dictionary<string, Func<Run, HeliumDataDto[], HeliumDataDto[]>>(StringComparer.OrdinalIgnoreCase);

    static ParameterDto Input(string name, params string[] types) =>
      new ParameterDto { Name = name, DataTypes = types.Select(Type).ToArray() };

    static void Add(string name, string displayName, string toolTip, FunctionMultiplicity multiplicity, ParameterDto[] inputs,
      Func<Run, HeliumDataDto[], HeliumDataDto[]> body, string outputDialog = null)
    {
      All[name] = new FunctionDto
      {
        Name = name, DisplayName = displayName, ToolTip = toolTip, HelpUri = name + ".html", OutputDialogName = outputDialog,
        FunctionType = FunctionType.Normal, Multiplicity = multiplicity, InputParameters = inputs
      };
      Bodies[name] = body;
    }

    /// <summary>
    /// Functions the service runs for the client itself, never offered for a selection
    /// </summary>
    public static readonly HashSet<string> ServiceFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    static HeliumDataDto Output(string name, string type, IEnumerable<string> data) =>
      new HeliumDataDto { Name = name, DataType = Type(type), Data = data.ToList() };

    /// <summary>
    /// The rows of a run: as many as the longest input; an input of one value serves every row
    /// </summary>
    static IEnumerable<int> Rows(HeliumDataDto[] inputs) =>
      Enumerable.Range(0, inputs.Max(d => d.Data.Count));

    static string At(HeliumDataDto data, int row) =>
      (data.Data.Count == 1 ? data.Data[0] : row < data.Data.Count ? data.Data[row] : null) ?? string.Empty;

    static double? Number(HeliumDataDto data, int row) => NumberValidator.GetDouble(At(data, row));

    static string Text(double? value) =>
      value == null || double.IsNaN(value.Value) || double.IsInfinity(value.Value) ? string.Empty : value.Value.ToString(CultureInfo.CurrentCulture);

    static string Whole(HeliumDataDto data, int row, Func<long, string> compute)
    {
      double? value = Number(data, row);
      return value == null || value != Math.Floor(value.Value) ? string.Empty : compute((long)value.Value);
    }

    /// <summary>
    /// Whether version is above the version than, compared part by part ("1.10" is above "1.9"; a part that is not a number counts 0)
    /// </summary>
    static bool Newer(string version, string than)
    {
      Func<string, int[]> parts = v => (v ?? string.Empty).Split('.').Select(p => { int n; return int.TryParse(p, out n) ? n : 0; }).ToArray();
      int[] a = parts(version), b = parts(than);
      for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
      {
        int x = i < a.Length ? a[i] : 0, y = i < b.Length ? b[i] : 0;
        if (x != y)
        {
          return x > y;
        }
      }
      return false;
    }

    static string RowList(IEnumerable<int> rows) =>
      string.Join(", ", rows.Select(r => (r + 1).ToString()));

    static Functions()
    {
      string[] number = { TypeNames.Decimal, TypeNames.Integer };

      Add("SquareRoot", "Square Root", "The square root of each number (empty for a negative one)", FunctionMultiplicity.OneToOne,
        new[] { Input("Values", number) },
        (run, d) => new[] { Output("Square Root", TypeNames.Decimal, Rows(d).Select(i => Number(d[0], i) >= 0 ? Text(Math.Sqrt(Number(d[0], i).Value)) : string.Empty)) });

      Add("SplitDate", "Split Date", "The year, month, day and weekday of each date", FunctionMultiplicity.OneToMany,
        new[] { Input("Dates", TypeNames.Date) },
        (run, d) =>
        {
          DateTime[] dates = Rows(d).Select(i => string.IsNullOrWhiteSpace(At(d[0], i)) ? DateTime.MinValue : DateAlg.DateTimeValidation(At(d[0], i))).ToArray();
          Func<Func<DateTime, string>, IEnumerable<string>> part = f => dates.Select(t => t == DateTime.MinValue ? string.Empty : f(t));
          return new[]
          {
            Output("Year", TypeNames.Integer, part(t => t.Year.ToString())), Output("Month", TypeNames.Integer, part(t => t.Month.ToString())),
            Output("Day", TypeNames.Integer, part(t => t.Day.ToString())), Output("Weekday", TypeNames.String, part(t => t.DayOfWeek.ToString()))
          };
        });

      Add("Add", "Add", "The sum of two numbers, row by row (a single number is added to every row)", FunctionMultiplicity.OneToOne,
        new[] { Input("First", number), Input("Second", number) },
        (run, d) => new[] { Output("Sum", TypeNames.Decimal, Rows(d).Select(i => Text(Number(d[0], i) + Number(d[1], i)))) });

      Add("Round", "Round", "Rounds each number to the number of decimal places typed in the dialog", FunctionMultiplicity.OneToOne,
        new[] { Input("Values", TypeNames.Decimal), Input("Decimal Places", TypeNames.Integer) },
        (run, d) => new[]
        {
          Output("Rounded", TypeNames.Decimal, Rows(d).Select(i => Whole(d[1], i, places => Number(d[0], i) == null || places < 0 || places > 15
            ? string.Empty : Text(Math.Round(Number(d[0], i).Value, (int)places, MidpointRounding.AwayFromZero)))))
        });

      Add("ConvertLength", "Convert Length", "Converts lengths from one unit to another (units chosen in the dialog)", FunctionMultiplicity.OneToOne,
        new[] { Input("Lengths", number), Input("From Unit", "LengthUnit"), Input("To Unit", "LengthUnit") },
        (run, d) =>
        {
          string unknown = d.Skip(1).SelectMany(u => u.Data).FirstOrDefault(u => !string.IsNullOrEmpty(u) && !Metres.ContainsKey(u));
          if (unknown != null)
          {
            throw new Failure(string.Format(Constants.InvalidDataForEnumType_TypeName_Data, "LengthUnit", unknown), "Known units: " + string.Join(", ", Metres.Keys));
          }
          Func<HeliumDataDto, int, double?> unit = (u, i) => Metres.ContainsKey(At(u, i)) ? Metres[At(u, i)] : (double?)null;
          return new[] { Output("Lengths in " + string.Join("/", d[2].Data.Distinct()), TypeNames.Decimal, Rows(d).Select(i => Text(Number(d[0], i) * unit(d[1], i) / unit(d[2], i)))) };
        });

      Add("Statistics", "Statistics", "Count, sum, mean, minimum, maximum and standard deviation of the numbers, shown in a dialog", FunctionMultiplicity.OneToOne,
        new[] { Input("Values", number) },
        (run, d) =>
        {
          double[] v = Rows(d).Select(i => Number(d[0], i)).Where(n => n != null).Select(n => n.Value).ToArray();
          double? mean = v.Length == 0 ? (double?)null : v.Average();
          return new[]
          {
            Output("Statistic", TypeNames.String, new[] { "Count", "Sum", "Mean", "Minimum", "Maximum", "Standard Deviation" }),
            Output("Value", TypeNames.Decimal, new[] { Text(v.Length), Text(v.Sum()), Text(mean), Text(v.Length == 0 ? (double?)null : v.Min()),
              Text(v.Length == 0 ? (double?)null : v.Max()), Text(v.Length < 2 ? (double?)null : Math.Sqrt(v.Sum(x => (x - mean.Value) * (x - mean.Value)) / (v.Length - 1))) })
          };
        }, OutputDialog);

      Add("Reciprocal", "Reciprocal", "One divided by each number; fails when a number is zero", FunctionMultiplicity.OneToOne,
        new[] { Input("Values", number) },
        (run, d) =>
        {
          int[] zeros = Rows(d).Where(i => Number(d[0], i) == 0).ToArray();
          if (zeros.Length > 0)
          {
            throw new Failure("Reciprocal: " + zeros.Length + " of the values are zero", "The reciprocal of zero is undefined. Rows holding zero: " + RowList(zeros));
          }
          return new[] { Output("Reciprocal", TypeNames.Decimal, Rows(d).Select(i => Text(1 / Number(d[0], i)))) };
        });

      Add("Duplicates", "Duplicates", "Keeps each value that occurs more than once; no data when all values differ", FunctionMultiplicity.OneToOne,
        new[] { Input("Values", TypeNames.String, TypeNames.Integer, TypeNames.Decimal, TypeNames.Date) },
        (run, d) =>
        {
          string[] v = Rows(d).Select(i => At(d[0], i)).ToArray();
          Dictionary<string, int> counts = v.GroupBy(x => x).ToDictionary(g => g.Key, g => g.Count());
          return new[] { new HeliumDataDto { Name = "Duplicates", DataType = d[0].DataType, Data = v.Select(x => x != string.Empty && counts[x] > 1 ? x : string.Empty).ToList() } };
        });

      Add("CarbonChain", "Carbon Chain", "The Smiles of a straight chain of that many carbon atoms (1 to 100)", FunctionMultiplicity.OneToOne,
        new[] { Input("Carbon Atoms", TypeNames.Integer) },
        (run, d) => new[] { Output("Chain", "Smiles", Rows(d).Select(i => Whole(d[0], i, n => n >= 1 && n <= 100 ? new string('C', (int)n) : string.Empty))) });

      Add("CountAtoms", "Count Atoms", "The number of atoms written in each Smiles (hydrogens left implicit are not counted)", FunctionMultiplicity.OneToOne,
        new[] { Input("Structures", "Smiles") },
        (run, d) => new[]
        {
          Output("Atoms", TypeNames.Integer, Rows(d).Select(i => At(d[0], i) == string.Empty ? string.Empty
            : Regex.Matches(At(d[0], i), @"\[[^\]]*\]|Br|Cl|[BCNOPSFI]|[bcnops]").Count.ToString()))
        });

      // the client's start-up check: the text of the preference file HeliumServer.<type>-preferences.xml
      // beside the program when its Preference Version is above the given one, else an empty value
      Add("UpdatePreferences", "Update Preferences", "A newer preference file of the given type, if the service holds one", FunctionMultiplicity.OneToOne,
        new[] { Input("PreferenceType", TypeNames.String), Input("PreferenceVersion", TypeNames.String) },
        (run, d) =>
        {
          string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HeliumServer." + At(d[0], 0) + "-preferences.xml");
          string text = File.Exists(file) ? File.ReadAllText(file) : string.Empty;
          XElement preference = text == string.Empty ? null : XDocument.Parse(text).Root.Element("Preference");
          bool newer = preference != null && Newer((string)preference.Attribute("Version"), At(d[1], 0));
          return new[] { Output("Preferences", TypeNames.String, new[] { newer ? text : string.Empty }) };
        });
      ServiceFunctions.Add("UpdatePreferences");

      Add("CountPrimes", "Count Primes (slow)", "How many primes there are up to each number (at most 10,000,000); paced to take about 5 seconds so its progress can be watched",
        FunctionMultiplicity.OneToOne,
        new[] { Input("Values", TypeNames.Integer) },
        (run, d) =>
        {
          long[] n = Rows(d).Select(i => Number(d[0], i)).Select(x => x == null ? -1 : (long)x.Value).ToArray();
          int[] tooLarge = Enumerable.Range(0, n.Length).Where(i => n[i] > 10000000).ToArray();
          if (tooLarge.Length > 0)
          {
            throw new Failure("Count Primes: values above 10,000,000 are not supported", "Rows: " + RowList(tooLarge));
          }
          // sieve once up to the largest value, then count row by row over about 5 seconds
          long max = n.DefaultIfEmpty(0).Max();
          bool[] composite = new bool[Math.Max(2, max + 1)];
          for (long p = 2; p * p <= max; p++)
          {
            for (long m = p * p; !composite[p] && m <= max; m += p)
            {
              composite[m] = true;
            }
          }
          Dictionary<long, int> primesUpTo = new Dictionary<long, int>();
          int count = 0;
          long upTo = 1;
          foreach (long value in n.Where(x => x >= 0).Distinct().OrderBy(x => x))
          {
            while (upTo < value)
            {
              count += composite[++upTo] ? 0 : 1;
            }
            primesUpTo[value] = count;
          }
          string[] counts = new string[n.Length];
          Stopwatch clock = Stopwatch.StartNew();
          for (int i = 0; i < n.Length; i++)
          {
            counts[i] = n[i] < 0 ? string.Empty : primesUpTo[n[i]].ToString();
            long due = 5000L * (i + 1) / n.Length;
            while (clock.ElapsedMilliseconds < due)
            {
              run.Token.ThrowIfCancellationRequested();
              run.Report((int)(clock.ElapsedMilliseconds / 50));
              Thread.Sleep(50);
            }
            run.Token.ThrowIfCancellationRequested();
            run.Report((i + 1) * 100 / n.Length);
          }
          return new[] { Output("Prime Count", TypeNames.Integer, counts) };
        });
    }
  }
}
