/*
 * Sealed ResourceManagement model; its main constructor passes arguments by position, matching the
 * base order vascoModel, nameSpace, id, parent.
 */
using WelnoVex.Models;

namespace SustainabilityPlugin.Core.Models
{
  public sealed class ReutilizationReuse : ResourceManagement
  {
    public ReutilizationReuse() : this(null, null, null, null)
    {

    }

    public ReutilizationReuse(VascoModel vascoModel, string nameSpace = null, string id = null, PropertyModel parent = null) :
      base(vascoModel, nameSpace, id, parent)
    {

    }
  }
}
