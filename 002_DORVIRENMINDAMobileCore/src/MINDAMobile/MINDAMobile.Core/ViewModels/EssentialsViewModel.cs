/*
 * Builds the sectioned display model for one animal's essentials tab and exposes the formatted
 * single values behind it. Assigning Animal caches the latest mating, calving and treatment.
 * LoadData then rebuilds Data from scratch as an ordered list of sections, each holding typed row
 * models: dam, sire, female-only milk production, reproduction and last calving, health, groups
 * and custom attributes. Most getters return "-" when a value is absent. Rows whose source feature
 * has not synced for the relevant animal group show a not-synced placeholder instead. Group
 * removal writes through the data context, then calls LoadData so Data reflects the change.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// Callers set Animal first and then call LoadData; Data reflects only the most recent LoadData
    /// call.
    /// </summary>
    public class EssentialsViewModel : IAnimalTabViewModel
    {
        /// <summary>
        /// Resolved from the container on every read rather than cached, so it always reflects
        /// whatever session is registered at that moment.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();
        /// <summary>
        /// Supplies the sync status, group queries and animal-key lookups; assigned once in the
        /// constructor.
        /// </summary>
        private DataContext _queryService;

        /// <summary>
        /// Placeholder the getters return for missing values; some getters return the literal "-"
        /// instead, which has the same text.
        /// </summary>
        public const string EMPTY_VALUE = "-";
        public const string NotSyncedText = "Please sync app";
        private const string NO_CUSTOM_ATTRIBUTES_MESSAGE = "No custom attribute allocated to this animal";

        private const string PILL_ET = "ET";
        private const string PILL_SGL = "SGL";
        private const string PILL_CONTRACT = "CONTRACT";
        private const string PILL_SEXED_SEMEN = "SEXED";
        /// <summary>
        /// Compared with a case-sensitive == against the expected calf's semen product code to
        /// decide whether the sexed pill is added.
        /// </summary>
        private const string SEXED_SEMEN_CODE = "SXD";

        public const string ET_RECIPIENT_VALUE = "ET recipient";

        private Animal _animal;
        private Animal _dam;

        public EssentialsViewModel(DataContext queryService)
        {
            _queryService = queryService;
            // Starts as an empty list so a view can bind to it before LoadData runs.
            Data = new List<DataSectionModel>();
        }

        /// <summary>
        /// These three are recomputed only when Animal is assigned a non-null value.
        /// </summary>
        public Mating LatestMating { get; set; }
        public Calving LatestCalving { get; set; }
        public HealthRecord LastTreatment { get; set; }

        /// <summary>
        /// The session's current herd takes priority; the animal's own group number is used only
        /// when there is no current herd or the herd has no number.
        /// </summary>
        protected string RelevantAnimalGroupBpNumber => _session.CurrentHerd?.AnimalGroupBPNumber ?? Animal?.AnimalGroupBPNumber;
        /// <summary>
        /// Each of these four asks the last sync status whether one feature has synced for that
        /// group number; LoadData uses them to choose between real rows and not-synced
        /// placeholders.
        /// </summary>
        public bool HasSyncedCustomAttributes => _queryService.LastSyncStatus.HasSyncedFeature(RelevantAnimalGroupBpNumber, SyncFeature.CustomAttributes);
        public bool HasSyncedExpectedCalfInfo => _queryService.LastSyncStatus.HasSyncedFeature(RelevantAnimalGroupBpNumber, SyncFeature.ExpectedCalfInfo);
        public bool HasSyncedLiveweightBcsInfo => _queryService.LastSyncStatus.HasSyncedFeature(RelevantAnimalGroupBpNumber, SyncFeature.LiveweightBcs);
        public bool HasSyncedGroups => _queryService.LastSyncStatus.HasSyncedFeature(RelevantAnimalGroupBpNumber, SyncFeature.GroupsAddDatabaseId);

        public new Animal Animal
        {
            get => _animal;
            set
            {
                _animal = value;
                // Assigning null leaves the cached mating, calving and treatment from the previous
                // animal in place.
                if (Animal != null)
                {
                    // Undated matings get MinValue, so they sort after dated ones, and are then
                    // filtered out; the result is the most recent dated mating, or null when no
                    // mating has a date.
                    LatestMating = _animal.Matings.OrderByDescending(o => o.MatingDate ?? DateTime.MinValue).Where(o => o.MatingDate.HasValue).FirstOrDefault();
                    // CalvingDate is used directly without a fallback, so the latest calving is
                    // the one with the greatest date.
                    LatestCalving = _animal.Calvings.OrderByDescending(o => o.CalvingDate).FirstOrDefault();
                    // A record without a LastTreatmentDate is ranked by its CreatedDate, the same
                    // date LoadData shows for it.
                    LastTreatment = _animal.HealthRecords.OrderByDescending(i => i.LastTreatmentDate ?? i.CreatedDate).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Takes the approved record with the latest meat withholding return date; descending order
        /// puts null dates after real ones, so a null only wins when no approved record has a date.
        /// The icon shows while that date is today or later, comparing calendar dates only, so a
        /// return date of today still shows it. Callers check that the animal is set.
        /// </summary>
        private bool ShouldShowMeatWithHoldingIcon()
        {
            var meatWithholdingRecord = _animal.HealthRecords.Where(x => !x.IsPendingApproval).OrderByDescending(i => i.MeatWithholdingReturnDate).FirstOrDefault();
            var DaysWithHolding = meatWithholdingRecord?.MeatWithholdingReturnDate;
            if (DaysWithHolding.HasValue)
            {
                return DaysWithHolding.Value.Date >= DateTime.Now.Date;
            }
            return false;
        }

        private bool ShouldShowMilkWithHoldingIcon()
        {
            // Animals with no calvings never show the milk icon, whatever their health records
            // hold.
            if (!_animal.Calvings.Any())
            {
                return false;
            }
            // Same selection as the meat check but keyed on ReturnToVatDate; pending-approval
            // records are excluded here too.
            var milkWithholdingRecord = _animal.HealthRecords.Where(x => !x.IsPendingApproval).OrderByDescending(i => i.ReturnToVatDate).FirstOrDefault();
            var returnToVatDate = milkWithholdingRecord?.ReturnToVatDate;
            if (returnToVatDate.HasValue)
            {
                return returnToVatDate.Value.Date >= DateTime.Now.Date;
            }
            return false;
        }

        public Animal Dam
        {
            get => _dam;
            set
            {
                _dam = value;
            }
        }

        public bool AnimalIsMale
        {
            get
            {
                if (Animal == null)
                {
                    return false;
                }

                return Animal.Sex == Sex.Male;
            }
        }

        public string AnimalID
        {
            get
            {
                // Both a missing animal and a missing management number give "-".
                if (Animal == null || !Animal.ManagementNumber.HasValue)
                {
                    return EMPTY_VALUE;
                }

                return Animal.ManagementNumber.ToString();
            }
        }

        public string OfficialID
        {
            get
            {
                // Birth ID takes precedence over AHB ID; empty strings count as missing, and a
                // missing animal falls through to "-".
                if (!string.IsNullOrEmpty(Animal?.BirthId))
                {
                    return Animal.BirthId;
                }
                else if (!string.IsNullOrEmpty(Animal?.AhbId))
                {
                    return Animal.AhbId;
                }
                else
                {
                    return EMPTY_VALUE;
                }
            }
        }

        /// <summary>
        /// Looks the section up by its index in the current Data list, so the index must be valid
        /// for that list.
        /// </summary>
        public void DeleteAnimalFromGroup(GroupDataRowModel groupRow, int dataSectionIndex)
        {
            DeleteAnimalFromGroup(groupRow, Data[dataSectionIndex]);
        }

        /// <summary>
        /// Removes the current animal from the row's group in local storage, sets the group's
        /// status to ReadyForUpload, drops the row from the given section and then rebuilds every
        /// section. Animal must be set before calling.
        /// </summary>
        public void DeleteAnimalFromGroup(GroupDataRowModel groupRow, DataSectionModel dataSection)
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, $"Remove animal from group: confirmed");
            _queryService.Groups.DeleteAnimals(Animal.AnimalGroupBPNumber, new List<int> { Animal.AnimalKey }, groupRow.Group.Id);
            _queryService.Groups.SetStatus(groupRow.Group.Id, Animal.AnimalGroupBPNumber, GroupStatus.ReadyForUpload);
            dataSection.Rows.Remove(groupRow);
            // LoadData replaces Data with new section objects, so the section passed in is no
            // longer part of Data afterwards; the rebuilt group section comes from a fresh query.
            LoadData();
        }

        public string EID
        {
            get
            {
                if (!string.IsNullOrEmpty(Animal?.EId))
                {
                    return Animal.EId;
                }
                else
                {
                    return EMPTY_VALUE;
                }
            }
        }

        public string Name
        {
            get
            {
                if (Animal == null || string.IsNullOrEmpty(Animal.Name))
                {
                    return EMPTY_VALUE;
                }

                return Animal.Name;
            }
        }

        public string BreedingWorth
        {
            get
            {
                if (Animal == null)
                {
                    return EMPTY_VALUE;
                }

                // Value and reliability are each rounded to whole numbers: 123.6 and 78.2 give
                // "124/78".
                return $"{Animal.BreedingWorthValue:f0}/{Animal.BreedingWorthReliability:f0}";
            }
        }

        public string ProductionWorth
        {
            get
            {
                if (Animal == null)
                {
                    return EMPTY_VALUE;
                }

                return $"{Animal.ProductionWorthValue:f0}/{Animal.ProductionWorthReliability:f0}";
            }
        }

        public string A2Status
        {
            get
            {
                // Only null falls back to "-"; an empty A2 status is returned as it is.
                return Animal?.A2Status ?? EMPTY_VALUE;
            }
        }

        public string LactationWorth
        {
            get
            {
                if (Animal == null)
                {
                    return EMPTY_VALUE;
                }

                // Math.Round rounds halves to the nearest even number by default, so 12.5 gives
                // "12" and 13.5 gives "14".
                return Math.Round(Animal.LactationWorthValue).ToString();
            }
        }

        public string BreedMakeUp
        {
            get
            {
                if (Animal == null)
                {
                    return EMPTY_VALUE;
                }

                // Returned as stored, so null or empty values pass through without the
                // placeholder.
                return Animal.BreedMakeUp;
            }
        }

        public string Age
        {
            get
            {
                if (Animal == null)
                {
                    return EMPTY_VALUE;
                }

                // Under 365 days the age is given in days, otherwise in whole 365-day years: 40
                // days gives "40 days old", 400 to 729 days gives floor(days / 365) = 1, "1 year
                // old", and 800 days gives "2 years old".
                var _dateDiff = DateTime.Today - Animal.DateOfBirth;
                var _days = _dateDiff.TotalDays;
                var _timePeriod = _days < 365 ? "day" : "year";
                var _value = _days < 365 ? _days : Math.Floor(_days / 365);
                var _plural = _value == 1 ? string.Empty : "s";

                return $"{_value:f0} {_timePeriod}{_plural} old";
            }
        }

        public string DateOfBirthFormatted
        {
            get
            {
                if (Animal == null)
                {
                    return EMPTY_VALUE;
                }

                // Converted to local time before the shared date extension formats it.
                return Animal.DateOfBirth.ToLocalTime().GetDateTheWayEliLikesIt();
            }
        }

        /// <summary>
        /// From here the dam, sire, contract and expected-calf getters read Animal without a null
        /// check, so Animal must be set before any of them is read.
        /// </summary>
        public string DamName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Animal.DamName))
                {
                    return $"{Animal.DamName}";
                }

                return EMPTY_VALUE;
            }
        }

        public string DamManagementNumber
        {
            get
            {
                if (!Animal.DamManagementNumber.HasValue)
                {
                    return EMPTY_VALUE;
                }

                // Prefixed with "Cow": a dam management number of 512 gives "Cow 512".
                return $"Cow {Animal.DamManagementNumber}";
            }
        }

        public string DamBirthId
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Animal.DamBirthId))
                {
                    return Animal.DamBirthId;
                }

                return EMPTY_VALUE;
            }
        }

        public string Sire
        {
            get
            {
                // Prefers the sire's name, then the sire's birth ID; whitespace-only values count
                // as missing.
                if (!string.IsNullOrWhiteSpace(Animal.SireName))
                {
                    return Animal.SireName;
                }

                if (!string.IsNullOrWhiteSpace(Animal.SireBirthId))
                {
                    return Animal.SireBirthId;
                }

                return EMPTY_VALUE;
            }
        }

        public string SireCode
        {
            get
            {
                if (Animal.SireBullCode.HasValue)
                {
                    return Animal.SireBullCode.ToString();
                }

                return EMPTY_VALUE;
            }
        }

        public string SireName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Animal.SireName))
                {
                    return $"{Animal.SireName}";
                }

                return EMPTY_VALUE;
            }
        }

        public bool ShowGeneMarker
        {
            get
            {
                if (Animal == null)
                {
                    return false;
                }

                return Animal.IsDNAProfiled;
            }
        }

        /// <summary>
        /// None unless the animal is DNA profiled and also has a profile code.
        /// </summary>
        public GeneTestProfileCode GeneTestType => ShowGeneMarker ? Animal.DnaProfileCode ?? GeneTestProfileCode.None : GeneTestProfileCode.None;

        public bool ShowMilkWithHoldingIcon
        {
            get
            {
                if (Animal == null)
                {
                    return false;
                }

                return ShouldShowMilkWithHoldingIcon();
            }
        }

        public bool ShowMeatWithHoldingIcon
        {
            get
            {
                if (Animal == null)
                {
                    return false;
                }

                return ShouldShowMeatWithHoldingIcon();
            }
        }

        /// <summary>
        /// Both read Animal without a null check.
        /// </summary>
        public bool ShowContractCalfDetails => Animal.ContractCalfSeason.HasValue;
        public bool IsFemale => Animal.Sex == Sex.Female;

        private Liveweight Liveweight
        {
            get
            {
                // Sorted ascending by date and the last item taken, giving the most recent
                // weighing. It is recomputed on every read, so LiveweightDisplay sorts the list
                // twice.
                return Animal.Liveweights.OrderBy(x => x.Date).LastOrDefault();
            }
        }

        private BodyConditionScore BodyConditionScore
        {
            get
            {
                return Animal.BodyConditionScores.OrderBy(x => x.Date).LastOrDefault();
            }
        }

        public string LiveweightDisplay
        {
            get
            {
                if (Liveweight == null)
                {
                    return EMPTY_VALUE;
                }

                // One decimal place with group separators: 452.26 becomes "452.3 kg" in a culture
                // that uses "." as the decimal point.
                return $"{Liveweight.Weight:N1} kg";
            }
        }

        /// <summary>
        /// The most recent score with one decimal place, or "-" when the animal has no scores.
        /// </summary>
        public string BodyConditionScoreDisplay => BodyConditionScore?.ConditionScore.ToString("N1") ?? EMPTY_VALUE;

        public List<DataSectionModel> Data { get; set; }

        /// <summary>
        /// Rebuilds Data in a fixed order: dam summary and sire summary; then, for females only,
        /// milk production, reproduction and last calving (when a calving exists); then health,
        /// group membership and custom attributes. With no animal, Data stays an empty list.
        /// </summary>
        public void LoadData()
        {
            Data = new List<DataSectionModel>();

            if (Animal == null)
            {
                return;
            }

            var animalIdentificationSectionModel = new DataSectionModel
            {
                Header = "Dam summary"
            };

            // HasDam decides whether any dam rows appear; inside it, the name row is added only
            // when the name is non-empty.
            if (Animal.HasDam)
            {
                if (!string.IsNullOrEmpty(Animal.DamName))
                {
                    animalIdentificationSectionModel.Rows.Add(new LabelledDataRowModel { Label = "Name", Value = Animal.DamName });
                }

                LabelledAnimalDataRowModel labelledRow = null;
                // The identifier row prefers the management number over the birth ID.
                if (Animal.DamManagementNumber.HasValue)
                {
                    labelledRow = new LabelledAnimalDataRowModel { Label = "Animal ID", Value = $"{Animal.DamManagementNumber}" };
                }
                else if (!string.IsNullOrEmpty(Animal.DamBirthId))
                {
                    labelledRow = new LabelledAnimalDataRowModel { Label = "Birth ID", Value = $"{Animal.DamBirthId}" };
                }

                // Whenever a dam birth ID exists, one of the two branches above has already
                // created the row, so the looked-up key from the local store can be attached to
                // it.
                if (!string.IsNullOrEmpty(Animal.DamBirthId))
                {
                    var damkey = _queryService.Animals.GetAnimalKey(Animal.AnimalGroupBPNumber, Animal.DamBirthId);
                    labelledRow.AnimalKey = damkey;
                }

                if (labelledRow != null)
                {
                    animalIdentificationSectionModel.Rows.Add(labelledRow);
                }
            }
            else
            {
                animalIdentificationSectionModel.Rows.Add(new DataRowModel { Value = "No information available" });
            }

            Data.Add(animalIdentificationSectionModel);

            var abSectionModel = new DataSectionModel
            {
                Header = "Sire summary"
            };

            if (Animal.HasSire)
            {
                if (!string.IsNullOrEmpty(Animal.SireName))
                {
                    abSectionModel.Rows.Add(new LabelledDataRowModel { Label = "Name", Value = Animal.SireName });
                }

                // Same rules as the dam block, with the bull code preferred over the sire birth ID
                // and the key looked up from the sire birth ID.
                LabelledAnimalDataRowModel labelledRow = null;
                if (Animal.SireBullCode.HasValue)
                {
                    labelledRow = new LabelledAnimalDataRowModel { Label = "Bull code", Value = $"{Animal.SireBullCode}" };
                }
                else if (!string.IsNullOrEmpty(Animal.SireBirthId))
                {
                    labelledRow = new LabelledAnimalDataRowModel { Label = "Birth ID", Value = $"{Animal.SireBirthId}" };
                }

                if (!string.IsNullOrEmpty(Animal.SireBirthId))
                {
                    var sireKey = _queryService.Animals.GetAnimalKey(Animal.AnimalGroupBPNumber, Animal.SireBirthId);
                    labelledRow.AnimalKey = sireKey;
                }

                if (labelledRow != null)
                {
                    abSectionModel.Rows.Add(labelledRow);
                }
            }
            else
            {
                abSectionModel.Rows.Add(new DataRowModel { Value = "No information available" });
            }

            Data.Add(abSectionModel);

            // Milk, reproduction and calving sections are built only for females; Animal is known
            // to be non-null at this point.
            if (IsFemale)
            {
                var milkProdSectionModel = new DataSectionModel
                {
                    Header = "Milk production summary"
                };

                milkProdSectionModel.Rows.Add(new LabelledDataRowModel { Label = SomaticCellCountLeftTitle, Value = SomaticCellCount });
                milkProdSectionModel.Rows.Add(new LabelledDataRowModel { Label = SomaticCellCountRightTitle, Value = SomaticCellCountExceeded });
                milkProdSectionModel.Rows.Add(new TwoColumnHeaderRowModel { RightColumnLabel = SeasonToDateTitle });
                // Volume values carry derived flags; the milk solids row passes none, so
                // MilkSolidsIsDerived and MilkSolidsSeasonToDateIsDerived are not used in these
                // rows.
                milkProdSectionModel.Rows.Add(new TwoColumnDataRowModel { Label = DailyVolumeLeftTitle, Value = DailyVolume, Value2 = DailyVolumeSeasonToDate, Derived = DailyVolumeIsDerived, Derived2 = DailyVolumeSeasonToDateIsDerrived });
                milkProdSectionModel.Rows.Add(new TwoColumnDataRowModel { Label = MilkSolidsLeftTitle, Value = MilkSolids, Value2 = MilkSolidsSeasonToDate });

                // Null expected-calf flags count as false.
                var expectedEt = Animal.ExpectedCalfEmbryoTransfer.GetValueOrDefault();
                var expectedSgl = Animal.ExpectedCalfShortGestationLength.GetValueOrDefault();
                // Pills are added in a fixed order of ET, SGL, CONTRACT, SEXED: an ET expected
                // calf on sexed semen gives ET and SEXED.
                var pills = new List<string>();
                if (expectedEt) { pills.Add(PILL_ET); }
                if (expectedSgl) { pills.Add(PILL_SGL); }
                if (Animal.IsContract) { pills.Add(PILL_CONTRACT); }
                if (Animal.ExpectedCalfSemenProductCode == SEXED_SEMEN_CODE) { pills.Add(PILL_SEXED_SEMEN); }

                var reproSectionModel = new DataSectionModel
                {
                    Header = "Reproduction summary",
                    Pills = pills,
                };

                // Gives the same text as PDDisplay, written inline.
                reproSectionModel.Rows.Add(new LabelledDataRowModel { Label = PDTitle, Value = string.IsNullOrEmpty(Animal.PregnancyDiagnosisStatus) ? EMPTY_VALUE : Animal.PregnancyDiagnosisStatus });
                reproSectionModel.Rows.Add(new LabelledDataRowModel { Label = ExpectedCalvingTitle, Value = ExpectedCalvingDisplay });
                // Unlabelled row under the expected calving date that holds its relative
                // difference text.
                reproSectionModel.Rows.Add(new LabelledDataRowModel { Label = string.Empty, Value = ExpectedCalvingDiffDisplay });

                // Without an expected-calf sync, three placeholder rows replace the calf BW, calf
                // sire and ET rows; the optional sire name row has no placeholder.
                if (HasSyncedExpectedCalfInfo)
                {
                    reproSectionModel.Rows.Add(new LabelledDataRowModel { Label = ExpectedCalfBwTitle, Value = ExpectedCalfBwDisplay });
                    reproSectionModel.Rows.Add(new LabelledDataRowModel { Label = ExpectedCalfSireTitle, Value = ExpectedCalfSireDisplay });
                    // This check ignores ShowExpectedCalving, so the row can appear holding "-"
                    // when the animal has a sire name but no expected calving date.
                    if (ShouldShowExpectedCalfSireName)
                    {
                        reproSectionModel.Rows.Add(new LabelledDataRowModel { Label = string.Empty, Value = ExpectedCalfSireNameDisplay });
                    }
                    reproSectionModel.Rows.Add(new LabelledDataRowModel { Label = EmbryoTransferTitle, Value = expectedEt ? ET_RECIPIENT_VALUE : EMPTY_VALUE });
                }
                else
                {
                    reproSectionModel.Rows.Add(LabelledDataRowModel.GetNotSyncedWithTitle(ExpectedCalfBwTitle));
                    reproSectionModel.Rows.Add(LabelledDataRowModel.GetNotSyncedWithTitle(ExpectedCalfSireTitle));
                    reproSectionModel.Rows.Add(LabelledDataRowModel.GetNotSyncedWithTitle(EmbryoTransferTitle));
                }

                reproSectionModel.Rows.Add(new LabelledDataRowModel { Label = ContractTitle, Value = ContractDetails });
                reproSectionModel.Rows.Add(new LabelledDataRowModel { Label = LastMatingTitle, Value = LastMating });
                // Both sections are added only after both are built, keeping milk production ahead
                // of reproduction; LoadPreviousCalvingDetails then appends its section after them.
                Data.Add(milkProdSectionModel);
                Data.Add(reproSectionModel);

                LoadPreviousCalvingDetails();
            }

            var healthSectionModel = new DataSectionModel
            {
                Header = "Health summary",
            };

            // Only the weight and BCS rows depend on the liveweight/BCS sync; the health rows
            // after them do not.
            if (HasSyncedLiveweightBcsInfo)
            {
                healthSectionModel.Rows.Add(new LabelledDataRowModel { Label = LiveweightTitle, Value = LiveweightDisplay });
                healthSectionModel.Rows.Add(new LabelledDataRowModel { Label = BodyConditionScoreTitle, Value = BodyConditionScoreDisplay });
            }
            else
            {
                healthSectionModel.Rows.Add(LabelledDataRowModel.GetNotSyncedWithTitle(LiveweightTitle));
                healthSectionModel.Rows.Add(LabelledDataRowModel.GetNotSyncedWithTitle(BodyConditionScoreTitle));
            }

            // Null dates rank as MinValue so any dated record wins; unlike the icon check,
            // pending-approval records are included. The row appears only when the top record has
            // a date, so it is skipped when no record has one.
            var latestHealthRecord = Animal.HealthRecords.OrderByDescending(x => x.ReturnToVatDate ?? DateTime.MinValue).FirstOrDefault();
            if (latestHealthRecord != null)
            {
                if (latestHealthRecord.ReturnToVatDate.HasValue)
                {
                    healthSectionModel.Rows.Add(new LabelledDataRowModel { Label = "Return to vat", Value = latestHealthRecord.ReturnToVatDisplay });
                }
            }

            // Ranked by MeatWithholdingDate, not by the MeatWithholdingReturnDate used for the
            // meat icon.
            latestHealthRecord = Animal.HealthRecords.OrderByDescending(x => x.MeatWithholdingDate ?? DateTime.MinValue).FirstOrDefault();
            if (latestHealthRecord != null)
            {
                if (latestHealthRecord.MeatWithholdingDate.HasValue)
                {
                    healthSectionModel.Rows.Add(new LabelledDataRowModel { Label = "Meat withholding", Value = latestHealthRecord.MeatWithholdingDate.Value.ToLocalTime().GetDateTheWayEliLikesIt() });
                }
            }

            if (LastTreatment != null)
            {
                // Same fallback as the Animal setter: CreatedDate when the record has no
                // LastTreatmentDate.
                var lastTreatmentDate = LastTreatment.LastTreatmentDate.HasValue ? LastTreatment.LastTreatmentDate.Value : LastTreatment.CreatedDate;
                healthSectionModel.Rows.Add(new LabelledDataRowModel { Label = LastTreatmentTitle, Value = lastTreatmentDate.ToLocalTime().GetDateTheWayEliLikesIt() });
                healthSectionModel.Rows.Add(new LabelledDataRowModel { Label = "Diagnosis", Value = LastTreatment.DiagnosisDisplay });
                healthSectionModel.Rows.Add(new LabelledDataRowModel { Label = "Treatment", Value = LastTreatment.TreatmentDisplay });
            }
            else
            {
                healthSectionModel.Rows.Add(new LabelledDataRowModel { Label = LastTreatmentTitle, Value = "-" });
            }

            Data.Add(healthSectionModel);

            var groupSectionModel = new DataSectionModel
            {
                Header = "Group membership"
            };
            // Header bottom padding is turned off for this section only.
            groupSectionModel.HeaderBottomPadded = false;

            if (HasSyncedGroups)
            {
                // Groups are sorted by name once; the favourite and other subsets keep that order
                // and between them cover every returned group.
                var groups = _queryService.Groups.GetAllForAnimal(Animal.AnimalGroupBPNumber, Animal.AnimalKey).OrderBy(x => x.Name).ToList();
                groupSectionModel.Rows.Add(new SubsectionHeaderModel { Value = "Favourite groups" });
                var interestedGroups = groups.Where(x => x.Interested);
                var otherGroups = groups.Where(x => !x.Interested);
                // Both subsections always show their header, with a message row when the
                // subsection is empty.
                if (interestedGroups.Any())
                {
                    foreach (var group in interestedGroups)
                    {
                        groupSectionModel.Rows.Add(new GroupDataRowModel(group));
                    }
                }
                else
                {
                    groupSectionModel.Rows.Add(new DataRowModel { Value = "Animal is not in any favourite group" });
                }

                groupSectionModel.Rows.Add(new SubsectionHeaderModel { Value = "Other groups" });
                if (otherGroups.Any())
                {
                    foreach (var group in otherGroups)
                    {
                        groupSectionModel.Rows.Add(new GroupDataRowModel(group));
                    }
                }
                else
                {
                    groupSectionModel.Rows.Add(new DataRowModel { Value = "Animal is not in any other group" });
                }
            }
            else
            {
                // Without a groups sync no group rows are listed, only the not-synced message.
                groupSectionModel.Rows.Add(new DataRowModel { Value = NotSyncedText, HighlightText = NotSyncedText });
            }
            Data.Add(groupSectionModel);

            var customAttributesSection = new DataSectionModel
            {
                Header = "Custom attributes",
            };
            // Stored attributes are shown even if the custom attribute sync has not run; the sync
            // status only chooses between the empty message and the not-synced message.
            if (Animal.CustomAttributes.Any())
            {
                foreach (var customAttribute in Animal.CustomAttributes)
                {
                    customAttributesSection.Rows.Add(new LabelledDataRowModel { Label = customAttribute.Name, Value = customAttribute.Value });
                }
            }
            else if (HasSyncedCustomAttributes)
            {
                customAttributesSection.Rows.Add(new DataRowModel { Value = NO_CUSTOM_ATTRIBUTES_MESSAGE });
            }
            else
            {
                customAttributesSection.Rows.Add(new DataRowModel { Value = NotSyncedText, HighlightText = NotSyncedText });
            }

            Data.Add(customAttributesSection);
        }

        /// <summary>
        /// Adds the section only when at least one calving exists. Last() takes the final calving
        /// in collection order rather than by date, so it can differ from LatestCalving.
        /// </summary>
        private void LoadPreviousCalvingDetails()
        {
            if (Animal.Calvings.Count > 0)
            {
                var model = new DataSectionModel
                {
                    Header = "Last calving",
                };

                var calving = Animal.Calvings.Last();
                model.Rows.Add(new LabelledDataRowModel { Label = Date, Value = calving.CalvingDate.ToLocalTime().GetDateTheWayEliLikesIt() });
                model.Rows.Add(new LabelledDataRowModel { Label = CalfTitle, Value = $"{calving.CalfSex.Description()}, {calving.CalfFate.Description()}" });
                // The calf row carries an animal key only when a birth ID exists; otherwise the
                // key stays null and the text reads "No birth ID".
                model.Rows.Add(new LabelledAnimalDataRowModel { Label = string.Empty,
                    Value = string.IsNullOrEmpty(calving.BirthId) ? "No birth ID" : calving.BirthId,
                    AnimalKey = string.IsNullOrEmpty(calving.BirthId) ? null : _queryService.Animals.GetAnimalKey(Animal.AnimalGroupBPNumber, calving.BirthId) });

                if (calving.BirthingCodes.Any())
                {
                    // Birthing code descriptions are joined with comma and space, so two codes
                    // described as A and B give "A, B".
                    model.Rows.Add(new LabelledDataRowModel { Label = string.Empty, Value = string.Join(", ", calving.BirthingCodes.Select(code => code.Description())) });
                }

                if (!string.IsNullOrEmpty(calving.Notes))
                {
                    model.Rows.Add(new LabelledDataRowModel { Label = string.Empty, Value = calving.Notes });
                }

                model.Rows.Add(new LabelledDataRowModel { Label = string.Empty, Value = calving.AssistanceLevel.Description() });
                Data.Add(model);
            }
        }

        /// <summary>
        /// Maps null or empty to "-" and returns every other string as given, including
        /// whitespace-only strings.
        /// </summary>
        public string GetDisplayString(string rawString)
        {
            if (string.IsNullOrEmpty(rawString))
            {
                return EMPTY_VALUE;
            }

            return rawString;
        }

        /// <summary>
        /// Both are false when no animal is set; the herd test getters below check the first and
        /// the season-to-date getters check the second.
        /// </summary>
        public bool HasLastHerdTest => Animal != null && Animal.HasLatestHerdTest;
        public bool HasSeasonToDate => Animal != null && Animal.HasSeasonToDate;

        public string SomaticCellCount
        {
            get
            {
                if (!HasLastHerdTest)
                {
                    return EMPTY_VALUE;
                }

                return Animal.LatestSomaticCellCount.ToString();
            }
        }

        public string SomaticCellCountExceeded
        {
            get
            {
                if (!HasSeasonToDate)
                {
                    return EMPTY_VALUE;
                }

                return Animal.SomaticCellCountExceeded;
            }
        }

        public string SomaticCellCountLeftTitle => "SCC";
        public string SomaticCellCountRightTitle => "SCC exceeded";

        public string DailyVolume
        {
            get
            {
                if (!HasLastHerdTest)
                {
                    return EMPTY_VALUE;
                }

                var am = Animal.LatestAMVolume;
                var pm = Animal.LatestPMVolume;
                // A daily volume is given only when both the AM and PM volumes exist: 10.2 and 8.5
                // give 18.7, while a missing PM reading passes null to the formatter.
                var val = (am.HasValue && pm.HasValue ? am.GetValueOrDefault() + pm.GetValueOrDefault() : (double?)null);

                return Format.FormatOneDecimalPlace(val, "");
            }
        }

        public bool DailyVolumeIsDerived
        {
            get
            {
                if (!HasLastHerdTest)
                {
                    return false;
                }

                // Counts as derived if either milking's volume was derived.
                return Animal.LatestAMVolumeIsDerived || Animal.LatestPMVolumeIsDerived;
            }
        }

        public string DailyVolumeSeasonToDate
        {
            get
            {
                if (!HasSeasonToDate)
                {
                    return EMPTY_VALUE;
                }

                return Format.FormatNoDecimalPlaces(Animal.SeasonToDateVolume, "");
            }
        }

        public bool DailyVolumeSeasonToDateIsDerrived
        {
            get
            {
                if (!HasSeasonToDate)
                {
                    return false;
                }

                return Animal.SeasonToDateVolumeIsDerived;
            }
        }

        public string DailyVolumeLeftTitle => "Daily volume (l)";

        public string SeasonToDateTitle => "Season TD";
        public string DailyVolumeRightTitle => "Season TD";

        public string MilkSolids
        {
            get
            {
                if (!HasLastHerdTest)
                {
                    return EMPTY_VALUE;
                }

                return Format.FormatTwoDecimalPlaces(Animal.LatestSolidsKg, "");
            }
        }

        public bool MilkSolidsIsDerived
        {
            get
            {
                if (!HasLastHerdTest)
                {
                    return false;
                }

                return Animal.LatestSolidsIsDerived;
            }
        }

        public string MilkSolidsSeasonToDate
        {
            get
            {
                if (!HasSeasonToDate)
                {
                    return EMPTY_VALUE;
                }

                return Format.FormatNoDecimalPlaces(Animal.SeasonToDateSolidsKg, "");
            }
        }

        public bool MilkSolidsSeasonToDateIsDerived
        {
            get
            {
                if (!HasSeasonToDate)
                {
                    return false;
                }

                return Animal.SeasonToDateSolidsKgIsDerived;
            }
        }

        public string MilkSolidsLeftTitle => "Milk solids (kg)";
        public string MilkSolidsRightTitle => string.Empty;

        public bool ShowHerdTest => IsFemale;
        /// <summary>
        /// Null and DateTime.MinValue both mean there is no expected calving; each expected-calf
        /// display getter below returns "-" in that case.
        /// </summary>
        public bool ShowExpectedCalving => Animal.ExpectedCalvingDate != null && Animal.ExpectedCalvingDate > DateTime.MinValue;

        private string PDDisplay
        {
            get
            {
                if (!string.IsNullOrEmpty(Animal.PregnancyDiagnosisStatus))
                {
                    return Animal.PregnancyDiagnosisStatus;
                }

                return "-";
            }
        }

        private string ExpectedCalvingDisplay
        {
            get
            {
                if (!ShowExpectedCalving)
                {
                    return "-";
                }

                return Animal.ExpectedCalvingDate.Value.ToLocalTime().GetDateTheWayEliLikesIt();
            }
        }

        private string ExpectedCalvingDiffDisplay
        {
            get
            {
                if (!ShowExpectedCalving)
                {
                    return "-";
                }

                return Animal.ExpectedCalvingDate.Value.ToLocalTime().GetDifferenceString();
            }
        }

        private string ExpectedCalfBwDisplay
        {
            get
            {
                if (!ShowExpectedCalving)
                {
                    return "-";
                }

                return Animal.ExpectedCalfBW;
            }
        }

        private string ExpectedCalfSireDisplay
        {
            get
            {
                if (!ShowExpectedCalving)
                {
                    return "-";
                }

                // Bull code first, then the official ID, then "-".
                return Animal.ExpectedCalfSireBullCode?.ToString() ?? Animal.ExpectedCalfSireOfficialId ?? "-";
            }
        }

        private bool ShouldShowExpectedCalfSireName => !string.IsNullOrWhiteSpace(Animal.ExpectedCalfSireName);

        private string ExpectedCalfSireNameDisplay
        {
            get
            {
                if (!ShowExpectedCalving)
                {
                    return "-";
                }

                return Animal.ExpectedCalfSireName;
            }
        }

        public string ExpectedCalvingTitle => "Exp. calving";
        public string ExpectedCalfBwTitle => "Calf BW";
        public string ExpectedCalfSireTitle => "Calf sire";
        public string PDTitle => "PD";
        public string ContractTitle => "Latest contract";
        public string EmbryoTransferTitle => "ET status";
        public string LastMatingTitle => "Last mating";

        public string ContractDetails
        {
            get
            {
                // Returns "-" when there is no latest contract mating, or when it has a status and
                // is not of the Standard type.
                if (Animal.LatestContractMating == null)
                {
                    return EMPTY_VALUE;
                }

                if (Animal.LatestContractMating != null)
                {
                    if (Animal.LatestContractMating.Status != null && Animal.LatestContractMating.ContractMatingType != ContractMatingType.Standard)
                    {
                        return EMPTY_VALUE;
                    }
                }

                // The season text starts each result and is followed by the wording for the mating
                // type.
                var season = Animal.LatestContractMating.Season.ToString();

                switch (Animal.LatestContractMating.ContractMatingType)
                {
                    case ContractMatingType.Standard:
                        return $"{season} DORVIREN contract";
                    case ContractMatingType.Shed:
                        return $"{season} DORVIREN interest";
                    case ContractMatingType.EmbryoTransfer:
                        return $"{season} Embryo transfer";
                }

                // A type outside the three cases falls through to "-".
                return "-";
            }
        }

        public string CalfContractDetails
        {
            get
            {
                // Animals born before the point 31 months back from now get "-"; an animal born 30
                // months ago passes and gets text for its calf mating type.
                var cutoff = DateTime.Now.AddMonths(-31);
                var validDateOfBirth = Animal.DateOfBirth >= cutoff;
                if (!validDateOfBirth)
                {
                    return "-";
                }

                // An absent season interpolates as an empty string, so the text then starts with a
                // space.
                var season = $"{Animal.ContractCalfSeason}";

                switch (Animal.ContractCalfMatingType)
                {
                    case ContractMatingType.Standard:
                        return $"{season} DORVIREN contract calf";
                    case ContractMatingType.Shed:
                        return $"{season} DORVIREN interest in calf";
                    case ContractMatingType.EmbryoTransfer:
                        // EmbryoTransfer gives the same text as Standard.
                        return $"{season} DORVIREN contract calf";
                }

                return "-";
            }
        }

        public string LastMating
        {
            get
            {
                // Covers both a missing latest mating and one without a date.
                if (LatestMating == null || !LatestMating.MatingDate.HasValue)
                {
                    return "-";
                }

                return LatestMating.MatingDate.Value.ToLocalTime().GetDateTheWayEliLikesIt();
            }
        }

        public bool ShowReproduction => IsFemale;

        public string Date => "Date";
        public string CalfTitle => "Calf";
        public string LastTreatmentTitle => "Last treatment";
        public bool ShowHealth => LastTreatment != null;

        public static string LiveweightTitle => "Weight";
        public static string BodyConditionScoreTitle => "BCS";

        public DialogContent RemoveAnimalDialog(string groupName)
        {
            // Uses the primary identifier, falling back to the secondary. The title drops the
            // identifier when both are null or empty, but the message interpolates it either way.
            var animalId = Animal.PrimaryIdentifier ?? Animal.SecondaryIdentifier;
            var title = !string.IsNullOrEmpty(animalId) ? $"Remove animal {animalId}" : "Remove animal";

            return new DialogContent
            {
                Title = title,
                Message = $"Remove animal {animalId} from the '{groupName}' group?",
                PositiveButtonText = "Remove",
                NegativeButtonText = "Cancel"
            };
        }
    }
}
