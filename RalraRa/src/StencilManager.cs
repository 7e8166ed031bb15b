/*
 * Opens Visio stencil files through Globals.Application and records each under a caller-chosen key
 * with its full path and open flags. The indexer locates the document by case-insensitive full
 * name among the open documents and reopens it with the stored flags if absent, so UnloadStencil
 * and CloseAll may reopen a stencil before closing it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using WelnoVex;

namespace RalraRa {
  using Visio = Microsoft.Office.Interop.Visio;

  public class StencilManager {
    /// <summary>
    /// Maps unique name to stored path and flags; documents are not held, only located on demand.
    /// </summary>
    private Dictionary<string, StencilDoc> _keyToFilename = new Dictionary<string, StencilDoc>();

    public StencilManager() { }

    public void LoadStencil(string fileName, string uniqueName, bool openHidden) {
      if (!File.Exists(fileName)) {
        LOG.Fatal("Stencil " + fileName + " file does not exist!");
        throw new FileNotFoundException("Stencil " + fileName + " file does not exist!");
      }
      var openArgs = Visio.VisOpenSaveArgs.visOpenDocked | Visio.VisOpenSaveArgs.visOpenDeclineAutoRefresh;
      if (openHidden) {
        openArgs |= Visio.VisOpenSaveArgs.visOpenHidden;
      }
      // Opened before registering, so a failing OpenEx leaves no entry; a null uniqueName opens
      // the stencil untracked, and a repeated name overwrites the earlier entry without closing
      // it.
      Globals.Application.Documents.OpenEx(fileName, (short)openArgs);
          
      if (uniqueName != null) {
        _keyToFilename[uniqueName] = new StencilDoc { FullPath = Path.GetFullPath(fileName), VisOpenSaveArgs = openArgs };
      }
    }

    public void UnloadStencil(string uniqueName) {
      if (!_keyToFilename.ContainsKey(uniqueName)) return;
      this[uniqueName].Close();
      _keyToFilename.Remove(uniqueName);
    }

    public void CloseAll() {
      foreach (var uniqueName in _keyToFilename.Keys) {
        try {
          this[uniqueName].Close();
        } catch (Exception) {
          Trace.TraceWarning("Cannot close document!");
        }
      }
      // Entries are cleared even when some Close calls failed and were only traced.
      this._keyToFilename.Clear();
    }

    public Visio.Document this[string uniqueName] {
      get {
        if (!_keyToFilename.ContainsKey(uniqueName)) {
          return null;
        }
        var fullName = _keyToFilename[uniqueName].FullPath;
        var openArgs = _keyToFilename[uniqueName].VisOpenSaveArgs;
        Visio.Document document = null;
        foreach (Visio.Document doc in Globals.Application.Documents) {
          if (string.Equals(doc.FullName, fullName, StringComparison.OrdinalIgnoreCase)) {
            document = doc;
            break;
          }
        }
        if (document == null) {
          document = Globals.Application.Documents.OpenEx(fullName, (short)openArgs);
        }
        return document;
      }
    }

    private class StencilDoc {
      public string FullPath { get; set; }
      public Visio.VisOpenSaveArgs VisOpenSaveArgs { get; set; }
    }
  }
}
