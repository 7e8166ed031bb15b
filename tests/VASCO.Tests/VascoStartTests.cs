using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Tools;
using Microsoft.Office.Tools.Ribbon;
using Xunit;

namespace VASCO.Tests
{
    /// <summary>
    /// Starts VASCO's ThisAddIn on the Visio stand-in as VSTO does, in an application domain of its
    /// own: RalraRa's Globals take one add-in per domain, and RalraRaTests has its own.
    /// </summary>
    public class VascoStartTests
    {
        public class Start : MarshalByRefObject, IServiceProvider
        {
            private readonly Microsoft.Office.Interop.Visio.Application _app = new Microsoft.Office.Interop.Visio.Application();

            public object GetService(Type serviceType) => _app;

            /// <summary>What the start set up, one "name=value" a line.</summary>
            public string[] Run()
            {
                var thisAddIn = new ThisAddIn(new Factory(), this);
                IAddInExtension entry = thisAddIn;
                entry.Initialize(this);
                var ribbon = (MainRibbon)entry.CreateRibbonObjects().Single();
                entry.FinishInitialization();
                ribbon.PerformLoad();

                var addIn = RalraRa.Globals.VascoAddIn;
                var manager = WelnoVex.Plugins.PluginManager.Instance;
                var fields = typeof(MainRibbon).GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
                RibbonControl Control(string name) => (RibbonControl)fields.Single(f => f.Name == name).GetValue(ribbon);
                return new[]
                {
                    "addIn=" + (addIn != null && addIn == thisAddIn.VascoAddIn && RalraRa.Globals.Application == _app),
                    "initialized=" + addIn.IsInitialized,
                    "licence=" + (addIn.Licence == null ? "none" : "loaded"),
                    "version=" + addIn.Version,
                    "pluginPath=" + (manager.PluginPath == Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins")),
                    "plugins=" + manager.GetVascoPlugins().Count(),
                    "commands=" + fields.Count(f => f.FieldType.Namespace == "RalraRa.Commands" && f.GetValue(ribbon) != null),
                    "newDocument=" + Control("NewVascoDocumentButton").Enabled,
                    "addProcess=" + Control("AddSerialProcessButton").Enabled,
                };
            }
        }

        [Fact]
        public void StartSetsUpTheAddInWithoutLicence()
        {
            var setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ApplicationBase = Path.GetDirectoryName(new Uri(typeof(Start).Assembly.CodeBase).LocalPath);
            setup.ShadowCopyFiles = "false";
            var domain = AppDomain.CreateDomain("VASCO start", null, setup);
            try
            {
                var start = (Start)domain.CreateInstanceAndUnwrap(typeof(Start).Assembly.FullName, typeof(Start).FullName);
                Assert.Equal(new[]
                {
                    "addIn=True", "initialized=True", "licence=none", "version=3.18.0", "pluginPath=True",
                    // No plug-in is built into the tests' folder; the twelve commands are made
                    // on the ribbon's Load; without a document only New is enabled.
                    "plugins=0", "commands=12", "newDocument=True", "addProcess=False",
                }, start.Run());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
