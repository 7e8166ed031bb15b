/*
 * Sealed ModelBase model; ParentModel is assigned after the base is built, and stays unset when
 * built empty.
 */
using WelnoVex.Models;

namespace SustainabilityPlugin.Core.Models
{
  public sealed class ReutilizationRevenues : ModelBase
  {
    public ReutilizationRevenues() : base()
    {

    }

    public ReutilizationRevenues(VascoModel vascoModel, ModelBase parentModel)
        : base(vascoModel)
    {
      ParentModel = parentModel;
    }
  }
}
