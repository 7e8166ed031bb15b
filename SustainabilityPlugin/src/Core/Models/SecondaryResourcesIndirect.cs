/*
 * Sealed ModelBase model with no own state, built from a VascoModel and an optional parent
 * property.
 */
using WelnoVex.Models;

namespace SustainabilityPlugin.Core.Models
{
  public sealed class SecondaryResourcesIndirect : ModelBase
  {
    public SecondaryResourcesIndirect() : this(null, null)
    {

    }

    public SecondaryResourcesIndirect(VascoModel vascoModel, PropertyModel parent = null) : base(vascoModel, parent)
    {

    }
  }
}
