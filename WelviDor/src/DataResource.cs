/*
 * Stores one value in the BindingTarget dependency property of a Freezable, so the object can sit
 * in a resource dictionary while bindings set and read that value.
 */
namespace WelviDor
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    
    public class DataResource : Freezable
    {
        public static readonly DependencyProperty BindingTargetProperty =
         DependencyProperty.Register(
            "BindingTarget",
            typeof(object),
            typeof(DataResource),
            new UIPropertyMetadata((object)null));

        public DataResource()
            : base()
        {
        }

        public object BindingTarget
        {
            get { return GetValue(BindingTargetProperty); }
            set { SetValue(BindingTargetProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            // Built from GetType() so that a subclass clones as its own type rather than as
            // DataResource.
            return (Freezable)Activator.CreateInstance(GetType());
        }

        protected sealed override void CloneCore(Freezable sourceFreezable)
        {
            base.CloneCore(sourceFreezable);
        }
    }
}
