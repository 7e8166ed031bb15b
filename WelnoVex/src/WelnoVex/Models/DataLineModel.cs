namespace WelnoVex.Models
{
    /// <summary>
    /// A data line's place on a page: whether it is shown, its id, its order and its name.
    /// </summary>
    public class DataLineModel : ModelBase
    {
        public PropertyModel<bool> Visible { get; set; }
        public PropertyModel<string> DataLineId { get; set; }
        public PropertyModel<int> Order { get; set; }
        public PropertyModel<string> Name { get; set; }

        public DataLineModel()
            : base(null)
        {
        }
        public DataLineModel(VascoModel vascoModel)
            : base(vascoModel)
        {
        }
    }
}
