/*
 * A sealed ModelBase subclass that can be built with or without a VascoModel; both setup overrides
 * only call the base versions, so it behaves like ModelBase.
 */
using System;
using WelnoVex.Graph;

namespace WelnoVex.Models
{
    public sealed class BufferModel : ModelBase
    {
        #region Constructors
        public BufferModel() : base()
        {
        }

        public BufferModel(VascoModel model) : base(model)
        {
        }
        #endregion Constructors

        #region Methods
        public override void SetupLocalCalculations()
        {
            base.SetupLocalCalculations();
        }

        public override void SetupGraphCalculations(VsmCalculation GC)
        {
            base.SetupGraphCalculations(GC);
        }
        #endregion Methods
    }
}
