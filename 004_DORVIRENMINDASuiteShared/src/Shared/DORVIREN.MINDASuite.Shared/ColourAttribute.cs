using System;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    /// <summary>
    /// An attribute which provides the ability to associate <see cref="Colour"/>s with enums
    /// </summary>
    public class ColourAttribute : Attribute
    {
        #region Fields

        private Colour _colour;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="red">Red value for this colour</param>
        /// <param name="green">Green value for this colour</param>
        /// <param name="blue">Blue value for this colour</param>
        public ColourAttribute(ushort red, ushort green, ushort blue)
        {
            _colour = new Colour(red, green, blue);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="red">Red value for this colour</param>
        /// <param name="green">Green value for this colour</param>
        /// <param name="blue">Blue value for this colour</param>
        /// <param name="alpha">Alpha value for this colour</param>
        public ColourAttribute(ushort red, ushort green, ushort blue, ushort alpha)
        {
            _colour = new Colour(red, green, blue, alpha);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hex">The hex value to use as a colour</param>
        public ColourAttribute(string hex)
        {
            _colour = new Colour(hex);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Converts the attribute type into the normal <see cref="Colour"/> type
        /// </summary>
        /// <returns>The <see cref="Colour"/></returns>
        public Colour ToColour()
        {
            return _colour;
        }

        #endregion
    }
}
