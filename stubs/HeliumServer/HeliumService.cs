// Stand-in for the Helium service (IHeliumService): data types, the functions of Functions.cs,
// partial functions, workflows, config functions, processes run on worker threads, images and
// the plug-in file (Lanvinia.HeliumDialogs.dll) beside the program. State lives in memory.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using Lanvinia.Helium.Common;

namespace Lanvinia.Helium.Server
{
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
    IncludeExceptionDetailInFaults = true, MaxItemsInObjectGraph = int.MaxValue)]
  class HeliumService : IHeliumService
  {
    const string PluginFile = "Lanvinia.HeliumDialogs.dll";
    static readonly string[] Dialogs = { "Lanvinia.HeliumDialogs.GenericFunctionDialog", Functions.OutputDialog };
    // editor -> the type it edits
    static readonly Dictionary<string, string> Editors = new Dictionary<string, string> { { "Lanvinia.HeliumDialogs.SmilesEditor", "Smiles" } };

    /// <summary>
    /// A run of a function on given inputs
    /// </summary>
    class Process
    {
      public ProcessDto Status;
      public string Uuid;
      public FunctionDto Function;
      public HeliumDataDto[] Inputs;
      public HeliumDataDto[] Outputs = new HeliumDataDto[0];
      public CancellationTokenSource Cancel = new CancellationTokenSource();
      // the outputs were asked for, or the process was listed as a finished background process
      public bool Collected;
    }

    /// <summary>
    /// A user's partial functions and workflows (their steps by name)
    /// </summary>
    class UserFunctions
    {
      public Dictionary<string, FunctionDto> Partials = new Dictionary<string, FunctionDto>(StringComparer.OrdinalIgnoreCase);
      public Dictionary<string, string[]> Workflows = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
    }

    // guards every field below and each process's state
    readonly object state = new object();
    readonly Dictionary<int, Process> processes = new Dictionary<int, Process>();
    readonly Dictionary<string, FunctionDto> configFunctions = new Dictionary<string, FunctionDto>(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, UserFunctions> users = new Dictionary<string, UserFunctions>();
    int lastPid;

    static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    #region Data types

    public DataTypeDto GuessDataTypeForData(IList<string> data)
    {
      // empty cells say nothing; numbers first (Integer when all are whole), then booleans, then dates
      List<string> values = (data ?? new string[0]).Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()).ToList();
      long whole;
      bool flag;
      if (values.Count == 0)
      {
        return Functions.Type("Null");
      }
      if (values.All(v => NumberValidator.GetDouble(v) != null))
      {
        return Functions.Type(values.All(v => long.TryParse(v, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out whole))
          ? TypeNames.Integer : TypeNames.Decimal);
      }
      return Functions.Type(values.All(v => bool.TryParse(v, out flag)) ? TypeNames.Boolean
        : values.All(v => DateAlg.DateTimeValidation(v) != DateTime.MinValue) ? TypeNames.Date : TypeNames.String);
    }

    public DataTypeDto GetDataTypeByName(string dataTypeName) => Functions.Type(dataTypeName);

    /// <summary>
    /// A header ending in a type name (or display name) in parentheses, e.g. "Weight (Decimal)", has that type; any other is String
    /// </summary>
    public DataTypeDto GuessTypeFromHeader(string header)
    {
      string suffix = Regex.Match(header ?? string.Empty, @"\(\s*([^()]+?)\s*\)\s*$").Groups[1].Value;
      return Functions.DataTypes.FirstOrDefault(t => Same(t.TypeName, suffix) || Same(t.DisplayName, suffix)) ?? Functions.Type(TypeNames.String);
    }

    public DataTypeDto[] GuessTypesFromHeaders(string[] header) => header.Select(GuessTypeFromHeader).ToArray();

    public DataTypeDto[] GetAllDataTypes() => Functions.DataTypes;

    public IList<string> GetEnumeration(string dataTypeName)
    {
      DataTypeDto type = Functions.Type(dataTypeName);
      if (type == null || !Functions.Enumerations.ContainsKey(type.TypeName))
      {
        throw new FaultException(string.Format(type == null ? Constants.InvalidDataType_TypeName : Constants.EnumTypeContainsNoValues_TypeName, dataTypeName));
      }
      return Functions.Enumerations[type.TypeName];
    }

    /// <summary>
    /// The value drawn as text into a PNG of the asked size; null for a type without an image representation
    /// </summary>
    public byte[] GetImageBytes(string dataTypeName, string data, float width, float height)
    {
      DataTypeDto type = Functions.Type(dataTypeName);
      if (type == null || !type.HasImageRepresentation)
      {
        return null;
      }
      using (Bitmap bitmap = new Bitmap(Math.Max(1, (int)width), Math.Max(1, (int)height)))
      using (Graphics graphics = Graphics.FromImage(bitmap))
      using (MemoryStream stream = new MemoryStream())
      {
        data = data ?? string.Empty;
        graphics.Clear(Color.White);
        graphics.DrawRectangle(Pens.Gray, 0, 0, bitmap.Width - 1, bitmap.Height - 1);
        // the largest font, from a quarter of the height down to 6 pixels, that fits the width
        float size = Math.Max(6f, bitmap.Height / 4f);
        Font font = new Font(FontFamily.GenericSansSerif, size, GraphicsUnit.Pixel);
        while (size > 6f && graphics.MeasureString(data, font).Width > bitmap.Width * 0.9f)
        {
          font.Dispose();
          font = new Font(FontFamily.GenericSansSerif, --size, GraphicsUnit.Pixel);
        }
        using (font)
        {
          graphics.DrawString(data, font, Brushes.Black, new RectangleF(0, 0, bitmap.Width, bitmap.Height),
            new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
        }
        bitmap.Save(stream, ImageFormat.Png);
        return stream.ToArray();
      }
    }

    #endregion

    #region Functions

    UserFunctions User(string uuid)
    {
      UserFunctions mine;
      lock (state)
      {
        if (!users.TryGetValue(uuid ?? string.Empty, out mine))
        {
          users[uuid ?? string.Empty] = mine = new UserFunctions();
        }
        return mine;
      }
    }

    /// <summary>
    /// The function, config function, or user's partial function or workflow of that name, or null
    /// </summary>
    FunctionDto Find(string uuid, string name)
    {
      FunctionDto function;
      string[] steps;
      lock (state)
      {
        UserFunctions mine = User(uuid);
        return name == null ? null
          : Functions.All.TryGetValue(name, out function) || configFunctions.TryGetValue(name, out function) || mine.Partials.TryGetValue(name, out function) ? function
          : mine.Workflows.TryGetValue(name, out steps) ? Workflow(uuid, name, steps) : null;
      }
    }

    FunctionDto Workflow(string uuid, string name, string[] steps)
    {
      // a step deleted since the workflow was saved is left out here; a run reports it
      FunctionDto[] functions = steps.Select(s => Find(uuid, s)).Where(f => f != null).ToArray();
      FunctionDto first = Find(uuid, steps[0]);
      return new FunctionDto
      {
        Name = name, DisplayName = name, FunctionType = FunctionType.Workflow,
        ToolTip = "Runs " + string.Join(", then ", functions.Select(f => f.DisplayName)),
        HelpUri = first == null ? null : first.HelpUri,
        OutputDialogName = functions.Length == 0 ? null : functions.Last().OutputDialogName,
        Multiplicity = functions.Any(f => f.Multiplicity == FunctionMultiplicity.OneToMany) ? FunctionMultiplicity.OneToMany : FunctionMultiplicity.OneToOne,
        InputParameters = first == null ? new ParameterDto[0] : first.InputParameters
      };
    }

    /// <summary>
    /// Makes function a partial or config function of its base: each saved input that holds values
    /// goes to the base input of its name, else of its position; the inputs left open are its inputs
    /// </summary>
    static FunctionDto Derive(FunctionDto function, FunctionDto baseFunction)
    {
      ParameterDto[] inputs = baseFunction.InputParameters;
      HeliumDataDto[] saved = new HeliumDataDto[inputs.Length];
      HeliumDataDto[] given = function.PartialInputs ?? new HeliumDataDto[0];
      for (int k = 0; k < given.Length; k++)
      {
        if (given[k] == null || given[k].Data == null || given[k].Data.Count == 0)
        {
          continue;
        }
        int i = Array.FindIndex(inputs, p => Same(p.Name, given[k].Name));
        i = i >= 0 && saved[i] == null ? i : k < inputs.Length && saved[k] == null ? k : -1;
        if (i >= 0)
        {
          saved[i] = new HeliumDataDto { Name = inputs[i].Name, DataType = given[k].DataType, Data = given[k].Data };
        }
      }
      function.BaseName = baseFunction.Name;
      function.DisplayName = function.DisplayName ?? function.Name;
      function.ToolTip = function.ToolTip ?? baseFunction.DisplayName + " with " +
        string.Join(", ", saved.Where(s => s != null).Select(s => s.Name + " = " + string.Join(" ", s.Data)));
      function.HelpUri = function.HelpUri ?? baseFunction.HelpUri;
      function.DialogName = function.DialogName ?? baseFunction.DialogName;
      function.OutputDialogName = baseFunction.OutputDialogName;
      function.Multiplicity = baseFunction.Multiplicity;
      function.PartialInputs = saved;
      function.InputParameters = inputs.Where((p, i) => saved[i] == null).ToArray();
      return function;
    }

    /// <summary>
    /// Mapping[i] = the data filling input i, -1 where none fits; each data fills at most one input,
    /// and as many inputs as possible are filled
    /// </summary>
    static int[] Map(ParameterDto[] inputs, DataDescriptorDto[] descriptors)
    {
      int[] owner = Enumerable.Repeat(-1, descriptors.Length).ToArray();
      Func<int, bool[], bool> assign = null;
      assign = (i, seen) =>
      {
        for (int d = 0; d < descriptors.Length; d++)
        {
          if (!seen[d] && descriptors[d] != null && descriptors[d].DataType != null &&
            inputs[i].DataTypes.Any(t => t.TypeName == descriptors[d].DataType.TypeName))
          {
            seen[d] = true;
            if (owner[d] < 0 || assign(owner[d], seen))
            {
              owner[d] = i;
              return true;
            }
          }
        }
        return false;
      };
      for (int i = 0; i < inputs.Length; i++)
      {
        assign(i, new bool[descriptors.Length]);
      }
      return Enumerable.Range(0, inputs.Length).Select(i => Array.IndexOf(owner, i)).ToArray();
    }

    /// <summary>
    /// Functions that every (non-Null) data fills an input of (inputs left open are asked for by a
    /// dialog), then the config functions, workflows and partial functions based on those
    /// </summary>
    public FunctionDto[] GetMatchingFunctions(string uuid, string clientId, params DataDescriptorDto[] dataDescriptors)
    {
      DataDescriptorDto[] data = (dataDescriptors ?? new DataDescriptorDto[0]).Where(d => d != null && d.DataType != null && d.DataType.TypeName != "Null").ToArray();
      List<FunctionDto> result = Functions.All.Values.Where(f => !Functions.ServiceFunctions.Contains(f.Name)).Where(f =>
      {
        int filled = Map(f.InputParameters, data).Count(m => m >= 0);
        return filled > 0 && filled == data.Length;
      }).ToList();
      Func<FunctionDto, bool> baseListed = f => result.Any(r => r.Name == f.BaseName && r.FunctionType != FunctionType.Partial);
      UserFunctions mine = User(uuid);
      lock (state)
      {
        result.AddRange(configFunctions.Values.Where(baseListed).ToList());
        result.AddRange(mine.Workflows.Where(w => result.Any(r => Same(r.Name, w.Value[0]))).Select(w => Workflow(uuid, w.Key, w.Value)).ToList());
        result.AddRange(mine.Partials.Values.Where(baseListed).ToList());
      }
      return result.ToArray();
    }

    public FunctionDto[] GetAllFunctions(string uuid, string clientId, bool includeInvisible)
    {
      // the service functions are the invisible ones
      UserFunctions mine = User(uuid);
      lock (state)
      {
        return Functions.All.Values.Where(f => includeInvisible || !Functions.ServiceFunctions.Contains(f.Name)).Concat(configFunctions.Values).Concat(mine.Partials.Values)
          .Concat(mine.Workflows.Select(w => Workflow(uuid, w.Key, w.Value))).ToArray();
      }
    }

    static ParameterMappingDto Mapping(FunctionDto function, string name, DataDescriptorDto[] descriptors)
    {
      if (function == null)
      {
        throw new FaultException(string.Format(Constants.FunctionNotFound_FunctionName, name));
      }
      return new ParameterMappingDto { Mapping = Map(function.InputParameters, descriptors ?? new DataDescriptorDto[0]) };
    }

    public ParameterMappingDto GetParameterMapping(string uuid, string functionName, params DataDescriptorDto[] dataDescriptors) =>
      Mapping(Find(uuid, functionName), functionName, dataDescriptors);

    public FunctionDto GetFunctionByName(string uuid, string name) => Find(uuid, name);

    public FunctionDto GetPartialFunctionByName(string uuid, string name, string baseFunctionName)
    {
      FunctionDto function;
      lock (state)
      {
        return User(uuid).Partials.TryGetValue(name, out function) && Same(function.BaseName, baseFunctionName) ? function : null;
      }
    }

    public FunctionDto GetWorkflowByName(string uuid, string name)
    {
      FunctionDto function = Find(uuid, name);
      return function != null && function.FunctionType == FunctionType.Workflow ? function : null;
    }

    public bool SavePartialFunction(string uuid, string name, string baseFunctionName, HeliumDataDto[] partialInputs)
    {
      FunctionDto baseFunction = Find(uuid, baseFunctionName);
      if (string.IsNullOrEmpty(name) || baseFunction == null)
      {
        return false;
      }
      FunctionDto partial = Derive(new FunctionDto { Name = name, FunctionType = FunctionType.Partial, PartialInputs = partialInputs }, baseFunction);
      lock (state)
      {
        User(uuid).Partials[name] = partial;
      }
      return true;
    }

    public void DeletePartialFunction(string uuid, string name)
    {
      lock (state)
      {
        User(uuid).Partials.Remove(name);
      }
    }

    /// <summary>
    /// Saves the workflow of the functions named in data, joined by '|'; false when one is unknown
    /// </summary>
    public bool SaveWorkflow(string uuid, string name, string data)
    {
      string[] steps = (data ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
      if (string.IsNullOrEmpty(name) || steps.Length == 0 || steps.Any(s => Find(uuid, s) == null))
      {
        return false;
      }
      lock (state)
      {
        User(uuid).Workflows[name] = steps;
      }
      return true;
    }

    public void DeleteWorkflow(string uuid, string name)
    {
      lock (state)
      {
        User(uuid).Workflows.Remove(name);
      }
    }

    #endregion

    #region Config functions

    /// <summary>
    /// The config function made ready to run (see Derive), or null when its base is not served
    /// </summary>
    FunctionDto Config(FunctionDto configFunction)
    {
      FunctionDto baseFunction = configFunction == null ? null : Find(null, configFunction.BaseName);
      return baseFunction == null ? null : Derive(configFunction, baseFunction);
    }

    static string BaseName(FunctionDto function) => function == null ? null : function.BaseName;

    public bool AddOrReplaceConfigFunction(FunctionDto configFunction)
    {
      FunctionDto function = Config(configFunction);
      if (function == null || string.IsNullOrEmpty(function.Name))
      {
        return false;
      }
      lock (state)
      {
        configFunctions[function.Name] = function;
      }
      return true;
    }

    public bool DeleteConfigFunction(FunctionDto configFunction)
    {
      lock (state)
      {
        return configFunctions.Remove(configFunction.Name);
      }
    }

    public ParameterMappingDto GetConfigParameterMapping(FunctionDto configFunction, params DataDescriptorDto[] dataDescriptors) =>
      Mapping(Config(configFunction), BaseName(configFunction), dataDescriptors);

    public ProcessDto CreateConfigProcess(string uuid, FunctionDto configFunction, string clientId, HeliumDataDto[] data) =>
      Status(Create(uuid, Config(configFunction), BaseName(configFunction), data));

    public HeliumDataDto[] CreateConfigProcessAndRunToCompletion(string uuid, FunctionDto function, string clientId, HeliumDataDto[] data, int timeout = 0) =>
      RunToCompletion(Create(uuid, Config(function), BaseName(function), data), timeout);

    #endregion

    #region Processes

    /// <summary>
    /// A new process, Initialized, or in Error when the function is unknown or the data does not give one entry per input
    /// </summary>
    Process Create(string uuid, FunctionDto function, string functionName, HeliumDataDto[] data)
    {
      Process process = new Process
      {
        Uuid = uuid, Function = function, Inputs = data ?? new HeliumDataDto[0],
        Status = new ProcessDto { State = ProcessState.Initialized, FunctionDisplayName = function == null ? functionName : function.DisplayName }
      };
      foreach (HeliumDataDto input in process.Inputs.Where(d => d != null && d.Data == null))
      {
        input.Data = new List<string>();
      }
      if (function == null)
      {
        Fail(process, string.Format(Constants.FunctionNotFound_FunctionName, functionName), null);
      }
      else if (process.Inputs.Length != function.InputParameters.Length || process.Inputs.Contains(null))
      {
        Fail(process, string.Format(Constants.ErrorInitializingFunction_FunctionName, function.DisplayName), "The function takes the inputs " +
          string.Join(", ", function.InputParameters.Select(p => p.Name)) + "; it was given " + process.Inputs.Count(d => d != null) + " data.");
      }
      process.Status.FunctionOutputDialogName = function == null ? null : function.OutputDialogName;
      process.Status.MaxInputDataCount = Longest(process.Inputs);
      lock (state)
      {
        process.Status.Pid = ++lastPid;
        processes[process.Status.Pid] = process;
      }
      return process;
    }

    static void Fail(Process process, string summary, string details)
    {
      process.Status.State = ProcessState.Error;
      process.Status.ErrorSummary = summary;
      process.Status.ErrorDetails = details;
    }

    Process Get(int pid)
    {
      Process process;
      lock (state)
      {
        return processes.TryGetValue(pid, out process) ? process : null;
      }
    }

    /// <summary>
    /// The process's status (State Deleted for no process)
    /// </summary>
    static ProcessDto Status(Process process, int pid = 0) => process == null ? new ProcessDto { Pid = pid, State = ProcessState.Deleted } : process.Status;

    static int Longest(HeliumDataDto[] data) => data.Select(d => d == null ? 0 : d.Data.Count).DefaultIfEmpty().Max();

    /// <summary>
    /// Runs the function on the inputs, reporting progress (0-100); throws when cancelled
    /// </summary>
    HeliumDataDto[] Execute(string uuid, FunctionDto function, HeliumDataDto[] inputs, Functions.Run run)
    {
      if (function.FunctionType == FunctionType.Workflow)
      {
        // each step takes its inputs from the previous step's outputs, then from the workflow's inputs
        string[] steps;
        lock (state)
        {
          steps = User(uuid).Workflows[function.Name];
        }
        HeliumDataDto[] data = inputs;
        for (int k = 0; k < steps.Length; k++)
        {
          FunctionDto step = Find(uuid, steps[k]);
          if (step == null)
          {
            throw new Functions.Failure(string.Format(Constants.FunctionNotFound_FunctionName, steps[k]), "Step " + (k + 1) + " of workflow " + function.Name);
          }
          if (k > 0)
          {
            HeliumDataDto[] candidates = data.Concat(inputs).ToArray();
            int[] mapping = Map(step.InputParameters, candidates.Select(d => d.ToDataDescriptorDto()).ToArray());
            if (mapping.Contains(-1))
            {
              throw new Functions.Failure("Workflow " + function.Name + ": no data for the input '" + step.InputParameters[Array.IndexOf(mapping, -1)].Name +
                "' of " + step.DisplayName, "Step " + (k + 1) + " takes its inputs from the outputs of step " + k + ", then from the workflow's inputs: " +
                string.Join(", ", candidates.Select(d => d.Name + " (" + d.DataType.TypeName + ")")));
            }
            data = mapping.Select(m => candidates[m]).ToArray();
          }
          int done = k;
          data = Execute(uuid, step, data, new Functions.Run(run.Token, p => run.Report((done * 100 + p) / steps.Length)));
        }
        return data;
      }
      if (function.BaseName != null)
      {
        // a partial or config function runs its base with the saved inputs placed among the given ones
        FunctionDto baseFunction = Find(uuid, function.BaseName);
        if (baseFunction == null)
        {
          throw new Functions.Failure(string.Format(Constants.FunctionNotFound_FunctionName, function.BaseName), "The base function of " + function.Name);
        }
        int next = 0;
        return Execute(uuid, baseFunction, function.PartialInputs.Select(saved => saved ?? inputs[next++]).ToArray(), run);
      }
      return Functions.Bodies[function.Name](run, inputs);
    }

    public ProcessDto CreateProcess(string uuid, string functionName, string clientId, HeliumDataDto[] data) =>
      Status(Create(uuid, Find(uuid, functionName), functionName, data));

    /// <summary>
    /// Runs an Initialized process on a worker thread
    /// </summary>
    public void StartProcess(int pid)
    {
      Process process = Get(pid);
      lock (state)
      {
        if (process == null || process.Status.State != ProcessState.Initialized)
        {
          return;
        }
        process.Status.State = ProcessState.Running;
      }
      ThreadPool.QueueUserWorkItem(unused => RunProcess(process));
    }

    void RunProcess(Process process)
    {
      HeliumDataDto[] outputs = null;
      Exception failure = null;
      try
      {
        outputs = Execute(process.Uuid, process.Function, process.Inputs, new Functions.Run(process.Cancel.Token, p =>
        {
          lock (state)
          {
            process.Status.ProgressPercentage = Math.Max(0, Math.Min(100, p));
          }
        }));
      }
      catch (Exception ex)
      {
        failure = ex;
      }
      lock (state)
      {
        // a cancelled process stays cancelled
        if (process.Status.State == ProcessState.Running)
        {
          if (failure is OperationCanceledException)
          {
            process.Status.State = ProcessState.Cancelled;
          }
          else if (failure != null)
          {
            Functions.Failure own = failure as Functions.Failure;
            Fail(process, own != null ? own.Message : string.Format(Constants.ErrorRunningFunction_FunctionName, process.Status.FunctionDisplayName),
              own != null ? own.Details : failure.ToString());
          }
          else
          {
            process.Outputs = outputs;
            process.Status.MaxOutputDataCount = Longest(outputs);
            process.Status.State = ProcessState.Finished;
            process.Status.ProgressPercentage = 100;
          }
        }
        Console.WriteLine("Process {0} ({1}): {2}", process.Status.Pid, process.Status.FunctionDisplayName, process.Status.State);
      }
    }

    public ProcessDto CancelProcess(int pid)
    {
      Process process = Get(pid);
      lock (state)
      {
        if (process != null && (process.Status.State == ProcessState.Initialized || process.Status.State == ProcessState.Running))
        {
          process.Cancel.Cancel();
          process.Status.State = ProcessState.Cancelled;
        }
      }
      return Status(process, pid);
    }

    public ProcessDto GetProcessStatus(int pid) => Status(Get(pid), pid);

    /// <summary>
    /// Of each data, count values from offset on
    /// </summary>
    HeliumDataDto[] Page(int pid, bool outputs, int offset, int count)
    {
      Process process = Get(pid);
      lock (state)
      {
        if (process == null)
        {
          return new HeliumDataDto[0];
        }
        process.Collected |= outputs;
        if (outputs)
        {
          Console.WriteLine("Process {0}: outputs read", pid);
        }
        return (outputs ? process.Outputs : process.Inputs).Select(d => d == null ? null :
          new HeliumDataDto { Name = d.Name, DataType = d.DataType, Data = d.Data.Skip(offset).Take(count).ToList() }).ToArray();
      }
    }

    public HeliumDataDto[] GetProcessInputs(int pid, int offset = 0, int count = int.MaxValue) => Page(pid, false, offset, count);

    public HeliumDataDto[] GetProcessOutputs(int pid, int offset = 0, int count = int.MaxValue) => Page(pid, true, offset, count);

    public void DeleteProcess(int pid)
    {
      lock (state)
      {
        Process process = Get(pid);
        if (process != null)
        {
          process.Cancel.Cancel();
          processes.Remove(pid);
        }
      }
    }

    /// <summary>
    /// Runs the process, waits up to timeout milliseconds (0: no limit) and deletes it; a failure is thrown
    /// </summary>
    HeliumDataDto[] RunToCompletion(Process process, int timeout)
    {
      StartProcess(process.Status.Pid);
      Stopwatch clock = Stopwatch.StartNew();
      ProcessDto status;
      while ((status = Status(process)).State == ProcessState.Running && (timeout <= 0 || clock.ElapsedMilliseconds < timeout))
      {
        Thread.Sleep(20);
      }
      DeleteProcess(status.Pid);
      if (status.State == ProcessState.Finished)
      {
        return process.Outputs;
      }
      throw new FaultException(status.State == ProcessState.Error ? status.ErrorSummary + Environment.NewLine + status.ErrorDetails
        : status.State == ProcessState.Running ? status.FunctionDisplayName + " did not finish within " + timeout + " ms"
        : status.FunctionDisplayName + ": " + status.State);
    }

    public HeliumDataDto[] CreateProcessAndRunToCompletion(string uuid, string functionName, string clientId, HeliumDataDto[] data, int timeout = 0) =>
      RunToCompletion(Create(uuid, Find(uuid, functionName), functionName, data), timeout);

    /// <summary>
    /// The user's processes that finished or were cancelled while nobody asked for their outputs, each listed once
    /// </summary>
    public ProcessDto[] GetFinishedBackgroundProcesses(string uuid)
    {
      lock (state)
      {
        Process[] finished = processes.Values.Where(p => p.Uuid == uuid && !p.Collected &&
          (p.Status.State == ProcessState.Finished || p.Status.State == ProcessState.Cancelled)).ToArray();
        foreach (Process process in finished)
        {
          process.Collected = true;
          process.Status.PlaceInBackground = true;
        }
        return finished.Select(p => p.Status).ToArray();
      }
    }

    /// <summary>
    /// Cancels and forgets every process (the service restarts)
    /// </summary>
    public void DropProcesses()
    {
      lock (state)
      {
        foreach (Process process in processes.Values)
        {
          process.Cancel.Cancel();
        }
        processes.Clear();
      }
    }

    #endregion

    #region Plug-ins and service

    static string Beside(string relativePath) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);

    static byte[] Plugin(bool served) => served && File.Exists(Beside(PluginFile)) ? File.ReadAllBytes(Beside(PluginFile)) : null;

    public byte[] GetAssemblyForDialog(string dialogName) => Plugin(Dialogs.Contains(dialogName));

    public byte[] GetAssemblyForEditor(string editorName) => Plugin(editorName != null && Editors.ContainsKey(editorName));

    public string[] GetEditorNamesForType(string typeName) => Editors.Where(e => Same(e.Value, typeName)).Select(e => e.Key).ToArray();

    public string[] GetDependentFilePaths() => File.Exists(Beside(PluginFile)) ? new[] { PluginFile } : new string[0];

    public byte[] GetDependentFile(string relativePath) => GetDependentFilePaths().Contains(relativePath) ? File.ReadAllBytes(Beside(relativePath)) : null;

    public void RegisterUniqueUserIdentifier(string uuid, string userattributes) => Console.WriteLine("Registered user {0}: {1}", uuid, userattributes);

    public void LoadPlugins() => Console.WriteLine("LoadPlugins: nothing to reload, the plug-in file beside the program is read at each request");

    public void LoadUserPlugins(string uuid) => Console.WriteLine("LoadUserPlugins: this server has no per-user plug-ins");

    public string GetPublishedVersion() => Program.Version;

    public void RestartService()
    {
      // once this call has been answered
      ThreadPool.QueueUserWorkItem(unused =>
      {
        Thread.Sleep(500);
        Program.Restart();
      });
    }

    public bool PingService() => true;

    public void CheckSystemPreferenceUpdate(string uuid) => Console.WriteLine("CheckSystemPreferenceUpdate: this server keeps no system preferences, so there is no update");

    #endregion
  }
}
