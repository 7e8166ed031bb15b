/*
 * Declares empty base types that derive the plugin and its parameters from the host library's
 * types.
 */
using System.Windows;
using WelnoVex.Plugin;

namespace WelviDor.Plugins
{
    public abstract class WelviDorPlugin : VascoPlugin
    {
        protected WelviDorPlugin() : base()
        {
        }
    }

    public class ZenmerexPluginWpfParameters : VascoPluginParameters
    {
        public ZenmerexPluginWpfParameters() : base()
        {
        }
    }
}
