using WelnoVex.Models;
using RalraRa.Globals;

namespace AdvancedVascoPlugin.Model
{
    /// <summary>
    /// Implementiert ein Datenwert für die MaterialList
    /// </summary>
    public class MaterialListItem : ModelBase
    {
        
        /// <summary>
        /// Initialisiert die Expando Felder für Dynamisch hinzugefügte Eigenschaften der hinzugefügten Elemente
        /// </summary>
        private void InitExpandoFields()
        {
            // These values are stored under the "Advanced_Plugin" namespace of the dynamic
            // properties.
            var properties = GetPropertiesByNamespace("Advanced_Plugin");


            // This copies the current property instances, so it sees whatever they hold when it is
            // called.
            properties.MaterialId = MaterialId;
            properties.TakeRate = TakeRate;
            properties.MaterialLabel = MaterialLabel;
            properties.Count = Count;
            properties.Prize = Prize;
            properties.TakeRate = TakeRate;

        } 


        public PropertyModel<string> MaterialId { get; set; }
        public PropertyModel<string> MaterialLabel { get; set; }

        public PropertyModel<double> TakeRate { get; set; }
        public PropertyModel<double> Count { get; set; }
        public PropertyModel<double> Prize { get; set; }
    }
}
