using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Linq;

namespace Lanvinia.Helium.Common
{
  /// <summary>
  /// IHeliumService defines the primary functional interface to the Helium Server product.
  /// This interface is available as a contract for the WS* dual binding and the BasicHttp classic service bindings.  The
  /// REST interface supports a subset of this service that is used to interface with the Helium Web Client.
  /// There are several healthy strategies to designing a generic interface for utilizing the functionality of the
  /// Helium Server. (see following paragraphs for a list of strategies).
  /// 
  /// The recommended approach/strategy for interacting with this interface is:
  /// 
  /// 1) call GetMatchingFunctions to get a list of functions that match the types of data that a user or process has at their
  /// disposal.  The function processes should be grouped into 'available functions' and 'partially available functions'.
  /// Partially available functions do not have all of their function inputs defined/available.
  /// 
  /// 2) call GetParameterMapping when user or process selects a function to run.  If the function is a partial function
  /// then the mapping that is returned may not be complete.  In that case the user and/or process needs to identify a data
  /// type that is missing from the mapping and then call GetMatchingFunctions again with the extra data type to refine the
  /// selection of functions that are available and partially available.  
  /// 
  /// 3) call CreateProcess with the valid data determined by calling GetParameterMapping.  CreateProcess will return a client handle to
  /// the memory footprint on the server that defines the process that will be run.  The partially initialized process may
  /// then be updated locally (i.e. user interface is updating as values aquired) or with further calls to GetParameterMapping
  /// and CreateProcess.
  /// 
  /// 4) once a process is determined to be initialized using the CreateProcess function return value you may call StartProcess 
  /// or StartProcessAndWaitForCompletion.  In addition the process handle can be used for polling type functions:
  /// 
  /// 5) GetProcessStatus - gets the status of the process
  /// 
  /// 6) GetProcessInputs or GetProcessOutputs - gets the data associated with the process.  These methods can be used to
  /// get partial arrays of data using the offset and count fields.  Workflow functions support progressively available output
  /// data.  Polling type methods would normally need to be able to get progressive partial results so that visual update 
  /// elements for the user can be enhanced with progressive results.
  /// 
  /// 7) CancelProcess - once a background process has been started this function can be used to terminate the process before
  /// it completes.  Note that it is possible for some functions to continue to run on the server for a limited time - functions
  /// that are not cancellable will stop consuming resources at this point.
  /// 
  /// 8) When finished with the pid the calling party should call DeleteProcess to clear away the memory footprint on the server.
  /// The server will employ a memory retension policy to clean processes away if they are not called to dispose of the resources
  /// used by the process function.  
  /// 
  /// 9) if called on a process that is running then CreateProcess and CreateProcessAndRunToCompletion will return an error.  
  /// The recommended way to determine the running status is to call GetProcessStatus
  /// </summary>

