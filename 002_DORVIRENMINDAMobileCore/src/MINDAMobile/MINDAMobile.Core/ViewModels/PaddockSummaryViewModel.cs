/*
 * Turns one paddock from a farm walk into display strings for a summary row, with "-" standing in
 * for any missing number. Calculate must run before the dry-matter properties are read. It fills
 * both available-dry-matter values from the farm's post-grazing target, and until then both
 * display "-". All other properties read the paddock live on each access.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class PaddockSummaryViewModel
    {
        public const string EMPTY_VALUE = "-";

        private FarmWalkPaddock _paddock;
        private Farm _farm;
        private DateTime _farmWalkDate;
        public decimal? CurrentAvailableDryMatter;
        /// <summary>
        /// Stays null until Calculate runs, and is reset to null whenever an input to its formula
        /// is missing.
        /// </summary>
        private decimal? _previousAvailableDryMatter;

        public PaddockSummaryViewModel(FarmWalkPaddock paddock, Farm farm, DateTime farmWalkDate)
        {
            _paddock = paddock;
            _farm = farm;
            _farmWalkDate = farmWalkDate;
        }

        public decimal? Area => _paddock.Area;
        public string AreaDisplay
        {
            get
            {
                if (_paddock.Area == null)
                    return EMPTY_VALUE;

                // Areas of 100 or more are cut, not rounded, to one decimal: 123.456 becomes
                // 1234.56, which truncates to 1234 and divides back to 123.4. Smaller areas are
                // rounded to two places, so 12.346 becomes 12.35.
                if (_paddock.Area >= 100)
                    return (Math.Round(Math.Truncate((decimal)_paddock.Area * 10) / 10, 1)).ToString();
                else
                    return Math.Round((decimal)_paddock.Area, 2).ToString();
            }
        }
        public int Id => _paddock.ID;

        public string Name => _paddock.Name;

        public decimal? CurrentPastureCover => _paddock.LatestPastureCover?.Cover;
        public string CurrentPastureCoverDisplay
        {
            get
            {
                if (_paddock.LatestPastureCover == null || _paddock.LatestPastureCover.Cover == null)
                    return EMPTY_VALUE;

                return _paddock.LatestPastureCover.Cover.Value.ToString();
            }
        }
        public string PreviousPastureCoverDisplay
        {
            get
            {
                if (_paddock.PreviousPastureCover == null || _paddock.PreviousPastureCover.Cover == null)
                    return EMPTY_VALUE;

                return _paddock.PreviousPastureCover.Cover.Value.ToString();
            }
        }

        public string CurrentAvailableDryMatterDisplay
        {
            get
            {
                if (CurrentAvailableDryMatter == null)
                    return EMPTY_VALUE;

                // Rounded to a whole number for display, using Math.Round's default midpoint rule.
                return Math.Round(CurrentAvailableDryMatter.Value, 0).ToString();
            }
        }

        public string PreviousAvailableDryMatterDisplay
        {
            get
            {
                if (_previousAvailableDryMatter == null)
                    return EMPTY_VALUE;

                return Math.Round(_previousAvailableDryMatter.Value, 0).ToString();
            }
        }
        
        public string PreviousCoverDateDisplay
        {
            get
            {
                if (_paddock.PreviousPastureCover != null)
                    return "Previous (" + DateTimeExtensions.GetDifferenceString(_paddock.PreviousPastureCover.Date, _farmWalkDate) + ")";

                return "No previous pasture cover";
            }
        }

        /// <summary>
        /// Available dry matter is (cover minus the farm's post-grazing target) times area, floored
        /// at zero. With cover 2500, target 1500 and area 4 it gives 4000. A cover of 1400 would
        /// give -400, which is stored as 0. With no farm, both values keep whatever they held
        /// before.
        /// </summary>
        public void Calculate()
        {
            if (_farm == null)
                return;

            if (_paddock.LatestPastureCover != null && _paddock.LatestPastureCover.Cover != null && _farm.PostGrazingTarget != null && _paddock.Area != null)
                CurrentAvailableDryMatter = Math.Max(((_paddock.LatestPastureCover.Cover.Value - _farm.PostGrazingTarget.Value) * (decimal)_paddock.Area), (decimal)0);
            else
                CurrentAvailableDryMatter = null;

            if (_paddock.PreviousPastureCover != null && _paddock.PreviousPastureCover.Cover != null && _farm.PostGrazingTarget != null && _paddock.Area != null)
                _previousAvailableDryMatter = Math.Max(((_paddock.PreviousPastureCover.Cover.Value - _farm.PostGrazingTarget.Value) * (decimal)_paddock.Area), (decimal)0);
            else
                _previousAvailableDryMatter = null;
        }
    }
}
