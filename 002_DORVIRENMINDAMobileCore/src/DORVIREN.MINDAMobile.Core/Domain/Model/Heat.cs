using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

/// <summary>A heat of an animal as MINDA holds it (downloaded with the herd).</summary>
public class Heat
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [ForeignKey(typeof(Animal))]
    public int AnimalKey { get; set; }

    public DateTime Date { get; set; }
}
