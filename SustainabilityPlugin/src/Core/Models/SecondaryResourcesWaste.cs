/*
 * Sealed ResourceManagement model with no own state; the parameterless constructor chains with
 * nulls, and the base then records a null id.
 */
using WelnoVex.Models;

namespace SustainabilityPlugin.Core.Models
{
  public sealed class SecondaryResourcesWaste : ResourceManagement
  {
    public SecondaryResourcesWaste() : this(null, null, null, null, null)
    {

    }

    public SecondaryResourcesWaste(VascoModel vascoModel, ModelBase parentModel = null, string nameSpace = null, string id = null, PropertyModel parent = null) :
      base(vascoModel, id: id, parent: parent, parentModel: parentModel)
    {
    }
  }
}
