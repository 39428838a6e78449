using System;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>A temporary-tag calving deleted on the device, still to be deleted in MINDA.</summary>
    public class TemporaryTagDeletion
    {
        /// <summary>The id of the deleted calving event.</summary>
        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public string AnimalGroupBPNumber { get; set; }

        public DateTime DeletedDate { get; set; }
    }
}
