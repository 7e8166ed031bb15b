/*
 * Fills the placeholders {s}, {p}, {ss} and {ps} in a unit string with the static, settable unit
 * names. For example, "{p}/min" becomes "part(s)/min" with the defaults.
 */
using System;

namespace WelnoVex.Data
{
    public class BaseUnit
    {
        public static String Singular { get; set; } = "part";
        public static String Plural { get; set; } = "part(s)";
        public static String SingularShort { get; set; } = "pt";
        public static String PluralShort { get; set; } = "pt";

        public static string Format(String unit)
        {
            return unit.Replace("{s}", BaseUnit.Singular).Replace("{p}", BaseUnit.Plural).Replace("{ss}", BaseUnit.SingularShort).Replace("{ps}", BaseUnit.PluralShort);
                  
        }
    }
}
