/*
 * A model type with no members of its own; both constructors just pass the VascoModel, or null, to
 * ModelBase.
 */
namespace WelnoVex.Models
{
	public class TransportationSystemModel : ModelBase
	{
        #region Constructors and initialization
        public TransportationSystemModel()
            : base(null)
        {
        }
        public TransportationSystemModel(VascoModel vascoModel)
            : base(vascoModel)
        {
        }
        #endregion
	}
}
