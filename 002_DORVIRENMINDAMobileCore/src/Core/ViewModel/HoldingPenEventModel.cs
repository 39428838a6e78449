/*
 * Extends a HoldingPenEvent with display values: an animal identifier, a summary state, flags set
 * on the detail page, and lazily built data rows. AnimalId and AnimalSummaryType choose their
 * source by EventType. Purchase and the three NaitOnly types read identifiers from the JSON in
 * EventData. Every other type falls back to AnimalWithIds, which the caller must assign. DataRows
 * are built on first read from this event and the reference data held by ApplicationSession, then
 * kept in _dataRows until replaced. CopyFrom builds a new model from an existing one and carries
 * over the members declared in this class.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;
using System.Collections.Generic;
using static DORVIREN.MINDAMobile.Core.Utilities.HoldingPenEventHelper;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HoldingPenEventModel : HoldingPenEvent
    {
        #region Properties

        /// <summary>
        /// Resolved from the IoC container on every read, so DataRows uses whatever reference data
        /// the session holds at the moment the rows are first built.
        /// </summary>
        private EventSummaryReferenceData _referenceData => IoC.Get<ApplicationSession>().HoldingPenReferenceData;

        /// <summary>
        /// Returns the display identifier, or null when none is found. EventData is parsed again on
        /// each read and nothing is cached, so every binding reparses the JSON.
        /// </summary>
        public string AnimalId
        {
            get
            {
                if (EventType == HoldingPenEventType.Purchase)
                {
                    // Each top-level JSON property becomes a dictionary entry. A nested object
                    // such as BirthId comes back as a Newtonsoft JSON token, not as a typed value.
                    var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(EventData);

                    // BirthId is checked first, so it wins over EId when both are present.
                    if (values.TryGetValue("BirthId", out var birthIdObj) && birthIdObj is not null)
                    {
                        // It's an external BirthId DTO, decode it into an AIM id
                        var birthIdJson = birthIdObj.ToString();
                        // ToString on the token yields its JSON text, which is parsed a second
                        // time into the typed DTO so that Herd, Year and Sequence can be passed to
                        // DomainHelper.BirthId.
                        var birthIdValues = JsonConvert.DeserializeObject<BirthIdDTO>(birthIdJson);

                        return DomainHelper.BirthId(birthIdValues.Herd, birthIdValues.Year, birthIdValues.Sequence);
                    }

                    // Purchase data is looked up under "EId", while the NaitOnly branch below uses
                    // "Eid". Lookups in this dictionary are case-sensitive, so each spelling must
                    // match the JSON exactly.
                    if (values.TryGetValue("EId", out var eidObj) && eidObj is not null)
                    {
                        return eidObj.ToString();
                    }

                    return null;
                }

                // For these three NAIT-only types only the "Eid" entry is consulted, with no
                // BirthId path.
                if (EventType == HoldingPenEventType.NaitOnlyRegister || EventType == HoldingPenEventType.NaitOnlyRemoval
                    || EventType == HoldingPenEventType.NaitOnlyFeederCalf)
                {
                    var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(EventData);

                    if (values.TryGetValue("Eid", out var eidObj) && eidObj is not null)
                    {
                        return eidObj.ToString();
                    }

                    return null;
                }

                // Any other event type depends on AnimalWithIds having been assigned, and a null
                // animal yields null. The primary identifier is preferred, then the secondary one.
                var animal = AnimalWithIds;

                if (animal is null)
                {
                    return null;
                }

                if (animal.PrimaryIdentifier is not null)
                {
                    return animal.PrimaryIdentifier;
                }

                if (animal.SecondaryIdentifier is not null)
                {
                    return animal.SecondaryIdentifier;
                }

                return null;
            }
        }

        /// <summary>
        /// Shows the identifier when one exists, otherwise the enum's description text. For
        /// example, a non-Purchase, non-NAIT event with AnimalWithIds null shows the description of
        /// Unknown.
        /// </summary>
        public string AnimalSummary => AnimalSummaryType == SummaryString.HasId ? AnimalId : AnimalSummaryType.Description();

        public AnimalWithIds AnimalWithIds { get; set; }

        /// <summary>
        /// Follows the same branches as AnimalId but reports which case applied. Unknown means the
        /// JSON holds no identifier or no animal is attached. NoId means an attached animal has
        /// neither identifier. HasId covers everything else.
        /// </summary>
        public SummaryString AnimalSummaryType
        {
            get
            {
                if (EventType == HoldingPenEventType.Purchase)
                {
                    var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(EventData);

                    if (values.TryGetValue("BirthId", out var birthIdObj) && birthIdObj is not null)
                    {
                        // It's an external BirthId DTO, decode it into an AIM id
                        var birthIdJson = birthIdObj.ToString();
                        var birthIdValues = JsonConvert.DeserializeObject<BirthIdDTO>(birthIdJson);

                        DomainHelper.BirthId(birthIdValues.Herd, birthIdValues.Year, birthIdValues.Sequence);

                        return SummaryString.HasId;
                    }

                    if (values.TryGetValue("EId", out var eidObj) && eidObj is not null)
                    {
                        return SummaryString.HasId;
                    }

                    return SummaryString.Unknown;
                }

                if (EventType == HoldingPenEventType.NaitOnlyRegister || EventType == HoldingPenEventType.NaitOnlyRemoval
                    || EventType == HoldingPenEventType.NaitOnlyFeederCalf)
                {
                    var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(EventData);

                    if (values.TryGetValue("Eid", out var eidObj) && eidObj is not null)
                    {
                        return SummaryString.HasId;
                    }

                    return SummaryString.Unknown;
                }

                var animal = AnimalWithIds;

                if (animal is null)
                {
                    return SummaryString.Unknown;
                }

                if (animal.PrimaryIdentifier is not null)
                {
                    return SummaryString.HasId;
                }

                if (animal.SecondaryIdentifier is not null)
                {
                    return SummaryString.HasId;
                }

                return SummaryString.NoId;
            }
        }

        public string EventTypeDescription { get; set; }

        public bool IsChecked { get; set; }

        /// <summary>
        /// True until FinalValidationStatus receives a value.
        /// </summary>
        public bool IsProcessing => FinalValidationStatus is null;

        public bool WasResolvedOnDetailPage { get; set; }

        public bool WasEditedOnDetailPage { get; set; }

        public bool WasUpdatedOnDetailPage { get; set; }

        /// <summary>
        /// Built once on first read from this event and the session reference data, then reused.
        /// Assigning null makes the next read rebuild the rows.
        /// </summary>
        public List<HoldingPenEventDataRow> DataRows
        {
            get
            {
                if (_dataRows == null)
                {
                    _dataRows = GetEventDataRows(this, _referenceData);
                }

                return _dataRows;
            }

            set => _dataRows = value;
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// A public field, not a property. It starts empty rather than null.
        /// </summary>
        public string EventSupplement = string.Empty;

        private List<HoldingPenEventHelper.HoldingPenEventDataRow> _dataRows;

        #endregion Fields

        #region Constructors

        public HoldingPenEventModel()
        {
        }

        public HoldingPenEventModel(HoldingPenEvent @event) : base(@event)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Creates a fresh model through the copying constructor, then sets the members declared
        /// here. _dataRows is assigned by reference, so both models share one row list and changes
        /// to its contents show in both.
        /// </summary>
        public static HoldingPenEventModel CopyFrom(HoldingPenEventModel model)
        {
            return new HoldingPenEventModel(model)
            {
                EventSupplement = model.EventSupplement,
                AnimalWithIds = model.AnimalWithIds,
                EventTypeDescription = model.EventTypeDescription,
                IsChecked = model.IsChecked,
                WasEditedOnDetailPage = model.WasEditedOnDetailPage,
                WasResolvedOnDetailPage = model.WasResolvedOnDetailPage,
                AnimalWasEdited = model.AnimalWasEdited,
                _dataRows = model._dataRows
            };
        }

        #endregion Methods
    }
}
