/*
 * Builds the display rows for an animal's production tab. LoadData reads the Animal set by the
 * caller and turns it into three DataSectionModel sections: a dry-off and SCC-exceeded summary,
 * latest versus previous herd test, and current versus previous lactation totals. Each cell comes
 * from a computed property that formats one Animal field, or returns the "-" placeholder when the
 * matching Has... flag or the value itself is missing. Paired ...IsDerived flags carry the
 * Animal's derived markers through to the rows. Animal must be assigned before LoadData, and Data
 * must be read after it, because LoadData replaces the list.
 */
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// No value is cached. Every property re-reads Animal on each access, so the rows built by
    /// LoadData reflect the Animal at the moment of that call only.
    /// </summary>
    public class ProductionViewModel : IAnimalTabViewModel
    {
        /// <summary>
        /// Placeholder for any absent value. Every formatting property below returns this instead
        /// of null or an empty string, so each cell always has text.
        /// </summary>
        private const string EMPTY_VALUE = "-";

        /// <summary>
        /// Used by LoadData as a highlighted right-column header in the season section whenever
        /// HasSyncedLastSeasonData is false.
        /// </summary>
        public const string NotSyncedText = "Please sync app";

        /// <summary>
        /// Data starts as an empty list so it is non-null before LoadData runs. The DataContext is
        /// used only by the sync-status check.
        /// </summary>
        public ProductionViewModel(DataContext dataContext)
        {
            Data = new List<DataSectionModel>();
            _dataContext = dataContext;
        }

        /// <summary>
        /// Must be non-null before LoadData. The excess checks there, and properties such as
        /// DrySince and SomaticCellCountExceeded, dereference it without a null test.
        /// </summary>
        public Animal Animal { get; set; }
        public List<DataSectionModel> Data { get; set; }

        /// <summary>
        /// Prefers the BP number of the herd currently held by the session. It falls back to the
        /// animal's group BP number when there is no current herd or that herd's number is null,
        /// and yields null when both are missing.
        /// </summary>
        protected string RelevantAnimalGroupBpNumber => _session.CurrentHerd?.AnimalGroupBPNumber ?? 
                                                         Animal?.AnimalGroupBPNumber;

        /// <summary>
        /// Asks the DataContext's last sync status whether the last-season lactation feature is
        /// synced for the relevant group. It is re-evaluated on each access, so it follows the most
        /// recent sync.
        /// </summary>
        public bool HasSyncedLastSeasonData => _dataContext.LastSyncStatus.HasSyncedFeature(
            RelevantAnimalGroupBpNumber,
            SyncFeature.LastSeasonLactationData);

        /// <summary>
        /// Rebuilds all three sections from scratch in display order. Rows are added in the exact
        /// order the view shows them, and optional rows are inserted directly beneath the row they
        /// qualify.
        /// </summary>
        public void LoadData()
        {
            // A new list is assigned rather than the old one cleared. Repeated calls therefore
            // never stack sections, but any reference to the earlier list keeps the earlier rows.
            Data = new List<DataSectionModel>();

            var sectionOne = new DataSectionModel();
            // The first section has no header and two label/value rows. Both fall back to "-" when
            // the animal has no dry-off date or no SCC-exceeded text.
            sectionOne.Rows.Add(new LabelledDataRowModel { Label = DrySinceTitle, Value = DrySince });
            sectionOne.Rows.Add(new LabelledDataRowModel { Label = ExceededTitle, Value = SomaticCellCountExceeded });
            
            Data.Add(sectionOne);

            var sectionTwo = new DataSectionModel { Header = "Herd tests" };
            // The first row is a fixed column header naming the two herd tests, added even when
            // neither test exists.
            sectionTwo.Rows.Add(new TwoColumnHeaderRowModel
            {
                LeftColumnLabel = "Latest",
                RightColumnLabel =  "Previous"
            });
            // Date and time-since rows appear only when at least one test exists. With only one
            // test, the other column shows "-" because the date properties fall back to
            // EMPTY_VALUE when their date is null.
            if (HasLastHerdTest || HasPreviousHerdTest)
            {
                sectionTwo.Rows.Add(new TwoColumnHeaderRowModel
                {
                    LeftColumnLabel = LatestHerdTestDate,
                    RightColumnLabel = PreviousHerdTestDate
                });
                sectionTwo.Rows.Add(new TwoColumnHeaderRowModel()
                {
                    LeftColumnLabel = LatestHerdTestDifferenceString,
                    RightColumnLabel = PreviousHerdTestDifferenceString
                });
            }

            // The data rows follow in a fixed order, with PM before AM. Percentage rows carry no
            // derived flag, so they are never marked as derived.
            sectionTwo.Rows.Add(new TwoColumnDataRowModel{ Label = SomaticCellCountTitle, Value = LatestSomaticCellCount, Value2 = PreviousSomaticCellCount});
            sectionTwo.Rows.Add(new TwoColumnDataRowModel{ Label = PMVolumeTitle, Value = LatestPMVolume, Derived = LatestPMVolumeIsDerived, Value2 = PreviousPMVolume, Derived2 = PreviousPMVolumeIsDerived});
            sectionTwo.Rows.Add(new TwoColumnDataRowModel{ Label = AMVolumeTitle, Value = LatestAMVolume, Derived = LatestAMVolumeIsDerived, Value2 = PreviousAMVolume, Derived2 = PreviousAMVolumeIsDerived});
            // Daily volume is built by adding the AM and PM values. Its derived flag is set when
            // either half is derived, so one estimated AM figure marks the whole daily cell.
            sectionTwo.Rows.Add(new TwoColumnDataRowModel{ Label = DailyVolumeTitle, Value = LatestDailyVolume, Derived = LatestDailyVolumeIsDerived, Value2 = PreviousDailyVolume, Derived2 = PreviousDailyVolumeIsDerived});
            sectionTwo.Rows.Add(new TwoColumnDataRowModel{ Label = MilkSolidsKgTitle, Value = LatestMilkSolidsKg, Derived = LatestSolidsIsDerived, Value2 = PreviousMilkSolidsKg, Derived2 = PreviousSolidsIsDerived});
            sectionTwo.Rows.Add(new TwoColumnDataRowModel{ Label = FatKgTitle, Value = LatestFatKg, Derived = LatestFatIsDerived, Value2 = PreviousFatKg, Derived2 = PreviousFatIsDerived});
            sectionTwo.Rows.Add(new TwoColumnDataRowModel{ Label = FatPercentageTitle, Value = LatestFatPercentage, Value2 = PreviousFatPercentage});
            sectionTwo.Rows.Add(new TwoColumnDataRowModel{ Label = ProteinKgTitle, Value = LatestProteinKg, Derived = LatestProteinIsDerived, Value2 = PreviousProteinKg, Derived2 = PreviousProteinIsDerived});
            sectionTwo.Rows.Add(new TwoColumnDataRowModel{ Label = ProteinPercentageTitle, Value = LatestProteinPercentage, Value2 = PreviousProteinPercentage});

            Data.Add(sectionTwo);

            // The third section compares the current lactation (left) with the previous one
            // (right).
            var sectionThree = new DataSectionModel { Header = "Season totals" };

            sectionThree.Rows.Add(new TwoColumnHeaderRowModel
            {
                LeftColumnLabel = SeasonToDateTitle,
                RightColumnLabel =  PreviousSeasonTitle
            });

            // When last-season data has not been synced for the relevant group, an extra header
            // row puts the highlighted NotSyncedText in the right column only. The data rows are
            // still added beneath it.
            if (!HasSyncedLastSeasonData)
            {
                sectionThree.Rows.Add(new TwoColumnHeaderRowModel
                {
                    RightColumnLabel =  NotSyncedText,
                    HighlightRightHeader = true
                });
            }

            sectionThree.Rows.Add(new TwoColumnDataRowModel{ Label = DaysInMilkTitle, Value = SeasonToDateDaysInMilk, Value2 = PreviousSeasonDaysInMilk});
            // Each excess row is added only when either season's excess is above zero. For
            // example, a current excess of 0 and a previous excess of 3 still add the row, and
            // both columns are then filled from their own formatting properties.
            if (Animal.SeasonToDateExcessDaysInMilk > 0 || Animal.PreviousSeasonExcessDaysInMilk > 0)
            {
                sectionThree.Rows.Add(new FadedTwoColumnDataRowModel{ Label = ExcessTitle, Value = SeasonToDateExcessDaysInMilk, Value2 = PreviousSeasonExcessDaysInMilk});
            }

            sectionThree.Rows.Add(new TwoColumnDataRowModel{ Label = VolumeTitle, Value = SeasonToDateVolume, Derived = SeasonToDateVolumeIsDerived, Value2 = PreviousSeasonVolume, Derived2 = PreviousSeasonVolumeIsDerived});
            if (Animal.SeasonToDateExcessVolume > 0 || Animal.PreviousSeasonExcessVolume > 0)
            {
                sectionThree.Rows.Add(new FadedTwoColumnDataRowModel{ Label = ExcessTitle, Value = SeasonToDateExcessVolume, Value2 = PreviousSeasonExcessVolume});
            }

            sectionThree.Rows.Add(new TwoColumnDataRowModel{ Label = MilkSolidsKgTitle, Value = SeasonToDateMilkSolidsKg, Derived = SeasonToDateSolidsKgIsDerived, Value2 = PreviousSeasonMilkSolidsKg, Derived2 = PreviousSeasonSolidsKgIsDerived});
            if (Animal.SeasonToDateExcessSolidsKg > 0 || Animal.PreviousSeasonExcessSolidsKg > 0)
            {
                sectionThree.Rows.Add(new FadedTwoColumnDataRowModel{ Label = ExcessTitle, Value = SeasonToDateExcessMilkSolidsKg, Value2 = PreviousSeasonExcessMilkSolidsKg});
            }

            sectionThree.Rows.Add(new TwoColumnDataRowModel{ Label = FatKgTitle, Value = SeasonToDateFatKg, Derived = SeasonToDateFatIsDerived, Value2 = PreviousSeasonFatKg, Derived2 = PreviousSeasonFatIsDerived});
            if (Animal.SeasonToDateExcessFatKg > 0 || Animal.PreviousSeasonExcessFatKg > 0)
            {
                sectionThree.Rows.Add(new FadedTwoColumnDataRowModel{ Label = ExcessTitle, Value = SeasonToDateExcessFatKg, Value2 = PreviousSeasonExcessFatKg});
            }

            sectionThree.Rows.Add(new TwoColumnDataRowModel{ Label = FatPercentageTitle, Value = SeasonToDateFatPercentage, Value2 = PreviousSeasonFatPercentage});
            if (Animal.SeasonToDateExcessFatPercentage > 0 || Animal.PreviousSeasonExcessFatPercentage > 0)
            {
                sectionThree.Rows.Add(new FadedTwoColumnDataRowModel{ Label = ExcessTitle, Value = SeasonToDateExcessFatPercentage, Value2 = PreviousSeasonExcessFatPercentage});
            }

            sectionThree.Rows.Add(new TwoColumnDataRowModel{ Label = ProteinKgTitle, Value = SeasonToDateProteinKg, Derived = SeasonToDateProteinIsDerived, Value2 = PreviousSeasonProteinKg, Derived2 = PreviousSeasonProteinIsDerived});
            if (Animal.SeasonToDateExcessProteinKg > 0 || Animal.PreviousSeasonExcessProteinKg > 0)
            {
                sectionThree.Rows.Add(new FadedTwoColumnDataRowModel{ Label = ExcessTitle, Value = SeasonToDateExcessProteinKg, Value2 = PreviousSeasonExcessProteinKg});
            }

            sectionThree.Rows.Add(new TwoColumnDataRowModel{ Label = ProteinPercentageTitle, Value = SeasonToDateProteinPercentage, Value2 = PreviousSeasonProteinPercentage});
            if (Animal.SeasonToDateExcessProteinPercentage > 0 || Animal.PreviousSeasonExcessProteinPercentage > 0)
            {
                sectionThree.Rows.Add(new FadedTwoColumnDataRowModel{ Label = ExcessTitle, Value = SeasonToDateExcessProteinPercentage, Value2 = PreviousSeasonExcessProteinPercentage});
            }

            Data.Add(sectionThree);
        }

        public string DrySinceTitle => "Dry since";
        /// <summary>
        /// Converts the dry-off date to local time before formatting it. ShowDrySince guards the
        /// .Value read, so a null date gives "-".
        /// </summary>
        public string DrySince => ShowDrySince ? Animal.DryOffDate.Value.ToLocalTime().GetDateTheWayEliLikesIt() : EMPTY_VALUE;
        public bool ShowDrySince => Animal.DryOffDate != null;

        public string DaysInMilkTitle { get; } = "Days in milk";

        /// <summary>
        /// True only when the flag reports a latest test and its date is also present.
        /// </summary>
        public bool ShowLastHerdTest => HasLastHerdTest && Animal.LatestHerdTestDate != null;

        public string SomaticCellCountTitle => "SCC";

        /// <summary>
        /// The titles are fixed texts used as row labels in LoadData. Fat and milk-solids titles
        /// are reused across the herd-test and season sections.
        /// </summary>
        public string AMVolumeTitle { get; } = "AM volume (l)";
        public string PMVolumeTitle => "PM volume (l)";
        public string DailyVolumeTitle => "Daily volume (l)";
        public string VolumeTitle => "Total volume (l)";

        public string MilkSolidsKgTitle => "Milk solids (kg)";

        public string FatKgTitle { get; } = "Fat (kg)";
        public string FatPercentageTitle => "Fat (%)";

        public string ProteinKgTitle => "Protein (kg)";
        public string ProteinPercentageTitle => "Protein (%)";

        public string SeasonToDateTitle => "Latest lactation";
        public string PreviousSeasonTitle => "Previous lactation";

        public string ExceededTitle => "SCC exceeded";
        public string ExcessTitle => "Excess";

        public string SomaticCellCountLeftTitle => "SCC";
        public string SomaticCellCountRightTitle => "SCC exceeded";

        /// <summary>
        /// Reuses the milk-solids title so both labels stay identical if that text changes.
        /// </summary>
        public string SummaryMilkSolidsLeftTitle => MilkSolidsKgTitle;


        // HERD TEST

        public bool HasLastHerdTest => Animal != null && Animal.HasLatestHerdTest;

        /// <summary>
        /// Null-safe on both Animal and the date. It converts to local time and formats the date,
        /// otherwise it returns "-".
        /// </summary>
        public string LatestHerdTestDate => Animal?.LatestHerdTestDate.HasValue == true ? Animal.LatestHerdTestDate.Value.ToLocalTime().GetDateTheWayEliLikesIt() : EMPTY_VALUE;
        /// <summary>
        /// Gives the same local-time date as a time-since text via GetDifferenceString, or "-" when
        /// Animal or the date is null.
        /// </summary>
        public string LatestHerdTestDifferenceString => Animal?.LatestHerdTestDate?.ToLocalTime().GetDifferenceString() ?? EMPTY_VALUE;

        /// <summary>
        /// Falls back to "-" both when there is no latest test and when the test has no SCC value.
        /// The inner ?? covers the null count, the outer branch covers the missing test.
        /// </summary>
        public string LatestSomaticCellCount => HasLastHerdTest ? Animal.LatestSomaticCellCount?.ToString() ?? EMPTY_VALUE : EMPTY_VALUE;
        /// <summary>
        /// Herd-test volumes use one decimal place while solids, fat and protein use two.
        /// </summary>
        public string LatestAMVolume => HasLastHerdTest ? Animal.LatestAMVolume.FormatOneDecimalPlace() : EMPTY_VALUE;
        public string LatestPMVolume => HasLastHerdTest ? Animal.LatestPMVolume.FormatOneDecimalPlace() : EMPTY_VALUE;
        /// <summary>
        /// Adds AM and PM before formatting. For example, AM 12.3 and PM 10.4 give 22.7, shown to
        /// one decimal place.
        /// </summary>
        public string LatestDailyVolume => HasLastHerdTest ? (Animal.LatestAMVolume + Animal.LatestPMVolume).FormatOneDecimalPlace() : EMPTY_VALUE;
        public string LatestMilkSolidsKg => HasLastHerdTest ? Animal.LatestSolidsKg.FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public string LatestFatKg => HasLastHerdTest ? Animal.LatestFatKg.FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public string LatestFatPercentage => HasLastHerdTest ? Animal.LatestFatPercentage.FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public string LatestProteinKg => HasLastHerdTest ? Animal.LatestProteinKg.FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public string LatestProteinPercentage => HasLastHerdTest ? Animal.LatestProteinPercentage.FormatTwoDecimalPlaces() : EMPTY_VALUE;
        /// <summary>
        /// Derived flags are false whenever the test is missing, so a "-" cell is never marked as
        /// derived.
        /// </summary>
        public bool LatestAMVolumeIsDerived => HasLastHerdTest && Animal.LatestAMVolumeIsDerived;
        public bool LatestPMVolumeIsDerived => HasLastHerdTest && Animal.LatestPMVolumeIsDerived;
        /// <summary>
        /// Combines the AM and PM flags with OR. A derived PM value alone is enough to mark the
        /// daily total.
        /// </summary>
        public bool LatestDailyVolumeIsDerived => LatestAMVolumeIsDerived || LatestPMVolumeIsDerived;
        public bool LatestFatIsDerived => HasLastHerdTest && Animal.LatestFatIsDerived;
        public bool LatestProteinIsDerived => HasLastHerdTest && Animal.LatestProteinIsDerived;
        public bool LatestSolidsIsDerived => HasLastHerdTest && Animal.LatestSolidsIsDerived;

        /// <summary>
        /// Compares with true so a null Animal yields false instead of throwing.
        /// </summary>
        public bool HasPreviousHerdTest => Animal?.HasPreviousHerdTest == true;
        /// <summary>
        /// Reads the date's Value whenever HasPreviousHerdTest is true, so that flag must only be
        /// true when PreviousHerdTestDate is set. The result is null when there is no previous
        /// test.
        /// </summary>
        public int? PreviousHerdTestSeason => HasPreviousHerdTest ? Animal.PreviousHerdTestDate.Value.ToLocalTime().GetSeason() : default(int?);
        /// <summary>
        /// Mirrors the latest-test date: null-safe on Animal and the date, local time, "-"
        /// otherwise.
        /// </summary>
        public string PreviousHerdTestDate => Animal?.PreviousHerdTestDate.HasValue == true ? Animal.PreviousHerdTestDate.Value.ToLocalTime().GetDateTheWayEliLikesIt() : EMPTY_VALUE;
        public string PreviousHerdTestDifferenceString => Animal?.PreviousHerdTestDate?.ToLocalTime().GetDifferenceString() ?? EMPTY_VALUE;
        /// <summary>
        /// Like the latest SCC, both a missing test and a null count give "-".
        /// </summary>
        public string PreviousSomaticCellCount => HasPreviousHerdTest ? Animal.PreviousSomaticCellCount?.ToString() ?? EMPTY_VALUE : EMPTY_VALUE;
        public string PreviousAMVolume => HasPreviousHerdTest ? Animal.PreviousAMVolume.FormatOneDecimalPlace() : EMPTY_VALUE;
        public string PreviousPMVolume => HasPreviousHerdTest ? Animal.PreviousPMVolume.FormatOneDecimalPlace() : EMPTY_VALUE;
        public string PreviousDailyVolume => HasPreviousHerdTest ? (Animal.PreviousAMVolume + Animal.PreviousPMVolume).FormatOneDecimalPlace() : EMPTY_VALUE; // This is the daily volume
        public string PreviousMilkSolidsKg => HasPreviousHerdTest ? Animal.PreviousSolidsKg.FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public string PreviousFatKg => HasPreviousHerdTest ? Animal.PreviousFatKg.FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public string PreviousFatPercentage => HasPreviousHerdTest ? Animal.PreviousFatPercentage.FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public string PreviousProteinKg => HasPreviousHerdTest ? Animal.PreviousProteinKg.FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public string PreviousProteinPercentage => HasPreviousHerdTest ? Animal.PreviousProteinPercentage.FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public bool PreviousAMVolumeIsDerived => HasPreviousHerdTest && Animal.PreviousAMVolumeIsDerived;
        public bool PreviousPMVolumeIsDerived => HasPreviousHerdTest && Animal.PreviousPMVolumeIsDerived;
        /// <summary>
        /// Same OR rule as the latest daily volume: either half being derived marks the previous
        /// daily total.
        /// </summary>
        public bool PreviousDailyVolumeIsDerived => PreviousAMVolumeIsDerived || PreviousPMVolumeIsDerived;
        public bool PreviousFatIsDerived => HasPreviousHerdTest && Animal.PreviousFatIsDerived;
        public bool PreviousProteinIsDerived => HasPreviousHerdTest && Animal.PreviousProteinIsDerived;
        public bool PreviousSolidsIsDerived => HasPreviousHerdTest && Animal.PreviousSolidsIsDerived;


        /// <summary>
        /// Null and empty text both show "-". Any other text from the animal is shown unchanged.
        /// </summary>
        public string SomaticCellCountExceeded => string.IsNullOrEmpty(Animal.SomaticCellCountExceeded) ? EMPTY_VALUE : Animal.SomaticCellCountExceeded;

        // SEASON TO DATE

        private readonly DataContext _dataContext;
        /// <summary>
        /// Resolved from IoC on every access rather than stored, so the current herd always
        /// reflects the session at the time RelevantAnimalGroupBpNumber is read.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        /// <summary>
        /// Gates the season-to-date value and derived properties, and is false for a null Animal.
        /// </summary>
        public bool HasSeasonToDate => Animal != null && Animal.HasSeasonToDate;

        /// <summary>
        /// Days in milk is not gated by HasSeasonToDate. It shows whenever the nullable value is
        /// present, and "-" when it is null.
        /// </summary>
        public string SeasonToDateDaysInMilk => Animal.SeasonToDateDaysInMilk?.ToString() ?? EMPTY_VALUE;
        /// <summary>
        /// The excess is passed through Format.NullIfDefault before ToString. A null result becomes
        /// "-" through the ?? fallback.
        /// </summary>
        public string SeasonToDateExcessDaysInMilk => Format.NullIfDefault(Animal.SeasonToDateExcessDaysInMilk)?.ToString() ?? EMPTY_VALUE;
        /// <summary>
        /// Season volume, solids, fat and protein kilograms use no decimal places, unlike the
        /// herd-test kilograms, which use two.
        /// </summary>
        public string SeasonToDateVolume => HasSeasonToDate ? Animal.SeasonToDateVolume.FormatNoDecimalPlaces() : EMPTY_VALUE;
        /// <summary>
        /// Excess values pass through Format.NullIfDefault before the same no-decimal formatting as
        /// their parent value. "-" is returned only when there is no season-to-date data.
        /// </summary>
        public string SeasonToDateExcessVolume => HasSeasonToDate ? Format.NullIfDefault(Animal.SeasonToDateExcessVolume).FormatNoDecimalPlaces() : EMPTY_VALUE;
        public string SeasonToDateMilkSolidsKg => HasSeasonToDate ? Animal.SeasonToDateSolidsKg.FormatNoDecimalPlaces() : EMPTY_VALUE;
        public string SeasonToDateExcessMilkSolidsKg => HasSeasonToDate ? Format.NullIfDefault(Animal.SeasonToDateExcessSolidsKg).FormatNoDecimalPlaces() : EMPTY_VALUE;
        public string SeasonToDateFatKg => HasSeasonToDate ? Animal.SeasonToDateFatKg.FormatNoDecimalPlaces() : EMPTY_VALUE;
        public string SeasonToDateExcessFatKg => HasSeasonToDate ? Format.NullIfDefault(Animal.SeasonToDateExcessFatKg).FormatNoDecimalPlaces() : EMPTY_VALUE;
        /// <summary>
        /// Percentages in the season section keep two decimal places, matching the herd-test
        /// percentages.
        /// </summary>
        public string SeasonToDateFatPercentage => HasSeasonToDate ? Animal.SeasonToDateFatPercentage.FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public string SeasonToDateExcessFatPercentage => HasSeasonToDate ? Format.NullIfDefault(Animal.SeasonToDateExcessFatPercentage).FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public string SeasonToDateProteinKg => HasSeasonToDate ? Animal.SeasonToDateProteinKg.FormatNoDecimalPlaces() : EMPTY_VALUE;
        public string SeasonToDateExcessProteinKg => HasSeasonToDate ? Format.NullIfDefault(Animal.SeasonToDateExcessProteinKg).FormatNoDecimalPlaces() : EMPTY_VALUE;
        public string SeasonToDateProteinPercentage => HasSeasonToDate ? Animal.SeasonToDateProteinPercentage.FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public string SeasonToDateExcessProteinPercentage => HasSeasonToDate ? Format.NullIfDefault(Animal.SeasonToDateExcessProteinPercentage).FormatTwoDecimalPlaces() : EMPTY_VALUE;
        /// <summary>
        /// Derived flags are false when there is no season-to-date data, matching the "-" shown in
        /// those cells.
        /// </summary>
        public bool SeasonToDateVolumeIsDerived => HasSeasonToDate && Animal.SeasonToDateVolumeIsDerived;
        public bool SeasonToDateFatIsDerived => HasSeasonToDate && Animal.SeasonToDateFatIsDerived;
        public bool SeasonToDateProteinIsDerived => HasSeasonToDate && Animal.SeasonToDateProteinIsDerived;
        public bool SeasonToDateSolidsKgIsDerived => HasSeasonToDate && Animal.SeasonToDateSolidsKgIsDerived;

        // PREVIOUS SEASON

        public bool HasPreviousSeason => Animal != null && Animal.HasPreviousSeason;

        /// <summary>
        /// Like the current season, days in milk and its excess ignore HasPreviousSeason and depend
        /// only on the nullable values.
        /// </summary>
        public string PreviousSeasonDaysInMilk => Animal.PreviousSeasonDaysInMilk?.ToString() ?? EMPTY_VALUE;
        public string PreviousSeasonExcessDaysInMilk => Format.NullIfDefault(Animal.PreviousSeasonExcessDaysInMilk)?.ToString() ?? EMPTY_VALUE;
        /// <summary>
        /// Previous-lactation totals use the same decimal rules as the current column, so the two
        /// columns line up in each row.
        /// </summary>
        public string PreviousSeasonVolume => HasPreviousSeason ? Animal.PreviousSeasonVolume.FormatNoDecimalPlaces() : EMPTY_VALUE;
        /// <summary>
        /// Excess values are formatted from Format.NullIfDefault of the animal's excess. They
        /// return "-" only when HasPreviousSeason is false.
        /// </summary>
        public string PreviousSeasonExcessVolume => HasPreviousSeason ? Format.NullIfDefault(Animal.PreviousSeasonExcessVolume).FormatNoDecimalPlaces() : EMPTY_VALUE;
        public string PreviousSeasonMilkSolidsKg => HasPreviousSeason ? Animal.PreviousSeasonSolidsKg.FormatNoDecimalPlaces() : EMPTY_VALUE;
        public string PreviousSeasonExcessMilkSolidsKg => HasPreviousSeason ? Format.NullIfDefault(Animal.PreviousSeasonExcessSolidsKg).FormatNoDecimalPlaces() : EMPTY_VALUE;
        public string PreviousSeasonFatKg => HasPreviousSeason ? Animal.PreviousSeasonFatKg.FormatNoDecimalPlaces() : EMPTY_VALUE;
        public string PreviousSeasonExcessFatKg => HasPreviousSeason ? Format.NullIfDefault(Animal.PreviousSeasonExcessFatKg).FormatNoDecimalPlaces() : EMPTY_VALUE;
        public string PreviousSeasonFatPercentage => HasPreviousSeason ? Animal.PreviousSeasonFatPercentage.FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public string PreviousSeasonExcessFatPercentage => HasPreviousSeason ? Format.NullIfDefault(Animal.PreviousSeasonExcessFatPercentage).FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public string PreviousSeasonProteinKg => HasPreviousSeason ? Animal.PreviousSeasonProteinKg.FormatNoDecimalPlaces() : EMPTY_VALUE;
        public string PreviousSeasonExcessProteinKg => HasPreviousSeason ? Format.NullIfDefault(Animal.PreviousSeasonExcessProteinKg).FormatNoDecimalPlaces() : EMPTY_VALUE;
        public string PreviousSeasonProteinPercentage => HasPreviousSeason ? Animal.PreviousSeasonProteinPercentage.FormatTwoDecimalPlaces() : EMPTY_VALUE;
        public string PreviousSeasonExcessProteinPercentage => HasPreviousSeason ? Format.NullIfDefault(Animal.PreviousSeasonExcessProteinPercentage).FormatTwoDecimalPlaces() : EMPTY_VALUE;
        /// <summary>
        /// Each derived flag requires HasPreviousSeason, so a "-" cell in the previous column is
        /// never marked as derived.
        /// </summary>
        public bool PreviousSeasonVolumeIsDerived => HasPreviousSeason && Animal.PreviousSeasonVolumeIsDerived;
        public bool PreviousSeasonFatIsDerived => HasPreviousSeason && Animal.PreviousSeasonFatIsDerived;
        public bool PreviousSeasonProteinIsDerived => HasPreviousSeason && Animal.PreviousSeasonProteinIsDerived;
        public bool PreviousSeasonSolidsKgIsDerived => HasPreviousSeason && Animal.PreviousSeasonSolidsKgIsDerived;
    }
}
