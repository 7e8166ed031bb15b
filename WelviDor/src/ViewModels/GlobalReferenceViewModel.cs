/*
 * Builds the data behind an editor for the global reference values of a VascoModel. The
 * constructor copies the model's global reference values into an observable list and offers every
 * TechnologyModel.OperatorType value as an operator. It also collects the ProcessModel
 * Vasco-namespace fields that can be referenced, sorted by label. The observable list is a copy,
 * so it only matches the model as of the last UpdateReferenceValues call; callers run that method
 * again after changing Model.GlobalReferenceValues.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using WelnoVex.Models;
using WelviDor.Config;

namespace WelviDor.ViewModels
{
    public class GlobalReferenceViewModel
    {
        public VascoModel Model { get; private set; }
        
        public ObservableCollection<TechnologyModel.ReferenceValue> ReferenceValues { get; set; } = new ObservableCollection<TechnologyModel.ReferenceValue>();

        public ObservableCollection<TechnologyModel.OperatorType> Operators { get; set; } = new ObservableCollection<TechnologyModel.OperatorType>();

        public class PropertyField
        {
            public string Id { get; set; }
            public string Label { get; set; }
        }

        public List<PropertyField> PropertyFields { get; set; } = new List<PropertyField>();

        public GlobalReferenceViewModel(VascoModel model)
        {
            Model = model;

            // Add all properties of the vasco namespaces that we can add to the limit list             
            Operators.Clear();
            // Enum.GetValues returns a typed array, so the cast succeeds and yields each defined
            // operator, ordered by underlying value.
            var ops = System.Enum.GetValues(typeof(TechnologyModel.OperatorType)) as TechnologyModel.OperatorType[];
            foreach (var op in ops)
            {
                Operators.Add(op);
            }

            UpdateReferenceValues();

            // Only public, databox-visible numeric fields (double, int, ZenmerexTimeSpan) of the
            // process model's Vasco namespace can serve as a reference.
            var cfg = ModelBase.GetConfig(typeof(ProcessModel), "Vasco");
            foreach( var field in cfg.Fields)
            {
                if (field.Value.PrivateVar) continue;
                var uiField = field.Value as VsmFieldDefinition;
                if (!uiField.Databox.AvailableInDatabox) continue;
                if (field.Value.Type == "double" || field.Value.Type == "int" || field.Value.Type == "ZenmerexTimeSpan")
                {
                    PropertyFields.Add(new PropertyField() { Id = field.Key, Label = uiField.PropertyForm.Label});
                }
            }

            // Label comparison is culture-sensitive string ordering, so the field picker shows
            // entries alphabetically.
            PropertyFields.Sort((a, b) => a.Label.CompareTo(b.Label));
        }

        public void UpdateReferenceValues()
        {
            // Clearing first makes repeated calls replace the list instead of appending
            // duplicates.
            ReferenceValues.Clear();
            foreach (var v in Model.GlobalReferenceValues.Value)
            {
                ReferenceValues.Add(v);
            }
        }
    }
}