  /// <summary>
  /// This interface is published as a client/server interface for the Windows Communication Foundation
  /// </summary>
  [ServiceContract(Namespace = "http://ceibasolutions.com")]
  public interface IHeliumService :
    IHeliumSharedService
  {
    /// <summary>
    /// Adds or replaces the passed config function
    /// </summary>
    /// <param name="configFunction"></param>
    /// <returns></returns>
    [OperationContract]
    bool AddOrReplaceConfigFunction(FunctionDto configFunction);

    /// <summary>
    /// Removes the passed config function from the pool of available functions
    /// </summary>
    /// <param name="configFunction"></param>
    /// <returns></returns>
    [OperationContract]
    bool DeleteConfigFunction(FunctionDto configFunction);

    /// <summary>
    /// Gets a list of function descriptors based on the passed data descriptors.
    /// GetMatchingFunctions defines the core algorithm of the Helium Server.
    /// In order to grow program workflow and to allow ease of use of that flow
    /// we need to allow for expanded pools of functions.
    /// The idea behind the GetMatchingFunctions method is to enable a workflow by 
    /// which we can guide a user to construct a program.  The method allows the
    /// service to discover functions that are a good (and well formed) fit for the
    /// data types passed in the dataDescriptors.  Supplementary code on the server
    /// side will also indicate when a new data descriptor would 'close' slots on 
    /// partially mapped functions.  This would mean that some functions completely
    /// match the passed data descriptors, while other functions would be closer to
    /// complete.  We would normally expect that a client program would want to list
    /// the partially mapped functions to the user after informing the user that
    /// specifying more inputs could result in selection of a partially mapped function
    /// and that inputs definitions on the partial function would be partially mapped or
    /// the user might wish to refine the selection by providing more named data in 
    /// order to 'close' data slots for partial functions.
    /// </summary>
    /// <param name="uuid">
    /// Each counterparty to a process has a concept of a key or identifier.  The counterparty
    /// may provide their own guid to the server for this purpose.  A server
    /// generated key can be used to allow assignment of server resources to an account or person.
    /// </param>
    /// <param name="clientId">
    /// Helium subsystem level identifier.  For example Workflow Designer has a different id
    /// than Data Manager and Web API.  This allows us to cross reference how usage has happened
    /// from different quarters.
    /// </param>
    /// <param name="dataDescriptors">
    /// DataDto array of objects.  This allows the server to return functions or functions that partially
    /// match the passed set of dataDescriptors.
    /// </param>
    /// <returns>List of functions that either wholly match the passed set of dataDescriptors
    /// or define functions that may match when one or more additional dataDescriptors are passed to
    /// the service.</returns>
    [OperationContract]
    FunctionDto[] GetMatchingFunctions(string uuid, string clientId, params DataDescriptorDto[] dataDescriptors);

    /// <summary>
    /// Gets a list of all available functions from the server.  There is a flag to indicate
    /// if functions that have a visibility property of false should be returned.  
    /// </summary>
    /// <param name="uuid"></param>
    /// <param name="clientId"></param>
    /// <param name="includeInvisible"></param>
    /// <returns></returns>
    [OperationContract]
    FunctionDto[] GetAllFunctions(string uuid, string clientId, bool includeInvisible);

    /// <summary>
    /// Given a set of inputs that may match a given function, return a mapping for a desired function.
    /// The method allows separate string names to be associated with each input that may match a given
    /// function.  This method allows the user to select a function, run it and then view its results.
    /// The method also provides Partial Function support.  In the event that the data types passed 
    /// create a situation where the parameter mapping has been partial discovered, an 
    /// incomplete mapping will be returned.  Clients are then encouraged to ask the user for
    /// an option that will close the mapping
    /// </summary>
    /// <param name="uuid">key or identifier</param>
    /// <param name="functionName">name of the function that is being queried</param>
    /// <param name="dataDescriptors">descriptors of the data that is available to map onto the function inputs</param>
    /// <returns>returns a ParameterMapping for required and optional function inputs given the
    /// dataDescriptors</returns>
    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ParameterMappingDto GetParameterMapping(string uuid, string functionName, params DataDescriptorDto[] dataDescriptors);

    /// <summary>
    /// Provided a config function and a set of data descriptors, returns a parameter
    /// mapping that could be used to run the config.  The parameter mapping is not stored
    /// on the server.
    /// </summary>
    /// <param name="configFunction"></param>
    /// <param name="dataDescriptors"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ParameterMappingDto GetConfigParameterMapping(FunctionDto configFunction, params DataDescriptorDto[] dataDescriptors);

    /// <summary>
    /// Defines a process (pid) from the parameter list.  The parameter list
    /// is the steady state assignment of a function to a named parameter.  The
    /// parameter mapping is a one-to-one onto relation of the named parameters.
    /// This implies that when data is assigned to a functions parameters that
    /// it achieves the same references as if the function were being called
    /// manually.  The passed string array returns a handle that is mapped
    /// to a local in-memory process.  The server may have constraints of
    /// concurrent functions that are being run.  This allows a client to
    /// discover doubled functions.  All users on the same system would typically
    /// use the same key (or no key).  C# clients typically have their own globally
    /// unique identifier GUID which is managed to overcome this.
    /// </summary>
    /// <param name="uuid">unique user id for an account on the system</param>
    /// <param name="functionName">This is the name of the function that will be run</param>
    /// <param name="clientId"></param>
    /// <param name="data">contains a list HeliumDataDto that each contain a data id string and the data itself</param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ProcessDto CreateProcess(string uuid, string functionName, string clientId, HeliumDataDto[] data);

    /// <summary>
    /// Provided a config function return to create a config process.
    /// </summary>
    /// <param name="configFunction"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    ProcessDto CreateConfigProcess(string uuid, FunctionDto configFunction, string clientId, HeliumDataDto[] data);

    /// <summary>
    /// Requests that a process be started.  If the process is blocking then
    /// the method will not return early.  If the process is not blocking then
    /// the caller will use the GetProcessStatus and GetProcessInputs or
    /// GetProcessOutputs methods to determine if the process has finished.
    /// </summary>
    /// <param name="pid"></param>
    [OperationContract]
    void StartProcess(int pid);

    /// <summary>
    /// Allows a client to cancel background processes.  Partial functions
    /// may have already initialized other background processes.  This method
    /// returns a ProcessDto that contains the running state of the
    /// returned process handle.
    /// </summary>
    /// <param name="pid"></param>
    /// <returns></returns>
    [OperationContract]
    ProcessDto CancelProcess(int pid);

    /// <summary>
    /// This method should be called immediately after any call to a method that
    /// returns a ProcessDto.  It allows the client to check up on a process.
    /// </summary>
    /// <param name="pid">The process to get the meta-data (status) of</param>
    [OperationContract]
    ProcessDto GetProcessStatus(int pid);

    /// <summary>
    /// Gets the input values of a process.  The process may or may not have been run.
    /// This is primarily useful if you wish to run a process and to determine the input
    /// parameter mapping.  Sometimes input parameter mapping should be recomputed given
    /// partial outputs from a background process.  In this case it would be useful to
    /// call this method with an offset (zero base int index into the inputs array) and
    /// a count value.  The default is to return int.Max() count values if the actual
    /// function had greater than int.Max() values.
    /// </summary>
    /// <param name="pid">the process handle of the process you wish to query</param>
    /// <returns>An array of HeliumDataDto that contains the data types, names
    /// and data values of this process.</returns>
    [OperationContract]
    HeliumDataDto[] GetProcessInputs(int pid, int offset = 0, int count = int.MaxValue);

    /// <summary>
    /// Gets the output values of a process.  The process may or may not have been run.
    /// This is primarily useful if you background processes must be managed by
    /// a client.  The operation works much like the GetProcessInputs method.
    /// Partial results are available and the offset and count operations allow
    /// a client to get small sections of data.  This can be useful for large
    /// data arrays and for large data elements like large images (tifs, jpgs, 3D data)
    /// </summary>
    /// <param name="pid">the process handle of the process you wish to query</param>
    /// <returns>An array of HeliumDataDto that contains the data types, names
    /// and data values of this process.</returns>
    [OperationContract]
    HeliumDataDto[] GetProcessOutputs(int pid, int offset = 0, int count = int.MaxValue);

    /// <summary>
    /// Creates a process from the passed parameters and runs the process to completion
    /// on the server.  The method is almost the same as calling CreateProcess followed
    /// by StartProcess.  Except that the method does not depend on the internal Helium
    /// Server to implement a real-time timout, but instead relies on the caller to
    /// specify a short enough timeout so that the clients do not time themselves out.
    /// </summary>
    /// <param name="uuid">unique user id for an account on the system</param>
    /// <param name="functionName">This is the name of the function that will be run</param>
    ///<param name="clientId"></param>
    /// <param name="data">contains a list of names used for parameters and the data itself</param>
    /// <returns></returns>
    [OperationContract]
    HeliumDataDto[] CreateProcessAndRunToCompletion(string uuid, string functionName, string clientId, HeliumDataDto[] data, int timeout = 0);

    /// <summary>
    /// Creates a config process and runs it to completion
    /// </summary>
    /// <param name="function"></param>
    /// <param name="data"></param>
    /// <param name="timeout"></param>
    /// <returns></returns>
    [OperationContract]
    HeliumDataDto[] CreateConfigProcessAndRunToCompletion(string uuid, FunctionDto function, string clientId, HeliumDataDto[] data, int timeout = 0);

    /// <summary>
    /// Gets the binary for a specified custom function dialog.
    /// </summary>
    /// <param name="dialogName"></param>
    /// <returns></returns>
    [OperationContract]
    byte[] GetAssemblyForDialog(string dialogName);

    /// <summary>
    /// Releases and clears away a process handle on the server.  If the caller
    /// forgets to perform this task then the server will eventually run a policy
    /// that removes non-running process handles.
    /// </summary>
    /// <param name="pid"></param>
    [OperationContract]
    void DeleteProcess(int pid);

    /// <summary>
    /// Gets a specific fully defined function descriptor by-name
    /// </summary>
    /// <param name="name"></param>
    /// <returns>The matching function descriptor, or null</returns>
    [OperationContract]
    FunctionDto GetFunctionByName(string uuid, string name);

    /// <summary>
    /// Gets a specific partial function by-name
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    [OperationContract]
    FunctionDto GetPartialFunctionByName(string uuid, string name, string baseFunctionName);

    /// <summary>
    /// Gets a specific workflow function by-name
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    [OperationContract]
    FunctionDto GetWorkflowByName(string uuid, string name);

    /// <summary>
    /// Get the binary blob representing a specific data editor
    /// </summary>
    /// <param name="editorName"></param>
    /// <returns></returns>
    [OperationContract]
    byte[] GetAssemblyForEditor(string editorName);

    /// <summary>
    /// Given a typName get a list of editor names associated with the type name
    /// </summary>
    /// <param name="typeName"></param>
    /// <returns></returns>
    [OperationContract]
    string[] GetEditorNamesForType(string typeName);

    /// <summary>
    /// Registration function which enables user's accounts to be identified and authenticated.  The
    /// user is responsible to manage their key which they will provide on future calls.  The server
    /// may manage resources on a per user basis and hence it is important for a registered client
    /// to provide a combined clientid and key value.
    /// </summary>
    /// <param name="uuid"></param>
    /// <param name="userattributes"></param>
    [OperationContract]
    void RegisterUniqueUserIdentifier(string uuid, string userattributes);

    /// <summary>
    /// Calls the server and instigates a reload of all plugged in custom assemblies.  The
    /// server also checks to see if any of the assemblies that depend on the server have
    /// been updated and the the server will only call update if needed.  As in the
    /// case where a user either moves custom assemblies around, or pushes a new one to
    /// the server, this call is likely needed to get the server to recognize its new
    /// function.
    /// </summary>
    [OperationContract]
    void LoadPlugins();

    /// <summary>
    /// Any user can pass a uuid so the user's private plugins can be reloaded if necessary.
    /// </summary>
    /// <param name="uuid"></param>
    [OperationContract]
    void LoadUserPlugins(string uuid);

    /// <summary>
    /// Save a partial function
    /// </summary>
    /// <param name="name"></param>
    /// <param name="baseFunctionName"></param>
    /// <param name="partialInputs"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    bool SavePartialFunction(string uuid, string name, string baseFunctionName, HeliumDataDto[] partialInputs);

    /// <summary>
    /// Save a workflow
    /// </summary>
    /// <param name="name"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [OperationContract]
    [WebInvoke(BodyStyle = WebMessageBodyStyle.WrappedRequest)]
    bool SaveWorkflow(string uuid, string name, string data);

    /// <summary>
    /// Gets a list of processes that were run in the background that have finished
    /// or been cancelled since the last time this function was called.  For each process
    /// in the returned list, the processes Outputs will already have been run.  This method
    /// should be called to trigger results to be written out or delivered to external
    /// subscribers.  Note that when server called through WaitForFinishedProcess(int pid)
    /// then any processes including the process requested - will be removed from the
    /// list of finished background processes - because they will explicitly or implicitly
    /// have had their outputs called.
    /// </summary>
    /// <returns></returns>
    [OperationContract]
    ProcessDto[] GetFinishedBackgroundProcesses(string uuid);

    /// <summary>
    /// Delete a partial function
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    [OperationContract]
    void DeletePartialFunction(string uuid, string name);

    /// <summary>
    /// Delete a workflow
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    [OperationContract]
    void DeleteWorkflow(string uuid, string name);

    /// <summary>
    /// Returns a list of all relative paths of the dependent files for this service
    /// </summary>
    /// <returns></returns>
    [OperationContract]
    string[] GetDependentFilePaths();

    /// <summary>
    /// Returns the binary data for a specific dependent file
    /// </summary>
    /// <param name="relativePath"></param>
    /// <returns></returns>
    [OperationContract]
    byte[] GetDependentFile(string relativePath);

    /// <summary>
    /// Returns the version this server is running.
    /// </summary>
    /// <returns></returns>
    [OperationContract]
    string GetPublishedVersion();

    /// <summary>
    /// Restarts the service. 
    /// </summary>
    [OperationContract]
    void RestartService();

    /// <summary>
    /// Returns true if the service is up. 
    /// </summary>
    /// <returns></returns>
    [OperationContract]
    Boolean PingService();

    /// <summary>
    /// Checks whether this system's default language set in the preferences database
    /// has changed. If so, gets assemblies pertaining to the new language and sends
    /// it as part of a new Plugin object.
    /// </summary>
    /// <param name="uuid">Association unique user ID</param>
    [OperationContract]
    void CheckSystemPreferenceUpdate(string uuid);
  }
}
