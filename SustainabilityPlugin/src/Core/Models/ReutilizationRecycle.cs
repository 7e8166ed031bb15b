/*
 * Sealed ResourceManagement model; its parameterless constructor chains to the main one with
 * nulls, leaving parent model unset.
 */
using WelnoVex.Models;

namespace SustainabilityPlugin.Core.Models
{
  public sealed class ReutilizationRecycle : ResourceManagement
  {
    public ReutilizationRecycle() : this(null, null, null, null)
    {

    }

    public ReutilizationRecycle(VascoModel vascoModel, string nameSpace = null, string id = null, PropertyModel parent = null) :
      base(vascoModel, id: id, parent: parent)
    {

    }
  }
}
