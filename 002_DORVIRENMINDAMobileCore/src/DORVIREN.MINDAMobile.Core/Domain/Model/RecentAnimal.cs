/*
 * Keyed by animal key, so each animal has one row; Animal is not a column and is not stored.
 */
using SQLite;
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

/// <summary>An animal the user looked up lately.</summary>
public class RecentAnimal
{
    [PrimaryKey]
    public int AnimalKey { get; set; }

    [Indexed]
    public string AnimalGroupBPNumber { get; set; }

    public DateTime Timestamp { get; set; }

    [Ignore]
    public Animal Animal { get; set; }
}
