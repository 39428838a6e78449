/*
 * Holds one animal's identifiers and a selection flag, built from either an AnimalWithIds or an
 * Animal, and reports which identifier is available for lookups.
 */
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class GroupAnimalModel
    {
        public string BirthId { get; set; }

        public string EId { get; set; }

        public string AhbId { get; set; }

        public int AnimalKey { get; set; }

        public string PrimaryIdentifier { get; set; }

        /// <summary>
        /// Takes the first non-null of BirthId, AhbId and EId, in that order; it is null only when
        /// all three are null.
        /// </summary>
        public string SecondaryIdentifier => BirthId ?? AhbId ?? EId;

        /// <summary>
        /// Checks PrimaryIdentifier first, then the same order as SecondaryIdentifier; it returns
        /// Eid even when EId is also null.
        /// </summary>
        public LookupScope Scope
        {
            get
            {
                if (PrimaryIdentifier != null)
                {
                    return LookupScope.Tag;
                }

                if (BirthId != null)
                {
                    return LookupScope.BirthId;
                }

                if (AhbId != null)
                {
                    return LookupScope.AhbId;
                }

                return LookupScope.Eid;
            }
        }

        public bool Selected { get; set; }

        public GroupAnimalModel(AnimalWithIds animal, bool selected = false)
        {
            AnimalKey = animal.AnimalKey;
            BirthId = animal.BirthId;
            EId = animal.EId;
            AhbId = animal.AhbId;
            PrimaryIdentifier = animal.PrimaryIdentifier;
            Selected = selected;
        }

        public GroupAnimalModel(Animal animal, bool selected = false)
        {
            AnimalKey = animal.AnimalKey;
            BirthId = animal.BirthId;
            EId = animal.EId;
            AhbId = animal.AhbId;
            // A null ManagementNumber leaves PrimaryIdentifier null, so Scope falls through to the
            // other identifiers; a number 42 gives "42" and Scope Tag.
            PrimaryIdentifier = animal.ManagementNumber?.ToString();
            Selected = selected;
        }
    }
}
