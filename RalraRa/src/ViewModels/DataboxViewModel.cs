/*
 * Builds the rows of a model's databox from the properties in the active namespaces and from each
 * field's configuration, sorted by label. Refresh rebuilds the whole list, and the constructor
 * runs it once. For each row, HighlightHelper chooses a reference value when the list is built and
 * returns a function that checks it against the process whenever the row's background color is
 * read. Rows work out their background color and pattern only when those properties are read, so
 * they follow the current state of the process and property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelnoVex;
using WelnoVex.Models;
using WelviDor.Config;

namespace RalraRa.ViewModels
{
    public class DataboxViewModel
    {
        private ModelBase Model { get; set; }

        public List<DataboxLine> DataboxLines { get; private set; }

        /// <summary>
        /// Returns null for anything but a ProcessModel, which leaves the row white. For a process,
        /// it finds the technology model whose Id matches the selected item's IMMKey. A reference
        /// value of that technology for this property name takes precedence. If there is none, or
        /// no technology matches, it falls back to a global reference value with the same property
        /// name. Each SingleOrDefault throws if more than one entry matches.
        /// </summary>
        public DataboxLine.GetHighlightingColor HighlightHelper(ModelBase model, PropertyModel property)
        {
            if (model is ProcessModel)
            {
                ProcessModel process = model as ProcessModel;
                LOG.Info(property.Name);

                VascoModel zenmerexModel = model.ZenmerexModel;
                var processFields = process.GetPropertiesByNamespace("Vasco");
                var technologyModel = zenmerexModel.TechnologyModels.Value.Where(tm =>
                {
                    return tm.Id == processFields.SelectedItem.Value.IMMKey;
                }).SingleOrDefault();

                if (technologyModel != null)
                {

                    var refValue = technologyModel.ReferenceValues.Where(referenceValue =>
                    {
                        return referenceValue.PropertyModelName == property.Name;
                    }).SingleOrDefault();
                    if (refValue != null)
                    {
                        // The returned function ignores its row argument and tests the process
                        // captured here each time it runs.
                        return (DataboxLine o) =>
                        {
                            if (refValue.IsValueHighlighted(process))
                            {
                                // Example: a HighlightColor of "255,200,0" gives "RGB(255,200,0)".
                                return String.Format("RGB({0})", refValue.HighlightColor);
                            }
                            return null;
                        };
                    }
                }

                var globalRefValue = zenmerexModel.GlobalReferenceValues.Value.Where(referenceValue =>
                {
                    return referenceValue.PropertyModelName == property.Name;
                }).SingleOrDefault();
                if (globalRefValue != null)
                {
                    return (DataboxLine o) =>
                    {
                        if (globalRefValue.IsValueHighlighted(process))
                        {
                            return String.Format("RGB({0})", globalRefValue.HighlightColor);
                        }
                        return null;
                    };
                }
            }
            
            return null;
        }

        public DataboxViewModel(ModelBase model)
        {
            this.Model = model;
            this.Refresh();
        }

        public void Refresh()
        {
            // With no model the list is not rebuilt, so after construction with a null model
            // DataboxLines stays null.
            if (Model == null)
            {
                return;
            }

            DataboxLines = new List<DataboxLine>();

            foreach (string nSpace in Globals.ActiveNamespaces)
            {
                IDictionary<string, object> propertyModelNamePairs = this.Model.GetPropertiesByNamespace(nSpace);
                var config = ModelBase.GetConfig(Model.GetType(), nSpace);

                foreach (string key in propertyModelNamePairs.Keys)
                {
                    // Keys without a configured field are skipped. A row is added only for a
                    // PropertyModel that is visible and that its configuration marks as available
                    // in the databox.
                    if (config.Fields.ContainsKey(key))
                    {
                        VsmFieldDefinition fieldConfig = config.Fields[key] as VsmFieldDefinition;
                        PropertyModel field = propertyModelNamePairs[key] as PropertyModel;
                        if (field != null && field.IsVisible && fieldConfig.Databox.AvailableInDatabox)
                        {
                            DataboxLines.Add(new DataboxLine
                            {
                                Label = fieldConfig.Databox.Label,
                                Unit = fieldConfig.Unit,
                                ValueFormat = "{0:" + fieldConfig.Databox.Format + "}",
                                Property = field,
                                Model = this.Model,
                                GetHighlightingColorHandler = this.HighlightHelper(this.Model, field)
                            });
                        }
                    }
                }
            }
            // Sorting runs after all namespaces are collected, so rows from different namespaces
            // are mixed in label order.
            DataboxLines.Sort((x, y) => x.Label.CompareTo(y.Label));
        }

        public class DataboxLine
        {
            public delegate String GetHighlightingColor(DataboxLine line);
            public GetHighlightingColor GetHighlightingColorHandler;

            public string Label { get; set; }
            public string ValueFormat { get; set; }
            public string Unit { get; set; }
            /// <summary>
            /// White is the fallback when there is no handler or the handler returns null.
            /// </summary>
            public string BackgroundColor
            {
                get
                {
                    if (GetHighlightingColorHandler != null)
                    {
                        var color = GetHighlightingColorHandler(this);
                        if (color != null)
                        {
                            return color;
                        }
                    }
                    return "RGB(255,255,255)";
                }
            }

            /// <summary>
            /// Returns "1" for a property with a valid or user-entered value, and "2" otherwise,
            /// including when Property is null.
            /// </summary>
            public string BackgroundPattern
            {
                get
                {
                    if (Property != null && (Property.IsValidValue || Property.IsUserInput))
                    {
                        return "1";
                    }
                    return "2";
                }
            }
            public PropertyModel Property { get; set; }
            public ModelBase Model { get; set; }
        }
    }
}
