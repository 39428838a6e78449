using System;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>A MINDA user seen in a herd's recent activity, for showing who recorded what.</summary>
    public class User
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Username { get; set; }

        [Indexed]
        public string AnimalGroupBpNumber { get; set; }

        public DateTime MostRecentActivity { get; set; }
    }
}
