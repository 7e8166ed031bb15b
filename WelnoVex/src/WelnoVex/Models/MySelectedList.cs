/*
 * Holds a selected key and an id/name item list, each wrapped in a PropertyModel. It resolves the
 * key to its item's display name and serializes both to JSON with JsonFx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace WelnoVex.Models
{
	public class MySelectedList
	{
		public PropertyModel<string> SelectedItem { get; set; }
		/// <summary>
		/// The key of the selected item, e.g. the technology a process uses.
		/// </summary>
		public string IMMKey => SelectedItem.Value;
		public string SelectedItemDisplayName
		{
			get {
				var list = ControlledList.Value;
				if (list == null) {
					return null;
				}
				// SingleOrDefault throws if two items share the selected id. With no match, or
				// with a null list, the display name is null.
				var item = list.SingleOrDefault(s => s.Id == SelectedItem.Value);
				if (item == null) {
					return null;
				}
				return item.Name;
			}
		}
		public class ControlledListItem
		{
			public string Id { get; set; }
			public string Name { get; set; }
			public ControlledListItem() {}
			public ControlledListItem(string id, string name = null)
			{
				this.Id = id;
				this.Name = name;
				// A missing name falls back to the id, so ControlledListItem("a") shows "a".
				if (this.Name==null) {
					this.Name = this.Id;
				}
			}
		}
		public PropertyModel<List<ControlledListItem>> ControlledList { get; set; } = new PropertyModel<List<ControlledListItem>>();
		public EventHandler<EventArgs> SelectionChanged;
		private void FireSelectionChanged()
		{
			SelectionChanged?.Invoke(this, null);
		}
		public object JsonData
		{
			get {
				// Pairs the raw selected key with the item list, so ToString writes both as one
				// JSON object.
				return new JsonExport() {
					SelectedItem = this.SelectedItem.Value,
					ListItems = this.ControlledList.Value
				};
			}
		}
		public override string ToString()
		{
			JsonFx.Json.JsonWriter writer = new JsonFx.Json.JsonWriter();
			return writer.Write(JsonData);
		}
		class JsonExport
		{
			public string SelectedItem { get; set; }
			public List<ControlledListItem> ListItems { get; set; }
		}
	}
}
