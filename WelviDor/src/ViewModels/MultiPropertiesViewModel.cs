/*
 * Builds a side-by-side grid that compares the properties of several models at once. The first
 * pass merges the config fields of every namespace of every given type into one dictionary per
 * namespace, keyed by field id. In that pass private fields are skipped, and when several types
 * define the same id the first definition is kept. The second pass turns each merged field into
 * one dynamic row: Col1 holds a Header, and the columns after it hold one cell per model, in list
 * order. Any change to a shown property raises PropertyChanged for Items so the view can refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;

using WelnoVex.Models;
using WelviDor.Config;

namespace WelviDor.ViewModels
{
    public class MultiPropertiesViewModel : ViewModelBase
    {
        public class Header
        {
            public string Label { get; set; }
            public string Id { get; set; }
            public bool CanToggleVisibility { get; set; }
        }

        public ObservableCollection<dynamic> Items { get; set; } = new ObservableCollection<dynamic>();

        public MultiPropertiesViewModel(List<ModelBase> models, List<Type> modelTypes)
        {
            // The grid spans several models, so the single Model inherited from ViewModelBase is
            // left null.
            Model = null;

            // Get all namespaces from all Types and collect their fields inside a Dictionary
            var nsDict = new Dictionary<string, Dictionary<string, VsmFieldDefinition>>();
            foreach (var type in modelTypes)
            {
                foreach (var nsName in ModelBase.GetConfigNamespaces(type))
                {
                    var nsView = new Dictionary<string, VsmFieldDefinition>();
                    // Reusing an existing per-namespace dictionary merges namespaces that several
                    // types share into one set of rows.
                    if (nsDict.ContainsKey(nsName))
                    {
                        nsView = nsDict[nsName];
                    }
                    else
                    {
                        nsDict.Add(nsName, nsView);
                    }

                    // Take all config fields
                    var cfg = ModelBase.GetConfig(type, nsName);
                    foreach (var field in cfg.Fields)
                    {
                        var cfgField = field.Value as VsmFieldDefinition;
                        // Only the first type in modelTypes that defines an id supplies that row's
                        // header and definition.
                        if (!nsView.ContainsKey(cfgField.Id) && !cfgField.PrivateVar)
                        {
                            nsView.Add(cfgField.Id, cfgField);
                        }
                    }
                }
            }

            // Generate the items that will be displayed by the view
            foreach (var nsName in nsDict.Keys)
            {
                foreach (var cfgField in nsDict[nsName].Values)
                {
                    // The column counter restarts for each row; with two models a row has Col1 for
                    // the header, Col2 for the first model and Col3 for the second.
                    var col = 1;
                    IDictionary<string, object> row = new ExpandoObject();
                    row[string.Format("Col{0}", col)] = new Header()
                    {
                        Label = cfgField.PropertyForm.Label,
                        Id = cfgField.Id,
                        CanToggleVisibility = cfgField.Databox.ToggleVisibility
                    };
                    col++;
                    foreach (var model in models)
                    {
                        IDictionary<string, object> props = model.GetPropertiesByNamespace(nsName);
                        if( props.ContainsKey(cfgField.Id))
                        {
                            var prop = props[cfgField.Id] as PropertyModel;
                            row[string.Format("Col{0}", col)] = prop;

                            // Changes are reported under the collection's name rather than the
                            // property's, so bindings on the whole Items collection re-evaluate.
                            prop.PropertyChanged += (s, e) =>
                            {
                                FirePropertyChanged("Items");
                            };
                        }
                        else
                        {
                            // When a model lacks the field, an empty non-input placeholder keeps
                            // every row at the same column count and keeps columns aligned with
                            // the models.
                            var prop = new PropertyModel<string>() { IsUserInput = false };
                            row[string.Format("Col{0}", col)] = prop;
                        }

                        col++;
                    }
                    Items.Add(row);
                }
            }
        }
    }
}
