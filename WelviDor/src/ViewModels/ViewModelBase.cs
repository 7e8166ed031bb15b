/*
 * Builds view models for a model's properties, one group per configuration namespace, and keeps
 * each property's view and model in sync in both directions. RebindModel reads the property models
 * for a namespace, picks a typed view model per value type, and fills it with display settings
 * from the field definition. Each view model is added as a member of the DynamicViewModel stored
 * under that namespace in PropertyViewModels. Model must be set before RebindModel runs, and each
 * namespace must be bound before GetPropertiesByNamespace can read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using WelnoVex.Config;
using System.ComponentModel;
using System.Dynamic;
using WelviDor.Config;
using WelnoVex.Localization;

namespace WelviDor.ViewModels
{
    /// <summary>
    /// Base view model that wraps a ModelBase and raises its own change notifications for bindings.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {

        /// <summary>
        /// Maps a namespace name to the dynamic object holding one member per shown property; the
        /// "Vasco" entry exists from construction on.
        /// </summary>
        public Dictionary<string, DynamicViewModel> PropertyViewModels { get; private set; }

        /// <summary>
        /// DoUndo rebinds the model only while this holds a non-null value.
        /// </summary>
        private String _undoState = null;
       
        #region Constructors

        /// <summary>
        /// Creates the "Vasco" group up front, so the default namespace can be looked up before any
        /// rebind.
        /// </summary>
        public ViewModelBase()
        {
            PropertyViewModels = new Dictionary<string, DynamicViewModel>();
            PropertyViewModels.Add("Vasco", new DynamicViewModel());
        }

      

        /// <summary>
        /// Chains to the parameterless constructor first so PropertyViewModels exists before
        /// RebindModel writes into it.
        /// </summary>
        public ViewModelBase(WelnoVex.Models.ModelBase model)
            : this()
        {
            Model = model;
            RebindModel(); 
        }

        #endregion

        //methods 
        public DynamicViewModel GetPropertiesByNamespace(string nameSpace)
        {
            // Uses the dictionary indexer, so a namespace that was never created here or in
            // RebindModel throws KeyNotFoundException.
            return PropertyViewModels[nameSpace];
        }


        #region Viewmodelproperties

        private WelnoVex.Models.ModelBase _model;
        /// <summary>
        /// Browsable(false) keeps the wrapped model itself out of property-grid style editors,
        /// which list only the generated property view models.
        /// </summary>
        [Browsable(false)]
        public WelnoVex.Models.ModelBase Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
            }
        }

        /// <summary>
        /// Rebuilds the default "Vasco" group from the current model values, and only when an undo
        /// state is present.
        /// </summary>
        public void DoUndo()
        {
            if (_undoState != null)
            {
                RebindModel(); 
            }
        }
       

        /// <summary>
        /// Builds or extends the group for nameSpace; when fakeModel is given its entries are used
        /// instead of the model's own properties, but Model is still read for the help topic.
        /// </summary>
        public void RebindModel(string nameSpace = "Vasco", IDictionary<string, dynamic> fakeModel = null)
        {
            // Calling this again for the same namespace reuses the existing group and adds members
            // to it.
            if (!PropertyViewModels.ContainsKey(nameSpace))
            {
                PropertyViewModels.Add(nameSpace, new DynamicViewModel());
            }

            dynamic dynamicModel = Model;

            IDictionary<string, dynamic> props;

            if (fakeModel == null)
            {
                ModelConfig config = WelnoVex.Models.ModelBase.GetConfig((Model as dynamic).GetType(), nameSpace);
                // The model is read through dynamic, so GetPropertiesByNamespace is resolved at
                // run time on its actual type.
                props = dynamicModel.GetPropertiesByNamespace(nameSpace) as IDictionary<string, dynamic>;
            }
            else
            {
                props = fakeModel;
            }


            foreach (var key in props.Keys)
            {
                WelnoVex.Models.PropertyModel propModel;
                PropertyViewModel pvm;


                // Only entries whose field definition is a VsmFieldDefinition get a view model;
                // others produce a null here and are skipped below.
                var dbDescription = (props[key] as WelnoVex.Models.PropertyModel).FieldDefinition as WelviDor.Config.VsmFieldDefinition;


                // Private fields never reach the view.
                if (dbDescription != null && dbDescription.PrivateVar == false)
                {

                    // Reset per key; each branch below sets both, and the shared setup after the
                    // branches reads them.
                    propModel = null;
                    pvm = null;

                    if (props[key] is WelnoVex.Models.PropertyModel<double>)
                    {
                        var _propModel = (props[key] as WelnoVex.Models.PropertyModel<double>);

                        // The format is wrapped in braces, so a Format of "0.00" is passed as
                        // "{0.00}".
                        var vmd = new PropertyViewModel<double>(_propModel.Value, "{" + dbDescription.PropertyForm.Format + "}", _propModel.IsVisible, _propModel, dbDescription.Databox.AvailableInDatabox, dbDescription.Unit);
                        // Validity comes from the model only for Controlled properties: any other
                        // CalcType gives true, and Controlled with IsValidValue false gives false.
                        vmd.IsValidValue = _propModel.CalcType != WelnoVex.Models.PropertyModel.PropCalcType.Controlled || (_propModel.CalcType == WelnoVex.Models.PropertyModel.PropCalcType.Controlled && _propModel.IsValidValue);
                        // View-to-model sync: the visibility toggle is always copied to the model,
                        // and an edited Value is pushed only for fields that are not calculated.
                        // The handler reads propModel, which is assigned after this subscription,
                        // but it is set before any event can fire, and each loop pass has its own
                        // variable.
                        vmd.PropertyChanged += (o, e) =>
                        {
                            if (e.PropertyName.ToString() == "ShowInDatabox")
                            {
                                var showValue = (o as PropertyViewModel).ShowInDatabox;
                                // Comparing first avoids setting IsVisible when it already
                                // matches.
                                if (showValue != propModel.IsVisible)
                                {
                                    propModel.IsVisible = showValue;
                                }

                            }
                            else if (dbDescription.IsCalculated == false)
                            {
                                if (e.PropertyName.ToString() == "Value")
                                {
                                    _propModel.Value = (o as PropertyViewModel<double>).Value;
                                }

                            } ;
                        };

                        propModel = _propModel;
                        pvm = vmd;
                    }


                    else if (props[key] is WelnoVex.Models.PropertyModel<int>)
                    {
                        var _propModel = (props[key] as WelnoVex.Models.PropertyModel<int>);

                        var vmd = new PropertyViewModel<int>(_propModel.Value, "{" + dbDescription.PropertyForm.Format + "}", _propModel.IsVisible, _propModel, dbDescription.Databox.AvailableInDatabox, dbDescription.Unit);
                        // Unlike double and string, int takes the model's validity as is, whatever
                        // its CalcType.
                        vmd.IsValidValue = _propModel.IsValidValue;
                        vmd.PropertyChanged += (o, e) =>
                        {
                            if (e.PropertyName.ToString() == "ShowInDatabox")
                            {
                                var showValue = (o as PropertyViewModel).ShowInDatabox;
                                if (showValue != propModel.IsVisible)
                                {
                                    propModel.IsVisible = showValue;
                                }

                            }
                            else if (dbDescription.IsCalculated == false)
                            {
                                if (e.PropertyName.ToString() == "Value")
                                {
                                    _propModel.Value = (o as PropertyViewModel<int>).Value;
                                }

                            } ;
                        };

                        propModel = _propModel;
                        pvm = vmd;
                    }


                    else if (props[key] is WelnoVex.Models.PropertyModel<WelnoVex.Data.ZenmerexTimeSpan>)
                    {
                        // Same two-way wiring as the double branch, for the time-span value type.
                        var _propModel = (props[key] as WelnoVex.Models.PropertyModel<WelnoVex.Data.ZenmerexTimeSpan>);

                        var vmd = new PropertyViewModel<WelnoVex.Data.ZenmerexTimeSpan>(_propModel.Value, "{" + dbDescription.PropertyForm.Format + "}", _propModel.IsVisible, _propModel, dbDescription.Databox.AvailableInDatabox, dbDescription.Unit);
                        vmd.IsValidValue = _propModel.IsValidValue;
                        vmd.PropertyChanged += (o, e) =>
                        {
                            if (e.PropertyName.ToString() == "ShowInDatabox")
                            {
                                var showValue = (o as PropertyViewModel).ShowInDatabox;
                                if (showValue != propModel.IsVisible)
                                {
                                    propModel.IsVisible = showValue;
                                }

                            }
                            else if (dbDescription.IsCalculated == false)
                            {
                                if (e.PropertyName.ToString() == "Value")
                                {
                                    _propModel.Value = (o as PropertyViewModel<WelnoVex.Data.ZenmerexTimeSpan>).Value;
                                }

                            } ;
                        };

                        propModel = _propModel;
                        pvm = vmd;
                    }


                    else if (props[key] is WelnoVex.Models.PropertyModel<string>)
                    {
                        var _propModel = (props[key] as WelnoVex.Models.PropertyModel<string>);


                        var vmd = new PropertyViewModel<string>(_propModel.Value, "{" + dbDescription.PropertyForm.Format + "}", _propModel.IsVisible, _propModel, dbDescription.Databox.AvailableInDatabox, dbDescription.Unit);
                        // Same Controlled-only validity rule as for double.
                        vmd.IsValidValue = _propModel.CalcType != WelnoVex.Models.PropertyModel.PropCalcType.Controlled || (_propModel.CalcType == WelnoVex.Models.PropertyModel.PropCalcType.Controlled && _propModel.IsValidValue);

                        vmd.PropertyChanged += (o, e) =>
                        {
                            if (e.PropertyName.ToString() == "ShowInDatabox")
                            {
                                var showValue = (o as PropertyViewModel).ShowInDatabox;
                                if (showValue != propModel.IsVisible)
                                {
                                    propModel.IsVisible = showValue;
                                }

                            }
                            else if (dbDescription.IsCalculated == false)
                            {
                                if (e.PropertyName.ToString() == "Value")
                                {
                                    _propModel.Value = (o as PropertyViewModel<string>).Value;
                                }

                            } ;
                        };

                        propModel = _propModel;
                        pvm = vmd;
                    }


                    else if (props[key] is WelnoVex.Models.PropertyModel<WelnoVex.Models.MySelectedList>)
                    {

                        // Selection lists are shown as a combo box bound to the selected item's
                        // value rather than to the list object.
                        var _propModel = (props[key] as WelnoVex.Models.PropertyModel<WelnoVex.Models.MySelectedList>);



                        // This view model gets no model reference and an empty unit, unlike the
                        // other branches.
                        var vmd = new StringPropertyComboViewModel<string>(_propModel.Value.SelectedItem.Value, "{" + dbDescription.PropertyForm.Format + "}", _propModel.IsVisible, dbDescription.Databox.AvailableInDatabox,"");
                        vmd.IsValidValue = _propModel.IsValidValue;

                        // Copies every entry of the controlled list into the combo, and marks as
                        // selected the one whose Id equals the current selected value.
                        foreach (var item in _propModel.Value.ControlledList.Value)
                        {
                            vmd.Items.Add(new ComboItem() { Id = item.Id, Name = item.Name, Selected = (item.Id == _propModel.Value.SelectedItem.Value) });

                        }

                        vmd.PropertyChanged += (o, e) =>
                        {
                            if (e.PropertyName.ToString() == "ShowInDatabox")
                            {
                                var showValue = (o as StringPropertyComboViewModel<string>).ShowInDatabox;
                                if (showValue != propModel.IsVisible)
                                {
                                    propModel.IsVisible = showValue;
                                }

                            }
                            else if (dbDescription.IsCalculated == false)
                            {
                                if (e.PropertyName.ToString() == "Value")
                                {
                                    // The selection is written into the nested selected item, not
                                    // through the property model's Value setter, so the change is
                                    // announced explicitly on the next line.
                                    _propModel.Value.SelectedItem.Value = (o as StringPropertyComboViewModel<string>).Value.ToString();
                                    _propModel.FirePropertyChanged();
                                }

                            };
                        };


                        propModel = _propModel;
                        pvm = vmd;
                    }


                    else if (props[key] is WelnoVex.Models.PropertyModel<WelnoVex.Graph.VSMPath>)
                    {
                        var _propModel = (props[key] as WelnoVex.Models.PropertyModel<WelnoVex.Graph.VSMPath>);

                        // No IsValidValue is set for path values here.
                        var vmd = new PropertyViewModel<WelnoVex.Graph.VSMPath>(_propModel.Value, "{" + dbDescription.PropertyForm.Format + "}", _propModel.IsVisible, _propModel, dbDescription.Databox.AvailableInDatabox, dbDescription.Unit);

                        vmd.PropertyChanged += (o, e) =>
                        {
                            if (e.PropertyName.ToString() == "ShowInDatabox")
                            {
                                var showValue = (o as PropertyViewModel).ShowInDatabox;
                                if (showValue != propModel.IsVisible)
                                {
                                    propModel.IsVisible = showValue;
                                }

                            }
                            else if (dbDescription.IsCalculated == false)
                            {
                                if (e.PropertyName.ToString() == "Value")
                                {
                                    _propModel.Value = (o as PropertyViewModel<WelnoVex.Graph.VSMPath>).Value;
                                }

                            } ;
                        };

                        propModel = _propModel;
                        pvm = vmd;
                    }




                    // Model-to-view sync for calculated fields: any change raised by the property
                    // model, whatever its name, copies the model's current Value into the view
                    // model.
                    if (dbDescription.IsCalculated == true)
                    {
                        if (props[key] is WelnoVex.Models.PropertyModel<double>)
                        {
                            propModel.PropertyChanged += (o, e) =>
                            {
                                pvm.Value = (o as WelnoVex.Models.PropertyModel<double>).Value;
                            };
                        }

                        if (props[key] is WelnoVex.Models.PropertyModel<WelnoVex.Data.ZenmerexTimeSpan>)
                        {
                            propModel.PropertyChanged += (o, e) =>
                            {
                                pvm.Value = (o as WelnoVex.Models.PropertyModel<WelnoVex.Data.ZenmerexTimeSpan>).Value;
                            };
                        }

                        if (props[key] is WelnoVex.Models.PropertyModel<string>)
                        {
                            propModel.PropertyChanged += (o, e) =>
                            {
                                pvm.Value = (o as WelnoVex.Models.PropertyModel<string>).Value;
                            };
                        }

                        if (props[key] is WelnoVex.Models.PropertyModel<int>)
                        {
                            propModel.PropertyChanged += (o, e) =>
                            {
                                pvm.Value = (o as WelnoVex.Models.PropertyModel<int>).Value;
                            };
                        }

                        if (props[key] is WelnoVex.Models.PropertyModel<bool>)
                        {
                            propModel.PropertyChanged += (o, e) =>
                            {
                                pvm.Value = (o as WelnoVex.Models.PropertyModel<bool>).Value;
                            };
                        }

                        if (props[key] is WelnoVex.Models.PropertyModel<WelnoVex.Graph.VSMPath>)
                        {
                            propModel.PropertyChanged += (o, e) =>
                            {
                                pvm.Value = (o as WelnoVex.Models.PropertyModel<WelnoVex.Graph.VSMPath>).Value;
                            };
                        }
                    }


                    // Calculated fields are shown as not user-editable, which matches the
                    // view-to-model handlers ignoring their Value changes.
                    pvm.IsUserInput = !dbDescription.IsCalculated;
                    // Shared display settings taken from the field definition, the same for every
                    // value type.
                    pvm.CanToggleVisibility = dbDescription.Databox.ToggleVisibility;
                    pvm.Category = dbDescription.PropertyForm.Category;
                    pvm.PropertyOrder = dbDescription.PropertyForm.PropertyOrder;
                    pvm.CategoryOrder = dbDescription.PropertyForm.CategoryOrder;
                    pvm.Unit = dbDescription.Unit;
                    pvm.Format = dbDescription.PropertyForm.Format;
                    pvm.Label = dbDescription.PropertyForm.Label;
                    // Help topic is the last segment of the model's full type name, then the
                    // namespace, then the key, for example type "A.B.Pump", namespace "Vasco", key
                    // "Speed" gives "Pump_Vasco_Speed".
                    pvm.HelpTopic = Model.GetType().ToString().Split('.').Last()+"_"+nameSpace+"_"+key;

                    // Adds the finished view model to the namespace group under the same key as
                    // the model property.
                    PropertyViewModels[nameSpace].AddMember(key, pvm);
                }


            }
        }
       
        #endregion


        //interface implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name only when a handler is attached; the name is
        /// passed through unchecked.
        /// </summary>
        public void FirePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
