/*
 * Reads the dam from the session's CurrentCalvingDam and turns its expected-calf fields into
 * display text and alert flags for the calving steps. Values come in two sync tiers. BW, sire ID
 * and sire name need ExpectedCalfInfo synced, while PW and sire breed need MoreExpectedCalfInfo. A
 * value whose tier has not synced reads as a prompt to sync. A synced value shows only when the
 * dam has an expected calving date, and a dash shows otherwise.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// What MINDA expects of the calf of the dam being calved: the due date, the sire and the breeding
    /// worths, and the alerts (embryo transfer, short gestation, sexed semen, contract) the calving screens show.
    /// </summary>
    public abstract class ExpectedCalfViewModelBase : AnimalEventStepBaseViewModel<CalvingEvent>
    {
        private const string EMPTY_VALUE = "-";
        private const string NotSyncedText = "Please sync app";
        private const string SEXED_SEMEN_CODE = "SXD";

        protected ExpectedCalfViewModelBase(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        /// <summary>The dam being calved.</summary>
        public Animal Animal => _session.CurrentCalvingDam;

        /// <summary>
        /// Falls back to the dam's own herd when no herd is current, and is null when neither
        /// exists.
        /// </summary>
        private string AnimalGroupBPNumber => _session.CurrentHerd?.AnimalGroupBPNumber ?? Animal?.AnimalGroupBPNumber;

        public bool HasSyncedExpectedCalfInfo => _dataContext.LastSyncStatus.HasSyncedFeature(AnimalGroupBPNumber, SyncFeature.ExpectedCalfInfo);

        public bool HasSyncedMoreExpectedCalfInfo => _dataContext.LastSyncStatus.HasSyncedFeature(AnimalGroupBPNumber, SyncFeature.MoreExpectedCalfInfo);

        #region Alerts

        public bool IsET => Animal?.ExpectedCalfEmbryoTransfer == true;
        public string ETPill => "ET";
        public string ETMatingMessage => "This calf is expected from an embryo transfer";

        public bool IsSGL => Animal?.ExpectedCalfShortGestationLength == true;
        public string SGLPill => "SGL";
        public string SGLMatingMessage => "This calf is expected from short gestation length semen";

        public bool IsSXD => Animal?.ExpectedCalfSemenProductCode == SEXED_SEMEN_CODE;
        public string SXDPill => "SEXED";
        public string SXDMatingMessage => "This calf is expected from sexed semen";

        public bool IsContract => Animal?.ExpectedCalfContractType != null;
        public string ContractPill => "CONTRACT";
        /// <summary>
        /// The contract type's description is lowercased into the sentence. The message is empty
        /// when the dam has no contract.
        /// </summary>
        public string ContractCalvingMessage => IsContract
            ? $"This dam is on a DORVIREN {Animal.ExpectedCalfContractType.Value.Description().ToLowerInvariant()} contract"
            : string.Empty;

        /// <summary>
        /// The sync prompt needs a dam, so with no dam chosen it does not appear even if nothing
        /// has synced.
        /// </summary>
        public bool IsSyncNeeded => Animal != null && !HasSyncedExpectedCalfInfo;
        public string SyncNeededMessage => "Sync the app to see the expected calf details";

        #endregion

        #region Expected calf

        private bool HasExpectedCalving => Animal?.ExpectedCalvingDate != null;

        public string ExpectedCalfDamLabelText => "Dam";

        public string ExpectedCalfSireLabelText => "Sire";

        /// <summary>
        /// The dam ID falls back to the event's first animal display ID and then to a dash, so it
        /// shows even without a loaded dam.
        /// </summary>
        public string ExpectedCalfDamIdText => Animal?.PrimaryIdentifier ?? Event?.AssociatedAnimals?.FirstOrDefault()?.AnimalDisplayID ?? EMPTY_VALUE;

        public string ExpectedCalfDamNameText => string.IsNullOrWhiteSpace(Animal?.Name) ? EMPTY_VALUE : Animal.Name;

        public string ExpectedCalfDamBreedText => string.IsNullOrWhiteSpace(Animal?.BreedMakeUp) ? EMPTY_VALUE : Animal.BreedMakeUp;

        public string ExpectedCalfDueDateText => HasExpectedCalving
            ? $"Due {Animal.ExpectedCalvingDate.Value.ToLocalTime().GetDateTheWayEliLikesIt()}"
            : "No expected calving date";

        public string ExpectedCalfDueDateOffsetText => HasExpectedCalving
            ? Animal.ExpectedCalvingDate.Value.ToLocalTime().GetDifferenceString()
            : string.Empty;

        public string ExpectedCalfBwText => "BW " + ExpectedValue(Animal?.ExpectedCalfBW, HasSyncedExpectedCalfInfo);

        public string ExpectedCalfPwText => "PW " + ExpectedValue(Animal?.ExpectedCalfPW, HasSyncedMoreExpectedCalfInfo);

        /// <summary>
        /// A bull code, when present, wins over the official ID.
        /// </summary>
        public string ExpectedCalfSireIdText => ExpectedValue(Animal?.ExpectedCalfSireBullCode?.ToString() ?? Animal?.ExpectedCalfSireOfficialId, HasSyncedExpectedCalfInfo);

        public string ExpectedCalfSireNameText => ExpectedValue(Animal?.ExpectedCalfSireName, HasSyncedExpectedCalfInfo);

        public string ExpectedCalfSireBreedText => ExpectedValue(Animal?.ExpectedCalfSireBreedMakeup, HasSyncedMoreExpectedCalfInfo);

        private string ExpectedValue(string value, bool synced)
        {
            if (!synced)
            {
                return NotSyncedText;
            }

            // For example, if the tier is synced and a due date is set, a value of X gives X.
            // Synced with no due date gives "-". Not synced gives the sync prompt whatever the
            // value, so BW reads "BW Please sync app".
            return HasExpectedCalving && !string.IsNullOrWhiteSpace(value) ? value : EMPTY_VALUE;
        }

        #endregion
    }
}
