/*
 * Extends the standalone NAIT contract with a birth date, source and destination location numbers
 * and a production type taken from a feeder calf event. The constructor lets the base copy the id,
 * date and Eid first. It then regroups the Eid and copies the event fields, which replaces the
 * base event date with the sale date.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class NaitOnlyFeederCalfDTO : NaitOnlyDTO
    {
        [DataMember]
        public DateTime? BirthDate { get; set; }

        [DataMember]
        public int? NaitFromLocationNumber { get; set; }

        [DataMember]
        public int? NaitToLocationNumber { get; set; }

        [DataMember]
        public string NaitProductionType { get; set; }

        #region Contructors

        public NaitOnlyFeederCalfDTO(NaitOnlyFeederCalfEvent feederCalfEvent, NaitOnlyAssociatedEid associatedEid)
            : base(feederCalfEvent, associatedEid)
        {
            Eid = FormatEid(Eid);
            CopyValuesFromEvent(feederCalfEvent);
        }

        public NaitOnlyFeederCalfDTO()
        {
        }

        public void CopyValuesFromEvent(NaitOnlyFeederCalfEvent feederCalfEvent)
        {
            // Overwrites the date set by the base constructor; .Value throws
            // InvalidOperationException when SaleDate is null.
            Date = feederCalfEvent.Data.SaleDate.Value;
            BirthDate = feederCalfEvent.Data.BirthDate;
            NaitFromLocationNumber = feederCalfEvent.Data.NaitLocationNumber;
            NaitToLocationNumber = feederCalfEvent.Data.NaitDestinationLocationNumber;
            // A missing production type gives a null description rather than throwing.
            NaitProductionType = feederCalfEvent.Data.ProductionType?.Description;
        }

        private string FormatEid(string eid)
        {
            // Requires a non-null Eid. Only a 15-character Eid is regrouped; any other length is
            // returned unchanged.
            if (eid.Length != 15)
            {
                return eid;
            }

            // Whitespace is dropped before grouping, so 982000123456789 becomes 982 000123456789.
            var withoutSpaces = eid.Where(c => !char.IsWhiteSpace(c));

            var group3 = string.Join("", withoutSpaces.Take(3));
            var rest = string.Join("", withoutSpaces.Skip(3));

            return group3 + " " + rest;
        }

        #endregion
    }
}
