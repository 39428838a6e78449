/*
 * Edits the milk and meat withholding periods of a health event as text and writes them back to
 * the event. LoadDataFromEvent copies the event's values into the fields, the string setters parse
 * user input, CanNext checks ranges, and UpdateEvent copies the fields back onto the event data.
 * ReturnToVatSummary shows the date the event computes from the current milk period.
 */
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HealthWithholdingViewModel : AnimalEventStepBaseViewModel<HealthEvent>
    {
        /// <summary>
        /// Null means no period entered; the setters keep only positive values.
        /// </summary>
        public int? _milkWithholdingPeriod, _meatWithholdingPeriod;
        private List<Interval> _intervals = EnumUtil.ToList<Interval>();

        public HealthWithholdingViewModel(DataContext dataContext, ApplicationSettings settings)
            : base(dataContext, settings)
        {
        }

        public string Title
        {
            get
            {
                return "Withholding";
            }
        }

        /// <summary>
        /// Offers every Interval except Custom.
        /// </summary>
        public List<Interval> Intervals => _intervals.Where(x => x != Interval.Custom).ToList();

        public Interval MilkWithholdingInterval { get; set; }

        public string MilkWithholdingIntervalDisplay => MilkWithholdingInterval.Description();

        public void LoadDataFromEvent()
        {
            // Only the days flag is stored, so the interval comes back as Day or Hour and nothing
            // else.
            MilkWithholdingInterval = Event.Data.MilkWithholdingInDays ? Interval.Day : Interval.Hour;
            _milkWithholdingPeriod = Event.Data.MilkWithholdingPeriod;
            _meatWithholdingPeriod = Event.Data.MeatWithholdingPeriod;
        }

        public string MilkWithholdingPeriod
        {
            get
            {
                // A null period renders as an empty string.
                return _milkWithholdingPeriod.ToString();
            }
            set
            {
                int i;

                // Non-numeric text and values of zero or less become null: "abc" and "0" give
                // null, "12" gives 12.
                _milkWithholdingPeriod = int.TryParse(value, out i) ? i : (int?)null;

                _milkWithholdingPeriod = _milkWithholdingPeriod > 0 ? _milkWithholdingPeriod : (int?)null;
            }
        }

        public string MeatWithholdingPeriod
        {
            get
            {
                return _meatWithholdingPeriod.ToString();
            }
            set
            {
                int i;

                // Same rule as the milk setter: only a positive whole number is kept.
                _meatWithholdingPeriod = int.TryParse(value, out i) ? i : (int?)null;

                _meatWithholdingPeriod = _meatWithholdingPeriod > 0 ? _meatWithholdingPeriod : (int?)null;
            }
        }

        public bool MilkWithholdingInDays
        {
            get
            {
                // Any interval other than Day is saved as not-in-days.
                return MilkWithholdingInterval == Interval.Day;
            }
        }

        public void UpdateEvent()
        {
            Event.Data.MilkWithholdingPeriod = _milkWithholdingPeriod;
            Event.Data.MeatWithholdingPeriod = _meatWithholdingPeriod;
            Event.Data.MilkWithholdingInDays = MilkWithholdingInDays;
        }

        public string ReturnToVatSummary
        {
            get
            {
                // Yields an empty string when the event produces no return-to-vat date, otherwise
                // the formatted date followed by the time of day.
                var vatDate = Event.CalculateReturnToVatDate(_milkWithholdingPeriod, MilkWithholdingInDays);

                if ( ! vatDate.HasValue)
                {
                    return string.Empty;
                }

                return $"Return to vat: {vatDate.Value.GetDateTheWayEliLikesIt(false)} {vatDate.Value.TimeOfDay.ToString()}";
            }
        }

        /// <summary>
        /// The ternary's condition is the whole "_milkWithholdingPeriod &gt;= 0 &amp;&amp;
        /// MilkWithholdingInDays": 500 in days fails the 416 limit, while 500 in hours passes the
        /// 9999 limit. A null period is always accepted. Meat must be 0 to 999, or null.
        /// </summary>
        public bool CanNext => ((_milkWithholdingPeriod >= 0 && MilkWithholdingInDays ? _milkWithholdingPeriod <= 416 : _milkWithholdingPeriod <= 9999) || !_milkWithholdingPeriod.HasValue) && (_meatWithholdingPeriod <= 999 && _meatWithholdingPeriod >= 0 || !_meatWithholdingPeriod.HasValue);
    }
}
