/*
 * Builds flat records of an animal's identifiers and joins them with herd audit membership data.
 * HerdAuditAnimalIdModel copies the key and four identifier strings from an AnimalWithIds, an
 * Animal or a GroupAnimalModel. HerdAuditAnimalModel extends HerdAuditMembership and copies the
 * membership fields through its membership-only constructor. Its other constructors then overlay
 * the identifiers from one of those sources. Its computed properties choose which identifier to
 * look up by and which text to show, each falling back through the identifier fields in its own
 * order.
 */
using System.Linq;
using SQLite;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HerdAuditAnimalIdModel
    {
        public int AnimalKey { get; set; }
        public string BirthId { get; set; }
        public string EId { get; set; }
        public string AhbId { get; set; }
        public string PrimaryIdentifier { get; set; }

        public HerdAuditAnimalIdModel()
        {
        }

        public HerdAuditAnimalIdModel(AnimalWithIds animal)
        {
            this.AnimalKey = animal.AnimalKey;
            this.BirthId = animal.BirthId;
            this.EId = animal.EId;
            this.AhbId = animal.AhbId;
            this.PrimaryIdentifier = animal.PrimaryIdentifier;
        }

        /// <summary>
        /// Unlike the HerdAuditAnimalModel constructor that takes an Animal, this one copies
        /// Animal.PrimaryIdentifier as is rather than deriving it from ManagementNumber.
        /// </summary>
        public HerdAuditAnimalIdModel(Animal animal)
        {
            this.AnimalKey = animal.AnimalKey;
            this.BirthId = animal.BirthId;
            this.EId = animal.EId;
            this.AhbId = animal.AhbId;
            this.PrimaryIdentifier = animal.PrimaryIdentifier;
        }

        public HerdAuditAnimalIdModel(GroupAnimalModel animalModel)
        {
            this.AnimalKey = animalModel.AnimalKey;
            this.BirthId = animalModel.BirthId;
            this.EId = animalModel.EId;
            this.AhbId = animalModel.AhbId;
            this.PrimaryIdentifier = animalModel.PrimaryIdentifier;
        }
    }

    public class HerdAuditAnimalModel : HerdAuditMembership
    {
        public string BirthId { get; set; }
        public string EId { get; set; }
        public string AhbId { get; set; }
        public string PrimaryIdentifier { get; set; }

        /// <summary>
        /// Falls back in the order BirthId, AhbId, EId, and only null counts as missing, so an
        /// empty BirthId is returned even when AhbId is set; the result is null when all three are
        /// null.
        /// </summary>
        public string SecondaryIdentifier
        {
            get { return BirthId ?? AhbId ?? EId; }
        }

        /// <summary>
        /// Picks the scope from the first non-null field in the order PrimaryIdentifier, BirthId,
        /// AhbId, and returns Eid when all three are null, whether or not EId is set. An empty
        /// PrimaryIdentifier still gives Tag. Example: PrimaryIdentifier null, BirthId null and
        /// AhbId set gives AhbId.
        /// </summary>
        public LookupScope Scope
        {
            get
            {
                if (PrimaryIdentifier == null)
                {
                    if (BirthId == null)
                    {
                        if (AhbId == null)
                        {
                            return LookupScope.Eid;
                        }
                        return LookupScope.AhbId;
                    }
                    return LookupScope.BirthId;
                }
                return LookupScope.Tag;
            }
        }

        /// <summary>
        /// Copies each membership field into this instance and leaves the four identifier strings
        /// null. Used alone, AnimalIdentifiers then falls through to HerdAuditEnteredId, or an
        /// empty string.
        /// </summary>
        public HerdAuditAnimalModel(HerdAuditMembership membership)
        {
            this.Id = membership.Id;
            this.AnimalGroupBPNumber = membership.AnimalGroupBPNumber;
            this.HerdAuditId = membership.HerdAuditId;
            this.AnimalKey = membership.AnimalKey;
            this.CreatedByUserId = membership.CreatedByUserId;
            this.CreatedDate = membership.CreatedDate;
            this.LastModifiedByUserId = membership.LastModifiedByUserId;
            this.LastModifiedDate = membership.LastModifiedDate;
            this.LastHerdAuditStateChangedByUserId = membership.LastHerdAuditStateChangedByUserId;
            this.LastHerdAuditStateChangedDate = membership.LastHerdAuditStateChangedDate;
            this.Deleted = membership.Deleted;
            this.LastDeletedChangedByUserId = membership.LastDeletedChangedByUserId;
            this.LastDeletedChangedDate = membership.LastDeletedChangedDate;
            this.UploadedDate = membership.UploadedDate;
            this.Downloaded = membership.Downloaded;
            this.HerdAuditAnimalState = membership.HerdAuditAnimalState;
            this.HerdAuditEnteredId = membership.HerdAuditEnteredId;
            this.HerdAuditNote = membership.HerdAuditNote;
            this.Scanned = membership.Scanned;
        }

        /// <summary>
        /// Runs the membership copy first, then takes AnimalKey from the membership rather than
        /// from the id model, so the membership's key wins if the two differ.
        /// </summary>
        public HerdAuditAnimalModel(HerdAuditAnimalIdModel animalModel, HerdAuditMembership membership) : this(membership)
        {
            this.AnimalKey = membership.AnimalKey;
            this.BirthId = animalModel.BirthId;
            this.EId = animalModel.EId;
            this.AhbId = animalModel.AhbId;
            this.PrimaryIdentifier = animalModel.PrimaryIdentifier;
        }

        public HerdAuditAnimalModel(AnimalWithIds animal, HerdAuditMembership membership) : this(membership)
        {
            this.AnimalKey = animal.AnimalKey;
            this.BirthId = animal.BirthId;
            this.EId = animal.EId;
            this.AhbId = animal.AhbId;
            this.PrimaryIdentifier = animal.PrimaryIdentifier;
        }

        public HerdAuditAnimalModel(Animal animal, HerdAuditMembership membership) : this(membership)
        {
            this.AnimalKey = animal.AnimalKey;
            this.BirthId = animal.BirthId;
            this.EId = animal.EId;
            this.AhbId = animal.AhbId;
            // The primary identifier becomes the management number as text, or null when the
            // animal has none, so Scope then falls back to BirthId, AhbId or Eid.
            this.PrimaryIdentifier = animal.ManagementNumber.HasValue ? animal.ManagementNumber.Value.ToString() : null;
        }

        public HerdAuditAnimalModel(GroupAnimalModel animalModel, HerdAuditMembership membership) : this(membership)
        {
            this.AnimalKey = animalModel.AnimalKey;
            this.BirthId = animalModel.BirthId;
            this.EId = animalModel.EId;
            this.AhbId = animalModel.AhbId;
            this.PrimaryIdentifier = animalModel.PrimaryIdentifier;
        }

        /// <summary>
        /// SQLite's Ignore attribute keeps this computed text from being mapped to a table column.
        /// </summary>
        [Ignore]
        public string AnimalIdentifiers
        {
            get
            {
                // Unlike SecondaryIdentifier, this treats empty strings as missing and never uses
                // EId as the secondary. Example: PrimaryIdentifier "123", BirthId "" and AhbId
                // "UK1" give "123, UK1".
                var secondary = string.IsNullOrEmpty(this.BirthId) ? this.AhbId : this.BirthId;
                var components = new string[] { this.PrimaryIdentifier, secondary }.Where(x => !string.IsNullOrEmpty(x));

                if (!components.Any())
                {
                    // Reached only when both components are null or empty. An empty
                    // PrimaryIdentifier stops the chain here and yields an empty string before
                    // HerdAuditEnteredId is tried; the result is never null.
                    return EId ?? PrimaryIdentifier ?? HerdAuditEnteredId ?? string.Empty;
                }
                else
                {
                    return string.Join(", ", components);
                }
            }
        }
    }
}
