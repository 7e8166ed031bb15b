/*
 * Supports editing the technologies of a VascoModel and the reference values of whichever
 * technology is selected. Setting SelectedTechnology always rebuilds the observable
 * reference-value list, so that list follows the selection. The constructor selects the first
 * technology, while UpdateTechnologies reloads the list from the model and selects the last one.
 * The operator list and the referenceable property fields are built the same way as in the global
 * reference editor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using WelnoVex.Models;
using WelviDor.Config;

namespace WelviDor.ViewModels
{
    public class TechnologyViewModel
    {
        public VascoModel Model { get; private set; }

        private TechnologyModel _selectedTechnology;
        public TechnologyModel SelectedTechnology
        {
            get
            {
                return _selectedTechnology;
            }
            set
            {
                // The setter does not check for equality, so reassigning the same technology still
                // rebuilds its reference-value list.
                _selectedTechnology = value;
                UpdateReferenceValues();
            }
        }

        public ObservableCollection<TechnologyModel> Technologies { get; set; } = new ObservableCollection<TechnologyModel>();
   
        public ObservableCollection<TechnologyModel.ReferenceValue> SelectedTechnologyReferenceValues { get; set; } = new ObservableCollection<TechnologyModel.ReferenceValue>();

        public class PropertyField
        {
            public string Id { get; set; }
            public string Label { get; set; }
        }

        public List<PropertyField> PropertyFields { get; set; } = new List<PropertyField>();

        public ObservableCollection<TechnologyModel.OperatorType> Operators { get; set; } = new ObservableCollection<TechnologyModel.OperatorType>();

        public TechnologyViewModel(VascoModel model)
        {
            Model = model;
            model.TechnologyModels.Value.ForEach(t => Technologies.Add(t));
            // With no technologies this selects null, and the reference-value list stays empty.
            SelectedTechnology = Technologies.FirstOrDefault();

            // Add all properties of the vasco namespaces that we can add to the limit list             
            Operators.Clear();
            var ops = System.Enum.GetValues(typeof(TechnologyModel.OperatorType)) as TechnologyModel.OperatorType[];
            foreach (var op in ops)
            {
                Operators.Add(op);
            }

            // Same field filter as the global reference list: only public, databox-visible double,
            // int or ZenmerexTimeSpan fields of the Vasco namespace.
            var cfg = ModelBase.GetConfig(typeof(ProcessModel), "Vasco");
            foreach (var field in cfg.Fields)
            {
                if (field.Value.PrivateVar) continue;
                var uiField = field.Value as VsmFieldDefinition;
                if (!uiField.Databox.AvailableInDatabox) continue;
                if (field.Value.Type == "double" || field.Value.Type == "int" || field.Value.Type == "ZenmerexTimeSpan")
                {
                    PropertyFields.Add(new PropertyField() { Id = field.Key, Label = uiField.PropertyForm.Label});
                }
            }

            PropertyFields.Sort((a, b) => a.Label.CompareTo(b.Label));
        }

        public void UpdateTechnologies()
        {
            Technologies.Clear();
            Model.TechnologyModels.Value.ForEach(t => Technologies.Add(t));

            // Selecting the last entry picks the technology most recently appended to the model's
            // list.
            SelectedTechnology = Technologies.LastOrDefault();
        }

        public void UpdateReferenceValues()
        {
            // Clearing before the null check means no selection leaves an empty list rather than
            // stale values from the previous technology.
            SelectedTechnologyReferenceValues.Clear();
            if (SelectedTechnology == null) return;
            foreach (var v in SelectedTechnology.ReferenceValues)
            {
                SelectedTechnologyReferenceValues.Add(v);
            }
        }
    }
}
