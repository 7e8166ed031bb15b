using System.Linq;
using WelnoVex.Models;

namespace SustainabilityPlugin.Core.Models.KPI
{
  /// <summary>
  /// A PropertyModel containing the value of a KPIProcess
  /// </summary>
  public sealed class KPIReutilizationCosts : ModelBase
  {
    public KPIReutilizationCosts() : base()
    {
    }

    public KPIReutilizationCosts(VascoModel vascoModel)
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
      // No local calculations yet; keep the base call first when adding any, so inherited
      // calculations exist before local ones.
      base.SetupLocalCalculations();
    }
  }
}
