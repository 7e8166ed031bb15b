/*
 * A sealed FlowModelBase with no members of its own. Its parameterless constructor passes null as
 * the VascoModel.
 */
namespace WelnoVex.Models
{
    public sealed class InternalFlowModel : FlowModelBase
    {
        public InternalFlowModel()
            : base(null)
        {
        }
        public InternalFlowModel(VascoModel vascoModel)
            : base(vascoModel)
        {
        }
    }
}
