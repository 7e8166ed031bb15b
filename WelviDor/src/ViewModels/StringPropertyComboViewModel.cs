/*
 * Defines a combo-box property entry whose choices are ComboItem objects, each carrying its own
 * Selected flag. SelectedName reads and writes the selection by item name only; the inherited
 * Value set in the constructor is left untouched by it.
 */
using System.Collections.Generic;

namespace WelviDor.ViewModels
{
    public class ComboItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool Selected { get; set; }
    }

    /// <summary>
    /// Items starts empty; the caller must fill it before SelectedName is read.
    /// </summary>
    public class StringPropertyComboViewModel<T> : PropertyViewModel
    {
        public List<ComboItem> Items { get; private set; }

        /// <summary>
        /// Reads and writes the Name of the selected item.
        /// </summary>
        public string SelectedName
        {
            get
            {
                // The first item with its flag set wins, so if several items are flagged only the
                // earliest name is returned.
                foreach(var item in Items)
                {
                    if (item.Selected)
                    {
                        return item.Name;
                    }
                }

                // With no flag set, for example after assigning a name that matches nothing, the
                // first item is reported; an empty list throws here.
                return Items[0].Name;
            }
            set
            {
                foreach (var item in Items)
                {
                    // Every flag is reset, so an unmatched name leaves nothing selected, while
                    // several items sharing the name all become selected.
                    item.Selected = false;
                    if(item.Name == value)
                    {
                        item.Selected = true;
                    }
                }
            }
        }

        public StringPropertyComboViewModel(T value, string format, bool showInDatabox, bool isShowInDataboxEnabled = false, string unit = "")
        {
            Value = value;
            Format = format;
            ShowInDatabox = showInDatabox;
            IsShowInDataBoxEnabled = isShowInDataboxEnabled;
            Unit = unit;
            IsUserInput = true;
            
            // The list starts empty; items are added by the caller after construction.
            Items = new List<ComboItem>();
        }
    }
}
