/*
 * Abstract base for the sustainability resource models. The XmlInclude attributes name the types
 * XmlSerializer must know in advance when a ResourceManagement-typed member, such as a
 * List<ResourceManagement>, is written or read. The full constructor builds the ModelBase from the
 * VascoModel, parent and parent model, then writes the id into the Sustainability_Plugin property
 * group.
 */
using System.Xml.Serialization;
using WelnoVex.Models;

namespace SustainabilityPlugin.Core.Models
{
  /// <summary>
  /// A base class for the different resource management models.
  /// </summary>

  [XmlInclude(typeof(PrimaryResourceManagement))]
  [XmlInclude(typeof(PackagingWaste))]
  [XmlInclude(typeof(ReutilizationCosts))]
  [XmlInclude(typeof(ReutilizationDisposal))]
  [XmlInclude(typeof(ReutilizationEnergy))]
  [XmlInclude(typeof(ReutilizationRecovery))]
  [XmlInclude(typeof(ReutilizationRecycle))]
  [XmlInclude(typeof(ReutilizationReuse))]
  [XmlInclude(typeof(ReutilizationRevenues))]
  [XmlInclude(typeof(SecondaryResourcesIndirect))]
  [XmlInclude(typeof(SecondaryResourcesWaste))]
  [XmlInclude(typeof(SustainFlow))]
  [XmlInclude(typeof(SustainProcess))]
  [XmlInclude(typeof(SustainBuffer))]
  public abstract class ResourceManagement : ModelBase
  {
    #region Constructors

    public ResourceManagement() : base()
    {
    }

    /// <summary>
    /// Create a new instance of <see cref="ResourceManagement"/>.
    /// </summary>
    public ResourceManagement(VascoModel vascoModel, string nameSpace = null, string id = null, PropertyModel parent = null, ModelBase parentModel = null) :
      base(vascoModel, parent, parentModel)
    {
      // The group is looked up by a fixed name, and the access is dynamic, so a missing Id member
      // fails only at run time on the next line.
      dynamic vascoSustainability = GetPropertiesByNamespace("Sustainability_Plugin");
      // A null id is stored as is, which is what subclasses chaining their parameterless
      // constructors with nulls pass.
      vascoSustainability.Id.Value = id;
    }
    

    #endregion
  }
}
