/*
 * Builds and holds the root model of the program. Its constructor registers itself in CoreGlobals,
 * creates the graph and global properties, fills default shift, transportation, technology and
 * reference-value lists, and then hands those same PropertyModel objects to its "Vasco" namespace.
 * SetupGraphCalculations first wires the calculations for this model and its global properties and
 * recalculates every global property. It then sets up each graph vertex, and only after that
 * recalculates each vertex's properties. AllModels and GetModelById both read the vertices of
 * VSMGraph.
 */
using System;
using System.Collections.Generic;
using WelnoVex.Graph;
using System.Xml.Serialization;

namespace WelnoVex.Models
{
    public class VascoModel : ModelBase
    {
        public VsmGraph VSMGraph { get; set; }
        public PropertyModel<string> SelectedPageShiftModelKey { get; set; } = new PropertyModel<string>();
        /// <summary>
        /// Has a private setter and no initializer, so the constructor is the only place it gets
        /// its value.
        /// </summary>
        public PropertyModel<CostsModel> CostsModel { get; private set; }
        public PropertyModel<string> SelectedCustomerShiftModelKey { get; set; } = new PropertyModel<string>();
        public PropertyModel<List<ShiftModel>> PageShiftModels { get; set; }
        public PropertyModel<List<ShiftModel>> CustomerShiftModels { get; set; }
        public PropertyModel<double> FactoryDays { get; set; } = new PropertyModel<double>();
        public GlobalProperties GlobalProperties { get; private set; }

        public PropertyModel<List<TechnologyModel>> TechnologyModels { get; set; } = new PropertyModel<List<TechnologyModel>>();
        public PropertyModel<List<TechnologyModel.ReferenceValue>> GlobalReferenceValues { get; set; } = new PropertyModel<List<TechnologyModel.ReferenceValue>>();


        public PropertyModel<List<TransportationSystemModel>> TransportationSystems { get; set; } = new PropertyModel<List<TransportationSystemModel>>();


        public VascoModel() : base(null, null, null)
        {
            // The static CoreGlobals.vascoModel is pointed at this instance before any of the
            // child models below are constructed.
            CoreGlobals.vascoModel = this;

            VSMGraph = new VsmGraph();
            GlobalProperties = new GlobalProperties(this);
            CostsModel = new PropertyModel<CostsModel>();
            // CostsModel, like GlobalProperties above, receives this root model in its
            // constructor.
            CostsModel.Value = new CostsModel(this);
            CostsModel.Name = "CostsModel";
            CustomerShiftModels = new PropertyModel<List<ShiftModel>>();
            CustomerShiftModels.Name = "CustomerShiftModels";
            CustomerShiftModels.Value = new List<ShiftModel>();
            SelectedCustomerShiftModelKey.Name = "SelectedCustomerShiftModelKey";
            SelectedCustomerShiftModelKey.Value = "CustomerShiftModel_1";
            // Each CustomerShiftModel gets this model twice and the list wrapper it is being added
            // to. The selected key "CustomerShiftModel_1" set just above names the first of these
            // three entries.
            CustomerShiftModels.Value.Add(new CustomerShiftModel(this, "CustomerShiftModel_1", CustomerShiftModels, this));
            CustomerShiftModels.Value.Add(new CustomerShiftModel(this, "CustomerShiftModel_2", CustomerShiftModels, this));
            CustomerShiftModels.Value.Add(new CustomerShiftModel(this, "CustomerShiftModel_3", CustomerShiftModels, this));
            // This replaces the instance created by the field initializer with a new one before
            // Name and the default of 230 are set.
            FactoryDays = new PropertyModel<double>();
            FactoryDays.Name = "FactoryDays";
            FactoryDays.Value = 230;
            PageShiftModels = new PropertyModel<List<ShiftModel>>();
            PageShiftModels.Name = "PageShiftModels";
            PageShiftModels.Value = new List<ShiftModel>();
            // Five page shift models are named ShiftModel_1 to ShiftModel_5.
            // SelectedPageShiftModelKey is then set to "ShiftModel_1", the first of them.
            PageShiftModels.Value.Add(new PageShiftModel(this, "ShiftModel_1", this.PageShiftModels, this));
            PageShiftModels.Value.Add(new PageShiftModel(this, "ShiftModel_2", this.PageShiftModels, this));
            PageShiftModels.Value.Add(new PageShiftModel(this, "ShiftModel_3", PageShiftModels, this));
            PageShiftModels.Value.Add(new PageShiftModel(this, "ShiftModel_4", PageShiftModels, this));
            PageShiftModels.Value.Add(new PageShiftModel(this, "ShiftModel_5", PageShiftModels, this));
            SelectedPageShiftModelKey.Name = "SelectedPageShiftModelKey";
            SelectedPageShiftModelKey.Value = "ShiftModel_1";
            TransportationSystems.Name = "TransportationSystems";
            TransportationSystems.Value = new List<TransportationSystemModel>();
            var transportationSystemModel = new TransportationSystemModel(this);
            // The "Vasco" namespace of the new transportation system supplies Id, Label and Costs.
            // These are filled in for a single default "Conveyor" entry with a cost of 42.
            var props = transportationSystemModel.GetPropertiesByNamespace("Vasco");

            props.Id.Value = "Conveyor";
            props.Label.Value = "Conveyor";
            props.Costs.Value = 42d;
            TransportationSystems.Value.Add(transportationSystemModel);


            List<TechnologyModel.ReferenceValue> moldingScrapThreshold = new List<TechnologyModel.ReferenceValue>();
            // Each technology carries its own list of reference values. InjectionMolding gets one
            // entry on ScrapRate with operator LE, threshold 0.5 and colour string "255,0,0".
            moldingScrapThreshold.Add(new TechnologyModel.ReferenceValue() { PropertyModelName = "ScrapRate", CompareOperator = TechnologyModel.OperatorType.LE, Threshold = 0.5, HighlightColor = "255,0,0" });
            TechnologyModels.Name = "TechnologyModels";
            TechnologyModels.Value = new List<TechnologyModel>();
            TechnologyModels.Value.Add(new TechnologyModel { Name = "InjectionMolding", ReferenceValues = moldingScrapThreshold });


            List<TechnologyModel.ReferenceValue> runRatioThreshold = new List<TechnologyModel.ReferenceValue>();
            runRatioThreshold.Add(new TechnologyModel.ReferenceValue() { PropertyModelName = "RunRatio", CompareOperator = TechnologyModel.OperatorType.LE, Threshold = 0.5, HighlightColor = "0,255,0" });
            // The name "Assemby" is stored exactly as written. Any code that looks this technology
            // up by name must use the same spelling.
            TechnologyModels.Value.Add(new TechnologyModel { Name = "Assemby", ReferenceValues = runRatioThreshold });


            // Global reference values are kept apart from the per-technology lists. This one uses
            // GreaterThan, while the per-technology entries use LE.
            List<TechnologyModel.ReferenceValue> scrapThreshold = new List<TechnologyModel.ReferenceValue>();
            scrapThreshold.Add(new TechnologyModel.ReferenceValue() { PropertyModelName = "ScrapRate", CompareOperator = TechnologyModel.OperatorType.GreaterThan, Threshold = 0.5, HighlightColor = "255,0,0" });
            GlobalReferenceValues.Name = "GlobalReferenceValues";
            GlobalReferenceValues.Value = scrapThreshold;


            // Filled last, so every field object exists before it is handed to the "Vasco"
            // namespace.
            var vascoNS = GetPropertiesByNamespace("Vasco");
            vascoNS.PageShiftModels = this.PageShiftModels;
            vascoNS.SelectedPageShiftModelKey = this.SelectedPageShiftModelKey;

            vascoNS.TechnologyModels = this.TechnologyModels;
            vascoNS.GlobalReferenceValues = this.GlobalReferenceValues;

            vascoNS.TransportationSystems = this.TransportationSystems;
            vascoNS.CustomerShiftModels = this.CustomerShiftModels;
            vascoNS.SelectedCustomerShiftModelKey = this.SelectedCustomerShiftModelKey;
            vascoNS.CostsModel = this.CostsModel;
            vascoNS.FactoryDays = this.FactoryDays;

        }

