using System;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>A line of the app's log kept in the database.</summary>
    public class LogMessage
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public DateTime Date { get; set; }

        public string Priority { get; set; }

        public string Area { get; set; }

        public string Message { get; set; }
    }
}
