using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    public static class EnumUtil
    {
        /// <summary>
        /// Gets the desciption given in the <see cref="DescriptionAttribute"/> given with the enum as an extra. If not set then a default string will be returned containing the enum key in a more palatable format
        /// </summary>
        /// <param name="e">An enum</param>
        /// <returns>The description</returns>
        public static string GetDescription(object e)
        {
            var memInfo = e.GetType().GetField(e.ToString());
            if (memInfo != null)
            {
                var attributes = memInfo.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    return ((DescriptionAttribute)attributes[0]).Description;
                }
            }
            var output = Regex.Replace(e.ToString(), "([A-Z0-9])", " $1", RegexOptions.Compiled).Trim();
            return output.Substring(0, 1) + output.Substring(1).ToLower();
        }

        /// <summary>
        /// <see cref="GetDescription(object)"/>
        /// </summary>
        /// <param name="input">An enum</param>
        /// <returns>The description</returns>
        public static string Description(this Enum input)
        {
            return GetDescription(input);
        }

        /// <summary>
        /// Gets the <see cref="Colour"/> set with the <see cref="ColourAttribute"/> for the <paramref name="e" /> provided.
        /// </summary>
        /// <param name="e">An enum</param>
        /// <returns>The colour</returns>
        public static Colour GetColour(object e)
        {
            var memInfo = e.GetType().GetField(e.ToString());
            if (memInfo != null)
            {
                var attributes = memInfo.GetCustomAttributes(typeof(ColourAttribute), true);
                if (attributes != null && attributes.Length > 0)
                {
                    return ((ColourAttribute)attributes[0]).ToColour();
                }
            }
            return new Colour();
        }

        /// <summary>
        /// Returns an enum as a <see cref="List{T}"/>
        /// </summary>
        /// <returns>The enum as a list</returns>
        public static List<T> ToList<T>()
        {
            return ((T[])Enum.GetValues(typeof(T))).Cast<T>().ToList();
        }
    }
}
