/*
 * A sealed ModelBase subclass that can be created with or without a VascoModel, and whose local
 * setup only runs the base version.
 */
namespace WelnoVex.Models
{
    public sealed class CostsModel : ModelBase
    {
        #region Constructors
        public CostsModel() : base()
        {
        }

        public CostsModel(VascoModel vascoModel) : base(vascoModel)
        {
        }
        #endregion Constructors

        #region Methods
        public override void SetupLocalCalculations()
        {
            base.SetupLocalCalculations();
        }
        #endregion Methods
    }
}
