/*
 * Keeps one shared properties form and lets any caller show, hide, close or add tabs to it through
 * static methods. The form is built when the class is first used, with a "Vasco" property grid
 * tab. Most methods rebuild it the same way when it is null or disposed, so a call after Close
 * gets a fresh form. Show uses a raw window handle as the owner, and the ViewModel setter adds a
 * grid bound to the new view model.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using WelnoVex.Models;
using WelnoVex.Plugins;
using WelviDor.Controls;
using WelviDor.ViewModels;

namespace WelviDor.Views
{
    public static class PropertiesFormHelper
    {
        /// <summary>
        /// Close sets this field back to null.
        /// </summary>
        private static PropertiesFormContainer PropertiesForm = CreateVascoPropertiesForm();

        /// <summary>
        /// owner is a raw window handle passed as an integer.
        /// </summary>
        public static void Show(Int32 owner)
        {
            if (PropertiesForm == null || PropertiesForm?.IsDisposed == true)
            {
                PropertiesForm = CreateVascoPropertiesForm();
            }

            // A form that is already visible is left as it is, so repeated calls do not reopen it.
            if (PropertiesForm.Visible == false)
            {
                PropertiesForm.Show(new WindowWrapper((IntPtr)owner));
            }
        }

        public static void ShowDialog(string title = null)
        {
            if (PropertiesForm == null || PropertiesForm?.IsDisposed == true)
            {
                PropertiesForm = CreateVascoPropertiesForm();
            }

            if (title != null)
            {
                // A null title keeps the text the form already shows.
                PropertiesForm.Text = title;
            }

            PropertiesForm.ShowDialog();
        }

        public static void Hide()
        {
            if (PropertiesForm == null || PropertiesForm?.IsDisposed == true)
            {
                PropertiesForm = CreateVascoPropertiesForm();
            }

            PropertiesForm.Hide();
        }

        public static void Close()
        {
            // Any exception from closing or disposing is swallowed, and the field is cleared only
            // when both steps succeed.
            try
            {
                PropertiesForm?.Close();
                PropertiesForm?.Dispose();
                PropertiesForm = null;
            }
            catch (Exception)
            {
            }
        }

        public static void ResetTabs(List<string> headers)
        {
            if (PropertiesForm == null || PropertiesForm?.IsDisposed == true)
            {
                PropertiesForm = CreateVascoPropertiesForm();
            }

            PropertiesForm.ResetTabs(headers);
        }

        public static void AddTabItem(string tabHeader, ContentControl contentControl = null)
        {
            if (PropertiesForm == null || PropertiesForm?.IsDisposed == true)
            {
                PropertiesForm = CreateVascoPropertiesForm();
            }

            PropertiesForm?.AddTab(tabHeader, contentControl);
        }

        private static PropertiesFormContainer CreateVascoPropertiesForm()
        {
            PropertiesFormContainer form = new PropertiesFormContainer();
            // This grid starts without a view model, and the ViewModel setter adds a grid that has
            // one.
            var grid = new PropertyGridControl(null, "Vasco", true, true);
            form.AddTab("Vasco", grid);
            return form;
        }

        public static void AddCustomerShiftModelTab(CustomerModel customerModel)
        {
            if (PropertiesForm == null || PropertiesForm?.IsDisposed == true)
            {
                PropertiesForm = CreateVascoPropertiesForm();
            }
            var control = new CustomerShiftModelsControl();
            // The grid reads from the customer's ZenmerexModel and lists its CustomerShiftModels,
            // and no selected-key property is passed.
            control.ShiftModelGridControl.InitViewModel(
                customerModel.ZenmerexModel,
                ModelBase.GetConfig(typeof(CustomerShiftModel), "Vasco"),
                typeof(CustomerShiftModel),
                customerModel.CustomerShiftModels,
                null);

            PropertiesForm.AddTab("Shift model", control);
        }

        public static ViewModelBase ViewModel
        {
            get
            {
                // Unlike the other members, the getter reads the current form without recreating
                // it.
                if (PropertiesForm.ViewModel != null)
                {
                    return PropertiesForm.ViewModel;
                }
                return null;
            }
            set
            {
                if (PropertiesForm == null || PropertiesForm?.IsDisposed == true)
                {
                    PropertiesForm = CreateVascoPropertiesForm();
                }

                var grid = new PropertyGridControl(null, "Vasco", true, true);
                grid.ViewModel = value;
                PropertiesForm.AddTab("Vasco", grid);
                PropertiesForm.ViewModel = value;
            }
        }

        /// <summary>
        /// Adapts a raw window handle to the Windows Forms IWin32Window interface so it can serve
        /// as the owner in Show.
        /// </summary>
        public class WindowWrapper : System.Windows.Forms.IWin32Window
        {
            private IntPtr _hwnd;

            public WindowWrapper(IntPtr handle)
            {
                _hwnd = handle;
            }

            public IntPtr Handle
            {
                get { return _hwnd; }
            }
        }
    }
}
