/*
 * Holds a colour as red, green, blue and alpha components plus a cached hex string, built either
 * by parsing a hex code or from component values, and mixes two colours by linear interpolation.
 * Every constructor writes the hex string in alpha-first order, #AARRGGBB. The fields are public
 * and nothing rebuilds the hex string when a component is changed afterwards, so the two can drift
 * apart.
 */
using System;
using System.Globalization;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    /// <summary>
    /// Represents a colour by its red, green, blue, and alpha values
    /// </summary>
    public struct Colour
    {
        public ushort red;
        public ushort green;
        public ushort blue;
        public ushort alpha;
        /// <summary>
        /// Alpha-first text form such as "#FF336699", set by each constructor and not recomputed
        /// later.
        /// </summary>
        public string hex;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hexValue"></param>
        public Colour(string hexValue)
        {
            // The leading '#' is optional, so "#F80" and "F80" parse the same way.
            if (hexValue.StartsWith("#"))
            {
                hexValue = hexValue.Substring(1);
            }

            var rString = "";
            var gString = "";
            var bString = "";
            // Alpha defaults to fully opaque, so 3- and 6-digit codes always give alpha 255.
            var aString = "FF";

            // Shorthand digits are doubled in the CSS style, for example "F80" becomes FF, 88 and
            // 00, giving red 255, green 136 and blue 0.
            if (hexValue.Length == 3)
            {
                rString = hexValue.Substring(0, 1);
                gString = hexValue.Substring(1, 1);
                bString = hexValue.Substring(2, 1);

                rString += rString;
                gString += gString;
                bString += bString;
            }
            else if(hexValue.Length == 6)
            {
                rString = hexValue.Substring(0, 2);
                gString = hexValue.Substring(2, 2);
                bString = hexValue.Substring(4, 2);
            }
            else if (hexValue.Length == 4)
            {
                rString = hexValue.Substring(0, 1);
                gString = hexValue.Substring(1, 1);
                bString = hexValue.Substring(2, 1);
                aString = hexValue.Substring(3, 1);

                rString += rString;
                gString += gString;
                bString += bString;
                aString += aString;
            }
            else if (hexValue.Length == 8)
            {
                rString = hexValue.Substring(0, 2);
                gString = hexValue.Substring(2, 2);
                bString = hexValue.Substring(4, 2);
                aString = hexValue.Substring(6, 2);
            }

            // With any length other than 3, 4, 6 or 8 the component strings stay empty and
            // ushort.Parse throws a FormatException.
            red = ushort.Parse(rString, System.Globalization.NumberStyles.HexNumber);
            green = ushort.Parse(gString, System.Globalization.NumberStyles.HexNumber);
            blue = ushort.Parse(bString, System.Globalization.NumberStyles.HexNumber);
            alpha = ushort.Parse(aString, System.Globalization.NumberStyles.HexNumber);

            // The hex string is built from the parsed values with alpha first: "#F80" gives
            // "#FFFF8800".
            hex = string.Format("#{0}{1}{2}{3}", alpha.ToString("X2"), red.ToString("X2"), green.ToString("X2"), blue.ToString("X2"));

            if(red < 0)
            {
                red = 0;
            }

            if(green < 0)
            {
                green = 0;
            }

            if(blue < 0)
            {
                blue = 0;
            }

            if(alpha < 0)
            {
                alpha = 0;
            }

            if(red > 255)
            {
                red = 255;
            }

            if(green > 255)
            {
                green = 255;
            }

            if(blue > 255)
            {
                blue = 255;
            }

            if(alpha > 255)
            {
                alpha = 255;
            }
        }

        /// <summary>
        /// This overload leaves the colour fully opaque, with alpha set to 255.
        /// </summary>
        public Colour(ushort newRed, ushort newGreen, ushort newBlue)
        {
            red = newRed;
            green = newGreen;
            blue = newBlue;
            alpha = 255;
            hex = string.Format("#FF{0}{1}{2}", red.ToString("X2"), green.ToString("X2"), blue.ToString("X2"));
        }

        public Colour(ushort newRed, ushort newGreen, ushort newBlue, ushort newAlpha)
        {
            red = newRed;
            green = newGreen;
            blue = newBlue;
            alpha = newAlpha;
            hex = string.Format("#{0}{1}{2}{3}", alpha.ToString("X2"), red.ToString("X2"), green.ToString("X2"), blue.ToString("X2"));
        }

        public Colour BlendWith(Colour colour, float a)
        {
            // The weight is clamped to 0..1, where 0 keeps this colour and 1 gives the other
            // colour.
            a = Math.Min(1, Math.Max(0, a));
            float b = 1 - a;
            // Each channel is a weighted mean that is truncated by the cast. For example, red 200
            // blended with red 100 at a = 0.25 gives 200 × 0.75 + 100 × 0.25 = 175.
            var newRed = (ushort)((red * b) + (colour.red * a));
            var newGreen = (ushort)((green * b) + (colour.green * a));
            var newBlue = (ushort)((blue * b) + (colour.blue * a));
            var newAlpha = (ushort)((alpha * b) + (colour.alpha * a));
            return new Colour(newRed, newGreen, newBlue, newAlpha);
        }
    }
}
