/*
 * Tests that the core workbook beside RalraRa.dll loads under its SHA-256 hash, compiles its
 * formulas and gives new models their defaults, that a written copy reads back with the same
 * formula texts, and that calculation mode computes a small value stream from its inputs. Each
 * test runs through Isolated in a fresh application domain: Load reads the workbook into namespace
 * "Vasco" there first, so these field definitions never reach the domain where the other test
 * classes register their own core fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RalraRa.Config;
using RalraRa.Models;
using WelnoVex.Data;
using WelnoVex.Graph;
using WelnoVex.Models;
using Xunit;

namespace VASCO.Tests
{
    /// <summary>
    /// The core workbook shipped beside RalraRa.dll, read behind its hash, and calculation mode on it.
    /// </summary>
    public class VascoConfigTests
    {
        private static readonly string Workbook = Path.Combine(Configuration.Path, "VascoConfig.xlsx");

        /// <summary>
        /// Read must return true for the hash TestConfig.Hash computes from the same file, and the
        /// namespace is recompiled afterwards so its formula scripts exist before any model is
        /// built.
        /// </summary>
        private static void Load()
        {
            Assert.True(Configuration.Instance.Read(Workbook, TestConfig.Hash(Workbook), "Vasco", true));
            ModelBase.recompileNameSpace("Vasco");
        }

        /// <summary>
        /// Runs a test in a domain of its own whose core fields come from the workbook, as at the
        /// start, so that the pages of other tests keep theirs.
        /// </summary>
        private static void Isolated(CrossAppDomainDelegate test)
        {
            // The new domain copies this domain's setup but takes the test assembly's folder as
            // its base, with shadow copying off, so it loads the same built assemblies and the
            // workbook path resolves the same way.
            var setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ApplicationBase = Path.GetDirectoryName(new Uri(typeof(VascoConfigTests).Assembly.CodeBase).LocalPath);
            setup.ShadowCopyFiles = "false";
            var domain = AppDomain.CreateDomain("VascoConfig", null, setup);
            try
            {
                // Load has to run before the test in the same domain, because the test reads the
                // "Vasco" configuration that Load creates there; the finally block unloads the
                // domain even when an assertion throws.
                domain.DoCallBack(Load);
                domain.DoCallBack(test);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Gives a dynamic view of a model's "Vasco" properties, so each field can be reached by
        /// its Id.
        /// </summary>
        private static dynamic F(ModelBase model) => model.GetPropertiesByNamespace("Vasco");

        [Fact]
        public void ShippedWorkbookCompilesAndGivesNewModelsTheFieldsTheCodeReads() => Isolated(ShippedWorkbookCompilesAndGivesNewModelsTheFieldsTheCodeReadsInDomain);

        private static void ShippedWorkbookCompilesAndGivesNewModelsTheFieldsTheCodeReadsInDomain()
        {
            Assert.NotNull(ModelBase.getAssemblyForNameSpace("Vasco"));
            foreach (var type in ModelBase.GetConfigTypes())
                foreach (var field in ModelBase.GetConfig(type, "Vasco").Fields.Values)
                {
                    // Any formula text in the workbook must have produced a compiled script; an
                    // empty text needs none.
                    if (field.LocalC != "") Assert.NotNull(field.ScriptLocalCalculation);
                    if (field.GraphC != "") Assert.NotNull(field.ScriptGraphCalculation);
                    if (field.DefaultC != "") Assert.NotNull(field.ScriptDefaultCalculation);
                }

            var vm = new PageModel();
            var models = new ModelBase[] { new ProcessModel(vm), new BufferModel(vm), new InternalFlowModel(vm), new ExternalFlowModel(vm),
                new CustomerModel(vm), vm.PageShiftModels.Value[0], vm.CustomerShiftModels.Value[0], vm.GlobalProperties, new TransportationSystemModel(vm) };
            // Each entry lists, space-separated, the field Ids read from the model at the same
            // index in models, so the two arrays must keep the same order and length.
            var read = new[] {
                "ProcessNumber ProcessName ProcessTime ProcessTimeFD ProductionOperators LogisticsOperators UtilisationProcess ListShiftModel CycleTime ATT CTT SelectedItem",
                "StorageNumber ProductionOperators LogisticsOperators UtilisationBuffer RangeOfBuffer PartIdentifier",
                "InternalFlowNumber MaterialSpreading ProductionOperators LogisticsOperators UtilisationInternalFlow", "ExternalFlowNumber",
                "NetDemandPerDay ListShiftModel", "ShiftModelID ShiftsPerDay", "ShiftModelID ShiftsPerDay", "CriticalPath", "Id Label Costs" };
            for (int i = 0; i < models.Length; i++)
            {
                IDictionary<string, object> fields = F(models[i]);
                var config = ModelBase.GetConfig(models[i].GetType(), "Vasco").Fields;
                // xUnit's Subset takes the superset first: every listed name must be a configured
                // field, while the workbook may define more.
                Assert.Subset(new HashSet<string>(config.Keys), new HashSet<string>(read[i].Split(' ')));
                foreach (var field in config.Values)
                {
                    var value = ((PropertyModel)fields[field.Id]).ObjValue;
                    // Calculated and list fields have no plain default to compare, so they are
                    // skipped.
                    if (field.IsCalculated || field.Type.StartsWith("LIST"))
                        continue;
                    // A string field must equal its Default text; any other field must equal the
                    // Default parsed with the invariant culture, and a time span is compared by
                    // its Seconds.
                    Assert.Equal(field.Type == "string" ? (object)field.Default : double.Parse(field.Default, CultureInfo.InvariantCulture),
                        value is ZenmerexTimeSpan ? (value as ZenmerexTimeSpan).Seconds : (object)value);
                }
            }
            Assert.Equal("ShiftModel_1", F(models[0]).ListShiftModel.Value.SelectedItem.Value);
            Assert.Equal("CustomerShiftModel_1", F(models[4]).ListShiftModel.Value.SelectedItem.Value);
        }

        [Fact]
        public void WrittenWorkbookReadsBackWithItsFormulas() => Isolated(WrittenWorkbookReadsBackWithItsFormulasInDomain);

        private static void WrittenWorkbookReadsBackWithItsFormulasInDomain()
        {
            // Write saves the loaded configuration, and the copy is read back under namespace
            // "Written" so it sits beside "Vasco" and each field can be compared with its source.
            string file = Path.Combine(Path.GetTempPath(), "VascoConfigWritten.xlsx");
            Configuration.Instance.Write(file);

            Assert.True(Configuration.Instance.Read(file, TestConfig.Hash(file), "Written", true));
            foreach (var type in ModelBase.GetConfigTypes())
                foreach (var field in ModelBase.GetConfig(type, "Vasco").Fields.Values)
                {
                    var read = ModelBase.GetConfig(type, "Written").Fields[field.Id];
                    // All four formula texts of each field must survive the round trip unchanged.
                    Assert.Equal(new[] { field.LocalC, field.GraphC, field.DefaultC, field.ValueRangeC }, new[] { read.LocalC, read.GraphC, read.DefaultC, read.ValueRangeC });
                }
        }

        /// <summary>
        /// S -> E1 -> P1 -> I1 -> B1, then B1 -> I2 -> P2 -> E2 -> C and B1 -> I3 -> P3 -> E3 -> C, half the parts each way.
        /// </summary>
        [Fact]
        public void CalculationModeComputesFromTheInputs() => Isolated(CalculationModeComputesFromTheInputsInDomain);

        private static void CalculationModeComputesFromTheInputsInDomain()
        {
            var vm = new PageModel();
            var nodes = new Dictionary<string, ModelBase>();
            var types = new Dictionary<char, Type> { { 'S', typeof(SupplierModel) }, { 'E', typeof(ExternalFlowModel) }, { 'P', typeof(ProcessModel) },
                { 'I', typeof(InternalFlowModel) }, { 'B', typeof(BufferModel) }, { 'C', typeof(CustomerModel) } };
            // The first letter of each name selects the model type from types; each node gets the
            // name both as its ID and as its graph key.
            foreach (var name in "S E1 P1 I1 B1 I2 P2 E2 I3 P3 E3 C".Split(' '))
            {
                nodes[name] = (ModelBase)Activator.CreateInstance(types[name[0]], vm);
                nodes[name].ID = name;
                vm.VSMGraph.CreateNode(name, nodes[name]);
            }
            foreach (var edge in "S-E1 E1-P1 P1-I1 I1-B1 B1-I2 I2-P2 P2-E2 E2-C B1-I3 I3-P3 P3-E3 E3-C".Split(' '))
                vm.VSMGraph.ConnectNodes(edge.Split('-')[0], edge.Split('-')[1]);
            F(nodes["I2"]).MaterialSpreading.Value = 0.5;
            F(nodes["I3"]).MaterialSpreading.Value = 0.5;
            F(nodes["B1"]).Stock.Value = 50.0;
            F(nodes["P2"]).ProcessTime.Value = new ZenmerexTimeSpan(120);

            var vsm = new VsmCalculation(vm);
            Assert.True(vsm.isValidVSMGraph().isValid());
            // Local calculations are disabled and set up again on every node, and graph
            // calculations are disabled and then enabled, so every value below comes from these
            // inputs.
            foreach (var model in vsm.G.Nodes<ModelBase>())
            {
                model.DisableLocalCalculations();
                model.SetupLocalCalculations();
            }
            vsm.DisableGraphCalculations();
            vsm.EnableGraphCalculations();

            // One 8 h shift: 28800 s a day for 100 parts, half of them through P2.
            dynamic p1 = F(nodes["P1"]), p2 = F(nodes["P2"]), b1 = F(nodes["B1"]);
            // The asserts treat P1's process time as 60 s: 60 / 28800 of the day, 60 / 288 of the
            // 288 s takt, with 28800 / 100 = 288.
            Assert.Equal(60 / 28800.0, p1.ProcessTimeFD.Value, 12);
            Assert.Equal(288, p1.ATT.Value.Seconds, 9);
            Assert.Equal(60 / 288.0, p1.UtilisationProcess.Value, 12);
            // P2 sees only 50 parts, so its takt is 28800 / 50 = 576 s and its 120 s process time
            // gives 120 / 576.
            Assert.Equal(576, p2.CTT.Value.Seconds, 9);
            Assert.Equal(120 / 576.0, p2.UtilisationProcess.Value, 12);
            // 50 parts in stock against a demand of 100 a day gives half a day of range.
            Assert.Equal(0.5, b1.RangeOfBuffer.Value, 12);
            Assert.Equal(0.5, b1.UtilisationBuffer.Value, 12);
            VSMPath critical = F(vm.GlobalProperties).CriticalPath.Value;
            Assert.Equal("S E1 P1 I1 B1 I2 P2 E2 C", string.Join(" ", critical.Select(n => n.ID)));

            // Demand 200 over two shifts (57600 s) keeps the takt at 288 s, two operators halve
            // P1's 60 s to a 30 s cycle time, and B1's range drops to 50 / 200 = 0.25 days.
            F(nodes["C"]).NetDemandPerDay.Value = 200.0;
            p1.ProductionOperators.Value = 2.0;
            F(nodes["P3"]).ProcessTime.Value = new ZenmerexTimeSpan(300);
            F(vm.PageShiftModels.Value[0]).ShiftsPerDay.Value = 2.0;
            Assert.Equal(30, p1.CycleTime.Value.Seconds, 9);
            Assert.Equal(60 / 57600.0, p1.ProcessTimeFD.Value, 12);
            Assert.Equal(30 / 288.0, p1.UtilisationProcess.Value, 12);
            Assert.Equal(0.25, b1.RangeOfBuffer.Value, 12);
            // The critical path is updated in place rather than replaced, and P3's 300 s against
            // P2's 120 s moves it to the lower branch.
            Assert.Same(critical, F(vm.GlobalProperties).CriticalPath.Value);
            Assert.Equal("S E1 P1 I1 B1 I3 P3 E3 C", string.Join(" ", critical.Select(n => n.ID)));
        }
    }
}
