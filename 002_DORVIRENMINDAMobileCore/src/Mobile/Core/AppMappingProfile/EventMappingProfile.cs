/*
 * Registers AutoMapper maps from the stored AnimalEvent row to each typed animal event, and from
 * NaitOnlyEvent to the three NAIT-only event types. Members are matched by AutoMapper's default
 * name convention, and no member is configured here.
 */
using AutoMapper;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.AppMappingProfile
{
    /// <summary>
    /// Stored event rows (AnimalEvent, NaitOnlyEvent) to the typed events, whose Data is read from the stored DataRaw.
    /// </summary>
    public class EventMappingProfile : Profile
    {
        public EventMappingProfile()
        {
            // Each typed event needs its own map; without one, AutoMapper throws when asked to map
            // to that type.
            CreateMap<AnimalEvent, CalvingEvent>();
            CreateMap<AnimalEvent, MatingEvent>();
            CreateMap<AnimalEvent, HealthEvent>();
            CreateMap<AnimalEvent, CompleteHealthPlanEvent>();
            CreateMap<AnimalEvent, GiveDoseEvent>();
            CreateMap<AnimalEvent, AddDoseEvent>();
            CreateMap<AnimalEvent, PregnancyDiagnosisEvent>();
            CreateMap<AnimalEvent, RemovalEvent>();
            CreateMap<AnimalEvent, TagEvent>();
            CreateMap<AnimalEvent, BodyConditionScoreEvent>();
            CreateMap<AnimalEvent, LiveweightEvent>();
            CreateMap<AnimalEvent, NaitMovementEvent>();
            CreateMap<AnimalEvent, AssignEidEvent>();
            CreateMap<AnimalEvent, DryOffEvent>();

            CreateMap<NaitOnlyEvent, NaitOnlyRegisterEvent>();
            CreateMap<NaitOnlyEvent, NaitOnlyRemovalEvent>();
            CreateMap<NaitOnlyEvent, NaitOnlyFeederCalfEvent>();
        }
    }
}
