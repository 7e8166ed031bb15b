/*
 * Shows a changing set of named PropertyViewModels to the property grid as the properties of one
 * object. AddMember stores them by key, and GetProperties builds a new descriptor for each entry
 * on every call, so members added later appear the next time the grid asks. Each descriptor takes
 * its category, label, order and editor from its view model and returns that view model as its
 * value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using WelviDor.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace WelviDor.ViewModels
{
    /// <summary>
    /// The entries of one namespace as the property grid sees them: one property per member, whose
    /// value is the member's PropertyViewModel, edited with PropertyControl.
    /// </summary>
    public class DynamicViewModel : CustomTypeDescriptor
    {
        private readonly Dictionary<string, PropertyViewModel> members = new Dictionary<string, PropertyViewModel>();

        public void AddMember(string key, PropertyViewModel value)
        {
            // A repeated key replaces the earlier entry instead of throwing.
            members[key] = value;
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return new PropertyDescriptorCollection(members.Select(m => new MemberDescriptor(m.Key, m.Value)).ToArray());
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // Attribute filters are ignored, and every member is returned.
            return GetProperties();
        }

        private class MemberDescriptor : PropertyDescriptor
        {
            private readonly PropertyViewModel value;

            public MemberDescriptor(string name, PropertyViewModel value)
                : base(name, new Attribute[]
                {
                    new CategoryAttribute(value.Category),
                    new DisplayNameAttribute(value.Label),
                    new PropertyOrderAttribute(value.PropertyOrder),
                    new EditorAttribute(typeof(PropertyControl), typeof(PropertyControl))
                })
            {
                this.value = value;
            }

            public override Type ComponentType => typeof(DynamicViewModel);
            public override bool IsReadOnly => !value.IsUserInput;
            /// <summary>
            /// This is the runtime type of the view model, not of any value held inside it.
            /// </summary>
            public override Type PropertyType => value.GetType();
            public override bool CanResetValue(object component) => false;
            public override object GetValue(object component) => value;
            public override void ResetValue(object component) { }
            /// <summary>
            /// Setting and resetting do nothing, so the grid always gets back the same
            /// PropertyViewModel object.
            /// </summary>
            public override void SetValue(object component, object newValue) { }
            public override bool ShouldSerializeValue(object component) => false;
        }
    }
}
