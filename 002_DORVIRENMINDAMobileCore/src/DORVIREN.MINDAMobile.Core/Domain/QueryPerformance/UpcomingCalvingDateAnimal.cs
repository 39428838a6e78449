using System;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

/// <summary>An animal with the date of a calving MINDA has approved for it.</summary>
public class UpcomingCalvingDateAnimal
{
    public UpcomingCalvingDateAnimal(DateTime calvingDate, Animal animal)
    {
        CalvingDate = calvingDate;
        Animal = animal;
    }

    public DateTime CalvingDate { get; }

    public Animal Animal { get; }
}
