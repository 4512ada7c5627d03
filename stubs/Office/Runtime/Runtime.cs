// Stands in for the VSTO runtime types the add-in names (Microsoft.VisualStudio.Tools.Applications.Runtime),
// plus IStartup: the one interface through which a host runs an add-in's life cycle.
using System;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>Marks the class the host creates and starts (the add-in's ThisAddIn).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class StartupObjectAttribute : Attribute
    {
        public StartupObjectAttribute(int index)
        {
        }
    }

    /// <summary>Marks data kept in a document's data cache.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class CachedAttribute : Attribute
    {
    }

    /// <summary>A document's data cache (an add-in has none).</summary>
    public interface ICachedDataProvider
    {
        bool IsCacheInitialized { get; }
        void FillCachedData(object hostItem);
        void StartCaching(object hostItem, string memberName);
        void StopCaching(object hostItem, string memberName);
        bool IsCached(object hostItem, string memberName);
        bool NeedsFill(object hostItem, string memberName);
    }

    /// <summary>
    /// How a host runs an add-in (an AddInBase created with the host's Factory and a service
    /// provider giving the Excel Application), in VSTO's order: Initialize, InitializeDataBindings,
    /// CreateRibbonObjects (the ribbons, loaded), RequestComAddInAutomationService (the object
    /// offered to other programs), FinishInitialization (raises Startup); OnShutdown at the end.
    /// </summary>
    public interface IStartup
    {
        void Initialize();
        void InitializeDataBindings();
        IRibbonExtension[] CreateRibbonObjects();
        object RequestComAddInAutomationService();
        void FinishInitialization();
        void OnShutdown();
    }
}
