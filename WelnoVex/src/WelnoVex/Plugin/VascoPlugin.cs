using System;
using System.Collections.Generic;

namespace WelnoVex.Plugin
{
    /// <summary>
    /// The MEF contract every plug-in exports; the loader composes its instances.
    /// </summary>
    public abstract class VascoPlugin
    {
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract string Namespace { get; }
        public abstract Guid PluginGuid { get; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// The load-on-start choice of the plug-in list, read by the ribbon.
        /// </summary>
        public bool LoadOnStartup { get; set; }

        public string Version => GetType().Assembly.GetName().Version.ToString();

        public virtual string StartupMessage => null;

        public virtual HashSet<string> VascoTabs()
        {
            return null;
        }

        public virtual object GetData()
        {
            return null;
        }

        public virtual object GetSummaryData()
        {
            return null;
        }

        public abstract void Initialize(object parameters);
        public abstract void Uninitialize();
    }
}
