/*
 * An abstract ModelBase subclass whose only constructor requires a VascoModel, which it passes to
 * the base.
 */
namespace WelnoVex.Models
{
    public abstract class FlowModelBase : ModelBase
    {
        public FlowModelBase(VascoModel vascoModel) : base(vascoModel)
        {
        }
    }
}
