/*
 * Abstract base for shift models: the full constructor applies an optional id, copies Id into the
 * Vasco-namespace ShiftModelID property and then runs local calculation setup.
 */
using System;
using System.Xml.Serialization;

namespace WelnoVex.Models
{
    /// <summary>
    /// XmlInclude registers the two derived shift types so XmlSerializer can read and write them
    /// through a ShiftModel reference.
    /// </summary>
    [XmlInclude(typeof(PageShiftModel))]
    [XmlInclude(typeof(CustomerShiftModel))]
    public abstract class ShiftModel : ModelBase
    {
        #region Constructors and initialization
        public ShiftModel()
            : base(null)
        {
        }

        public ShiftModel(VascoModel vascoModel)
            : base(vascoModel)
        {
        }

        public ShiftModel(VascoModel vascoModel, string id = null, PropertyModel parent = null, ModelBase parentModel = null)
            : base(vascoModel, parent, parentModel)
        {
            if (id != null)
                Id = id;
            dynamic vascoProperties = GetPropertiesByNamespace("Vasco");
            // If ShiftModelID is missing, the dynamic access throws; the error is logged instead,
            // so construction still reaches SetupLocalCalculations.
            try
            {
                vascoProperties.ShiftModelID.Value = Id;
            }
            catch (Exception)
            {
                LOG.Error("PageSiftModel requires field \"ShiftModelID\"!");
            }
            SetupLocalCalculations();
        }

        public override void SetupLocalCalculations()
        {
            base.SetupLocalCalculations();
        }


        #endregion
    }
}
