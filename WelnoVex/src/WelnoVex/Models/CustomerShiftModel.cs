/*
 * A ShiftModel subtype with no members of its own. Each of its three constructors passes its
 * arguments straight to the matching ShiftModel constructor.
 */
namespace WelnoVex.Models
{
    public class CustomerShiftModel : ShiftModel
    {
        public CustomerShiftModel()
        {
        }

        public CustomerShiftModel(VascoModel vascoModel, string id, PropertyModel parent)
            : base(vascoModel, id, parent)
        {
        }

        public CustomerShiftModel(VascoModel vascoModel, string id, PropertyModel parent, ModelBase parentModel)
            : base(vascoModel, id, parent, parentModel)
        {
        }
    }
}
