/*
 * Builds the data for the farm walk summary. It wraps each walk paddock in a per-paddock summary
 * and orders them by the sort field and direction in the application settings, then by a natural
 * name order. It also works out area-weighted farm averages of pasture cover and growth as display
 * strings. The constructor stores the raw paddocks, farm and settings and runs Calculate at once,
 * so the sorted list and both display strings are ready after construction. Calculate reads the
 * raw paddock list for the averages and the summary list for sorting, and replaces Paddocks with a
 * new sorted list each time it runs.
 */
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class FarmWalkSummaryViewModel
    {
        /// <summary>
        /// Placeholder shown wherever a grazing target or an average has no value.
        /// </summary>
        public static readonly string EMPTY_VALUE = "-";

        /// <summary>
        /// Public field that Calculate reassigns to a new list, so a reference taken before a
        /// Calculate call keeps the old order.
        /// </summary>
        public List<PaddockSummaryViewModel> Paddocks;
        /// <summary>
        /// The raw paddocks are kept because the averages use the domain values rather than the
        /// summary models.
        /// </summary>
        private List<FarmWalkPaddock> _paddocks;
        private Farm _farm;
        private ApplicationSettings _settings;

        public FarmWalkSummaryViewModel(List<FarmWalkPaddock> paddocks, Farm farm, DateTime farmWalkDate, ApplicationSettings settings)
        {
            _farm = farm;
            _paddocks = paddocks;
            _settings = settings;

            // Empty input yields an empty summary list, so Calculate can still run and set both
            // averages to the placeholder.
            if (paddocks.Any())
            {
                this.Paddocks = paddocks.Select(x => new PaddockSummaryViewModel(x, farm, farmWalkDate)).ToList();
            }
            else
            {
                Paddocks = new List<PaddockSummaryViewModel>();
            }
            Calculate();
        }

        /// <summary>
        /// Shows the pre and post grazing targets as "pre/post" and replaces a missing side with
        /// the placeholder. For example, a pre target of 2800 and no post target gives "2800/-".
        /// With no farm it returns an empty string.
        /// </summary>
        public string PrePostGrazingDiplay
        {
            get
            {
                if (_farm == null)
                {
                    return string.Empty;
                }

                return $"{(_farm.PreGrazingTarget.HasValue ? _farm.PreGrazingTarget.Value.ToString() : EMPTY_VALUE)}/{(_farm.PostGrazingTarget.HasValue ? _farm.PostGrazingTarget.Value.ToString() : EMPTY_VALUE)}";
            }
        }

        public string AveragePastureCoverDisplay { get; private set; }
        public string AveragePastureGrowthDisplay { get; private set; }

        /// <summary>
        /// Steps back from the date by a number of days chosen by month: 15 for September through
        /// February, 20 for March through May and 30 for June through August. For example, 10 April
        /// gives 21 March.
        /// </summary>
        public DateTime EarliestRelevantDate(DateTime date)
        {

            if (date.Month >= 9 || date.Month <= 2)
            {
                return date.AddDays(-15);
            }
            else if (date.Month >= 3 && date.Month <= 5)
            {
                return date.AddDays(-20);
            }
            else
            {
                return date.AddDays(-30);
            }
        }

        public void Calculate()
        {
            // Each paddock summary is recalculated first, because the sort keys below read its
            // computed values.
            foreach (var paddock in Paddocks)
            {
                paddock.Calculate();
            }

            // Turns a name piece into an int where it parses and otherwise keeps the text,
            // including digit runs too long for an int.
            Func<string, object> convert = (str) =>
            {
                try
                {
                    return int.Parse(str);
                }
                catch
                {
                    return str;
                }
            };

            IOrderedEnumerable<PaddockSummaryViewModel> result;
            // Any direction other than Ascending sorts descending.
            if(_settings.SummarySortDirection != ApplicationSettings.SortDirection.Ascending)  
            {
                switch (_settings.SummarySortOrder)
                {
                    case ApplicationSettings.SortOrder.LatestCover:
                        // Missing values map to -1, so they come after all non-negative values in
                        // descending order and before them in ascending order.
                        result = this.Paddocks.OrderByDescending(x => { if (x.CurrentPastureCover.HasValue == false || 
                                                                            x.CurrentPastureCover.HasValue == false) { return -1; } return x.CurrentPastureCover; });
                        break;
                    case ApplicationSettings.SortOrder.Area:
                        result = this.Paddocks.OrderByDescending(x => { if (x.Area.HasValue == false) { return -1; } return x.Area; });
                        break;
                    case ApplicationSettings.SortOrder.AvailableDryMatter:
                    default:
                        result = this.Paddocks.OrderByDescending(x =>
                        {
                            if (x.CurrentAvailableDryMatter == null)
                            {
                                return -1;
                            }
                            return x.CurrentAvailableDryMatter;
                        });
                        break;
                }
            }
            else
            {
                switch (_settings.SummarySortOrder)
                {
                    case ApplicationSettings.SortOrder.LatestCover:
                        result = this.Paddocks.OrderBy(x => { if (x.CurrentPastureCover.HasValue == false) { return -1; } return x.CurrentPastureCover; });
                           break;
                    case ApplicationSettings.SortOrder.Area:
                        result = this.Paddocks.OrderBy(x => { if (x.Area.HasValue == false) { return -1; } return x.Area; });
                        break;
                    case ApplicationSettings.SortOrder.AvailableDryMatter:
                    default:
                        result = this.Paddocks.OrderBy(x =>
                        {
                            if (x.CurrentAvailableDryMatter == null)
                            {
                                return -1;
                            }
                            return x.CurrentAvailableDryMatter;
                        });
                        break;
                }
            }

            // Ties are broken by the name with spaces removed, split around digit runs. The
            // capturing group keeps the digits, so "Pad 12A" becomes "Pad", 12, "A", and these
            // sequences are ordered with EnumerableComparer.
            Paddocks = result.ThenBy(p => Regex.Split(p.Name.Replace(" ", ""), "([0-9]+)").Select(convert), new EnumerableComparer<object>()).ToList();

            // Only in-rotation paddocks with a cover and a nonzero area count toward the cover
            // average.
            List<FarmWalkPaddock> paddocksWithCoversAndArea = _paddocks.Where(x => x.LatestPastureCover?.Cover != null && x.Area != 0 && x.Area != null && x.InRotation == true).ToList();
            if (paddocksWithCoversAndArea.Any())
            {
                // Area-weighted mean: covers of 2000 on 2 ha and 2600 on 1 ha give (4000 + 2600) /
                // 3 = 2200.
                var totalCover = paddocksWithCoversAndArea.Sum(x => x.LatestPastureCover.Cover * x.Area);
                var totalArea = paddocksWithCoversAndArea.Sum(x => x.Area);
                decimal averagePastureCover = (totalCover / totalArea).Value;
                AveragePastureCoverDisplay = Math.Round(averagePastureCover, 0).ToString();
            }
            else
            {
                AveragePastureCoverDisplay = EMPTY_VALUE;
            }

            // Unlike the cover average, the growth average also counts paddocks out of rotation.
            List<FarmWalkPaddock> paddocksWithGrowthAndArea = _paddocks.Where(x => x.PastureGrowth != null && x.Area != 0 && x.Area != null).ToList();
            if (paddocksWithGrowthAndArea.Any())
            {
                var totalGrowth = paddocksWithGrowthAndArea.Sum(x => x.PastureGrowth * x.Area);
                var totalArea = paddocksWithGrowthAndArea.Sum(x => x.Area);
                decimal? averageGrowth = (totalGrowth / totalArea);
                // The average is rounded to a whole number before display.
                AveragePastureGrowthDisplay = averageGrowth.HasValue ? Math.Round(averageGrowth.Value, 0).ToString(): EMPTY_VALUE;
            }
            else
            {
                AveragePastureGrowthDisplay = EMPTY_VALUE;
            }
        }
    }
}
