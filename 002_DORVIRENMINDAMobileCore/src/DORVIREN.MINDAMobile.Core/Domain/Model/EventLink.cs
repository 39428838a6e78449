/*
 * Table row linking one animal event to another by their Guid ids, under its own auto-incremented
 * integer key.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

public class EventLink
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [ForeignKey(typeof(AnimalEvent))]
    public Guid FromEventId { get; set; }

    [ForeignKey(typeof(AnimalEvent))]
    public Guid ToEventId { get; set; }
}
