/*
 * Extends the standalone NAIT contract with a birth date, a production type description and a
 * location number taken from a register event. The event constructor lets the base copy the shared
 * fields, then calls CopyValuesFromEvent. Unlike the feeder calf and removal contracts, it keeps
 * the Eid exactly as the base copied it.
 */
using System;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class NaitOnlyRegisterDTO : NaitOnlyDTO
    {
        [DataMember]
        public DateTime? BirthDate { get; set; }

        [DataMember]
        public string NaitProductionType { get; set; }

        [DataMember]
        public int? NaitLocationNumber { get; set; }

        #region Contructors

        public NaitOnlyRegisterDTO(
            NaitOnlyRegisterEvent registerEvent, 
            NaitOnlyAssociatedEid associatedEid)
            : base(registerEvent, associatedEid)
        {
            CopyValuesFromEvent(registerEvent);
        }

        public NaitOnlyRegisterDTO()
        {
        }

        public void CopyValuesFromEvent(NaitOnlyRegisterEvent registerEvent)
        {
            BirthDate = registerEvent.Data.BirthDate;
            // A missing production type gives a null description instead of throwing.
            NaitProductionType = registerEvent.Data.ProductionType?.Description;
            NaitLocationNumber = registerEvent.Data.NaitLocationNumber;
        }

        #endregion
    }
}
