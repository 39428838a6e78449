using SQLite;
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

/// <summary>The pasture cover of a paddock on a day; one a paddock a day.</summary>
public class PastureCover
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [Indexed]
    public int FarmId { get; set; }

    public string FarmName { get; set; }

    public string FarmOwnerName { get; set; }

    [Indexed]
    public int PaddockId { get; set; }

    public DateTime Date { get; set; }

    public decimal? Cover { get; set; }

    public PastureCoverStatus Status { get; set; }
}
