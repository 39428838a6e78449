/*
 * Stores one weighing of an animal: its weight on a date, tied to the animal's key and indexed by
 * herd BP number.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

public class Liveweight
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [ForeignKey(typeof(Animal))]
    public int AnimalKey { get; set; }

    [Indexed]
    public string AnimalGroupBpNumber { get; set; }

    public DateTime Date { get; set; }

    public decimal Weight { get; set; }
}
