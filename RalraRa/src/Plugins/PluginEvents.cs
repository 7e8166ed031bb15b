/*
 * Delegates and argument classes for the add-in's plug-in hooks. Each delegate passes one args
 * object whose public fields carry the model, view model, form, licence XML or marker context
 * concerned.
 */
using System;
using System.Xml;
using WelnoVex.Models;
using WelviDor.ViewModels;
using WelviDor.Views;
using RalraRa.Shapes;

namespace RalraRa.Plugins
{
    public delegate void OnPropertiesFormOpen(object sender, PropertiesFormOpenArgs args);
    public delegate void OnViewModelCreating(object sender, ViewModelCreatingArgs args);
    public delegate void OnViewModelCreated(object sender, ViewModelCreatedArgs args);
    public delegate void OnPluginMarkerOpen(object sender, PluginMarkerArgs args);
    public delegate void OnDocumentOpened(object sender, OnDocumentOpenedArgs args);
    public delegate void OnGlobalPropertiesFormOpen(object sender, OnGlobalPropertiesFormOpenArgs args);
    /// <summary>
    /// Unlike the other hook delegates, this one has no sender parameter and receives only the
    /// args.
    /// </summary>
    public delegate void OnZenmerexShapeCreated(ShapeCreatedArgs args);

    public class PropertiesFormOpenArgs : EventArgs
    {
        public ModelBase Model;
    }

    public class ViewModelCreatingArgs : EventArgs
    {
        public ModelBase model;
    }

    public class ViewModelCreatedArgs : EventArgs
    {
        public ViewModelBase viewModel;
    }

    public class PluginMarkerArgs : EventArgs
    {
        public string ContextString;
        public int SequenceNum;
        /// <summary>
        /// The Visio application the marker event belongs to, carried together with the context
        /// string and sequence number.
        /// </summary>
        public Microsoft.Office.Interop.Visio.Application app;
    }

    public class OnDocumentOpenedArgs : EventArgs
    {
        /// <summary>
        /// The licence as a loaded XmlDocument, not as a file path.
        /// </summary>
        public XmlDocument license;
    }

    public class OnGlobalPropertiesFormOpenArgs : EventArgs
    {
        public GeneralPropertiesForm generalPropertiesForm;
    }

    public class ShapeCreatedArgs : EventArgs
    {
        public ModelBase model;
        /// <summary>
        /// The add-in's shape wrapper created for the model above.
        /// </summary>
        public ZenmerexShape shape;
    }
}
