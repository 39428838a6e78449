using SQLite;
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

/// <summary>A bull code and semen batch the user has used for AI, offered again next time.</summary>
public class SemenBatch
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    public int BullCode { get; set; }

    public string BatchCode { get; set; }

    public DateTime LastUsed { get; set; }
}
