using System;

namespace DORVIREN.MINDAMobile
{
    /// <summary>
    /// The name a screen is recorded under in analytics.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ScreenDescriptionAttribute : Attribute
    {
        public string Description { get; }

        public ScreenDescriptionAttribute(string description)
        {
            Description = description;
        }
    }
}
