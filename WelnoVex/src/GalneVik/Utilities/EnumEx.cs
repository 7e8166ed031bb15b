/*
 * Converts between enum members and their display text, using a member's DescriptionAttribute when
 * present and its name otherwise. GetValueFromDescription searches the members for that text,
 * while GetDescription goes the other way and GetDescriptions applies it to every defined value of
 * an enum type.
 */
namespace GalneVik.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;

    public static class EnumEx
    {
        /// <summary>
        /// Gets the value from description.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <exception cref="System.InvalidOperationException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        public static T GetValueFromDescription<T>(string description)
        {
            var type = typeof(T);
            // T has no enum constraint, so a non-enum type is rejected only at runtime.
            if (!type.IsEnum)
            {
                throw new InvalidOperationException();
            }

            foreach (var field in type.GetFields())
            {
                if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    // The comparison is exact and case-sensitive, and the first field that matches
                    // is returned.
                    if (attribute.Description == description)
                    {
                        return (T)field.GetValue(null);
                    }
                }
                else
                {
                    // A member without a description is matched by its name instead, so a
                    // described member can never be found by its name.
                    if (field.Name == description)
                    {
                        return (T)field.GetValue(null);
                    }
                }
            }

            throw new ArgumentException("Not found.", nameof(description));
        }

        public static string GetDescription(this Enum value)
        {
            // The field is found through the value's ToString name, then its description is read
            // if present.
            if (Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
            {
                return attribute.Description;
            }
            return value.ToString();
        }

        public static string[] GetDescriptions(Type enumType)
        {
            List<string> descriptions = new List<string>();
            // Descriptions come out in the order Enum.GetValues yields the values.
            foreach(var value in Enum.GetValues(enumType))
                descriptions.Add(GetDescription((Enum)value));
            return descriptions.ToArray();
        }
    }
}
