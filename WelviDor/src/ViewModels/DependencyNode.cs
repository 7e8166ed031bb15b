namespace WelviDor.ViewModels
{
    using System.Collections.Generic;
    using WelnoVex.Models;
    using WelviDor.Converters;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    /// <summary>
    /// Pairs a property model with the entries it depends on.
    /// Dependencies returns the live list, so changes to it are kept.
    /// </summary>
    public class DependencyNode
    {
        public string Label { get; set; }
        public PropertyModel Model { get; set; }
        public string VsmType { get; set; }
        List<DependencyNode> dependencies = new List<DependencyNode>();

        public void AddDependency(DependencyNode depNode)
        {
            dependencies.Add(depNode);
        }

        public List<DependencyNode> Dependencies
        {
            get
            {
                return dependencies;
            }
        }
    }
}
