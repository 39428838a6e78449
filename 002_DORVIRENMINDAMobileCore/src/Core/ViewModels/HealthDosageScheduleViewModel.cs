/*
 * Edits the dose schedule of a health event, made up of a frequency, its interval unit, the first
 * dose date and whether the first dose was given. LoadDataFromEvent copies these from Event into
 * the properties, and the first dose date falls back to now when none is stored. The view then
 * edits the properties. CanNext, IsDateValid and CanGiveFirstDose check the input, and UpdateEvent
 * writes the values back to Event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HealthDosageScheduleViewModel : AnimalEventStepBaseViewModel<HealthEvent>
    {
        private List<Interval> _intervals = DORVIREN.MINDASuite.Core.Utilities.EnumUtil.ToList<Interval>();

        public string Title
        {
            get { return "Schedule"; }
        }

        public List<Interval> Intervals
        {
            // The Custom interval is left out of the list the user picks from.
            get { return this._intervals.Where(x => x != Interval.Custom).ToList(); }
        }

        public Int32? _frequency;

        public HealthDosageScheduleViewModel(Services.DataContext dataContext, Services.ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public void LoadDataFromEvent()
        {
	        this.FrequencyUnit = Event.Data.FrequencyInterval;
            this._frequency = Event.Data.Frequency;

            if (Event.Data.ScheduledFirstDoseDate.HasValue)
            {
	            this.FirstDoseDate = Event.Data.ScheduledFirstDoseDate.Value;
            }
            else
            {
				this.FirstDoseDate = DateTime.Now;
            }

            this.FirstDoseGiven = Event.Data.FirstDoseGiven;
        }

	    public Boolean IsFrequencyInHours
	    {
		    get
		    {
			    return this.FrequencyUnit == Interval.Hour;
			}
	    }

		public DateTime MinimumFirstDoseDate
		{
			get
			{
				// The earliest allowed first dose date is midnight 240 days before today.
				return DateTime.Today.AddDays(-240);
			}
		}

		public DateTime FirstDoseDate { get; set; }
	    public String FirstDoseDateDisplay
	    {
		    get
		    {
			    // The hours flag is passed along so the display format follows the frequency unit.
			    return this.FirstDoseDate.ToLocalTime().GetDateTheWayEliLikesIt(this.IsFrequencyInHours);
		    }
	    }

        public Boolean? FirstDoseGiven { get; set; }
        public Interval FrequencyUnit { get; set; }

	    public String Frequency
	    {
		    get
		    {
				// A null frequency shows as an empty string.
				return this._frequency.ToString();
			}
			set
			{
				Int32 freq = 0;
				// Text that does not parse sets the frequency to null, which makes CanNext false.
				// For example, "12" stores 12 and "abc" stores null.
				if (int.TryParse(value, out freq))
				{
					this._frequency = freq;
				}
				else
				{
					this._frequency = null;
				}
			}
	    }

        public Boolean CanNext
        {
            get
            {
                // The frequency must be a whole number from 1 to 999.
                return (this._frequency.HasValue && this._frequency.Value > 0 && this._frequency.Value <= 999);
            }
        }

        public void UpdateEvent()
        {
	        this.Event.Data.FrequencyInterval = this.FrequencyUnit;
            this.Event.Data.Frequency = this._frequency;

            this.Event.Data.ScheduledFirstDoseDate = this.FirstDoseDate;
            this.Event.Data.FirstDoseGiven = this.FirstDoseGiven;
        }

        public Boolean CanGiveFirstDose()
        {
            // Only the date parts are compared, so a first dose scheduled after today cannot be
            // marked as given.
            return (this.FirstDoseDate.Date <= DateTime.Today);
        }

	    public bool IsDateValid()
	    {
		    // Hour units compare the full date and time, and Day units compare dates only. Any
		    // other unit always counts as invalid.
		    if (this.FrequencyUnit == Interval.Hour && this.FirstDoseDate >= this.MinimumFirstDoseDate)
		    {
			    return true;
		    }

		    if (this.FrequencyUnit == Interval.Day)
		    {
			    return (this.FirstDoseDate.Date >= this.MinimumFirstDoseDate.Date);
		    }

		    return false;
	    }

	    public DialogContent InvalidDate
	    {
		    get
		    {
				return new DialogContent
				{
					Title = "Invalid date",
					Message = "Dose date cannot be earlier than the creation of the health plan.",
					PositiveButtonText = "OK",
				};
		    }
	    }

	    public DialogContent GiveFirstDoseDialog
	    {
		    get
		    {
			    return new DialogContent
			    {
				    Title = "First dose: " + this.FirstDoseDate.ToLocalTime().GetDateTheWayEliLikesIt(false),
				    Message = "Have you given the first dose?",
				    PositiveButtonText = "Yes",
				    NegativeButtonText = "No"
			    };
		    }
	    }
    }
}
