/*
 * A sealed FlowModelBase whose only constructor requires a VascoModel. It adds nothing else.
 */
namespace WelnoVex.Models
{
    public sealed class ExternalFlowModel : FlowModelBase
    {
        public ExternalFlowModel(VascoModel vascoModel)
            : base(vascoModel)
        {
        }
    }
}
