namespace WelnoVex.Models
{
    public sealed class SupplierModel : ModelBase
    {
        public SupplierModel()
            : base(null, null, null)
        {
        }
        /// <summary>
        /// Passes the given model as the first base-constructor argument and leaves the other two
        /// null.
        /// </summary>
        public SupplierModel(VascoModel zenmerexModel)
            : base(zenmerexModel, null, null)
        {
        }

        /// <summary>
        /// Adds no calculations of its own, so only the base setup runs.
        /// </summary>
        public override void SetupLocalCalculations()
        {
            base.SetupLocalCalculations();
        }
    }
}
