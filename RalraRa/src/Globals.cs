/*
 * Holds process-wide static state for the add-in: the add-in object and Visio application, each
 * set once, plus the ribbon and a change event. Active namespaces and property tabs are rebuilt
 * from the enabled plugins on every read, each starting with "Vasco".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Tools.Ribbon;
using WelnoVex.Plugins;

namespace RalraRa {
  using Visio = Microsoft.Office.Interop.Visio;

  public class Globals {
    private static ZenmerexAddIn _VascoAddIn;
    private static Visio.Application _Application;
    public static RibbonBase Ribbon { get; set; }
    public static System.EventHandler<EventArgs> ActiveNamespacesChanged;

    private Globals() { }

    public static ZenmerexAddIn VascoAddIn {
      get => _VascoAddIn;
      set {
        // Once a non-null value is stored, any further assignment throws NotSupportedException;
        // storing null leaves the slot open.
        if (_VascoAddIn == null)
          _VascoAddIn = value;
        else throw new NotSupportedException();
      }
    }

    /// <summary>
    /// Null until VascoAddIn has been set.
    /// </summary>
    public static IShapeFactory ShapeFactory => _VascoAddIn?.ShapeFactory;

    public static Visio.Application Application {
      get => _Application;
      set {
        if (_Application == null)
          _Application = value;
        else throw new NotSupportedException();
      }
    }

    public static HashSet<string> ActiveNamespaces {
      get {
        // A set, so a plugin declaring "Vasco" or a repeated namespace adds nothing.
        var activeNamespaces = new HashSet<string> {"Vasco"};
        foreach (var plugin in PluginManager.Instance.GetVascoPlugins()) {
          if (plugin.IsEnabled) {
            activeNamespaces.Add(plugin.Namespace);
          }
        }
        return activeNamespaces;
      }
    }

    public static List<string> ActivePropertyTabs {
      get {
        // Unlike the namespaces, duplicate tab names are kept.
        var tabNames = new List<string> {"Vasco"};
        foreach (var plugin in PluginManager.Instance.GetVascoPlugins()) {
          if (plugin.IsEnabled && plugin.VascoTabs() != null) {
            tabNames.AddRange(plugin.VascoTabs().ToList());
          }
        }
        return tabNames;
      }
    }

    public static void ClearActiveNamespacesChanged() {
      ActiveNamespacesChanged = null;
    }
  }
}
