/*
 * Sealed ModelBase model; the main constructor passes parent to the base, then assigns
 * ParentModel, which defaults to null.
 */
using WelnoVex.Models;

namespace SustainabilityPlugin.Core.Models
{
  public sealed class ReutilizationEnergy : ModelBase
  {
    public ReutilizationEnergy() : this(null, null, null, null)
    {

    }

    public ReutilizationEnergy(VascoModel vascoModel, ModelBase parentModel = null, string nameSpace = null, PropertyModel parent = null)
    : base(vascoModel, parent)
    {
      ParentModel = parentModel;
    }
  }
}
