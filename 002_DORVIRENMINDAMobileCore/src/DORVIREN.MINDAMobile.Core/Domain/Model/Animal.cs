/*
 * Holds one animal as an SQLite row. The row has flat herd-test, season and pregnancy columns,
 * related records loaded through one-to-many links, and an in-memory event list that is neither
 * stored nor serialized to JSON. Computed members pick which identifier to show and merge
 * confirmed mating and heat records with newer recorded events. They also decide, from the newest
 * contract and the current season, whether the animal counts as under contract.
 */
using DORVIREN.MINDAMobile.Core.ViewModels;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

public class Animal
{

    [PrimaryKey]
    public int AnimalKey { get; set; }

    [Indexed]
    public string AnimalGroupBPNumber { get; set; }

    [Indexed]
    public string BirthId { get; set; }

    [Indexed]
    public string EId { get; set; }

    [Indexed]
    public string AhbId { get; set; }

    [Indexed]
    public int? ManagementNumber { get; set; }

    public int? NaitLocationNumber { get; set; }

    public string Name { get; set; }

    public DateTime DateOfBirth { get; set; }

    public Sex Sex { get; set; }

    /// <summary>
    /// Excluded from both the table and JSON, so it stays null unless a caller fills it; the two
    /// Unconfirmed methods then fall back to the confirmed Matings and Heats alone.
    /// </summary>
    [Ignore]
    [JsonIgnore]
    public List<AnimalEvent> Events { get; set; }

    public decimal ProductionWorthValue { get; set; }

    public decimal ProductionWorthReliability { get; set; }

    public decimal BreedingWorthValue { get; set; }

    public decimal BreedingWorthReliability { get; set; }

    public string A2Status { get; set; }

    public decimal LactationWorthValue { get; set; }

    public string BreedMakeUp { get; set; }

    public string SireName { get; set; }

    public int? SireBullCode { get; set; }

    public string SireBirthId { get; set; }

    public string DamName { get; set; }

    public int? DamManagementNumber { get; set; }

    public string DamBirthId { get; set; }

    public bool IsDNAProfiled { get; set; }

    public GeneTestProfileCode? DnaProfileCode { get; set; }

    public string PregnancyDiagnosisStatus { get; set; }

    public DateTime? PregnancyDiagnosisDate { get; set; }

    public int? ContractCalfSeason { get; set; }

    public string ContractCalfType { get; set; }

    public DateTime? LastUsed { get; set; }

    [Ignore]
    public LookupScope PrimaryScope
    {
        get
        {
            // Checks identifiers in a fixed priority: a management number means Tag scope, then
            // BirthId, AhbId and EId in that order. Only null counts as missing, so an empty
            // string still selects its scope, and an animal with none of them also falls back to
            // Tag.
            if (ManagementNumber.HasValue) return LookupScope.Tag;
            if (BirthId != null) return LookupScope.BirthId;
            if (AhbId != null) return LookupScope.AhbId;
            if (EId != null) return LookupScope.Eid;

            return LookupScope.Tag;
        }
    }

    /// <summary>
    /// Management number as text (42 gives "42"), otherwise the secondary identifier; null when all
    /// four identifiers are null.
    /// </summary>
    [Ignore]
    public string PrimaryIdentifier => ManagementNumber?.ToString() ?? SecondaryIdentifier;

    /// <summary>
    /// First non-null of BirthId, AhbId and EId, the same order PrimaryScope uses.
    /// </summary>
    [Ignore]
    public string SecondaryIdentifier => BirthId ?? AhbId ?? EId;

    /// <summary>
    /// Null mating dates sort last as DateTime.MinValue and are then skipped, so this is the newest
    /// dated mating, or null when Matings is unloaded or has no dated entry.
    /// </summary>
    public DateTime? LastMatingDate => Matings?.OrderByDescending(o => o.MatingDate ?? DateTime.MinValue).FirstOrDefault(o => o.MatingDate != null)?.MatingDate;

    /// <summary>
    /// Newest heat date, or null when Heats is null or empty.
    /// </summary>
    public DateTime? LastHeatDate => Heats?.OrderByDescending(o => o.Date).FirstOrDefault()?.Date;

    public DateTime? GetLastMatingDateUnconfirmed(Guid? eventIdToExclude = null)
    {
        // Newest DIY or natural mating event by EventDate, skipping the event whose Id equals
        // eventIdToExclude when one is given; null if Events is null or nothing matches.
        var ignoreAndReturn = Events?.OrderByDescending(x => x.EventDate)
            .FirstOrDefault(x => (eventIdToExclude == null || x.Id != eventIdToExclude) &&
                (x.EventType == EventType.DIYMating || x.EventType == EventType.NaturalMating))
            ?.EventDate;

        // Uses the event date when there is no confirmed mating or the event is strictly later. A
        // null event date compares false, so the confirmed date wins on ties and when no event
        // exists. For example, an event five days after the last confirmed mating is returned, one
        // five days before is not; either result goes through ToLocalTime.
        if (LastMatingDate == null || ignoreAndReturn > LastMatingDate) return ignoreAndReturn?.ToLocalTime();
        else return LastMatingDate?.ToLocalTime();
    }

