// Stands in for VSTO's AddInBase (Microsoft.Office.Tools): the base of ThisAddIn, whose life cycle a
// host runs through IStartup.
using System;
using System.Linq;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.Office.Tools
{
    public abstract class AddInBase : IStartup
    {
        private readonly Factory factory;
        private readonly IServiceProvider serviceProvider;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider)
        {
            this.factory = factory;
            this.serviceProvider = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>Add-ins keep no document data cache, so this is null.</summary>
        protected ICachedDataProvider DataHost => null;

        protected virtual void Initialize()
        {
        }

        protected virtual void InitializeDataBindings()
        {
        }

        protected virtual void FinishInitialization()
        {
        }

        protected virtual void OnStartup()
        {
            Startup?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnShutdown()
        {
            Shutdown?.Invoke(this, EventArgs.Empty);
        }

        protected virtual object RequestComAddInAutomationService()
        {
            return null;
        }

        /// <summary>The ribbons (Visual Designer) the add-in shows.</summary>
        protected virtual IRibbonExtension[] CreateRibbonObjects()
        {
            return new IRibbonExtension[0];
        }

        /// <summary>The host's object of that type (the Excel Application), from the service provider.</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie)
        {
            return (T)serviceProvider.GetService(type);
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        void IStartup.Initialize() => Initialize();

        void IStartup.InitializeDataBindings() => InitializeDataBindings();

        /// <summary>Hands the ribbons to the factory (where GetRibbon finds them) and raises their Load.</summary>
        IRibbonExtension[] IStartup.CreateRibbonObjects()
        {
            IRibbonExtension[] ribbons = CreateRibbonObjects();
            factory.GetRibbonFactory().Ribbons.AddRange(ribbons.OfType<RibbonBase>());
            foreach (RibbonBase ribbon in ribbons.OfType<RibbonBase>())
            {
                ribbon.OnLoad();
            }
            return ribbons;
        }

        object IStartup.RequestComAddInAutomationService() => RequestComAddInAutomationService();

        void IStartup.FinishInitialization() => FinishInitialization();

        void IStartup.OnShutdown() => OnShutdown();
    }
}
