using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using RalraRa;
using RalraRa.Config;
using RalraRa.Plugins;
using WelnoVex;
using WelnoVex.Plugin;
using WelnoVex.Plugins;

namespace VASCO
{
    public partial class ThisAddIn
    {
        public ZenmerexAddIn VascoAddIn { get; private set; }

        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            LOG.Setup("Level.Info");
            VascoAddIn = new ZenmerexAddIn(this.Application, this, new ShapeFactory());
            RalraRa.Globals.VascoAddIn = VascoAddIn;

            string licenceFile = Path.Combine(Configuration.Path, "licence.xml");
            if (File.Exists(licenceFile))
            {
                var licence = new XmlDocument();
                licence.Load(licenceFile);
                VascoAddIn.Licence = licence;
            }
            else
            {
                LOG.Info("No licence found at " + licenceFile);
            }
            var info = typeof(ZenmerexAddIn).Assembly.GetCustomAttribute<PluginInfoAttribute>();
            VascoAddIn.Version = $"{info.VersionMajor}.{info.VersionMinor}.{info.VersionBuild}";

            // The core fields are read like a plug-in's: from the workbook the licence names for
            // the namespace "Vasco", and only with the hash it gives.
            var core = (XmlElement)VascoAddIn.Licence?.SelectSingleNode("/Licencse/Plugins/Plugin[Namespace=\"Vasco\"]");
            if (core == null)
            {
                LOG.Info("No licence for Vasco: the core fields stay off");
            }
            else if (Configuration.Instance.Read(Path.Combine(Configuration.Path, core["Config"].InnerText), core["Hash"].InnerText, "Vasco"))
            {
                WelnoVex.Models.ModelBase.recompileNameSpace("Vasco");
            }

            // Plug-ins saved as enabled in the registry are loaded as the plug-in dialog loads them.
            PluginManager.Instance.PluginPath = Configuration.PluginPath;
            foreach (var plugin in PluginManager.Instance.GetVascoPlugins().OfType<RalraRaPlugins>())
            {
                if (Utilities.ReadRegistryKey(plugin.Name) == null)
                    continue;
                plugin.LoadOnStartup = true;
                Globals.Ribbons.MainRibbon.InitializePlugin(plugin);
            }

            VascoAddIn.IsInitialized = true;
            // A VASCO window activated while starting was kept until now.
            if (VascoAddIn.ActiveZenmerexDocument != null)
                VascoAddIn.AttachZenmerexDocument();
        }

        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
            foreach (var plugin in PluginManager.Instance.GetVascoPlugins().Where(p => p.IsEnabled))
            {
                plugin.Uninitialize();
            }
            Utilities.StencilDocuments.CloseAll();
        }

        protected override Microsoft.Office.Tools.Ribbon.IRibbonExtension[] CreateRibbonObjects()
        {
            return new Microsoft.Office.Tools.Ribbon.IRibbonExtension[] { new MainRibbon() };
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
