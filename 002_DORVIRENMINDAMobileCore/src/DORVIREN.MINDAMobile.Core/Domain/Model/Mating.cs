using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

/// <summary>A mating of an animal as MINDA holds it (downloaded with the herd).</summary>
public class Mating
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [ForeignKey(typeof(Animal))]
    public int AnimalKey { get; set; }

    public int? BullAnimalKey { get; set; }

    public string BullName { get; set; }

    public DateTime? MatingDate { get; set; }

    public DateTime? PreMatingHeatDate { get; set; }

    public MatingType MatingType { get; set; }

    /// <summary>The date the mating is ordered by: its date, else the heat before it.</summary>
    [Ignore]
    public DateTime OrderingDate => MatingDate ?? PreMatingHeatDate ?? DateTime.MinValue;
}
