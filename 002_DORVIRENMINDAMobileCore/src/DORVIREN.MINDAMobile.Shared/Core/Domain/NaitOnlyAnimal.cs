using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>An animal registered in NAIT for the herd without being in MINDA (NAIT-only register).</summary>
    public class NaitOnlyAnimal
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public string AnimalGroupBPNumber { get; set; }

        [Indexed]
        public string EId { get; set; }

        public string VisualId { get; set; }
    }
}
