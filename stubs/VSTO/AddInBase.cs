// Stand-in for the VSTO add-in runtime: the add-in base class that VSTO's generated ThisAddIn
// derives from, the factory handing out the ribbon factory, and the entry-point interfaces
// through which a host (VSTO, here stubs/VisioHost) starts and stops the add-in and gets its
// ribbons.
using System;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.VisualStudio.Tools.Applications.Runtime;

namespace Microsoft.VisualStudio.Tools.Applications.Runtime
{
    /// <summary>The calls the host makes, in this order, to start an add-in and to stop it.</summary>
    public interface IEntryPoint
    {
        void Initialize(IServiceProvider hostContext);
        void InitializeDataBindings();
        void FinishInitialization();
        void OnStartup();
        void OnShutdown();
    }
}

namespace Microsoft.Office.Tools
{
    public interface IAddInExtension : IEntryPoint
    {
        IRibbonExtension[] CreateRibbonObjects();
    }

    /// <summary>Hands out the ribbon factory, as Globals.Factory does in a VSTO add-in.</summary>
    public class Factory
    {
        private readonly RibbonFactory _ribbonFactory = new RibbonFactory();

        public RibbonFactory GetRibbonFactory() => _ribbonFactory;
    }

    public abstract class AddInBase : IAddInExtension
    {
        private IServiceProvider _hostContext;

        protected AddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            _hostContext = serviceProvider;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        /// <summary>The host's object of that type (the Visio Application), from the host's service provider.</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie) => (T)_hostContext.GetService(type);

        protected virtual void Initialize() { }
        protected virtual void InitializeDataBindings() { }
        protected virtual void FinishInitialization() { }
        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);
        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        /// <summary>One of each ribbon class of the add-in's assembly, as VSTO finds them by default.</summary>
        protected virtual IRibbonExtension[] CreateRibbonObjects() => GetType().Assembly.GetTypes()
            .Where(t => typeof(RibbonBase).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
            .Select(t => (IRibbonExtension)Activator.CreateInstance(t)).ToArray();

        void IEntryPoint.Initialize(IServiceProvider hostContext)
        {
            _hostContext = hostContext ?? _hostContext;
            Initialize();
        }

        void IEntryPoint.InitializeDataBindings() => InitializeDataBindings();
        void IEntryPoint.FinishInitialization() => FinishInitialization();
        void IEntryPoint.OnStartup() => OnStartup();
        void IEntryPoint.OnShutdown() => OnShutdown();
        IRibbonExtension[] IAddInExtension.CreateRibbonObjects() => CreateRibbonObjects();
    }
}

namespace Microsoft.Office.Core
{
    public interface IRibbonUI
    {
        void ActivateTab(string ControlID);
    }

    public enum RibbonControlSize
    {
        RibbonControlSizeLarge = 1
    }
}
