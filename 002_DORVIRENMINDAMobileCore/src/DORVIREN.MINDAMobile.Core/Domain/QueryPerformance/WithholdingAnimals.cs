/*
 * Two row shapes built on AnimalWithIds, one for milk withholding with a return-to-vat date and
 * dry flag, the other for a meat withholding return date.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

public class MilkWitholdingAnimal: AnimalWithIds
{
    public DateTime ReturnToVatDate { get; set; }
    public string ReturnToVatDateTimeOfDay { get; set; }
    public bool IsDry { get; set; }
    public int? ManagementNumber { get; set; }
}

public class MeatWithholdingAnimal : AnimalWithIds
{
    public DateTime MeatWithholdingReturnDate { get; set; }
    public int? ManagementNumber { get; set; }
}