    public DateTime? GetLastHeatDateUnconfirmed(Guid? eventIdToExclude = null)
    {
        // Same as the mating version but for Heat events, compared against LastHeatDate with the
        // same tie and null rules.
        var ignoreAndReturn = Events?.OrderByDescending(x => x.EventDate)
            .FirstOrDefault(x => (eventIdToExclude == null || x.Id != eventIdToExclude) &&
                                x.EventType == EventType.Heat)
            ?.EventDate;

        if (LastHeatDate == null || ignoreAndReturn > LastHeatDate) return ignoreAndReturn?.ToLocalTime();
        else return LastHeatDate?.ToLocalTime();
    }

    /// <summary>
    /// Any sire detail counts: a non-blank name, a bull code or a non-empty birth ID; the name
    /// check also rejects whitespace-only text, the birth ID check does not.
    /// </summary>
    [Ignore]
    public bool HasSire => !string.IsNullOrWhiteSpace(SireName) || SireBullCode != null ||
                           !string.IsNullOrEmpty(SireBirthId);

    [Ignore]
    public bool HasDam => !string.IsNullOrWhiteSpace(DamName) || DamManagementNumber != null ||
                          !string.IsNullOrEmpty(DamBirthId);

    [Ignore]
    public bool IsContract
    {
        get
        {
            var latestContract = LatestContractMating;
            // Only the contract with the highest Season is checked. It is not a contract when none
            // exists, its Status is set, an embryo transfer is for any season but the current one,
            // or another type is older than the previous season. With current season S, an embryo
            // transfer needs season S while other types pass for S or S-1.
            if (latestContract == null || latestContract.Status != null
                                       || (latestContract.ContractMatingType == ContractMatingType.EmbryoTransfer &&
                                           latestContract.Season != DomainHelper.Season(DateTime.Now))
                                       || (latestContract.ContractMatingType != ContractMatingType.EmbryoTransfer &&
                                           latestContract.Season < DomainHelper.Season(DateTime.Now) - 1))
                return false;

            return true;
        }
    }

    #region Herd Test Information

    /// <summary>
    /// Herd-test and season figures are flat nullable columns on the row, each value paired by name
    /// with an IsDerived flag.
    /// </summary>
    public bool HasLatestHerdTest { get; set; }
    public DateTime? LatestHerdTestDate { get; set; }
    public int? LatestSomaticCellCount { get; set; }
    public double? LatestAMVolume { get; set; }
    public double? LatestPMVolume { get; set; }
    public double? LatestFatKg { get; set; }
    public double? LatestFatPercentage { get; set; }
    public double? LatestProteinKg { get; set; }
    public double? LatestProteinPercentage { get; set; }
    public double? LatestSolidsKg { get; set; }
    public bool LatestAMVolumeIsDerived { get; set; }
    public bool LatestPMVolumeIsDerived { get; set; }
    public bool LatestFatIsDerived { get; set; }
    public bool LatestProteinIsDerived { get; set; }
    public bool LatestSolidsIsDerived { get; set; }
    public bool LatestIsForCurrentHerd { get; set; }
    public bool HasPreviousHerdTest { get; set; }
    public DateTime? PreviousHerdTestDate { get; set; }
    public int? PreviousSomaticCellCount { get; set; }
    public double? PreviousAMVolume { get; set; }
    public double? PreviousPMVolume { get; set; }
    public double? PreviousFatKg { get; set; }
    public double? PreviousFatPercentage { get; set; }
    public double? PreviousProteinKg { get; set; }
    public double? PreviousProteinPercentage { get; set; }
    public double? PreviousSolidsKg { get; set; }
    public bool PreviousAMVolumeIsDerived { get; set; }
    public bool PreviousPMVolumeIsDerived { get; set; }
    public bool PreviousFatIsDerived { get; set; }
    public bool PreviousProteinIsDerived { get; set; }
    public bool PreviousSolidsIsDerived { get; set; }
    public bool PreviousIsForCurrentHerd { get; set; }
    public int SccThreshold { get; set; }
    public string SomaticCellCountExceeded { get; set; }
    public bool HasSeasonToDate { get; set; }
    public int? SeasonToDateDaysInMilk { get; set; }
    public int? SeasonToDateExcessDaysInMilk { get; set; }
    public double? SeasonToDateVolume { get; set; }
    public double? SeasonToDateExcessVolume { get; set; }
    public double? SeasonToDateFatKg { get; set; }
    public double? SeasonToDateExcessFatKg { get; set; }
    public double? SeasonToDateFatPercentage { get; set; }
    public double? SeasonToDateExcessFatPercentage { get; set; }
    public double? SeasonToDateProteinKg { get; set; }
    public double? SeasonToDateExcessProteinKg { get; set; }
    public double? SeasonToDateProteinPercentage { get; set; }
    public double? SeasonToDateExcessProteinPercentage { get; set; }
    public double? SeasonToDateSolidsKg { get; set; }
    public double? SeasonToDateExcessSolidsKg { get; set; }
    public bool SeasonToDateVolumeIsDerived { get; set; }
    public bool SeasonToDateFatIsDerived { get; set; }
    public bool SeasonToDateProteinIsDerived { get; set; }
    public bool SeasonToDateSolidsKgIsDerived { get; set; }
    public DateTime? DryOffDate { get; set; }
    public bool HasPreviousSeason { get; set; }
    public int? PreviousSeasonDaysInMilk { get; set; }
    public int? PreviousSeasonExcessDaysInMilk { get; set; }
    public double? PreviousSeasonVolume { get; set; }
    public double? PreviousSeasonExcessVolume { get; set; }
    public double? PreviousSeasonFatKg { get; set; }
    public double? PreviousSeasonExcessFatKg { get; set; }
    public double? PreviousSeasonFatPercentage { get; set; }
    public double? PreviousSeasonExcessFatPercentage { get; set; }
    public double? PreviousSeasonProteinKg { get; set; }
    public double? PreviousSeasonExcessProteinKg { get; set; }
    public double? PreviousSeasonProteinPercentage { get; set; }
    public double? PreviousSeasonExcessProteinPercentage { get; set; }
    public double? PreviousSeasonSolidsKg { get; set; }
    public double? PreviousSeasonExcessSolidsKg { get; set; }
    public bool PreviousSeasonVolumeIsDerived { get; set; }
    public bool PreviousSeasonFatIsDerived { get; set; }
    public bool PreviousSeasonProteinIsDerived { get; set; }
    public bool PreviousSeasonSolidsKgIsDerived { get; set; }
    public DateTime? PreviousSeasonDryOffDate { get; set; }
    #endregion

