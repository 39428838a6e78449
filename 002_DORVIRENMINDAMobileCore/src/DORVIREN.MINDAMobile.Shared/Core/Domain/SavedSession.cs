using System;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>The app's session as an older version saved it (JSON), restored once on start.</summary>
    public class SavedSession
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Raw { get; set; }

        public DateTime SavedDate { get; set; }
    }
}
