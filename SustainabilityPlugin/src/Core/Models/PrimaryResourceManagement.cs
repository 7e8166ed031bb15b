/*
 * Sealed ResourceManagement model with no added members; it is built either empty or from a
 * VascoModel with optional parent, parent model and id.
 */
using System.Xml.Serialization;
using WelnoVex.Models;

namespace SustainabilityPlugin.Core.Models
{
  public sealed class PrimaryResourceManagement : ResourceManagement
  {
    #region Constructors

    /// <summary>
    /// Goes to the parameterless ResourceManagement constructor, which does not write an id.
    /// </summary>
    public PrimaryResourceManagement() : base()
    {

    }

    public PrimaryResourceManagement(VascoModel vascoModel, ModelBase parentModel = null, string nameSpace = null, string id = null, PropertyModel parent = null)
      : base(vascoModel, id: id, parent: parent, parentModel: parentModel)
    {
    }

    #endregion

  }
}
