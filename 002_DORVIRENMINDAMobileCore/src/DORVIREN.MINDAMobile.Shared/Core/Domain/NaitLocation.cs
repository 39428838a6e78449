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

        /// <summary>The location as listed: an accredited entity (number 1) by its name, the rest by number above name.</summary>
        [Ignore]
        public string Display
        {
            get
            {
                if (NaitLocationNumber == 1)
                {
                    return FriendlyName;
                }

                return string.IsNullOrWhiteSpace(FriendlyName) ? NaitLocationNumber.ToString() : $"{NaitLocationNumber}\n{FriendlyName}";
            }
        }
    }
}
