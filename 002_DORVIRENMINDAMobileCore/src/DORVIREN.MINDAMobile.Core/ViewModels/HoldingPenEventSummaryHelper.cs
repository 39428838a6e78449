/*
 * Holds the reference data needed to turn holding-pen event JSON into readable text, and caches it
 * on the ApplicationSession. Load resolves DataContext and ApplicationSession from IoC. It
 * rebuilds the whole EventSummaryReferenceData when forced, when the session has none, or when the
 * cached copy was loaded for a different herd number. Otherwise it leaves the cached copy in
 * place. The new object is assigned to the session only after every query in its initializer has
 * returned, so a failed query leaves the previous copy untouched. Methods that build event detail
 * rows receive this object as a parameter.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    /// <summary>
    /// All reference data required to convert json event data into user readable strings
    /// </summary>
    /// <remarks>These data objects are expensive to re-load, their load should only be done once before the set of holding pen items being
    /// processed</remarks>
    public class EventSummaryReferenceData
    {
        /// <summary>
        /// Herd number this data was loaded for; Load compares it with the requested number to
        /// decide whether the cache is stale.
        /// </summary>
        public string HerdBPNumber { get; set; }

        public List<DiagnosisType> DiagnosisTypes { get; set; }

        public List<TreatmentType> TreatmentTypes { get; set; }

        public List<MindaEnum> MindaEnums { get; set; }

        /// <summary>
        /// Each stored holding-pen event for the herd is wrapped in a HoldingPenEventModel when
        /// loaded.
        /// </summary>
        public List<HoldingPenEventModel> HoldingPenEvents { get; set; }

        /// <summary>
        /// Keyed by HealthRecordId; ToDictionary throws if two records share an id, which aborts
        /// the load before the session is changed.
        /// </summary>
        public Dictionary<Guid, ReferenceHealthRecord> ReferenceHealthRecords { get; set; }

        public List<RemovalReason> RemovalReasons { get; set; }

        public NaitDetails NaitDetails { get; set; }

        public List<Animal> BullsInHerd { get; set; }
    }

    /// <summary>
    /// Helper class to load the <see cref="EventSummaryReferenceData"/> into a <see cref="ApplicationSession"/>
    /// object
    /// </summary>
    public static class ReferenceDataHelper
    {
        /// <summary>
        /// With force false, repeat calls for the same herd number do no database work; pass force
        /// true to reload after the underlying data has changed.
        /// </summary>
        public static void Load(string herdBpNumber, bool force = false)
        {
            var _dataContext = IoC.Get<DataContext>();
            var _session = IoC.Get<ApplicationSession>();

            // Herd numbers are compared with ordinal string equality, so a herd number that
            // differs only in case or whitespace triggers a full reload.
            if (force || _session.HoldingPenReferenceData == null || _session.HoldingPenReferenceData.HerdBPNumber != herdBpNumber)
            {
                _dataContext.RunInTransaction(() =>
                {
                    // All nine collections are queried fresh and replace the session object as a
                    // whole; no part of an earlier copy is reused or merged.
                    _session.HoldingPenReferenceData = new EventSummaryReferenceData
                    {
                        HerdBPNumber = herdBpNumber,
                        DiagnosisTypes = _dataContext.DiagnosisTypes.GetAllTypes(),
                        TreatmentTypes = _dataContext.TreatmentTypes.GetAllTypes(),
                        MindaEnums = _dataContext.MindaEnums.GetAll(),
                        HoldingPenEvents = _dataContext.HoldingPen.GetAllForHerd(herdBpNumber).Select(x => new HoldingPenEventModel(x)).ToList(),
                        ReferenceHealthRecords = _dataContext.HoldingPen.GetReferenceHealthRecords(herdBpNumber).ToDictionary(x => x.HealthRecordId),
                        RemovalReasons = _dataContext.RemovalReasons.GetAll(),
                        NaitDetails = _dataContext.NaitDetails.GetForHerd(herdBpNumber),
                        BullsInHerd = _dataContext.Animals.GetBullsForHerd(herdBpNumber),
                    };
                });
            }
        }
    }
}
