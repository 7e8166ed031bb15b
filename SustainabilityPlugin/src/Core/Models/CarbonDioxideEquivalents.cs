using System.Xml.Serialization;
using WelnoVex.Models;

namespace SustainabilityPlugin.Core.Models
{
  /// <summary>
  /// A PropertyModel containing the value of CarbonDioxideEquivalents
  /// </summary>

  public sealed class CarbonDioxideEquivalents : ModelBase
  {
    /// <summary>
    /// The parameterless constructor is kept for XML deserialization, which needs one to build the
    /// model before filling in its properties.
    /// </summary>
    public CarbonDioxideEquivalents()
    {
    }

    public CarbonDioxideEquivalents(VascoModel vascoModel)
        : base(vascoModel)
    {
    }

    /// <summary>
    /// Sets up all calculations that are local to this model. The method will be called from the constructor of <see cref="ModelBase"/> and is only meant
    /// to provide a shortcut and more readable way of calling the <see cref="PropertyModel.SetFunction"/> method. Always call the base method before setting
    /// up your own local calculations.
    /// </summary>
    public override void SetupLocalCalculations()
    {
      // No local calculations yet; the base call must stay first so the inherited calculations are
      // set up before any that get added here.
      base.SetupLocalCalculations();
    }
  }
}
