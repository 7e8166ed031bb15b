using WelnoVex.Plugin;

namespace RalraRa.Plugins
{
    /// <summary>
    /// Base of the plug-ins that work on Visio; Initialize gets a VascoPluginVisioParameters.
    /// </summary>
    public abstract class RalraRaPlugins : VascoPlugin
    {
        public static ZenmerexAddIn VascoAddIn { get; set; }
    }

    public class VascoPluginVisioParameters : VascoPluginParameters
    {
        public Microsoft.Office.Tools.Factory factory;
        public ZenmerexAddIn vascoAddIn;
        public Microsoft.Office.Tools.Ribbon.RibbonMenu pluginMenu;
    }
}
