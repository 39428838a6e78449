using SQLite;
using SQLiteNetExtensions.Attributes;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>A NAIT location a herd sends animals to.</summary>
    public class NaitLocation
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [ForeignKey(typeof(NaitDetails))]
        public string AnimalGroupBPNumber { get; set; }

        public int NaitLocationNumber { get; set; }

        public string FriendlyName { get; set; }
    }
}
