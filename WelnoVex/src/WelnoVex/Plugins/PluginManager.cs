/*
 * Keeps one shared, lazily built list of the plug-ins that PluginLoader finds under PluginPath.
 * Setting the path clears the list, so the next GetVascoPlugins call searches again, and
 * FindVascoPlugin looks names up in that list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VASCO.Plugins;
using WelnoVex.Plugin;

namespace WelnoVex.Plugins
{
    /// <summary>
    /// Holds the plug-ins the loader finds in PluginPath; they are looked up once per path.
    /// </summary>
    public class PluginManager
    {
        public static PluginManager Instance { get; } = new PluginManager();

        private List<VascoPlugin> plugins;
        private string pluginPath;

        public string PluginPath
        {
            get { return pluginPath; }
            set
            {
                pluginPath = value;
                // Dropping the cached list makes the next GetVascoPlugins call search the new
                // path.
                plugins = null;
            }
        }

        public IEnumerable<VascoPlugin> GetVascoPlugins()
        {
            // A missing folder gives an empty list, which is cached like a found one.
            if (plugins == null)
                plugins = Directory.Exists(PluginPath) ? new PluginLoader().FindPlugins(PluginPath).ToList() : new List<VascoPlugin>();
            return plugins;
        }

        public VascoPlugin FindVascoPlugin(string name)
        {
            return GetVascoPlugins().FirstOrDefault(p => p.Name == name);
        }
    }
}
