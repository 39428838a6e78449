/*
 * Extends the standalone NAIT contract with a removal type, source and destination location
 * numbers, a disposal method and a died type taken from a removal event. The event constructor
 * lets the base copy the id, date and Eid, regroups the Eid, then copies the event fields. Two
 * switch methods translate between the domain RemovalType and RemovalTypeDTO for Culled, Sold and
 * Died, and throw for any other value.
 */
using System.Linq;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class NaitOnlyRemovalDTO : NaitOnlyDTO
    {
        [DataMember]
        public RemovalTypeDTO RemovalType { get; set; }

        [DataMember]
        public int? NaitFromLocationNumber { get; set; }

        [DataMember]
        public int? NaitToLocationNumber { get; set; }

        [DataMember]
        public int? DisposalMethod { get; set; }

        /// <summary>
        /// In which case this will be Died or Killed from DiedType
        /// </summary>
        [DataMember]
        public int? WhetherSlaughtered { get; set; }

        #region Contructors

        public NaitOnlyRemovalDTO(NaitOnlyRemovalEvent removalEvent, NaitOnlyAssociatedEid associatedEid) : base(removalEvent, associatedEid)
        {
            // Regrouping runs after the base constructor has set Eid, so it works on the value
            // copied from the associated Eid record.
            Eid = FormatEid(Eid);
            CopyValuesFromEvent(removalEvent);
        }

        public NaitOnlyRemovalDTO()
        {
        }

        public void CopyValuesFromEvent(NaitOnlyRemovalEvent registerEvent)
        {
            // Throws ArgumentOutOfRangeException for any removal type other than Culled, Sold or
            // Died, which aborts construction of the contract.
            RemovalType = MapNaitOnlyRemovalType(registerEvent.Data.RemovalType);
            NaitFromLocationNumber = registerEvent.Data.NaitLocationNumber;
            NaitToLocationNumber = registerEvent.Data.NaitDestinationLocationNumber;
            // Disposal method and died type are stored as their underlying Value, or as null when
            // the event lacks them.
            DisposalMethod = registerEvent.Data.DisposalMethod?.Value;
            WhetherSlaughtered = registerEvent.Data.DiedType?.Value;
        }

        /// <summary>
        /// Maps Culled, Sold and Died one to one; every other domain value reaches the default
        /// branch and throws.
        /// </summary>
        private RemovalTypeDTO MapNaitOnlyRemovalType(RemovalType type)
        {
            switch (type)
            {
                case Domain.RemovalType.Culled:
                    return RemovalTypeDTO.Culled;
                case Domain.RemovalType.Sold:
                    return RemovalTypeDTO.Sold;
                case Domain.RemovalType.Died:
                    return RemovalTypeDTO.Died;
                default:
                    throw new System.ArgumentOutOfRangeException($"Can't map removal type ({type.ToString()}) to DTO");
            }
        }

        /// <summary>
        /// Public inverse of MapNaitOnlyRemovalType, so mapping one of the three handled values
        /// there and back returns the same member.
        /// </summary>
        public RemovalType MapNaitOnlyRemovalTypeDTO(RemovalTypeDTO type)
        {
            switch (type)
            {
                case RemovalTypeDTO.Culled:
                    return Domain.RemovalType.Culled;
                case RemovalTypeDTO.Sold:
                    return Domain.RemovalType.Sold;
                case RemovalTypeDTO.Died:
                    return Domain.RemovalType.Died;
                default:
                    throw new System.ArgumentOutOfRangeException($"Can't map removal type DTO({type.ToString()}) to type");
            }
        }

        private string FormatEid(string eid)
        {
            // Requires a non-null Eid. The rule is the same as in the feeder calf contract: only a
            // 15-character Eid is split after its first three non-whitespace characters, so
            // 982000123456789 becomes 982 000123456789.
            if (eid.Length != 15)
            {
                return eid;
            }

            var withoutSpaces = eid.Where(c => !char.IsWhiteSpace(c));

            var group3 = string.Join("", withoutSpaces.Take(3));
            var rest = string.Join("", withoutSpaces.Skip(3));

            return group3 + " " + rest;
        }

        #endregion
    }
}
