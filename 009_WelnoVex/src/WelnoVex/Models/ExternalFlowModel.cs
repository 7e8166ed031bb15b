namespace WelnoVex.Models
{
    public sealed class ExternalFlowModel : FlowModelBase
    {
        public ExternalFlowModel()
            : base(null)
        {
        }
        public ExternalFlowModel(VascoModel vascoModel)
            : base(vascoModel)
        {
        }
    }
}
