/*
 * Table row linking one NaitOnlyEvent to another by their Guid ids, under its own auto-incremented
 * integer key.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

public class NaitOnlyEventLink
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [ForeignKey(typeof(NaitOnlyEvent))]
    public Guid FromEventId { get; set; }

    [ForeignKey(typeof(NaitOnlyEvent))]
    public Guid ToEventId { get; set; }
}
