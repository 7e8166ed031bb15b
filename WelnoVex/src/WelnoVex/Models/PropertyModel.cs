/*
 * Base class for typed, XML-serializable property values that can be computed from other
 * properties and that notify listeners when they change. A calculation is attached once through
 * SetLocalCalculation or SetGraphCalculation. That call stores the action and wires links both
 * ways: this property lists its dependencies, and each dependency lists it as a dependant.
 * FirePropertyChanged marks every transitive dependant dirty and recalculates each one in
 * discovery order. Each recalculation raises PropertyChanged and passes the change on to Parent.
 * ClearCalculation undoes the wiring so that a new calculation can be attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections;
using System.Linq;
using WelnoVex.Config;

namespace WelnoVex.Models
{
    /// <summary>
    /// The three XmlInclude attributes let XmlSerializer accept PropertyModel&lt;string&gt;,
    /// PropertyModel&lt;double&gt; and PropertyModel&lt;int&gt; wherever the abstract type is
    /// declared.
    /// </summary>
    [XmlInclude(typeof(PropertyModel<string>))]
    [XmlInclude(typeof(PropertyModel<double>))]
    [XmlInclude(typeof(PropertyModel<int>))]
    public abstract class PropertyModel : INotifyPropertyChanged
    {
        protected Action _calculationAction;

        public abstract Type PropType { get; }

        public abstract object ObjValue { get; }

        public abstract void SetObjValue(object value);

        public abstract void InitializeValue(object defaultValue);

        public abstract void CopyFrom(PropertyModel other);

        public abstract string SerializeValueToString();
        public abstract void DeserializeValueFromString(string value, ModelBase parentModel);

        public abstract void DeserializeValueFromDynamic(Object value);

        [XmlIgnore]
        public VsmFieldDefinition FieldDefinition { get; set; }

        /// <summary>
        /// True once SetCalculation has stored an action, and false again after ClearCalculation.
        /// </summary>
        protected bool IsConnected
        {
            get
            {
                return _calculationAction != null;
            }
        }

        /// <summary>
        /// Type of value calculation
        /// </summary>
        PropCalcType _calcType = PropCalcType.NotCalculated;
        public PropCalcType CalcType
        {
            get
            {
                return _calcType;
            }
        }

        bool _isUserInput = false;
        [XmlAttribute]
        public bool IsUserInput
        {
            get
            {
                return _isUserInput;
            }
            set
            {
                _isUserInput = value;
            }
        }

        /// <summary>
        /// This reduces to _isUserInput || IsConnected. The IsUserInput setter raises no event, so
        /// NotifyValidValue is the way to signal a change in this value.
        /// </summary>
        public bool IsValidValue
        {
            get
            {
                return _isUserInput || (!_isUserInput && IsConnected);
            }
            
        }

        public void NotifyValidValue()
        {
            this.OnPropertyChanged("IsValidValue");
        }

        protected bool _needsRecalculation;
        public bool isDirty { get { return _needsRecalculation; } }

        /// <summary>
        /// A property holds at most one calculation, so ClearCalculation must run before a second
        /// one is set. Marking the property dirty makes the first recalculateValue call run the
        /// action.
        /// </summary>
        protected void SetCalculation(Action calculation, PropCalcType calcType)
        {
            if (IsConnected)
                throw new NotSupportedException("Error in PropertyModel " + this.Name + " : while trying to set a " + calcType.ToString() + " calculation already set to " + _calcType.ToString());

            _calculationAction = calculation;

            _calcType = calcType;
            _needsRecalculation = true;
        }

        //The opposite of SetCalculation
        public void ClearCalculation()
        {
            // Each dependency drops this property from its dependant list. Nulling the action
            // makes IsConnected false, which allows SetCalculation again. CalcType keeps its last
            // value.
            ClearDependencies();
            _needsRecalculation = false;
            _calculationAction = null;
        }

        // Backlink to the direct parent (usually a unit)
        // For local calculations
        public PropertyModel Parent { get; set; }

        // Add convenient method to set local calc with little typos
        public void SetLocalCalculation(Action calculation, IEnumerable<PropertyModel> deps)
        {
            // The calculation is set before any links are added, so a second call throws without
            // touching the dependency lists.
            SetCalculation(calculation, PropCalcType.LocalCalculation);
            SetDependencies(deps);
        }

        // Same for graph calculations
        public void SetGraphCalculation(Action calculation, IEnumerable<PropertyModel> deps)
        {
            SetCalculation(calculation, PropCalcType.GraphCalculation);
            SetDependencies(deps);
        }

        //Linked properties which depends on this property value
        protected List<PropertyModel> _dependants;

        //Comp. dependencies ; this value depends on what other values ?
        protected List<PropertyModel> _dependencies;

        [XmlIgnore]
        public List<PropertyModel> Dependants { get { return _dependants; } }
        [XmlIgnore]
        public List<PropertyModel> Dependencies { get { return _dependencies; } }

        //Add/remove dependant for graph calc
        protected void AddDependant(PropertyModel dependant)
        {
            // The list is created lazily on the first dependant.
            if (_dependants == null)
                _dependants = new List<PropertyModel>();
            _dependants.Add(dependant);
        }
        protected void RemoveDependant(PropertyModel dependant)
        {
            // List.Remove drops only the first match. A dependency that was passed twice was also
            // added twice here, and ClearDependencies visits it twice, which removes both entries.
            _dependants.Remove(dependant);
        }

        //Set dependencies: defines parents for graph calc
        protected void SetDependencies(IEnumerable<PropertyModel> deps)
        {
            // The list is created even when deps is null, so Dependencies is non-null after any
            // Set…Calculation call.
            if (_dependencies == null)
                _dependencies = new List<PropertyModel>();

            if (deps == null)
                return;

            foreach (var d in deps)
            {
                // Only a direct self-reference is rejected here. The visited list in
                // makeDepDirtyRecursion keeps longer cycles from looping during dirtying.
                if (d == this)
                    throw new Exception("Error, cycle in dependencies detected: value cant depend on itself.");
                _dependencies.Add(d);
                d.AddDependant(this);
            }
        }

        //Invert SetDependencies
        protected void ClearDependencies()
        {
            if (_dependencies != null)
            {
                foreach (var d in _dependencies)
                    d.RemoveDependant(this);
                _dependencies.Clear();
            }
        }

        /// <summary>
        /// Example: B depends on A, and C depends on B. Firing on A collects B and then C, and
        /// recalculates them in that order, so C reads B's new value.
        /// </summary>
        protected void makeDepDirty()
        {
            //Make all dependants to graph calculate
            List<PropertyModel> dirties = new List<PropertyModel>();
            makeDepDirtyRecursion(dirties);

            if (dirties.Count > 0)
            {
                foreach (var p in dirties)
                    p.recalculateValue();
            }
        }

        protected void makeDepDirtyRecursion(List<PropertyModel> dirties)
        {
            if (_dependants != null)
                foreach (var d in _dependants)
                {
                    // The Contains check visits each dependant once, which stops the recursion for
                    // shared dependants and cycles.
                    if (!dirties.Contains(d))
                    {
                        d._needsRecalculation = true;
                        dirties.Add(d);
                        d.makeDepDirtyRecursion(dirties);
                    }
                }
        }

        public void recalculateValue()
        {
            // Dependants enter these lists only through SetDependencies after SetCalculation, and
            // ClearCalculation unlinks them, so a dirty property has an action here. The flag is
            // cleared after the action runs, so an action that throws leaves the property dirty.
            if (_needsRecalculation)
            {
                _calculationAction();

                _needsRecalculation = false;
                this.OnPropertyChanged("Value");
            }
        }

        bool _showInDatabox = false;

        [XmlAttribute]
        public bool IsVisible
        {
            get
            {
                return _showInDatabox;
            }
            set
            {
                // The event is raised only when the value actually changes.
                if (_showInDatabox != value)
                {
                    _showInDatabox = value;
                    OnPropertyChanged("ShowInDatabox");
                }
            }
        }

        [XmlIgnore]
        public string Name { get; set; }

        /// <summary>
        /// Recurses into a ModelBase value or into each ModelBase item of a collection value. Any
        /// other value is ignored.
        /// </summary>
        public void SetupLocalCalculations()
        {
            if (this.ObjValue is ModelBase)
                (this.ObjValue as ModelBase).SetupLocalCalculations();
            if (this.ObjValue is ICollection)
            {
                foreach (var item in this.ObjValue as ICollection)
                {
                    if (item is ModelBase)
                        (item as ModelBase).SetupLocalCalculations();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));

            //Unit notification of this change
            if (Parent != null)
                Parent.FirePropertyChanged();
        }

        /// <summary>
        /// Dependants are recalculated before Value is raised, so listeners already see the updated
        /// dependent values.
        /// </summary>
        public void FirePropertyChanged()
        {
            makeDepDirty();
            this.OnPropertyChanged("Value");
        }

        protected PropertyModel()
        {

        }

        /// <summary>
        /// Within this class, SetCalculation receives only LocalCalculation and GraphCalculation.
        /// NotCalculated is the initial value.
        /// </summary>
        public enum PropCalcType
        {
            NotCalculated,
            LocalCalculation,
            GraphCalculation,
            ValueRange,
            Controlled
        }
    }
}
