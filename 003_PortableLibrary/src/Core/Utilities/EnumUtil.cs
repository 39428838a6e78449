/*
 * Turns enum values into display text and colours by reading attributes on the enum field whose
 * name matches the value, and lists every value of an enum type. GetDescription and GetColour both
 * find that field through e.ToString(). A value with no field of that name, such as an undefined
 * number or a combined flags value, finds no attribute and falls back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    public static class EnumUtil
    {
        public static string GetDescription(object e)
        {
            FieldInfo fieldInfo = e.GetType().GetField(e.ToString());

            if (fieldInfo != null)
            {
                var descriptionAttributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), true);

                if (descriptionAttributes != null && descriptionAttributes.Length > 0)
                    return descriptionAttributes[0].Description;
            }

            // With no DescriptionAttribute, a space goes before each capital or digit and
            // everything after the first character is lowercased: NotStarted becomes " Not
            // Started", is trimmed to "Not Started", and ends as "Not started"; Level2 ends as
            // "Level 2".
            var description = Regex.Replace(e.ToString(), "([A-Z0-9])", " $1", RegexOptions.Compiled).Trim();
            return description.Substring(0, 1) + description.Substring(1).ToLower();
        }

        public static string Description(this Enum input)
        {
            return EnumUtil.GetDescription(input);
        }

        public static Colour GetColour(object e)
        {
            FieldInfo fieldInfo = e.GetType().GetField(e.ToString());

            if (fieldInfo != null)
            {
                var colourAttributes = (ColourAttribute[])fieldInfo.GetCustomAttributes(typeof(ColourAttribute), true);

                if (colourAttributes != null && colourAttributes.Length > 0)
                    return colourAttributes[0].ToColour();
            }
            // Without a ColourAttribute the default value of Colour is returned.
            return default(Colour);
        }

        public static List<T> ToList<T>()
        {
            // T must be an enum type, since Enum.GetValues rejects any other type.
            return Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }
    }
}
