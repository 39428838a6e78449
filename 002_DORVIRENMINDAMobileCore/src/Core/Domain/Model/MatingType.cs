/*
 * Mating kinds with explicit integer values and text labels, so members can be reordered without
 * changing their numbers.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain.Model
{
    public enum MatingType
    {
        [Description("Not specified")]
        NotSpecified = 0,
        [Description("Artificial mating - By tech")]
        ArtificialMatingByTech = 1,
        [Description("Artificial mating - DIY")]
        ArtificialMatingDIY = 2,
        [Description("Artificial mating - AB docket")]
        ArtificialMatingABDocket = 3,
        [Description("Artificial mating - No docket")]
        ArtificialMatingNoDocket = 4,
        [Description("Natural mating")]
        NaturalMating = 5,
        /// <summary>
        /// These two share names with RunWithBullMatingEventMatingType, where they are 0 and 1, so
        /// convert between the enums by name, not by number.
        /// </summary>
        [Description("Start run with bull")]
        StartRunWithBull = 6,
        [Description("Finish run with bull")]
        FinishRunWithBull = 7,
        [Description("Embryo transfer")]
        EmbryoTransfer = 20
    }
}
