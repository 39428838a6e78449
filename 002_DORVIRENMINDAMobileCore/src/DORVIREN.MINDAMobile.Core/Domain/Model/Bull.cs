/*
 * Table row keyed by a bull's birth ID, recording when it was last used.
 */
using SQLite;
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

public class Bull
{
    [PrimaryKey]
    public string BirthID { get; set; }

    public DateTime LastUsed { get; set; }
}
