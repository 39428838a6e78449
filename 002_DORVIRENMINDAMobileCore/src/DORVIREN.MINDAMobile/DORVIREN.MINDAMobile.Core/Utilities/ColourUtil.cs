/*
 * Chooses a readable text colour for a background by weighting the red, green and blue channels
 * 0.299, 0.587 and 0.114, then inverting the result onto a 0 to 1 scale.
 */
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    public class ColourUtil
    {
        public static Colour ContrastTextColour(Colour backgroundColour)
        {
            double d = 1 -
                (0.299 * backgroundColour.red +
                    0.587 * backgroundColour.green +
                    0.114 * backgroundColour.blue) / 255;
            // For example, a white background gives d = 0, so the text is dark blue; a black
            // background gives d = 1, so the text is white.
            if (d < 0.5)
            {
                return new ColourAttribute(30, 51, 102).ToColour();
            }
            return new ColourAttribute(255, 255, 255).ToColour();
        }
    }
}
