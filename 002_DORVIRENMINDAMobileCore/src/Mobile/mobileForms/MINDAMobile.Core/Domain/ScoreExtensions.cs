using System;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public static class ScoreExtensions
    {
        /// <summary>The body condition score a recorded value is: the scale runs from 2.5 to 6.5 in half points.</summary>
        public static Score ToScoreEnum(this decimal score)
        {
            return (Score)(int)Math.Round((score - 2.5m) * 2, MidpointRounding.AwayFromZero);
        }
    }
}
