/*
 * Tests that a view model built over a model presents a field configured with property-dialog
 * settings and passes edits back to the model. Two fields, a double and an int, are defined
 * directly in the configuration of a new namespace, RebindModel binds that namespace, and the
 * entries are then read from the dynamic view model's private members dictionary.
 */
using System.Collections.Generic;
using System.Reflection;
using WelnoVex.Models;
using WelviDor.Config;
using WelviDor.ViewModels;
using Xunit;

namespace VASCO.Tests
{
    public class WelviDorTests
    {
        [Fact]
        public void ViewModelShowsAConfiguredFieldAndWritesEditsBack()
        {
            const string ns = "View_Test";
            TestConfig.Core();
            var config = ModelBase.GetConfig(typeof(CostsModel), ns);
            // The property form supplies the label, category and format shown; Unit comes from the
            // field itself.
            config.Fields["Lead"] = new VsmFieldDefinition(config)
            {
                Id = "Lead", Type = "double", Default = "3", Unit = "d", LocalC = "", GraphC = "", DefaultC = "", ValueRangeC = "", IsVisible = true,
                Databox = new DataBoxFieldDefinition(), PropertyForm = new PropertyDialogFieldDefinition { Label = "Lead time", Category = "Times", Format = "0.0" }
            };
            // An int field gets its own entry too, not a null one that aborts the binding.
            config.Fields["Count"] = new VsmFieldDefinition(config)
            {
                Id = "Count", Type = "int", Default = "2", Unit = "", LocalC = "", GraphC = "", DefaultC = "", ValueRangeC = "", IsVisible = true,
                Databox = new DataBoxFieldDefinition(), PropertyForm = new PropertyDialogFieldDefinition { Label = "Count", Category = "Times", Format = "0" }
            };
            var costs = new CostsModel(new VascoModel());
            var viewModel = new ViewModelBase(costs);
            viewModel.RebindModel(ns);

            // The grid's descriptors name the WPF editor, which Mono lacks, so the entry is read
            // from the view model's members.
            var members = (Dictionary<string, PropertyViewModel>)typeof(DynamicViewModel)
                .GetField("members", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(viewModel.GetPropertiesByNamespace(ns));
            var lead = members["Lead"];
            Assert.Equal("Lead time", lead.Label);
            Assert.Equal("Times", lead.Category);
            Assert.Equal("d", lead.Unit);
            // Default "3" of a double field shows as 3.0, and the int field's "2" shows as the
            // integer 2.
            Assert.Equal(3.0, lead.Value);
            Assert.Equal(2, members["Count"].Value);

            // Setting the view model entry must change the underlying model's field.
            lead.Value = 4.5;
            Assert.Equal(4.5, ((dynamic)costs.GetPropertiesByNamespace(ns)).Lead.Value);
        }
    }
}
