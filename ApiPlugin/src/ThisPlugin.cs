using System;
using System.ComponentModel.Composition;
using WelnoVex.Plugin;

namespace ApiPlugin
{
    /// <summary>
    /// The MEF export under the VascoPlugin contract lets a composition container discover and
    /// create this plugin.
    /// </summary>
    [Export(typeof(VascoPlugin))]
    public class ThisPlugin : RalraRa.Plugins.RalraRaPlugins, IDisposable
    {
        public override string Description
        {
            get
            {
                return "RESTful API for controlling VASCO.";
            }
        }
        public override string Name
        {
            get
            {
                return "RESTful API Plugin";
            }
        }
        public override string Namespace
        {
            get
            {
                return "Api_Plugin";
            }
        }
        public override Guid PluginGuid
        {
            get
            {
                return Guid.Parse("4F5B1BD1-12C1-4BD2-B24C-8787D6DCE925");
            }
        }

        public static ThisPlugin Instance { get; set; }
        /// <summary>
        /// Expects the parameters to be a VascoPluginVisioParameters; a different type makes the
        /// cast yield null, and reading vascoAddIn then throws.
        /// </summary>
        public override void Initialize(object VascoPluginParameters)
        {
            VascoAddIn = (VascoPluginParameters as RalraRa.Plugins.VascoPluginVisioParameters).vascoAddIn;
            Instance = this;
            int newPort;
            // A missing registry value or one that isn't an integer fails TryParse, so the service
            // keeps its existing port.
            if (int.TryParse(RalraRa.Utilities.ReadRegistryKey("RESTApiPort")?.ToString(), out newPort))
            {
                VascoApiService.ServiceHostPort = newPort;
            }

            // The service starts only after the port has been set, so a port read from the
            // registry takes effect.
            VascoApiService.Start();

            IsEnabled = true;
        }

        public override void Uninitialize()
        {
            VascoAddIn = null;
            Instance = null;
            VascoApiService.Close();
        }

        /// <summary>
        /// Clears the shared references without closing the service, which Uninitialize does.
        /// </summary>
        public void Dispose()
        {
            VascoAddIn = null;
            Instance = null;

        }
    }
}
