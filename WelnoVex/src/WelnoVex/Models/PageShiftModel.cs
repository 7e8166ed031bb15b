/*
 * A ShiftModel subtype that adds nothing. Its constructors forward to ShiftModel's, and the
 * parameterless one relies on ShiftModel's parameterless constructor.
 */
namespace WelnoVex.Models
{
    public class PageShiftModel : ShiftModel
    {
        public PageShiftModel()
        {
        }

        public PageShiftModel(VascoModel vascoModel, string id, PropertyModel parent)
            : base(vascoModel, id, parent)
        {
        }

        public PageShiftModel(VascoModel vascoModel, string id, PropertyModel parent, ModelBase parentModel)
            : base(vascoModel, id, parent, parentModel)
        {
        }
    }
}
