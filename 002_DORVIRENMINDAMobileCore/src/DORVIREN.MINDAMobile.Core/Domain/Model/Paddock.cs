/*
 * Stores a paddock of a farm, keyed by ID with FarmId indexed; WalkOrder and Area may be absent.
 */
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

public class Paddock
{
    [PrimaryKey]
    public int ID { get; set; }

    [Indexed]
    public int FarmId { get; set; }

    public string Name { get; set; }

    public int? WalkOrder { get; set; }

    public decimal? Area { get; set; }

    public bool InRotation { get; set; }
}
