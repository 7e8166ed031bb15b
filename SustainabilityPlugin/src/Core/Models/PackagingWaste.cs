/*
 * Sealed ResourceManagement model with no state of its own; both constructors end in the base
 * constructor, which stores the id in the plugin properties.
 */
using WelnoVex.Models;

namespace SustainabilityPlugin.Core.Models
{
  public sealed class PackagingWaste : ResourceManagement
  {
    public PackagingWaste() : this(null, null, null, null, null)
    {

    }

    public PackagingWaste(VascoModel vascoModel, ModelBase parentModel = null, string nameSpace = null, string id = null, PropertyModel parent = null) :
      base(vascoModel, id: id, parent: parent, parentModel: parentModel)
    {

    }
  }
}
