/*
 * Discovers plugins with MEF by scanning a directory tree for DLLs and importing every exported
 * VascoPlugin into the loader's Plugins property. FindPlugins builds a SafeDirectoryCatalog over
 * the directory, composes the loader against it, and logs composition failures and the per-file
 * load errors the catalog gathered while its Parts were read. SafeDirectoryCatalog keeps scanning
 * after a file fails, so one broken assembly does not stop the rest from loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using System.Linq;
using System.IO;
using WelnoVex;
using WelnoVex.Plugin;
using System.ComponentModel.Composition.Primitives;
using System.Reflection;

namespace VASCO.Plugins
{
    public class PluginLoader
    {
        /// <summary>
        /// ComposeParts fills this with all VascoPlugin exports found in the catalog.
        /// </summary>
        [ImportMany]
        private IEnumerable<VascoPlugin> Plugins { get; set; }

        public IEnumerable<VascoPlugin> FindPlugins(string directoryName)
        { 
            // Reset first, so a composition failure returns an empty list rather than earlier
            // results.
            this.Plugins = new List<VascoPlugin>();

            SafeDirectoryCatalog dc = new SafeDirectoryCatalog(directoryName);

            var container = new CompositionContainer(dc);

            try
            {
                container.ComposeParts(this);
            }
            catch (CompositionException compositionException)
            {

                LOG.Error("compositionException in FindPlugins: " + compositionException.ToString());
                return this.Plugins;
            }
            // LoadErrors is filled only while composition reads the catalog's Parts, so it can be
            // checked only after ComposeParts.
            if (dc.LoadErrors.Count > 0)
            {
                string message = String.Format("The following plug-ins could not be loaded: {0}", string.Join(", " + Environment.NewLine, dc.LoadErrors));
                LOG.Error(message);
            }

            return this.Plugins;
        }
    }

    public class SafeDirectoryCatalog : ComposablePartCatalog
    {
        private AggregateCatalog Catalog { get; set; }
        public List<string> LoadErrors { get; set; }
        private string DirectoryPath { get; set; }

        public SafeDirectoryCatalog(string directoryPath)
        {
            DirectoryPath = directoryPath;
            LoadErrors = new List<string>();
        }

        public override IQueryable<ComposablePartDefinition> Parts
        {
            get
            {
                // Each read of Parts rescans the disk, rebuilds the aggregate and adds any errors
                // to LoadErrors again.
                var dlls = Directory.EnumerateFiles(DirectoryPath, "*.dll", SearchOption.AllDirectories);
                this.Catalog = new AggregateCatalog();

                foreach (var currentFileName in dlls)
                {
                    try
                    {
                        var asmCat = new AssemblyCatalog(currentFileName);

                        //Force MEF to load the plugin and figure out if there are any exports
                        // good assemblies will not throw the RTLE exception and can be added to the catalog
                        if (asmCat.Parts.ToList().Count > 0)
                        {
                            this.Catalog.Catalogs.Add(asmCat);
                        }
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // One entry per loader exception, so a single file can add several errors.
                        foreach (var exSub in ex.LoaderExceptions)
                        {
                            LoadErrors.Add(String.Format("Error loading '{0}': {1}", currentFileName, exSub.Message));
                        }
                        // The types of the file that did load still offer their exports.
                        this.Catalog.Catalogs.Add(new TypeCatalog(ex.Types.Where(t => t != null)));
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, such as a DLL that is not a .NET assembly, drops the
                        // whole file with one error.
                        LoadErrors.Add(String.Format("Error loading '{0}': {1}", currentFileName, ex.Message));
                    }
                }

                return this.Catalog.Parts;
            }
        }
    }
}
