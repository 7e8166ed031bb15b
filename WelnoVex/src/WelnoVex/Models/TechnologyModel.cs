/*
 * A technology holds an id, a name and a list of reference values. Each ReferenceValue decides for
 * one process whether a named field crosses its threshold. It reads the field from the process's
 * "Vasco" namespace, converts it to a number and applies the operator.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace WelnoVex.Models
{
    /// <summary>
    /// A technology with the reference values that highlight a process's fields in its databox.
    /// </summary>
    public class TechnologyModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// The list starts empty rather than null, so it can be iterated without a null check
        /// unless it is replaced.
        /// </summary>
        public List<ReferenceValue> ReferenceValues { get; set; } = new List<ReferenceValue>();

        public enum OperatorType
        {
            [Description("<=")]
            LE,
            [Description(">")]
            GreaterThan
        }

        public class ReferenceValue
        {
            public string PropertyModelName { get; set; }
            public OperatorType CompareOperator { get; set; }
            public double Threshold { get; set; }
            public string HighlightColor { get; set; }

            /// <summary>
            /// Compares the process's "Vasco" field of this name with the threshold.
            /// </summary>
            public bool IsValueHighlighted(ProcessModel process)
            {
                IDictionary<string, object> fields = process.GetPropertiesByNamespace("Vasco");
                object property;
                // A field that isn't found in the namespace is never highlighted.
                if (!fields.TryGetValue(PropertyModelName, out property))
                    return false;
                object fieldValue = (property as PropertyModel).ObjValue;
                double value = fieldValue is Data.ZenmerexTimeSpan ? (fieldValue as Data.ZenmerexTimeSpan).Seconds : System.Convert.ToDouble(fieldValue);
                // Example with Threshold 60: LE highlights 60 but not 61, and GreaterThan
                // highlights 61 but not 60.
                return CompareOperator == OperatorType.LE ? value <= Threshold : value > Threshold;
            }
        }
    }
}
