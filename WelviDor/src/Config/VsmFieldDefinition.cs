/*
 * Extends the base field definition with two optional setting groups, one for showing a field in a
 * data box and one for showing it in a property form, each with its own label and format string.
 */
namespace WelviDor.Config
{
    public class VsmFieldDefinition : WelnoVex.Config.VsmFieldDefinition
    {
        

        public VsmFieldDefinition(WelnoVex.Config.ModelConfig config)
            : base(config)
        {
     
        }



        public DataBoxFieldDefinition Databox { get; set; }
        /// <summary>
        /// Both grid controls read Label and Format from this group for every configured field, so
        /// each field used by them needs it set.
        /// </summary>
        public PropertyDialogFieldDefinition PropertyForm { get; set; }
    }

    public class PropertyDialogFieldDefinition
    {
        public string Category { get; set; }
        public string CategoryFromExcel { get; set; }
        public int CategoryOrder { get; set; }
        public int PropertyOrder { get; set; }
        public string Label { get; set; }
        public string Format { get; set; }
    }

    public class DataBoxFieldDefinition
    {
        public string Id { get; set; }
        public bool AvailableInDatabox { get; set; }
        public bool ToggleVisibility { get; set; }
        public bool IsVisible { get; set; }
        public string Label { get; set; }
        public string Format { get; set; }
    }

}
