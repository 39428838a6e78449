using System;
using System.Linq;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>A value of one of MINDA's NAIT lists (disposal methods, EID replacement reasons, production and died types).</summary>
    public class MindaEnum
    {
        public MindaEnum()
        {
        }

        public MindaEnum(MindaEnumDTO dto, MindaEnumType type)
        {
            Type = type;
            Value = dto.Value;
            Description = dto.Description;
            RelatedEnumFilterValues = dto.RelatedEnumFilterValues;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Indexed]
        public MindaEnumType Type { get; set; }

        public int Value { get; set; }

        public string Description { get; set; }

        /// <summary>The values of the related list this value goes with (a disposal method's died types), comma separated.</summary>
        public string RelatedEnumFilterValuesCSV { get; set; }

        [Ignore]
        public int[] RelatedEnumFilterValues
        {
            get => string.IsNullOrEmpty(RelatedEnumFilterValuesCSV)
                ? Array.Empty<int>()
                : RelatedEnumFilterValuesCSV.Split(',').Select(int.Parse).ToArray();
            set => RelatedEnumFilterValuesCSV = value == null ? null : string.Join(",", value);
        }
    }
}
