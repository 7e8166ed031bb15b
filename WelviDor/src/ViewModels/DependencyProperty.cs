namespace WelviDor.ViewModels
{
    using System.Collections.Generic;
    using WelnoVex.Models;
    using WelviDor.Converters;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    /// <summary>
    /// Not the WPF DependencyProperty. It pairs a property model with the entries it depends on.
    /// Dependencies returns the live list, so changes to it are kept.
    /// </summary>
    public class DependencyProperty
    {
        public string Label { get; set; }
        public PropertyModel Model { get; set; }
        public string VsmType { get; set; }
        List<DependencyProperty> dependencies = new List<DependencyProperty>();

        public void AddDependency(DependencyProperty depProp)
        {
            dependencies.Add(depProp);
        }

        public List<DependencyProperty> Dependencies
        {
            get
            {
                return dependencies;
            }
        }
    }
}
