using System.ComponentModel;
using System;
using System.Collections.Concurrent;


namespace WelnoVex
{
    /// <summary>
    /// Custom property Attribute to add more metadata to vsm properties
    /// </summary>
    public class VsmFieldAttribute : Attribute
    {
        /// <summary>
        /// VsmFieldAttribute constructor
        /// </summary>
        /// <param name="unit">unit</param>
        /// <param name="defaultValue">default value</param>
        public VsmFieldAttribute(string unit = "", object defaultValue = null)
        {
            // Unit can only be set here, through the constructor.
            this.Unit = unit;
            // DefaultValue is null when not given. Attribute arguments must be constants, so only
            // compile-time values can be supplied.
            this.DefaultValue = defaultValue;
            this.DataboxAbbreviation = "";
            // As a composite format, "{0}" shows the value unchanged, while "{0} min" would turn 5
            // into "5 min".
            this.DataboxFormat = "{0}";
            // Fields are included in the databox unless they opt out.
            this.ExcludeFromDatabox = false;
        }

        /// <summary>
        /// Default value
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Unit
        /// </summary>
        public string Unit { get; private set; }

        /// <summary>
        /// DataboxAbbreviation
        /// </summary>
        public string DataboxAbbreviation { get; set; }

        /// <summary>
        /// DataboxFormat
        /// </summary>
        public string DataboxFormat { get; set; }

        /// <summary>
        /// ExcludeFromDatabox
        /// </summary>
        public bool ExcludeFromDatabox { get; set; }
    }
}