        /// <summary>
        /// XmlIgnore keeps this derived sequence out of XML serialization. Each time it is
        /// enumerated it walks VSMGraph.Vertices again and yields every vertex lazily.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<ModelBase> AllModels
        {
            get
            {
                foreach (ModelBase vertex in VSMGraph.Vertices)
                {
                    yield return vertex;
                }
            }
        }


        public override void SetupGraphCalculations(VsmCalculation GC)
        {
            base.SetupGraphCalculations(GC);
            // All global calculations are disabled before GlobalProperties sets its own up again
            // with GC.
            GlobalProperties.DisableAllCalculations();
            GlobalProperties.SetupGraphCalculations(GC);
            foreach (var ns in GlobalProperties.GetPropertiesNamespaces())
            {
                IDictionary<string, object> namespaceProperty = GlobalProperties.GetPropertiesByNamespace(ns);
                foreach (string pKey in namespaceProperty.Keys)
                {
                    // Every namespace entry is expected to be a PropertyModel, because the as-cast
                    // gives null for anything else and recalculateValue is then called on the
                    // result.
                    var property = namespaceProperty[pKey] as PropertyModel;
                    property.recalculateValue();
                }
            }

            // Every vertex is set up in this pass before any vertex property is recalculated in
            // the next pass. This way no recalculation runs before all models have had their
            // setup.
            foreach (ModelBase model in AllModels)
            {
                model.SetupGraphCalculations(GC);
            }

            foreach (ModelBase model in AllModels)
            {
                foreach (PropertyModel property in model.ModelProperties)
                {
                    property.recalculateValue();
                }
            }

        }

        /// <summary>
        /// returns a model by id
        /// </summary>
        public bool GetModelById(string id, out ModelBase model)
        {
            // This is a linear scan over the vertices, and the first vertex whose ID equals id is
            // returned. id must not be null, because Equals is called on it.
            foreach (var m in AllModels)
            {
                if (id.Equals(m.ID))
                {
                    model = m;
                    return true;
                }
            }
            // The out parameter has to be assigned on every path, so a miss returns false with
            // model set to null.
            model = null;
            return false;
        }

    }
}
