/*
 * SQLite row describing one calving for the animal at AnimalKey, with birthing codes stored in a
 * comma-separated column that BirthingCodes maps to and from enum values.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

public class Calving
{
    [ForeignKey(typeof(Animal))]
    public int AnimalKey { get; set; }

    public string BirthId { get; set; }

    public DateTime CalvingDate { get; set; }
    public CalfSex CalfSex { get; set; }
    public CalfFate CalfFate { get; set; }
    public string Notes { get; set; }
    public int CalfAnimalKey { get; set; }
    public AssistanceLevel AssistanceLevel { get; set; }

    [MaxLength(500)]
    public string BirthingCodesCSV { get; set; }  

    [Ignore]
    public IEnumerable<BirthingCode> BirthingCodes
    { 
        get
        {
          // A null column gives an empty array; empty entries are dropped, so "3,,5" yields two
          // codes, and each entry goes through int.Parse, which throws on non-numeric text.
          return  (BirthingCodesCSV ?? string.Empty).Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                .Select(code => (BirthingCode)int.Parse(code)).ToArray();
        }
        set
        {
            // Codes are stored by integer value, so codes with values 3 and 5 become "3,5".
            BirthingCodesCSV = string.Join(",", value.Select(code => ((int)code).ToString()));
        }
    }
}
