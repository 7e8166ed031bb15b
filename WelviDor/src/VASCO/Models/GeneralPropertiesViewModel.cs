/*
 * Edits the four global base-unit names, singular and plural and their short forms. The
 * constructor copies the current BaseUnit values into settable properties, and Save writes back
 * only the ones that differ. Save returns true when at least one name changed, so the caller can
 * tell whether any global value was altered.
 */
namespace VASCO.Models
{
    using System.Windows;
    using WelnoVex.Models;
    using WelviDor.ViewModels;

    public class GeneralPropertiesViewModel : ViewModelBase
    {
        public GeneralPropertiesViewModel()
        {
            this.Model = null;
            this.UnitSingular = WelnoVex.Data.BaseUnit.Singular;
            this.UnitSingularShort = WelnoVex.Data.BaseUnit.SingularShort;
            this.UnitPlural = WelnoVex.Data.BaseUnit.Plural;
            this.UnitPluralShort = WelnoVex.Data.BaseUnit.PluralShort;
        }

        public GeneralPropertiesViewModel(VascoModel model)
            : this()
        {
            // The parameterless constructor runs first, so Model is reset to null and the unit
            // names are copied before the model is set and RebindModel runs.
            this.Model = model;
            this.RebindModel("Vasco", null);
        }

        public string UnitSingular { get; set; }

        public string UnitPlural { get; set; }

        public string UnitSingularShort { get; set; }

        public string UnitPluralShort { get; set; }

        public bool Save()
        {
            // Each name is compared and written separately; the flag ends true if any of the four
            // differed.
            bool updateFlag = false;
            if (WelnoVex.Data.BaseUnit.Singular != this.UnitSingular)
            {
                WelnoVex.Data.BaseUnit.Singular = this.UnitSingular;
                updateFlag = true;
            }

            if (WelnoVex.Data.BaseUnit.SingularShort != this.UnitSingularShort)
            {
                WelnoVex.Data.BaseUnit.SingularShort = this.UnitSingularShort;
                updateFlag = true;
            }

            if (WelnoVex.Data.BaseUnit.Plural != this.UnitPlural)
            {
                WelnoVex.Data.BaseUnit.Plural = this.UnitPlural;
                updateFlag = true;
            }

            if (WelnoVex.Data.BaseUnit.PluralShort != this.UnitPluralShort)
            {
                WelnoVex.Data.BaseUnit.PluralShort = this.UnitPluralShort;
                updateFlag = true;
            }

            return updateFlag;
        }
    }
}
