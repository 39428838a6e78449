using System;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>An EID NAIT holds for the herd that no animal has yet (the herd's available EIDs).</summary>
    public class UnassignedEid
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public string AnimalGroupBPNumber { get; set; }

        [Indexed]
        public string Eid { get; set; }

        public string BirthId { get; set; }

        public DateTime TransmitTime { get; set; }
    }
}
