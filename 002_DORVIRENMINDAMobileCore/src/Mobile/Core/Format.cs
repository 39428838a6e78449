using System;

namespace DORVIREN.MINDAMobile.Core
{
    public static class Format
    {
		/// <summary>
		/// Formats the value with no decimal places.
		/// </summary>
		/// <returns>The value no decimal places.</returns>
		/// <param name="value">Value.</param>
		/// <param name="valueIfNull">Value if null.</param>
		public static string FormatNoDecimalPlaces(this double? value, string valueIfNull = "")
		{
			return value != null ? value.Value.ToString("f0") : valueIfNull;
		}
        public static string FormatOneDecimalPlace(this double? value, string valueIfNull = "")
        {
            return value != null ? value.Value.ToString("f1") : valueIfNull;
        }
        public static string FormatTwoDecimalPlaces(this double? value, string valueIfNull = "")
        {
            return value != null ? value.Value.ToString("f2") : valueIfNull;
        }
        public static T? NullIfDefault<T>(this T? value) where T : struct, IEquatable<T> => (value ?? default(T)).Equals(default(T)) ? null : value;
    }
}
