/*
 * Sealed ModelBase model; the main constructor builds from the VascoModel, then assigns
 * ParentModel.
 */
using WelnoVex.Models;

namespace SustainabilityPlugin.Core.Models
{
  public sealed class ReutilizationCosts : ModelBase
  {
    public ReutilizationCosts() : base()
    {

    }

    public ReutilizationCosts(VascoModel vascoModel, ModelBase parentModel)
        : base(vascoModel)
    {
      ParentModel = parentModel;
    }
  }
}
