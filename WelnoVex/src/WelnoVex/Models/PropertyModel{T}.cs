/*
 * Generic typed value for a model property, layered on the non-generic PropertyModel base so
 * callers can reach it either as T or as object. Reads go through Value, which recalculates first.
 * Writes go through the same gate that notifies listeners and dirties dependents, and the
 * calculation code can bypass that gate with CalcSetValue. Values are turned into text and back in
 * a per-type format: doubles and seconds in invariant culture, strings in quotes, selectable lists
 * by selected value, and other reference types as XML. A separate reader takes dynamic JSON
 * objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WelnoVex.Config;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;
using WelnoVex.Data;

namespace WelnoVex.Models
{
    /// <summary>
    /// a property model is part of a vsm model and has a name, a type/unit, a value
    /// </summary>
    public class PropertyModel<T> : PropertyModel
    {
        /// <summary>
        /// Backing store for Value, read raw here only by CopyFrom (from the other instance);
        /// everything else reads through the recalculating getter.
        /// </summary>
        T _value;

        /// <summary>
        /// A plain new PropertyModel&lt;T&gt;() binds here rather than to the optional-argument
        /// constructor, so FieldDefinition is not assigned.
        /// </summary>
        public PropertyModel()
        {
        }

        public PropertyModel(VsmFieldDefinition definition = null)
        {
            FieldDefinition = definition;
        }
        
        public T Value
        {
            get
            {
                // Runs before every read, so ObjValue and the serializers also see a recalculated
                // value.
                recalculateValue();

                return _value;
            }
            set
            {
                // A write is dropped if the property is calculated, if the value is null, or if it
                // equals the current one, so writing 5 over 5 raises no change event; nullable
                // value types can never be set to null this way.
                if (CalcType == PropCalcType.NotCalculated && value!=null && !value.Equals(_value))
                {
                    _value = value;
                    // Dependents are dirtied before the change event fires, so handlers that read
                    // dependent values trigger their recalculation.
                    makeDepDirty();
                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Used by calculations to store a result without the CalcType gate, dirtying or change
        /// notification.
        /// </summary>
        public void CalcSetValue(T val)
        {
            _value = val;//directly set
        }
        
        /// <summary>
        /// With no default, a string gets an empty string and other reference types need a public
        /// parameterless constructor; value types keep their current _value, default(T) on a new
        /// instance.
        /// </summary>
        public override void InitializeValue(object defaultValue = null)
        {
            if (defaultValue == null)
            {
                //string is special because it is a object but can be empty
                if (typeof(T) == typeof(string))
                    _value = (T)Activator.CreateInstance(typeof(string), new char[] { });
                else if (!typeof(T).IsValueType) //if is reference type, create empty
                    _value = (T)Activator.CreateInstance(typeof(T));
            }
            else
            {
                // The match is exact, so a subclass of T or a boxed int for a double property
                // throws instead of converting.
                if (typeof(T) == defaultValue.GetType())
                {
                    _value = (T)defaultValue;
                }
                else
                {
                    throw new ArgumentException("Object type does not match type of default value.");
                }
            }
        }
        
        public override object ObjValue => Value;


        public override void SetObjValue(object value)
        {
            Value = (T)value;
        }

        public override Type PropType => typeof(T);

        public override void CopyFrom(PropertyModel other)
        {
            if (!(other is PropertyModel<T>))
                throw new Exception("incompatible copy types");

            var o = other as PropertyModel<T>;

            // Assigns through the setter, so copying into a calculated property, or copying a
            // null, leaves this value unchanged.
            Value = o._value;
            IsVisible = o.IsVisible;
        }
        
    #region "serialization"

        public override string SerializeValueToString()
        {
            string res = "";

            if (typeof(T).IsValueType)
            {
                //special case doubles
                if(typeof(T)==typeof(double))
                {
                    // The double is printed in the current culture, parsed back and reprinted
                    // invariantly; 1.5 under a comma culture goes "1,5" → 1.5 → "1.5".
                    res = double.Parse(Value.ToString()).ToString(CultureInfo.InvariantCulture);
                }
                else
                    res = Value.ToString();
            }
            else if (typeof(T) == typeof(string))
            {
                // Quotes are added without escaping; abc becomes "abc", which the deserializer
                // strips again.
                res = $"\"{Value}\"";
            }
            else if (typeof(T) == typeof(MySelectedList))
            {
                res = (Value as MySelectedList).SelectedItem.Value;
            }
            else if (typeof(T) == typeof(ZenmerexTimeSpan))
            {
                // A missing time span is written as NaN in the current culture, while real values
                // use invariant seconds.
                if (Value == null)
                    res = Double.NaN.ToString();
                else
                    res = (Value as ZenmerexTimeSpan).Seconds.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                //complex object - serialized to xml
                XmlSerializer s = new XmlSerializer(Value.GetType());
                // The XML uses the runtime type of the value, so a derived instance writes its own
                // type's fields.
                StringWriter w = new StringWriter();
                s.Serialize(w, Value);
                w.Close();
                res = w.ToString();
            }
            return res;
        }

        public override void DeserializeValueFromString(string value, ModelBase parentModel)
        {
            //check if is value
            if (typeof(T).IsValueType)
            {
                // Only double, int and bool are readable; any other value type throws here.
                if (typeof(T) == typeof(double))
                    (this as PropertyModel<double>).Value = double.Parse(value, CultureInfo.InvariantCulture);
                else if (typeof(T) == typeof(int))
                    (this as PropertyModel<int>).Value = int.Parse(value, CultureInfo.InvariantCulture);
                else if (typeof(T) == typeof(bool))
                    (this as PropertyModel<bool>).Value = bool.Parse(value);
                else
                    throw new Exception("Input Type " + typeof(T).Name + " not handled!.");
            }
            else if (typeof(T) == typeof(string))
            {
                var m = this as PropertyModel<string>;
                //fix ""
                if (value.StartsWith("\"") && value.EndsWith("\""))
                {
                    // Only a value quoted at both ends is unwrapped, so "abc" becomes abc while
                    // abc stays as is.
                    m.Value = value.Substring(1, value.Length - 2);
                }
                else
                {
                    m.Value = value;
                }
            }
            else if (typeof(T) == typeof(ZenmerexTimeSpan))
            {
                var m = this as PropertyModel<ZenmerexTimeSpan>;

                double x = Double.NaN;
                // Unparsable text gives a default ZenmerexTimeSpan rather than an error, and
                // thousands separators are accepted, so "1,000" reads as 1000 seconds.
                if (Double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x))
                {
                    m.Value = new ZenmerexTimeSpan(x);
                }
                else
                {
                    m.Value = new ZenmerexTimeSpan();
                }
            }
            else if (typeof(T) == typeof(MySelectedList))
            {
                (this as PropertyModel<MySelectedList>).Value.SelectedItem.Value = value;
            }
            else
            {
                //input is serialized complex object - deserialize from xml
                try
                {
                    XmlSerializer x = new XmlSerializer(typeof(T));
                    // Reading uses typeof(T), the declared type, and assigns through the setter,
                    // so the usual write gate applies.
                    Value = (T)x.Deserialize(new StringReader(value));
                    if (Value is ModelBase)
                    {
                        (Value as ModelBase).Parent = this;
                        (Value as ModelBase).ParentModel = parentModel;
                    }
                    //could be list and/or containing modelbase
                    if (Value.GetType().IsGenericType)
                    {
                        //custom lists get created, not deserialized
                        if (Value.GetType().GetGenericTypeDefinition() == typeof(List<>))
                        {
                            // Only a plain List<T> gets its ModelBase elements re-parented; other
                            // generic collections are left as they come.
                            foreach (var y in Value as IList)
                            {
                                var m = y as ModelBase;
                                if (m != null)
                                {
                                    m.Parent = this;
                                    m.ParentModel = parentModel;
                                }
                            }
                        }
                    }

                    // Runs after parents are linked, so local calculations can reach the parent
                    // chain.
                    SetupLocalCalculations();
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed, so bad XML leaves the previous or partially
                    // assigned value.
                    LOG.Info("error deseralizing PropertyModel from xml:" + e.Message);
                }
            }
        }
        /// <summary>
        /// Reads the Value member of a dynamic JSON object; types with no matching branch are
        /// silently ignored.
        /// </summary>
        public override void DeserializeValueFromDynamic(dynamic jsonObj)
        {
            //check if is value
            if (typeof(T).IsValueType)
            {
                if (typeof(T) == typeof(double))
                {
                    var doubleProp = this as PropertyModel<double>;
                    if (jsonObj.Value != null)//handle null values
                        doubleProp.Value = double.Parse(jsonObj.Value.ToString());
                    else
                        doubleProp.Value = Double.NaN;
                }
                else if (typeof(T) == typeof(int))
                {
                    var intProp = this as PropertyModel<int>;

                    if (jsonObj.Value != null)//handle null values
                        intProp.Value = int.Parse(jsonObj.Value.ToString());
                    else
                        LOG.Warn("Cannot parse null to int!");
                }
                else if (typeof(T) == typeof(bool))
                    (this as PropertyModel<bool>).Value = bool.Parse(jsonObj.Value.ToString());
                else
                    throw new Exception("Input Type " + typeof(T).Name + " not handled!.");
            }
            else if (typeof(T) == typeof(string))
            {
                var stringProp = this as PropertyModel<string>;

                //fix ""
                if (jsonObj.Value != null && jsonObj.Value.StartsWith("\"") && jsonObj.Value.EndsWith("\""))
                {
                    stringProp.Value = jsonObj.Value.Substring(1, jsonObj.Value.Length - 2);
                }
                else
                {
                    // A null here reaches the setter, which ignores nulls, so the old string
                    // stays.
                    stringProp.Value = jsonObj.Value;
                }
            }
            else if (typeof(T) == typeof(ZenmerexTimeSpan))
            {
                var timeSpanProp = this as PropertyModel<ZenmerexTimeSpan>;
                if (jsonObj.Value != null)
                {
                    double x = Double.NaN;

                    // First tries a bare number of seconds; failing that, an object with a Seconds
                    // member; otherwise a default span.
                    if (Double.TryParse(jsonObj.Value.ToString(), out x))
                    {
                        timeSpanProp.Value = new ZenmerexTimeSpan(x);
                    }
                    else if (jsonObj.Value.Seconds != null)
                    {
                        timeSpanProp.Value = new ZenmerexTimeSpan(jsonObj.Value.Seconds);
                    }
                    else
                    {
                        timeSpanProp.Value = new ZenmerexTimeSpan();
                    }
                }
                else//null -> create new
                {
                    timeSpanProp.Value = new ZenmerexTimeSpan();
                }
            }
            else if (typeof(T) == typeof(MySelectedList))
            {
                var listProp = this as PropertyModel<MySelectedList>;
                // The JSON object is treated as a dictionary of members, so a SelectedItem key
                // means only its inner Value is copied.
                var d = jsonObj.Value as IDictionary<string, object>;
                if (d.ContainsKey("SelectedItem"))
                {
                    listProp.Value.SelectedItem.Value = jsonObj.Value.SelectedItem.Value;
                }
                else
                {
                    // Without a SelectedItem key, the whole JSON value is cast to a string
                    // property and replaces the selected item.
                    listProp.Value.SelectedItem = (PropertyModel<string>)jsonObj.Value;
                }
            }
        }
    #endregion
    }

}
