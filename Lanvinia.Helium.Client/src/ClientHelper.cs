/*
 * Acts as the single client-side gateway to a Helium service reached over WCF, either by named
 * pipe or by HTTP(S). Construction reads the user preference file and chooses the endpoint,
 * starting a local host executable when the endpoint is on this machine. WaitHeliumReady then
 * downloads dependency libraries into a per-user folder and registers a per-user identifier.
 * Nearly every service operation is wrapped in the same pattern: build a fresh factory and
 * channel, make one call, then Close, or Abort on any exception and return a failure value such as
 * null, false or an Error-state process. Around these wrappers sit caches for data types and type
 * guesses, custom dialogs and editors loaded from bytes the service supplies, and background
 * workers that poll a process until it ends and hand its outputs to a callback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.ServiceModel;
using System.ComponentModel;
using System.ServiceModel.Description;
using System.Xml;
using System.ServiceModel.Channels;
using System.Web.Script.Serialization;
using System.Drawing;
using System.Reflection;
using Microsoft.Win32;
using System.Diagnostics;
using System.Timers;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Linq;
using System.Net.NetworkInformation;
using Lanvinia.Helium.Common;

namespace Lanvinia.Helium.Client
{
    /// <summary>
    /// A singleton: the constructor is private and the only instance is theInstance. The
    /// constructor's endpoint selection, host start and resolver registration therefore run once
    /// per AppDomain.
    /// </summary>
    public class ClientHelper : IHeliumSharedService
    {
        /// <summary>
        /// Built the first time the class is touched. If the constructor throws, for example
        /// because CreateFactory rejects the endpoint, the failure surfaces as a
        /// TypeInitializationException on first access to Instance.
        /// </summary>
        private static readonly ClientHelper theInstance = new ClientHelper();
        public static ClientHelper Instance => theInstance;
        /// <summary>
        /// Returns whatever the preferences field holds right now. CheckforPreferenceStatus and
        /// ReloadUserPreferences swap in a new object, so a caller that kept the old reference
        /// keeps reading the old values.
        /// </summary>
        public Preferences Preferences => preferences;

        // Tracer
        private static TraceSource trace;
        /// <summary>
        /// Starts empty in the constructor and is sent as-is with CreateProcess,
        /// CreateConfigProcess, CreateProcessAndRunToCompletion, GetMatchingFunctions and
        /// GetAllFunctions.
        /// </summary>
        public string ClientId { get; set; }
        /// <summary>
        /// Read from the preference file at construction. While it is empty, RegisterUniqueClientId
        /// creates, registers and saves a new GUID. Most service calls pass it as the user key.
        /// </summary>
        public string UUID { get; set; }

        /// <summary>
        /// Because the field is ThreadStatic, each thread sees its own slot. The background workers
        /// that poll GetProcessStatus and calls made on the UI thread therefore never overwrite
        /// each other's channel between CreateChannel and Close or Abort.
        /// </summary>
        [ThreadStatic] private static IHeliumService service;
        // Under Mono, aborting a channel after a failed call disposes what its factory shares with
        // every later channel, so each call gets a factory of its own
        private ChannelFactory<IHeliumService> factory => CreateFactory(endpointUri);
        /// <summary>
        /// Set once, at the end of the constructor, and read by the factory property on every call.
        /// </summary>
        private string endpointUri;
        private string currentUser;
        private Preferences preferences;
        /// <summary>
        /// Taken from the preference file first and the registry second; it stays empty when
        /// neither holds a value.
        /// </summary>
        private string hostExePath;

        /// <summary>
        /// WaitHeliumReady sets this after a successful connection, and RestartService clears it.
        /// While it is true, WaitHeliumReady returns at once without downloading dependencies
        /// again.
        /// </summary>
        private bool initialised = false;
        /// <summary>
        /// StartWorkflowRecording turns this on and StopWorkflowRecording turns it off. While it is
        /// on, every successfully created process appends its function to workflowSteps.
        /// </summary>
        private bool recordingWorkflow = false;
        private bool prefUpdated = false;
        private bool allDataTypesCached = false;

        //cached enumeration values
        private readonly Dictionary<string[], DataTypeDto> cachedGuessValues = new Dictionary<string[], DataTypeDto>(new ValuesComparer());
        /// <summary>
        /// Keyed by the header string with the default ordinal comparer, so "Date" and "date" are
        /// cached separately.
        /// </summary>
        private readonly Dictionary<string, DataTypeDto> cachedGuessHeader = new Dictionary<string, DataTypeDto>();
        private readonly Dictionary<string[], DataTypeDto[]> cachedGuessHeaders = new Dictionary<string[], DataTypeDto[]>(new ValuesComparer());
        /// <summary>
        /// Filled one name at a time by GetDataTypeByName and all at once by GetAllDataTypes.
        /// Values can be null when the service did not know a name.
        /// </summary>
        private readonly Dictionary<string, DataTypeDto> cachedDataTypes = new Dictionary<string, DataTypeDto>();
        private readonly List<DataTypeDto> cachedEnumerations = new List<DataTypeDto>();
        /// <summary>
        /// The owner window for the modal dialogs below. It wraps a zero handle until
        /// SetWindowHandle is called.
        /// </summary>
        private WindowWrapper hwndWrapper = new WindowWrapper(IntPtr.Zero);

        /// <summary>
        /// Holds the functions in the order their processes were created while recording;
        /// StopWorkflowRecording joins their names.
        /// </summary>
        private List<FunctionDto> workflowSteps = new List<FunctionDto>();
        /// <summary>
        /// Maps a dialog name to a single dialog instance, so every later request for that name
        /// gets the same object back.
        /// </summary>
        private Dictionary<string, BaseFunctionDialog> dialogCache = new Dictionary<string, BaseFunctionDialog>();

        //Event from Lanvinia.Helium.Server implementation
        event EventHandler heliumSharedService_FunctionsChanged;
        /// <summary>
        /// Explicit accessors forward to the private field, so OnFunctionsChanged can raise the
        /// event while outside code can only subscribe and unsubscribe.
        /// </summary>
        public event EventHandler FunctionsChanged
        {
            add
            {
                heliumSharedService_FunctionsChanged += value;
            }
            remove
            {
                heliumSharedService_FunctionsChanged -= value;
            }
        }
        /// <summary>
        /// Public so that another component can trigger the notification. The null check skips
        /// raising the event when nobody has subscribed.
        /// </summary>
        public void OnFunctionsChanged(object sender, EventArgs args)
        {
            if(heliumSharedService_FunctionsChanged != null)
                heliumSharedService_FunctionsChanged(sender, args);
        }

        /// <summary>
        /// The order of steps matters here. The trace source must exist before FirstTimeRunCheck,
        /// which may log. The file must exist before Preferences loads it. The preferences field
        /// must be set before the Preferences property is read for the UUID and the endpoint.
        /// </summary>
        private ClientHelper()
        {           
            currentUser = Environment.UserName;
            ClientId = string.Empty;

            trace = Logger.GetTraceSource("HeliumClient", SourceLevels.Verbose);  
            trace.TraceEvent(TraceEventType.Verbose, 0, "In ClientHelper constructor");

            // On a first run this writes the default file, so the Preferences object built next
            // has something to load.
            FirstTimeRunCheck(Preferences.UserPreferenceFileName);
            preferences = new Preferences(Preferences.UserPreferenceFileName);

            // retrieve the unique UUID for this user/machine
            UUID = Preferences.GetStringProperty("Helium.Client.UniqueClientIdentifier", string.Empty);

            // This local variable shadows the endpointUri field. The field is assigned only inside
            // the CreateFactory call at the end of the constructor. The preference overrides the
            // default named pipe, and HELIUM_ENDPOINT overrides both.
            string endpointUri = Preferences.GetStringProperty("Helium.Client.ServiceEndpointUri", "net.pipe://localhost/IHeliumService");
            

            // check for a documented environment variable to override endpointUri
            // (used to point the client to a non-local server)
            string heliumEndpoint = Environment.GetEnvironmentVariable("HELIUM_ENDPOINT");
            if (!string.IsNullOrEmpty(heliumEndpoint))
            {
                endpointUri = heliumEndpoint;
            }

            if (endpointUri.StartsWith("net.pipe", StringComparison.OrdinalIgnoreCase) ||
                endpointUri.StartsWith("http://localhost", StringComparison.OrdinalIgnoreCase))
            {
                // if using the endpoint running on this same machine, start up
                // the endpoint service exe if it's not already running
                trace.TraceEvent(TraceEventType.Verbose, 0, "Using local endpoint {0}", endpointUri);

                hostExePath = Preferences.GetStringProperty("Helium.Client.ServiceHostExePath", string.Empty);
                if (string.IsNullOrEmpty(hostExePath))
                {
                    // Registry.GetValue returns the given default when the value is missing and
                    // null when the key is missing; IsNullOrEmpty below covers both cases.
                    hostExePath = (string)Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\Lanvinia\\Helium", "ServiceHostExePath", string.Empty);
                }
                if (string.IsNullOrEmpty(hostExePath))
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "ServiceHostExePath not found in Registry or preferences file {0}", Preferences.UserPreferenceFileName);
                }

                // With no path, nothing is started, and WaitHeliumReady simply keeps retrying
                // until some host answers on the endpoint.
                StartHostProcessIfExists();
            }
            else
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "Using remote endpoint {0}", endpointUri);
            }

            //NET_PIPE is the default communication method, we will get connectivity to the localhost service.
            CreateFactory(this.endpointUri = endpointUri);
            // Lets assemblies referenced by downloaded dialogs and editors be found in the
            // per-user lib folder that DownloadDependencies fills.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        // the guesses are cached by the values an array holds, as each call brings a new array
        private class ValuesComparer : IEqualityComparer<string[]>
        {
            /// <summary>
            /// Compares element by element with ordinary string equality, so order matters:
            /// {"a","b"} does not equal {"b","a"}.
            /// </summary>
            public bool Equals(string[] x, string[] y)
            {
                return x.SequenceEqual(y);
            }

            /// <summary>
            /// Combines the element hashes, so two arrays that Equals considers the same also hash
            /// the same, as Dictionary requires.
            /// </summary>
            public int GetHashCode(string[] values)
            {
                return System.Collections.StructuralComparisons.StructuralEqualityComparer.GetHashCode(values);
            }
        }

        /// <summary>
        /// Guid.ToString with no format gives 32 hex digits in hyphen-separated groups. This
        /// becomes the UUID saved in the preferences.
        /// </summary>
        private string GenerateUniqueClientId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Receives the outputs, or null when the process failed, was cancelled, was put in the
        /// background, or had its outputs shown in a dialog instead.
        /// </summary>
        public delegate void ResultsCallback(IList<HeliumDataDto> data);
        
        public bool WaitHeliumReady()
        {
            if (initialised)
            {
                return true;
            }

            // loop until we can connect to the remote service
            int retries = Instance.Preferences.GetIntProperty("Helium.Client.ServiceRetryAttempts", 300);
            // The post-decrement means the body runs exactly as many times as the preference
            // value; inside the loop, retries runs from 299 down to 0.
            while (retries-- > 0)
            {
                try
                {
                    // A false result means GetDependentFilePaths returned null (the service could
                    // not be reached), so the loop retries. An exception, such as a dependency
                    // that could not be written, lands in the catch, which returns false at once
                    // without retrying.
                    if (DownloadDependencies())
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "Connected to Helium Service");

                        initialised = true;

                        // These run only once connected, because both make their own service
                        // calls. The id registration needs a reachable service to take effect.
                        CheckForPreferenceUpdate();
                        RegisterUniqueClientId();
                        return true;
                    }
                }
                catch
                {
                    return false;
                }

                // retries is checked after its decrement, so the message is written on every tenth
                // failed attempt (299 leaves 299, 290 triggers). That is about every ten seconds,
                // and once more on the last attempt.
                if (retries % 10 == 0) // write a warning every 10 seconds
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "Helium Service not ready - retrying");
                }
                Thread.Sleep(TimeSpan.FromSeconds(1));
            }

            trace.TraceEvent(TraceEventType.Error, 0, "Failed to connect to Helium Service");
            return false;
        }

        /// <summary>
        /// Called only when normal probing fails to find an assembly.
        /// </summary>
        Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly loadedAssembly = null;
            // Hands back an assembly already in the domain whose full name matches exactly, so a
            // second copy is not loaded from disk.
            foreach (Assembly asm in ((AppDomain)sender).GetAssemblies())
            {
                if (asm.FullName == args.Name)
                {
                    return asm;
                }
            }

            int index = args.Name.IndexOf(',');
            if (index == -1)
            {
                return null;
            }

            // The same LocalApplicationData\Lanvinia\Helium\lib folder that DownloadDependencies
            // writes to, so only downloaded files, or files already there, can be found.
            string requestedAssemblyFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
                Path.Combine(@"Lanvinia\Helium\lib", args.Name.Substring(0, index) + ".dll"));
            if (File.Exists(requestedAssemblyFileName))
            {
                loadedAssembly = Assembly.LoadFrom(requestedAssemblyFileName);
            }
            return loadedAssembly;
        }

        /// <summary>
        /// Keeps only IPv4 addresses of this host, as strings.
        /// </summary>
        private IEnumerable<string> GetAddresses()
        {
            var networkAddresses = Dns.GetHostEntry(Dns.GetHostName());
            return networkAddresses.AddressList
                .Where(ip => ip.AddressFamily == AddressFamily.InterNetwork)
                .Select(ip => ip.ToString())
                .ToList();
        }

        private string ClientAttributes()
        {
            // Builds pipe-separated key:value pairs, then appends one "IP:" entry per IPv4
            // address, giving "Domain:D|MachineName:M|UserName:U|IP:a|IP:b" for a host with two
            // addresses.
            var attributes = $"Domain:{Environment.UserDomainName}|MachineName:{Environment.MachineName}|UserName:{Environment.UserName}";

            var addresses = GetAddresses();
            foreach (string address in addresses)
            {
                attributes += $"|IP:{address}";
            }
            return attributes;
        }
        private void RegisterUniqueClientId()
        {
            try
            {
                // Only when no identifier was loaded from preferences, so normally this registers
                // once per user profile.
                if (UUID == string.Empty)
                {
                    string attributes = ClientAttributes();

                    service = factory.CreateChannel();
                    // UUID is set before the registration call. If that call throws, the catch
                    // aborts, the new value stays in memory but is not saved, and the next start
                    // of the program generates another one.
                    UUID = GenerateUniqueClientId();

                    service.RegisterUniqueUserIdentifier(UUID, attributes);
                    ((ICommunicationObject)service).Close();

                    // Saving it means the constructor reads the same identifier on every later
                    // run.
                    preferences.AddPropertyValue("Helium.Client.UniqueClientIdentifier", UUID);
                    preferences.SavePreferenceFileChanges();
                }
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
        }

        private void CheckForPreferenceUpdate()
        {
            try
            {
                // The user-level update check is off unless the preference file turns it on.
                bool prefcheckforUpdate = preferences.GetBooleanProperty("helium.preference.checkforupdates", false);
                if (prefcheckforUpdate)
                {
                    string version = preferences.GetStringProperty("helium.preference.version");
                    string function = preferences.GetStringProperty("helium.preference.updatefunction");

                    // The update function gets two inputs: the literal preference type "user" and
                    // the version string held in the preferences.
                    HeliumDataDto preftype = CreateHeliumData("String", "PreferenceType", "user");
                    HeliumDataDto prefversion = CreateHeliumData("String", "PreferenceVersion", version);

                    ProcessDto prefProc = CreateProcess(function, new HeliumDataDto[] { preftype, prefversion });

                    StartProcess(prefProc.Pid);

                    // Polling happens on a background worker so that WaitHeliumReady can return
                    // without waiting for the update process.
                    BackgroundWorker prefCheckThread = new BackgroundWorker();
                    // continue checking for preferenceupdatestuats after a certain time.
                    prefCheckThread.DoWork += delegate (object o, DoWorkEventArgs args)
                    {
                        int nloop = 0;
                        // && evaluates the status check first each time, so the checks run at
                        // nloop 0 through 5. That is six checks with five 30-second sleeps, about
                        // two and a half minutes, unless one reports done earlier.
                        while (!CheckforPreferenceStatus(prefProc.Pid) && nloop <= 4)
                        {
                            Thread.Sleep(30000);
                            nloop++;
                        }
                    };

                    prefCheckThread.RunWorkerAsync();
                }

                // Runs whether or not the user-level check is enabled; any exception from the
                // user-level part skips it, because both share this try.
                CheckServerPreferenceUpdate();

            }

            catch (Exception ex)
            {
                // Any failure here is logged as a warning and does not stop WaitHeliumReady from
                // completing.
                trace.TraceEvent(TraceEventType.Warning, 0, ex.ToString());
            }
        }

        private bool CheckforPreferenceStatus(int prefcheckpid)
        {
            bool donecheck = false;


            ProcessDto prefprocdto = GetProcessStatus(prefcheckpid);
            // Only a Finished process has outputs worth reading. Running or created states fall
            // through and return false, so the caller polls again.
            if (prefprocdto.State == ProcessState.Finished)
            {

                IList<HeliumDataDto> outputs = GetProcessOutputs(prefprocdto);

                // Requires at least one output holding at least one value. A finished process with
                // nothing returned yields false, and polling continues until the loop limit.
                if (outputs != null && outputs.Count > 0 && outputs[0].Data.Count > 0)
                {
                    string updatedpref = outputs[0].Data[0];
                    if (updatedpref != string.Empty)
                    {
                        // The first value of the first output replaces the whole user preference
                        // file. An empty value leaves the file alone, but the preferences are
                        // still reloaded.
                        File.WriteAllText(Preferences.UserPreferenceFileName, updatedpref);
                    }

                    // Replaces the preferences field, so every read through the Preferences
                    // property from now on sees the reloaded values.
                    preferences = new Preferences(Preferences.UserPreferenceFileName);
                    donecheck = true;
                }
            }
            // These states end polling. Since GetProcessStatus reports Error when the service
            // cannot be reached, an unreachable service also stops the loop.
            if (prefprocdto.State == ProcessState.Error || prefprocdto.State == ProcessState.Cancelled || prefprocdto.State == ProcessState.Deleted)
            {
                donecheck = true;
            }

            return donecheck;
        }

        private void FirstTimeRunCheck(string userPreferencesFileName)
        {
            // An existing file is never overwritten, even if it is empty.
            if (File.Exists(userPreferencesFileName))
            {
                return;
            }

            try
            {
                // make sure directory exists
                Directory.CreateDirectory(Preferences.UserPreferencesDirectory);

                // Writes the built-in default content. A failure is only logged and construction
                // carries on.
                File.WriteAllText(userPreferencesFileName, Preferences.DefaultUserPreferences);
            }
            catch
            {                
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed to write initial preferences file {0}", userPreferencesFileName);
            }
        }

        /// <summary>
        /// Launches the configured executable whenever the path is non-empty.
        /// </summary>
        private void StartHostProcessIfExists()
        {
            if (!string.IsNullOrEmpty(hostExePath))
            {
                Process.Start(hostExePath);
            }
        }

        #region Start/End Service

        private ChannelFactory<IHeliumService> CreateFactory(string endpointUri)
        {
            System.ServiceModel.Channels.Binding binding;

            // Case-insensitive prefixes choose the binding: "net.pipe" gives a named pipe and
            // "http" or "https" gives basic HTTP. Anything else throws.
            if (endpointUri.StartsWith("net.pipe", StringComparison.OrdinalIgnoreCase))
            {
                // The pipe has no security mode. The size and reader quotas are raised to their
                // maxima so that large datasets and assembly bytes are not refused by WCF's small
                // default limits.
                binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
                {
                    MaxReceivedMessageSize = int.MaxValue, // huge number
                    ReaderQuotas = XmlDictionaryReaderQuotas.Max
                };
            }
            else if (endpointUri.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                // the assemblies and dialogs loaded from the service come over this channel, so a
                // service on another machine is reached over https only
                bool secure = endpointUri.StartsWith("https", StringComparison.OrdinalIgnoreCase);
                if (!secure && !new Uri(endpointUri).IsLoopback)
                {
                    throw new HeliumException("A Helium service on another machine is reached over https only: " + endpointUri);
                }
                // https uses transport security; loopback http uses none.
                binding = new BasicHttpBinding(secure ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)
                {
                    MaxReceivedMessageSize = int.MaxValue, // huge number
                    ReaderQuotas = XmlDictionaryReaderQuotas.Max
                };
            }
            else
            {
                throw new HeliumException("Unrecognised endpoint protocol: " + endpointUri);
            }

            ServiceEndpoint pipeEndpoint = new ServiceEndpoint(
                ContractDescription.GetContract(typeof(IHeliumService)),
                binding, 
                new EndpointAddress(endpointUri));

            ChannelFactory<IHeliumService> theFactory = new ContextFreeChannelFactory(pipeEndpoint);
            // Each operation's data-contract serializer gets an unlimited object count, since long
            // HeliumDataDto lists can hold more objects than the default allows.
            foreach (OperationDescription operation in theFactory.Endpoint.Contract.Operations)
            {
                DataContractSerializerOperationBehavior dataContractBehavior =
                    operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (dataContractBehavior != null)
                {
                    dataContractBehavior.MaxItemsInObjectGraph = int.MaxValue;
                }
            }
            return theFactory;
        }
        #endregion

        #region IHeliumSharedService methods

        /// <summary>
        /// Asks the service for a config-function mapping, built from the descriptors of the
        /// supplied data, then aligns the data the same way as for ordinary functions.
        /// </summary>
        public HeliumDataDto[] AlignAndFillMissingConfigData(FunctionDto function, params HeliumDataDto[] data)
        {
            var mapping = GetConfigParameterMapping(function, data.Select(d => d.ToDataDescriptorDto()).ToArray());
            return AlignAndFillMissingData(function, mapping, data);
        }

        /// <summary>
        /// The mapping is looked up by function name for this user.
        /// </summary>
        public HeliumDataDto[] AlignAndFillMissingData(FunctionDto function, params HeliumDataDto[] data)
        {
            var mapping = GetParameterMapping(function.Name, data.Select(d => d.ToDataDescriptorDto()).ToArray());
            return AlignAndFillMissingData(function, mapping, data);
        }

        /// <summary>
        /// Returns one data item per input parameter, in parameter order. It returns null when the
        /// dialog shown for missing data is cancelled, and throws when no mapping or no dialog is
        /// available.
        /// </summary>
        public HeliumDataDto[] AlignAndFillMissingData(FunctionDto function, ParameterMappingDto mapping, params HeliumDataDto[] data)
        {
            // The array is sized to the function's input count whatever the length of data.
            HeliumDataDto[] remappedData = new HeliumDataDto[function.InputParameters.Length];

            // A null mapping is what GetParameterMapping and GetConfigParameterMapping return when
            // their service call fails.
            if (mapping == null)
            {
                throw new HeliumException("Unable to connect to Helium server.  Ensure it is running and try again");
            }
            // -1 marks an input parameter that no supplied data item matched.
            if (mapping.Mapping.Contains(-1))
            {
                // something in the function's parameter list can't be found in our supplied list of data, so
                // we will show the relevant dialog that creates the missing data

                BaseFunctionDialog dialog = GetCustomDialogByNameWithDefault(function.DialogName);
                // Null only when both the function's own dialog and the generic dialog failed to
                // load.
                if (dialog == null)
                {
                    throw new HeliumException(string.Format(Constants.CustomDialogNotFound_DialogName, function.DialogName));
                }
                // The dialog is given the data, the function and the mapping, so the user can
                // supply whatever is missing.
                dialog.SetInputDataAndFunction(data, function, mapping);

                dialog.StartPosition = FormStartPosition.CenterParent;
                // A dialog that reports CloseDialog is treated like Cancel without being shown.
                // Otherwise it is shown modally over the window set by SetWindowHandle.
                if (dialog.CloseDialog || dialog.ShowDialog(hwndWrapper) == DialogResult.Cancel)
                {
                    // up to the user to decide whether he really wants to cancel
                    return null;
                }

                // we now have a correctly-mapped dialog
                for (int i = 0; i < function.InputParameters.Length; i++)
                {
                    // After the dialog, its own mapping sends parameter i to an index in its own
                    // Data list, which may now hold the values the user added.
                    remappedData[i] = dialog.Data[dialog.Mapping.Mapping[i]];
                }
            }
            else
            {
                // we have enough data to call the requested function.  fill in the gaps if any
                for (int i = 0; i < function.InputParameters.Length; i++)
                {
                    // The array is brand new, so every slot is null and gets filled. A mapping of
                    // {2,0} over data {a,b,c} yields {c,a}.
                    if (remappedData[i] == null)
                    {
                        remappedData[i] = data[mapping.Mapping[i]];
                    }
                }
            }

            return remappedData;
        }

        /// <summary>
        /// Returns arguments pointing at a freshly saved temporary partial function built from what
        /// the user entered. It returns null when the dialog is not confirmed, the save fails, or
        /// an exception is logged.
        /// </summary>
        public FunctionClickedArgs EditPartialFunction(FunctionClickedArgs partialFunctionArgs, List<HeliumDataDto> inputs)
        {
            // The dialog may come from the cache, so the same instance is reused and relabelled
            // with the function's display name.
            BaseFunctionDialog dlg = GetCustomDialogByNameWithDefault(partialFunctionArgs.Function.DialogName);
            dlg.Text = partialFunctionArgs.Function.DisplayName;
            dlg.SetPartialInputDataAndFunction(inputs, partialFunctionArgs.Function);
            dlg.StartPosition = FormStartPosition.CenterParent;

            if (dlg.ShowDialog(hwndWrapper) == DialogResult.OK)
            {
                try
                {
                    var editedData = dlg.GetUserEnteredData();

                    // The temporary copy is named after the display name, so "MySort" becomes
                    // "MySort_temp". Any existing copy is deleted first, so the save that follows
                    // creates a fresh one.
                    var tempDisplayName = partialFunctionArgs.Function.DisplayName + "_temp";

                    var baseFunctionName = partialFunctionArgs.Function.BaseName;

                    var tempFunction = GetPartialFunctionByName(tempDisplayName, baseFunctionName);

                    if (tempFunction != null)
                    {
                        DeletePartialFunction(tempFunction.Name);
                    }

                    // The function is read back after saving to get the service's own FunctionDto
                    // for it. A false save falls through to null.
                    if (Instance.SavePartialFunction(tempDisplayName, baseFunctionName, editedData))
                    {
                        var pf = Instance.GetPartialFunctionByName(tempDisplayName, baseFunctionName);
                        return new FunctionClickedArgs(pf, partialFunctionArgs.DataDescriptors);
                    }
                }

                catch (Exception ex)
                {
                    var msg = $"Editing partial function {partialFunctionArgs.Function.DisplayName} caused an error : {ex.Message}";
                    trace.TraceEvent(TraceEventType.Error, 0, msg);
                    return null;
                }
            }
            return null;
        }


        public bool EditWorkflow(FunctionDto function)
        {
            return false;
        }
        #endregion

        /// <summary>
        /// Falls back to the generic dialog, by its full type name, when no name is given or the
        /// named dialog cannot be loaded.
        /// </summary>
        private BaseFunctionDialog GetCustomDialogByNameWithDefault(string dialogName)
        {
            BaseFunctionDialog dialog = null;
            if (!string.IsNullOrEmpty(dialogName))
            {
                dialog = GetCustomDialogByName(dialogName);
            }            
            if (dialog == null)
            {
                dialog = GetCustomDialogByName("Lanvinia.HeliumDialogs.GenericFunctionDialog");
            }
            return dialog;
        }

        /// <summary>
        /// Updates the progress periodically until the process succeeds or fails (checking every 100 milliseconds)
        /// </summary>
        public void WaitForCompletionWithProgressDialog(ProcessDto process, ResultsCallback callback)
        {
            // The outer try catches failures in the checks and setup before the worker starts.
            try
            {
                if (process == null)
                {
                    // there was an exception while creating the process, so we never start the
                    // results download and progress dialog at all
                    callback(null);
                    return;
                }

                // A process already in Error state has its details shown at once. The callback
                // gets null and nothing is polled.
                if (process.State == ProcessState.Error)
                {
                    // This process report an error, but was not able to add the error information to the dto.
                    ErrorDialog errorDialog = new ErrorDialog(process.ErrorSummary, process.ErrorDetails);
                    errorDialog.ShowDialog(hwndWrapper);
                    callback(null);
                    return;
                }

                // Captured by the handlers below: ProgressChanged sets it and RunWorkerCompleted
                // reads it.
                bool errorState = false;
                ProgressDialog dlg = new ProgressDialog();

                BackgroundWorker bgw = new BackgroundWorker();
                bgw.WorkerReportsProgress = true;
                bgw.WorkerSupportsCancellation = true;
                // Polls every 100 ms, reporting each status with its percentage. The loop ends
                // once the state is no longer Created, Initialized or Running, or once a cancel is
                // pending. An unreachable service yields an Error status, which also ends it.
                bgw.DoWork += delegate(object o, DoWorkEventArgs e)
                {
                    ProcessDto p;
                    do
                    {
                        Thread.Sleep(TimeSpan.FromMilliseconds(100));
                        p = GetProcessStatus(process.Pid);
                        bgw.ReportProgress(p.ProgressPercentage, p);
                    }
                    while (!bgw.CancellationPending && (p.State == ProcessState.Created || p.State == ProcessState.Initialized || p.State == ProcessState.Running));

                    if (p.State == ProcessState.Error && bgw.CancellationPending)
                    {
                        e.Cancel = true;
                    }
                };
                // BackgroundWorker raises this on the synchronization context that called
                // RunWorkerAsync, which in a WinForms app is the UI thread. CancelAsync only sets
                // CancellationPending, which DoWork sees after its current poll.
                bgw.ProgressChanged += delegate(object o, ProgressChangedEventArgs e)
                {
                    if (dlg.Cancelled || dlg.Background)
                    {
                        bgw.CancelAsync();
                    }
                    ProcessDto p = e.UserState as ProcessDto;
                    // An Error status closes the progress dialog, optionally deletes the process,
                    // and shows the error. RunWorkerCompleted then sees errorState and only calls
                    // back with null.
                    if (p.State == ProcessState.Error)
                    {
                        // the process died -- close here, cleanup in WorkerCompletedEvent
                        errorState = true;
                        // Close is marshalled through Invoke when this handler is not on the
                        // dialog's thread.
                        if (dlg.InvokeRequired)
                        {
                            dlg.Invoke(new MethodInvoker(dlg.Close));
                        }
                        else
                        {
                            dlg.Close();
                        }

                        // Deletion on error happens unless the preference turns it off; it is on
                        // by default.
                        if (Preferences.GetBooleanProperty("Helium.Client.DeleteProcessWhenOutputsRetrieved", true))
                        {
                            DeleteProcess(process.Pid);
                        }
                        ErrorDialog errorDlg = new ErrorDialog(p.ErrorSummary, p.ErrorDetails);
                        errorDlg.ShowDialog(hwndWrapper);
                    }
                    else
                    {
                        // Otherwise only the percentage on the dialog is updated.
                        dlg.ProgressPercentage = e.ProgressPercentage;
                    }
                };
                // Runs after DoWork ends, for every reason it can end: a finished state, an error,
                // or a cancel or background request from the dialog.
                bgw.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs e)
                {
                    if (errorState)
                    {
                        callback(null);
                        return;
                    }
                    if (dlg.InvokeRequired)
                    {
                        dlg.Invoke(new MethodInvoker(dlg.Close));
                    }
                    else
                    {
                        dlg.Close();
                    }

                    // A process sent to the background is left on the server: the callback gets
                    // null and the process is not deleted.
                    if (dlg.Background)
                    {
                        callback(null);
                        return;
                    }
                    // A cancelled run is cancelled on the server only when the discard preference
                    // is on (the default). With it off, execution falls through and the cancelled
                    // process's outputs are fetched and delivered.
                    if (dlg.Cancelled && Preferences.GetBooleanProperty("Helium.Client.DiscardCancelledProcessOutputs", true))
                    {
                        CancelProcess(process.Pid);
                        callback(null);
                        return;
                    }

                    // Fetched through the paging overload, which refreshes the status first.
                    IList<HeliumDataDto> outputs = GetProcessOutputs(process);

                    // With no output dialog, the callback gets the outputs. With one, the outputs
                    // are shown in that dialog and the callback is not called at all.
                    if (string.IsNullOrEmpty(process.FunctionOutputDialogName))
                    {
                        callback(outputs);
                    }
                    else
                    {
                        BaseFunctionDialog outputDialog = GetCustomDialogByName(process.FunctionOutputDialogName);
                        if (outputDialog != null)
                        {
                            outputDialog.SetInputDataAndFunction(outputs, null, null);
                            outputDialog.StartPosition = FormStartPosition.CenterParent;
                            outputDialog.ShowDialog(hwndWrapper);                        
                        }
                        else
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0, "Dialog not found: " + process.FunctionOutputDialogName);
                        }
                    }
                    // Deleted after retrieval unless the process was marked to run in the
                    // background.
                    if (Preferences.GetBooleanProperty("Helium.Client.DeleteProcessWhenOutputsRetrieved", true) && !process.PlaceInBackground)
                    {
                        DeleteProcess(process.Pid);
                    }
                };

                try
                {
                    // The worker starts before ShowDialog. ShowDialog then blocks this method
                    // until a handler closes the dialog, while its modal loop keeps delivering the
                    // worker's events.
                    bgw.RunWorkerAsync();

                    dlg.StartPosition = FormStartPosition.CenterParent;
                    dlg.ShowDialog();
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "Unhandled exception in WaitForCompletionWithProgressDialog: {0}", ex.ToString());
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Unhandled exception in WaitForCompletionWithProgressDialog: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Updates the progress periodically until the process succeeds or fails (checking every 100 milliseconds)
        /// </summary>
        public void WaitForCompletion(ProcessDto process, ResultsCallback callback)
        {
            // Has the same polling as the dialog version, with no UI. Nothing calls CancelAsync
            // here, so polling runs until the process leaves the Created, Initialized and Running
            // states.
            if (process == null)
            {  
                // there was an exception while creating the process, so we never start the
                // results download and progress dialog at all
                callback(null);
                return;
            }
            // An Error process gets a null callback and no error dialog.
            if (process.State == ProcessState.Error)
            {                
                callback(null);
                return;
            }

            bool errorState = false;

            BackgroundWorker bgw = new BackgroundWorker();
            bgw.WorkerReportsProgress = true;
            bgw.WorkerSupportsCancellation = true;
            bgw.DoWork += delegate(object o, DoWorkEventArgs e)
            {
                ProcessDto p;
                do
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(100));
                    p = GetProcessStatus(process.Pid);
                    bgw.ReportProgress(p.ProgressPercentage, p);
                }
                while (!bgw.CancellationPending && (p.State == ProcessState.Created || p.State == ProcessState.Initialized || p.State == ProcessState.Running));

                if (p.State == ProcessState.Error && bgw.CancellationPending)
                {
                    e.Cancel = true;
                }
            };
            // Only records the error, so RunWorkerCompleted can skip fetching outputs.
            bgw.ProgressChanged += delegate(object o, ProgressChangedEventArgs e)
            {
                ProcessDto p = e.UserState as ProcessDto;
                if (p.State == ProcessState.Error)
                {
                    // the process died -- cleanup in WorkerCompletedEvent
                    errorState = true;
                }
            };
            bgw.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs e)
            {
                if (errorState)
                {
                    callback(null);
                    return;
                }
                // Outputs are always downloaded here, even when the callback then gets null
                // because an output dialog was named.
                IList<HeliumDataDto> outputs = GetProcessOutputs(process);

                if(string.IsNullOrEmpty(process.FunctionOutputDialogName))
                    callback(outputs);
                else
                    callback(null); // outputs meant for a dialog, which is not shown here

                // Unlike the dialog version, this deletes even processes marked for the
                // background.
                if (Preferences.GetBooleanProperty("Helium.Client.DeleteProcessWhenOutputsRetrieved", true))
                {                
                    DeleteProcess(process.Pid);
                }
            };

            // Returns immediately; the callback fires later, on completion, from
            // RunWorkerCompleted.
            try
            {
                bgw.RunWorkerAsync(); 
            }
            catch
            {
                // if it's already running just let it continue
            }
        }

        /// <summary>
        /// When no editor can be loaded, this returns false without calling Edit.
        /// </summary>
        public bool EditData(HeliumDataDto data, string editorName)
        {
            IDataEditor editor = GetCustomEditor(editorName);
            return editor != null && editor.Edit(data);
        }

        /// <summary>
        /// All later dialogs that pass hwndWrapper are owned by this window.
        /// </summary>
        public void SetWindowHandle(IntPtr hwnd)
        {
            this.hwndWrapper = new WindowWrapper(hwnd);
        }

        /// <summary>
        /// An unknown name, or a failed lookup, returns null with no error dialog.
        /// </summary>
        public ProcessDto StartInitializedProcess(string functionName, HeliumDataDto[] data)
        {
            FunctionDto function = GetFunctionByName(functionName);
            if (function == null)
            {
                return null;
            }

            return StartInitializedProcess(function, data);
        }

        /// <summary>
        /// Aligns the data, creates the process, records it if a workflow is being recorded, then
        /// starts it. Any exception is shown in an error dialog and yields null.
        /// </summary>
        public ProcessDto StartInitializedProcess(FunctionDto function, HeliumDataDto[] data)
        {
            try
            {
                // Null means the dialog for missing data was cancelled or closed without being
                // shown.
                HeliumDataDto[] remappedData = AlignAndFillMissingData(function, data);
                if (remappedData == null)
                {
                    // happens if an editor was shown but then cancelled
                    return null;
                }

                // CreateProcess returns null when its call fails. Reading Pid then throws, and the
                // general catch below shows the error with the function's name.
                ProcessDto process = CreateProcess(function.Name, remappedData);

                if (recordingWorkflow)
                {
                    // Recorded only after the process was created, and before it is started.
                    workflowSteps.Add(function);
                }

                StartProcess(process.Pid);
                return process;
            }
            catch (HeliumException ex)
            {
                // A HeliumException carries a message meant for the user, such as the connection
                // failure or the missing-dialog text, which is shown as the summary.
                ErrorDialog dlg = new ErrorDialog(ex.Message, ex.ToString());
                dlg.ShowDialog(hwndWrapper);
                return null;
            }
            catch (Exception ex)
            {
                ErrorDialog dlg = new ErrorDialog(string.Format(Constants.ErrorRunningFunction_FunctionName, function.Name), ex.ToString());
                dlg.ShowDialog(hwndWrapper);
                return null;
            }
        }

        /// <summary>
        /// Same flow as StartInitializedProcess, but the mapping and the process come from the
        /// config variants, which send the whole FunctionDto.
        /// </summary>
        public ProcessDto StartInitializedConfigProcess(FunctionDto function, HeliumDataDto[] data)
        {
            try
            {
                HeliumDataDto[] remappedData = AlignAndFillMissingConfigData(function, data);
                if (remappedData == null)
                {
                    // happens if an editor was shown but then cancelled
                    return null;
                }

                ProcessDto process = CreateConfigProcess(function, remappedData);

                if (recordingWorkflow)
                {
                    workflowSteps.Add(function);
                }

                StartProcess(process.Pid);
                return process;
            }
            catch (HeliumException ex)
            {
                ErrorDialog dlg = new ErrorDialog(ex.Message, ex.ToString());
                dlg.ShowDialog(hwndWrapper);
                return null;
            }
            catch (Exception ex)
            {
                ErrorDialog dlg = new ErrorDialog(string.Format(Constants.ErrorRunningFunction_FunctionName, function.Name), ex.ToString());
                dlg.ShowDialog(hwndWrapper);
                return null;
            }
        }

        // note that client and server each have different dialogCaches
        private BaseFunctionDialog GetCustomDialogByName(string dialogName)
        {
            // A cached dialog is returned as the same instance every time.
            if (dialogCache.ContainsKey(dialogName))
            {
                return dialogCache[dialogName];
            }

            // Null bytes, from a failed call or an unknown name, give null. Nothing is cached, so
            // the next request asks the service again.
            byte[] assemblyBytes = GetAssemblyForDialog(dialogName);
            if (assemblyBytes == null)
            {
                return null;
            }

            try
            {
                BaseFunctionDialog dialog = null;
                if (IsHtmlDialog(dialogName))
                {
                    dialog = new HtmlDialogWrapper(assemblyBytes);
                }
                else
                {
                    // The type is looked up by the dialog's full name in the assembly loaded from
                    // bytes. Only ReflectionTypeLoadException is caught below; any other exception
                    // reaches the caller.
                    Assembly customAssembly = Assembly.Load(assemblyBytes);
                    Type customDialogType = customAssembly.GetType(dialogName);
                    dialog = (BaseFunctionDialog)Activator.CreateInstance(customDialogType);
                }
                if (dialog != null)
                {
                    // Only successfully built dialogs are cached.
                    dialogCache.Add(dialogName, dialog);
                }
                return dialog;
            }
            catch (System.Reflection.ReflectionTypeLoadException)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "ReflectionTypeLoadException while loading custom dialog '{0}'. " +
                    "This can be caused by adding a reference to Lanvinia.Helium.Server which is not allowed in a custom dialog", dialogName);
            }
            return null;
        }

        private bool IsHtmlDialog(string dialogName)
        {
            // The test ignores case: "Reports.HtmlSummary" counts as an HTML dialog.
            return dialogName.ToLower().Contains("html");
        }

        /// <summary>
        /// Editors are not cached, so each call loads the assembly bytes again and creates a new
        /// instance.
        /// </summary>
        private IDataEditor GetCustomEditor(string editor)
        {
            byte[] assemblyBytes = GetAssemblyForEditor(editor);
            if (assemblyBytes == null)
            {
                return null;
            }
            Assembly loadedAssembly = Assembly.Load(assemblyBytes);
            Type customEditorType = loadedAssembly.GetType(editor);

            return (IDataEditor)Activator.CreateInstance(customEditorType);
        }

        public Image GetImage(string dataTypeName, string stringValue, float columnWidth, float rowHeight)
        {
            byte[] imageBytes = GetImageBytes(dataTypeName, stringValue, columnWidth, rowHeight);
            if (imageBytes == null)
            {
                return null;
            }

            // The stream is left open because Image.FromStream needs it for as long as the image
            // is used.
            MemoryStream ms = new MemoryStream(imageBytes);
            return Image.FromStream(ms);
        }

        // create a new piece of helium data from the specified type, name, and data
        public HeliumDataDto CreateHeliumData(string dataTypeName, string name)
        {
            // A data item with no values.
            return CreateHeliumData(dataTypeName, name, new string[] { });
        }
        public HeliumDataDto CreateHeliumData(string dataTypeName, string name, string data)
        {
            return CreateHeliumData(dataTypeName, name, new string[] { data });
        }
        public HeliumDataDto CreateHeliumData(string dataTypeName, string name, IEnumerable<string> data)
        {
            // The type comes through the cache in GetDataTypeByName and is null when the name is
            // unknown or the service is unreachable.
            DataTypeDto dataType = GetDataTypeByName(dataTypeName);

            // ToList copies the sequence, so later changes to the caller's collection do not reach
            // the new item.
            return new HeliumDataDto
            {
                Name = name,
                DataType = dataType,
                Data = data.ToList()
            };
        }

        public ServerStatusDto ServerUpdate(string uri)
        {
            ServerStatusDto status = null;
            try
            {
                // The base URL comes from the preferences, and the given path is appended after a
                // "/".
                string url = Instance.Preferences.GetStringProperty("helium.client.ServerUpdateEndpointUri");

                using (var client = new WebClient())
                {
                    var json = client.DownloadString(url + @"/" + uri);

                    var serializer = new JavaScriptSerializer();
                    // The response is a JSON string whose content is another JSON document, so it
                    // is deserialized twice: first to a string, then to the status.
                    var unEncodedJson = serializer.Deserialize<string>(json);

                    status = serializer.Deserialize<ServerStatusDto>(unEncodedJson);
                }
            }
            catch (Exception ex)
            {
                // Any failure, from the download or from either deserialization, becomes a status
                // of false with the error text.
                status = new ServerStatusDto
                {
                    Status = false,
                    Message = "An error occured contacting the Helium Server for update. Error: " + ex.Message
                };
            }

            return status;
        }

        /// <summary>
        /// Unlike ServerUpdate, this lets exceptions reach the caller and ignores the response
        /// body.
        /// </summary>
        public void ServerRestart(string uri)
        {
            string url = Instance.Preferences.GetStringProperty("helium.client.ServerUpdateEndpointUri");

            using (var client = new WebClient())
            {
                client.DownloadString(url + @"/" + uri);
            }
        }

        #region Get Data From The Service

        public void RestartService()
        {
            try
            {
                service = factory.CreateChannel();
                service.RestartService();
                ((ICommunicationObject)service).Close();

                // Cleared only after a successful call, so the next WaitHeliumReady reconnects and
                // downloads the dependencies again.
                initialised = false;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }

        }
        private bool DownloadDependencies()
        {
            string destinationPath = 
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Lanvinia\Helium\lib");

            // Null here means the service call failed, which WaitHeliumReady treats as "not ready
            // yet" and retries.
            string[] relativePaths = GetDependentFilePaths();

            if (relativePaths == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "No dependencies specified for download");
                return false;
            }

            // The root gets exactly one trailing separator, so a sibling folder such as "lib2"
            // does not pass the prefix test below.
            string destinationRoot = Path.GetFullPath(destinationPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            foreach (string relativePath in relativePaths)
            {
                try
                {
                    // Paths are resolved before the check: "sub\a.dll" lands in lib\sub\a.dll,
                    // while "..\x.dll" resolves to the parent folder and is skipped with a
                    // warning.
                    string destinationFile = Path.GetFullPath(Path.Combine(destinationPath, relativePath));
                    if (!destinationFile.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0, "Dependency path '{0}' is outside the library folder and was not downloaded", relativePath);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(destinationFile));
                    // A null from GetDependentFile makes WriteAllBytes throw, which lands in the
                    // catch below.
                    File.WriteAllBytes(destinationFile, GetDependentFile(relativePath));
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Downloaded dependency '{0}'", relativePath);
                }
                catch (Exception ex)
                {
                    // A file that is locked, typically because it is already loaded, is kept as it
                    // is. The check relies on the exception message text.
                    if (ex.Message.Contains("used by another process"))
                    {
                        //this ones already in the directory so lets keep going
                        continue;
                    }

                    trace.TraceEvent(TraceEventType.Error, 0, "Required dependency not found: '{0}'", relativePath);
                    // Any other failure stops the whole download, and WaitHeliumReady returns
                    // false without retrying.
                    throw new HeliumException(string.Format("Required dependency not found: '{0}'", relativePath), ex);
                }
            }

            return true;
        }

        private IList<string> SampleData(IList<string> data)
        {
            // Fewer than 50 entries are returned unchanged, empty ones included.
            if (data.Count < 50)
            {
                return data;
            }

            // ensure we return only non-empty entries
            List<string> sampled = new List<string>();
            // Otherwise the first 50 non-empty entries are kept, in order. 200 entries whose first
            // 10 are empty give entries 10 through 59, and all-empty data gives an empty list.
            for (int i = 0; i < data.Count && sampled.Count < 50; i++)
            {
                if (!string.IsNullOrEmpty(data[i]))
                {
                    sampled.Add(data[i]);
                }
            }
            return sampled;
        }

        public string GetServerVersion()
        {
            return string.Empty;
        }

        public void CheckServerPreferenceUpdate()
        {
            //Initiate an asynchronous thread to check for server preference update and download if applicable
            try
            {
                // The UUID is sent so the service can check for this user. Failures are ignored.
                service = factory.CreateChannel();
                service.CheckSystemPreferenceUpdate(UUID);
                ((ICommunicationObject)service).Close();
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
        }
        public string GetPublishedVersion()
        {
            try
            {
                service = factory.CreateChannel();
                // Null is returned when the call fails.
                string publishedVersion = service.GetPublishedVersion();
                ((ICommunicationObject)service).Close();
                return publishedVersion;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }

        public IList<HeliumDataDto> GetProcessInputs(ProcessDto process)
        {
            process = GetProcessStatus(process.Pid);
            // With the default of int.MaxValue, everything comes back in one call unless the
            // preference sets a page size.
            int pageCount = Preferences.GetIntProperty("Helium.Client.AutoPagingCount", int.MaxValue);

            if (process.MaxInputDataCount <= pageCount)
            {
                return GetProcessInputs(process.Pid);
            }
            else
            {
                var page1 = GetProcessInputs(process.Pid, 0, pageCount);

                // With 2500 values and a page size of 1000, the calls use offsets 0, 1000 and
                // 2000.
                for (int offset = pageCount; offset < process.MaxInputDataCount; offset += pageCount)
                {
                    var nextPage = GetProcessInputs(process.Pid, offset, pageCount);

                    for (int j = 0; j < nextPage.Length; j++)
                    {
                        // Page j is matched to parameter j of the first page, so every page must
                        // list the parameters in the same order.
                        page1[j].Data.AddRange(nextPage[j].Data);
                    }
                }

                return page1;
            }
        }

        public IList<HeliumDataDto> GetProcessOutputs(ProcessDto process)
        {
            process = GetProcessStatus(process.Pid);
            int pageCount = Preferences.GetIntProperty("Helium.Client.AutoPagingCount", int.MaxValue);

            // Same paging as for inputs, driven by the output count.
            if (process.MaxOutputDataCount <= pageCount)
            {
                return GetProcessOutputs(process.Pid);
            }
            else
            {
                var page1 = GetProcessOutputs(process.Pid, 0, pageCount);

                for (int offset = pageCount; offset < process.MaxOutputDataCount; offset += pageCount)
                {
                    var nextPage = GetProcessOutputs(process.Pid, offset, pageCount);

                    for (int j = 0; j < nextPage.Length; j++)
                    {
                        page1[j].Data.AddRange(nextPage[j].Data);
                    }
                }

                return page1;
            }
        }

        public bool IsServiceAvailable()
        {
            try
            {
                service = factory.CreateChannel();
                // Returns the service's own answer, or false when the call throws.
                var available = service.PingService();
                ((ICommunicationObject)service).Close();

                return available;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }

            return false;
        }
        /// <summary>
        /// Null here makes DownloadDependencies report "not ready".
        /// </summary>
        private string[] GetDependentFilePaths()
        {
            try
            {
                service = factory.CreateChannel();
                string[] files = service.GetDependentFilePaths();
                ((ICommunicationObject)service).Close();
                return files;
            }
            catch (Exception)
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        /// <summary>
        /// Null bytes on failure.
        /// </summary>
        private byte[] GetDependentFile(string relativePath)
        {
            try
            {
                service = factory.CreateChannel();
                byte[] file = service.GetDependentFile(relativePath);
                ((ICommunicationObject)service).Close();
                return file;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        /// <summary>
        /// Null on failure, which GetCustomEditor turns into "no editor".
        /// </summary>
        private byte[] GetAssemblyForEditor(string editor)
        {
            try
            {
                service = factory.CreateChannel();
                byte[] assemblyBytes = service.GetAssemblyForEditor(editor);
                ((ICommunicationObject)service).Close();
                return assemblyBytes;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        public void DeleteProcess(int pid)
        {
            try
            {
                service = factory.CreateChannel();
                // Failures are ignored; the caller cannot tell whether the process was deleted.
                service.DeleteProcess(pid);
                ((ICommunicationObject)service).Close();
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
        }
        public ParameterMappingDto GetParameterMapping(string functionName, DataDescriptorDto[] dataDescriptors)
        {
            try
            {
                service = factory.CreateChannel();
                // A null result leads AlignAndFillMissingData to throw its "unable to connect"
                // exception.
                var map = service.GetParameterMapping(UUID, functionName, dataDescriptors);
                ((ICommunicationObject)service).Close();
                return map;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        public ParameterMappingDto GetConfigParameterMapping(FunctionDto function, DataDescriptorDto[] dataDescriptors)
        {
            try
            {
                service = factory.CreateChannel();
                // The whole FunctionDto is sent rather than a name.
                var map = service.GetConfigParameterMapping(function, dataDescriptors);
                ((ICommunicationObject)service).Close();
                return map;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }

        /// <summary>
        /// The defaults ask for every value from the start in a single call.
        /// </summary>
        private HeliumDataDto[] GetProcessInputs(int pid, int offset = 0, int count = int.MaxValue)
        {
            try
            {
                service = factory.CreateChannel();
                var inputData = service.GetProcessInputs(pid, offset, count);
                ((ICommunicationObject)service).Close();
                return inputData;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }

        private HeliumDataDto[] GetProcessOutputs(int pid, int offset = 0, int count = int.MaxValue)
        {
            try
            {
                service = factory.CreateChannel();
                var outputData = service.GetProcessOutputs(pid, offset, count);
                ((ICommunicationObject)service).Close();
                return outputData;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        public HeliumDataDto[] CreateProcessAndRunToCompletion(string functionName, HeliumDataDto[] data, int timeout)
        {
            try
            {
                service = factory.CreateChannel();
                // The timeout is passed straight to the service. Null is returned when the call
                // fails.
                var outputData = service.CreateProcessAndRunToCompletion(UUID, functionName, ClientId, data, timeout);
                ((ICommunicationObject)service).Close();
                return outputData;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        public ProcessDto GetProcessStatus(int pid)
        {
            try
            {
                service = factory.CreateChannel();
                ProcessDto processStatus = service.GetProcessStatus(pid);
                ((ICommunicationObject)service).Close();
                return processStatus;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            // Never returns null: a failed call gives an Error-state process, which ends every
            // polling loop above.
            return new ProcessDto { State = ProcessState.Error };
        }
        private ProcessDto CancelProcess(int pid)
        {
            try
            {
                service = factory.CreateChannel();
                // Like GetProcessStatus, this reports Error rather than null when the call fails.
                ProcessDto processStatus = service.CancelProcess(pid);
                ((ICommunicationObject)service).Close();
                return processStatus;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return new ProcessDto { State = ProcessState.Error };
        }
        public string[] GetEditorNamesForType(DataTypeDto dataType)
        {
            try
            {
                service = factory.CreateChannel();
                // Null is returned when the call fails.
                var editorNames = service.GetEditorNamesForType(dataType.TypeName);
                ((ICommunicationObject)service).Close();
                return editorNames;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        private ProcessDto CreateProcess(string functionName, HeliumDataDto[] remappedData)
        {
            try
            {
                service = factory.CreateChannel();
                // Null on failure, which the Start* callers turn into an error dialog.
                ProcessDto process = service.CreateProcess(UUID, functionName, ClientId, remappedData);
                ((ICommunicationObject)service).Close();
                return process;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }

        private ProcessDto CreateConfigProcess(FunctionDto configFunction, HeliumDataDto[] remappedData)
        {
            try
            {
                service = factory.CreateChannel();
                // The whole config FunctionDto is sent along with the user and client ids.
                ProcessDto process = service.CreateConfigProcess(UUID, configFunction, ClientId, remappedData);
                ((ICommunicationObject)service).Close();
                return process;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }

        public bool AddOrReplaceConfigFunction(FunctionDto configFunction)
        {
            try
            {
                service = factory.CreateChannel();
                // False covers both a failed call and a negative answer from the service.
                var success = service.AddOrReplaceConfigFunction(configFunction);
                ((ICommunicationObject)service).Close();
                return success;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }

            return false;
        }

        public bool DeleteConfigFunction(FunctionDto configFunction)
        {
            try
            {
                service = factory.CreateChannel();
                var success = service.DeleteConfigFunction(configFunction);
                ((ICommunicationObject)service).Close();
                return success;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }

            return false;
        }

        private void StartProcess(int pid)
        {
            try
            {
                service = factory.CreateChannel();
                // Failures are ignored, so the Start* callers still return the created process.
                service.StartProcess(pid);
                ((ICommunicationObject)service).Close();
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
        }
        private byte[] GetAssemblyForDialog(string dialogName)
        {
            try
            {
                service = factory.CreateChannel();
                // These bytes are either HTML content or an assembly, as GetCustomDialogByName
                // decides from the name.
                byte[] assemblyBytes = service.GetAssemblyForDialog(dialogName);
                ((ICommunicationObject)service).Close();
                return assemblyBytes;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        public DataTypeDto[] GetAllDataTypes()
        {
            if (!allDataTypesCached)
            {
                try
                {
                    service = factory.CreateChannel();
                    var types = service.GetAllDataTypes();
                    ((ICommunicationObject)service).Close();

                    // Entries are keyed by TypeName and overwrite values cached earlier by
                    // GetDataTypeByName.
                    foreach(var t in types)
                    {
                        cachedDataTypes[t.TypeName] = t;
                    }
                    // Set only after success, so a failed load is retried on the next call and the
                    // current cache is returned meanwhile.
                    allDataTypesCached = true;
                }
                catch
                {
                    ((ICommunicationObject)service).Abort();
                }
            }
            // a name looked up that the service does not know is cached as null
            return cachedDataTypes.Values.Where(t => t != null).ToArray();
        }
        public FunctionDto[] GetMatchingFunctions(DataDescriptorDto[] dataDescriptors)
        {
            try
            {
                service = factory.CreateChannel();
                // Null when the call fails.
                var functions = service.GetMatchingFunctions(UUID, ClientId, dataDescriptors);
                ((ICommunicationObject)service).Close();
                return functions;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        public FunctionDto[] GetAllFunctions(bool includeInvisible)
        {
            try
            {
                service = factory.CreateChannel();
                // includeInvisible is passed through to the service. Null when the call fails.
                var functions = service.GetAllFunctions(UUID, ClientId, includeInvisible);
                ((ICommunicationObject)service).Close();
                return functions;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        public byte[] GetImageBytes(string dataTypeName, string data, float columnWidth, float rowHeight)
        {
            try
            {
                service = factory.CreateChannel();
                // Null on failure, which GetImage turns into no image.
                byte[] image = service.GetImageBytes(dataTypeName, data, columnWidth, rowHeight);
                ((ICommunicationObject)service).Close();
                return image;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        // Exposes the remote method 'GuessDataTypeForData'
        // Returns the current HeliumModel.DataTypeDto that best represents the specified list of data
        // Returns null if the service is unavailable or there is no appropriate matching data type registered
        public DataTypeDto GuessDataTypeForData(IList<string> data)
        {
            // an edge case to take care of: a single empty data entry gets matched as a number because the client
            // regards the entry as '0'.  that's a valid number by the rules of the Number data type, even though 
            // this client wants an empty cell to match the NULL data type
            if (data != null && data.Count == 1 && string.IsNullOrEmpty(data[0]))
            {
                // A new Null type is built each time, with no service call and no caching.
                return new DataTypeDto() { TypeName = "Null", DisplayName = "Null", IsEnumeratedType = false, HasImageRepresentation = false };
            }

            // The cache key is the sampled array, so large inputs that share their first 50
            // non-empty values hit the same entry.
            var sampledData = SampleData(data).ToArray();

            // cache most recent matched representations for each set of data
            if (!cachedGuessValues.ContainsKey(sampledData))
            {
                try
                {
                    service = factory.CreateChannel();
                    DataTypeDto dataType = service.GuessDataTypeForData(sampledData);
                    ((ICommunicationObject)service).Close();

                    // A null answer from the service is cached as well. A failed call caches
                    // nothing and returns null.
                    cachedGuessValues.Add(sampledData, dataType);
                    return cachedGuessValues[sampledData];
                }
                catch
                {
                    ((ICommunicationObject)service).Abort();
                }
            }
            else
            {
                return cachedGuessValues[sampledData];
            }
            return null;
        }
        public IList<string> GetEnumeration(string dataTypeName)
        {
            try
            {
                service = factory.CreateChannel();
                // Not cached: every call asks the service.
                IList<string> enumeration = service.GetEnumeration(dataTypeName);
                ((ICommunicationObject)service).Close();
                return enumeration;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        public DataTypeDto GetDataTypeByName(string dataTypeName)
        {
            if (!cachedDataTypes.ContainsKey(dataTypeName))
            {
                try
                {
                    service = factory.CreateChannel();
                    var dataType = service.GetDataTypeByName(dataTypeName);
                    ((ICommunicationObject)service).Close();

                    // Null answers are cached too, so an unknown name is asked once and then gives
                    // null from the cache.
                    cachedDataTypes.Add(dataTypeName, dataType);
                    return dataType;
                }
                catch
                {
                    ((ICommunicationObject)service).Abort();
                }
            }
            else
            {
                return cachedDataTypes[dataTypeName];
            }
            return null;
        }
        public DataTypeDto[] GuessTypesFromHeaders(string[] headers)
        {
            // cache most recent matched representations for each set of data
            if (!cachedGuessHeaders.ContainsKey(headers))
            {
                try
                {
                    service = factory.CreateChannel();
                    DataTypeDto[] dataTypes = service.GuessTypesFromHeaders(headers);
                    ((ICommunicationObject)service).Close();

                    // A clone is stored, so a caller that later changes its array cannot change a
                    // stored key. Looking up with the original array works because the comparer
                    // compares contents.
                    cachedGuessHeaders.Add((string[])headers.Clone(), dataTypes);
                    return cachedGuessHeaders[headers];
                }
                catch
                {
                    ((ICommunicationObject)service).Abort();
                }
            }
            else
            {
                return cachedGuessHeaders[headers];
            }
            return null;
        }

        public DataTypeDto GuessTypeFromHeader(string header)
        {
            // cache most recent matched representations for each set of data
            if (!cachedGuessHeader.ContainsKey(header))
            {
                try
                {
                    service = factory.CreateChannel();
                    DataTypeDto dataType = service.GuessTypeFromHeader(header);
                    ((ICommunicationObject)service).Close();

                    // Null answers are cached too; failed calls are not.
                    cachedGuessHeader.Add(header, dataType);
                    return cachedGuessHeader[header];
                }
                catch
                {
                    ((ICommunicationObject)service).Abort();
                }
            }
            else
            {
                return cachedGuessHeader[header];
            }
            return null;
        }

        public FunctionDto GetFunctionByName(string name)
        {
            try
            {
                service = factory.CreateChannel();
                // Looked up for this user's UUID; null on failure.
                FunctionDto function = service.GetFunctionByName(UUID, name);
                ((ICommunicationObject)service).Close();
                return function;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        public FunctionDto GetPartialFunctionByName(string displayName, string baseFunctionName)
        {
            try
            {
                service = factory.CreateChannel();
                // Found by display name together with the base function's name; null on failure.
                FunctionDto partialFunction = service.GetPartialFunctionByName(UUID, displayName, baseFunctionName);
                ((ICommunicationObject)service).Close();
                return partialFunction;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        public FunctionDto GetWorkflowByName(string name)
        {
            try
            {
                service = factory.CreateChannel();
                FunctionDto workflow = service.GetWorkflowByName(UUID, name);
                ((ICommunicationObject)service).Close();
                return workflow;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return null;
        }
        public bool SavePartialFunction(string customName, string baseFunctionName, HeliumDataDto[] partialInputs)
        {
            try
            {
                service = factory.CreateChannel();
                // False covers both a failed call and a refusal by the service.
                bool success = service.SavePartialFunction(UUID, customName, baseFunctionName, partialInputs);
                ((ICommunicationObject)service).Close();
                return success;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return false;
        }
        public bool SaveWorkflow(string name, string data)
        {
            try
            {
                service = factory.CreateChannel();
                // The workflow's data is sent as a single string under the given name.
                bool success = service.SaveWorkflow(UUID, name, data);
                ((ICommunicationObject)service).Close();
                return success;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            return false;
        }
        public ProcessDto[] GetFinishedBackgroundProcesses()
        {
            try
            {
                service = factory.CreateChannel();
                var processes = service.GetFinishedBackgroundProcesses(UUID);
                ((ICommunicationObject)service).Close();
                return processes;
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
            // An empty array on failure, so callers can iterate without a null check.
            return new ProcessDto[0];
        }
        #endregion

        #region ClientPreferences
        public bool IsHeaderRowInsertsEnabled()
        {
            // On by default when the preference is absent.
            return Preferences.GetBooleanProperty("Helium.Client.EnableHeaderRowInserts", true);
        }

        public bool IsMultipleColumnSelectionEnabled()
        {
            // On by default when the preference is absent.
            return Preferences.GetBooleanProperty("Helium.Client.AllowMultipleColumSelection", true);
        }
        public string GetUserPreferenceFileName()
        {
            return Preferences.UserPreferenceFileName;
        }
        public void ReloadUserPreferences()
        {
            // Replaces the preferences field. Earlier references to the old object still see the
            // old values.
            preferences = new Preferences(Preferences.UserPreferenceFileName);
        }
        #endregion
        #region custom functions

        public void DeletePartialFunction(string name)
        {
            try
            {
                service = factory.CreateChannel();
                // Failures are ignored. EditPartialFunction relies on this before saving its
                // temporary copy.
                service.DeletePartialFunction(UUID, name);
                ((ICommunicationObject)service).Close();
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
        }

        public void DeleteWorkflow(string name)
        {
            try
            {
                service = factory.CreateChannel();
                // Failures are ignored.
                service.DeleteWorkflow(UUID, name);
                ((ICommunicationObject)service).Close();
            }
            catch
            {
                ((ICommunicationObject)service).Abort();
            }
        }


        #endregion

        #region Data Management Methods

        internal void SaveLastUsedData(FunctionDto function, HeliumDataDto[] data)
        {
            LastUsedData.Save(function, data);
        }

        internal void LoadLastUsedData(FunctionDto function, HeliumDataDto[] data)
        {
            LastUsedData.Load(function, data);
        }

        /// <summary>
        /// Replaces PartialInputs with one item per input parameter, followed by the existing
        /// non-null partial values. Two inputs, empty data and one non-null partial give three
        /// items.
        /// </summary>
        internal void MapPartialFunctionData(FunctionDto function, HeliumDataDto[] data)
        {
            List<HeliumDataDto> dataAndPartialInputs = new List<HeliumDataDto>();
            for (int i = 0; i < function.InputParameters.Length; i++)
            {
                // With no data, each parameter gets an empty item of its first allowed type.
                // Otherwise data[i] is used, so data needs at least one entry per parameter.
                if (data.Length == 0)
                {
                    dataAndPartialInputs.Add(Instance.CreateHeliumData(function.InputParameters[i].DataTypes[0].TypeName, function.InputParameters[i].Name));
                }
                else
                {
                    dataAndPartialInputs.Add(data[i]);
                }
            }
            // add in the parameters that have partial data guesses
            for (int i = 0; i < function.PartialInputs.Length; i++)
            {
                HeliumDataDto dataInput = function.PartialInputs[i];
                if (dataInput != null)
                {
                    // Existing partial values are rebuilt through CreateHeliumData, which
                    // refreshes their DataType from the cache and copies their values.
                    dataAndPartialInputs.Add(Instance.CreateHeliumData(dataInput.DataType.TypeName, dataInput.Name, dataInput.Data));
                }
            }
            function.PartialInputs = dataAndPartialInputs.ToArray();
        }
        internal void LoadPartialFunctionData(FunctionDto function, HeliumDataDto[] data)
        {
            for (int i = 0; i < function.PartialInputs.Length; i++)
            {
                // Only empty slots are filled, from the same index of data; slots beyond data's
                // length stay null.
                if (function.PartialInputs[i] == null && data.Length > i)
                {
                    HeliumDataDto dataDto = data[i];
                    if (dataDto != null) //we have data that is no longer null lets save it
                        function.PartialInputs[i] = dataDto;
                }
            }
        }

        #endregion

        #region Workflow Support

        public void StartWorkflowRecording()
        {
            // Clearing here means each recording starts from an empty list.
            workflowSteps.Clear();
            recordingWorkflow = true;
        }

        public void StopWorkflowRecording()
        {
            recordingWorkflow = false;

            // Function names are joined with "|", so recording Sort then Filter gives
            // "Sort|Filter".
            string workflowInfo = string.Join("|", workflowSteps.Select(f => f.Name).ToArray());

            // show a dialog so the user can copy the workflow info
            WorkflowInfoDialog wid = new WorkflowInfoDialog(workflowInfo);
            wid.StartPosition = FormStartPosition.CenterParent;
            // The dialog is shown modally without an owner window.
            wid.ShowDialog();
        }

        #endregion
    }

}