    #region Pregnancy Preg Check Data

    public DateTime? ExpectedCalvingDate { get; set; }
    public string ExpectedCalfBW { get; set; }
    public string ExpectedCalfPW { get; set; }
    public bool? ExpectedCalfShortGestationLength { get; set; }
    public bool? ExpectedCalfEmbryoTransfer { get; set; }
    public int? ExpectedCalfSire { get; set; }
    public int? ExpectedCalfSireBullCode { get; set; }
    public string ExpectedCalfSireOfficialId { get; set; }
    public string ExpectedCalfSireName { get; set; }
    public string ExpectedCalfSireBreedMakeup { get; set; }
    public string ExpectedCalfSemenProductCode { get; set; }
    public string ExpectedCalfSemenProductType { get; set; }
    public bool? IsDueDateBasedOnAgedPregnancyDiagnosis { get; set; }

    /// <summary>
    /// Keeps contracts from the season before the current one whose status is null, "BU" or "HF".
    /// It takes the last of those in list order, which is not sorted, and returns its mating type
    /// or null.
    /// </summary>
    [Ignore]
    public ContractMatingType? ExpectedCalfContractType => Contracts?.Where(x => (x.Status == null || x.Status == "BU" || x.Status == "HF")
        && x.Season == DomainHelper.Season(DateTime.Now) - 1)
        .LastOrDefault()?.ContractMatingType;

    #endregion


    /// <summary>
    /// Relationship lists filled through SQLite-Net Extensions; when not loaded they stay null,
    /// which the reads of Matings, Heats and Contracts in this class tolerate.
    /// </summary>
    [OneToMany]
    public List<Calving> Calvings { get; set; }

    [OneToMany]
    public List<Mating> Matings { get; set; }

    [OneToMany]
    public List<Heat> Heats { get; set; }

    [OneToMany]
    public List<Contract> Contracts { get; set; }

    [OneToMany]
    public List<CustomAttribute> CustomAttributes { get; set; }

    [OneToMany]
    public List<Liveweight> Liveweights { get; set; }

    [OneToMany]
    public List<BodyConditionScore> BodyConditionScores { get; set; }

    [OneToMany]
    public List<HealthRecord> HealthRecords { get; set; }

    [Ignore]
    public bool IsBull => Sex.Male == Sex;

    /// <summary>
    /// Contract with the highest Season; among ties the first in list order is kept because
    /// OrderByDescending is stable.
    /// </summary>
    [Ignore]
    public Contract LatestContractMating => Contracts?.OrderByDescending(c => c.Season).FirstOrDefault();

    /// <summary>
    /// Parses ContractCalfType as an enum name (case-sensitive) or numeric text; null, empty or
    /// unknown text gives null.
    /// </summary>
    [Ignore]
    public ContractMatingType? ContractCalfMatingType => Enum.TryParse(ContractCalfType, out ContractMatingType matingType) ? matingType : null;


}
