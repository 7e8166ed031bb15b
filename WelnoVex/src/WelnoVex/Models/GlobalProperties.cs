/*
 * A sealed ModelBase subclass that needs a VascoModel to be built and keeps the base local setup
 * unchanged.
 */
using WelnoVex.Graph;

namespace WelnoVex.Models
{
    public sealed class GlobalProperties : ModelBase
    {
        public GlobalProperties(VascoModel vascoModel) : base(vascoModel)
        {
        }

        public override void SetupLocalCalculations()
        {
            base.SetupLocalCalculations();
        }
    }
}
