/*
 * Copies a VascoModel's customer shifts into new CustomerShiftModel instances owned by this model.
 * It then exposes the copied list and the selected shift key through the model's "Vasco" namespace
 * properties.
 */
using System.Collections.Generic;
namespace WelnoVex.Models
{
	public sealed class CustomerModel : ModelBase
	{
		public PropertyModel<List<ShiftModel>> CustomerShiftModels { get; private set; } = new PropertyModel<List<ShiftModel>>();

		public CustomerModel() : base(null, null, null)
		{
		}

		public CustomerModel(VascoModel model) : base(model,null,null)
		{
			this.CustomerShiftModels.Name = nameof(this.CustomerShiftModels);
			this.CustomerShiftModels.Value = new List<ShiftModel>();
			foreach (var shift in model.CustomerShiftModels.Value)
			{
				var newshift = new CustomerShiftModel(model,shift.Id, CustomerShiftModels, this);
				newshift.CopyFrom(shift, false);
				this.CustomerShiftModels.Value.Add(newshift);
			}
			dynamic vascoProperties = GetPropertiesByNamespace("Vasco");
			// Assigns the copied list rather than the source model's, so the Vasco-namespace
			// properties refer to shifts owned by this model.
			vascoProperties.CustomerShiftModels = CustomerShiftModels;
			(vascoProperties.ListShiftModel as PropertyModel<MySelectedList>).Value.SelectedItem.CopyFrom(model.SelectedCustomerShiftModelKey);
		}
	}
}
