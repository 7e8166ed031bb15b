/*
 * Defines a material list entry as a model object whose five values are PropertyModel wrappers
 * built from field definitions under the shared "Advanced_Plugin" configuration. The constructor
 * creates each wrapper and then registers the same objects on that namespace's dynamic property
 * bag. As a result, they are reachable both through the typed properties and through the bag.
 */
using WelnoVex.Config;
using WelnoVex.Models;
using static RalraRa.Globals;

namespace AdvancedVascoPlugin.Model
{
    /// <summary>
    /// Implementiert ein Datenwert für die MaterialList
    /// </summary>
    public class MaterialListItem : ModelBase
    {
        /// <summary>
        /// One configuration for the type, shared by every instance; each field definition built by
        /// Field points at it.
        /// </summary>
        private static readonly ModelConfig Config = new ModelConfig(typeof(MaterialListItem), "Advanced_Plugin");

        /// <summary>
        /// Chains to the model constructor with null, so the item is created without a VascoModel.
        /// </summary>
        public MaterialListItem() : this(null)
        {
        }

        /// <summary>
        /// No configuration sheet holds this type, so its five fields are defined here.
        /// </summary>
        public MaterialListItem(VascoModel vascoModel) : base(vascoModel)
        {
            MaterialId = new PropertyModel<string>(Field("MaterialId", "string")) { Name = "MaterialId", Value = "" };
            MaterialLabel = new PropertyModel<string>(Field("MaterialLabel", "string")) { Name = "MaterialLabel", Value = "" };
            TakeRate = new PropertyModel<double>(Field("TakeRate", "double")) { Name = "TakeRate" };
            Count = new PropertyModel<double>(Field("Count", "double")) { Name = "Count" };
            Prize = new PropertyModel<double>(Field("Prize", "double")) { Name = "Prize" };
            // Must run after the five wrappers are assigned; called earlier, the bag would receive
            // null values.
            InitExpandoFields();
        }

        private static VsmFieldDefinition Field(string id, string type)
        {
            // Unit, default and the other texts are empty and the field is visible, so the
            // definitions differ only by id and type.
            return new VsmFieldDefinition(Config) { Id = id, Type = type, Unit = "", Default = "", LocalC = "", GraphC = "", DefaultC = "", ValueRangeC = "", IsVisible = true };
        }

        /// <summary>
        /// Initialisiert die Expando Felder für Dynamisch hinzugefügte Eigenschaften der hinzugefügten Elemente
        /// </summary>
        private void InitExpandoFields()
        {
            var properties = GetPropertiesByNamespace("Advanced_Plugin");


            properties.MaterialId = MaterialId;
            properties.TakeRate = TakeRate;
            properties.MaterialLabel = MaterialLabel;
            properties.Count = Count;
            properties.Prize = Prize;

        } 


        public PropertyModel<string> MaterialId { get; set; }
        public PropertyModel<string> MaterialLabel { get; set; }

        public PropertyModel<double> TakeRate { get; set; }
        public PropertyModel<double> Count { get; set; }
        public PropertyModel<double> Prize { get; set; }
    }
}
