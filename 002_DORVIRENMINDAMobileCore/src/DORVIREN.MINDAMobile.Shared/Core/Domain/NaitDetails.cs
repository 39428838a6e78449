using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>A herd's NAIT enrolment, its own NAIT location and its favourite locations.</summary>
    public class NaitDetails
    {
        [PrimaryKey]
        public string AnimalGroupBPNumber { get; set; }

        public bool Enrolled { get; set; }

        public int? DefaultNaitLocation { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeDelete)]
        public List<NaitLocation> NaitLocations { get; set; } = new List<NaitLocation>();
    }
}
