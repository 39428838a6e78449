/*
 * Edits the dosage of a health event, meaning how many doses, the amount per dose and the unit.
 * LoadDataFromEvent looks up the treatment description and copies the stored values, with one dose
 * and TUBE as defaults. The string properties parse what the user types into nullable fields.
 * DosageSummary and CanNext read those fields, and UpdateEvent writes them back to Event.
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
    public class HealthDosageViewModel : AnimalEventStepBaseViewModel<HealthEvent>
    {
        public string Title
        {
            get { return "Dosage"; }
        }

        public List<DosageUnits> Units = EnumUtil.ToList<DosageUnits>();

        private string _treatment;
        public Int32? _numberOfDoses = null;
        public Decimal? _doseAmount = null;

        public HealthDosageViewModel(Services.DataContext dataContext, Services.ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public void LoadDataFromEvent()
        {
            // The treatment description is read only here and is used in DosageSummary.
            this._treatment = this._dataContext.TreatmentTypes.GetDescription(Event.Data.TreatmentCode);

            // A missing dose count defaults to 1, but a missing dose amount stays null.
            this._numberOfDoses = Event.Data.NumberOfDoses.HasValue ? Event.Data.NumberOfDoses : 1;
            this._doseAmount = Event.Data.DoseAmount;

            if (!Event.Data.DoseUnitOfMeasure.HasValue)
            {
                this.DoseUnit = DosageUnits.TUBE;
            }
            else
            {
                this.DoseUnit = Event.Data.DoseUnitOfMeasure.Value;
            }
        }

        public String NumberOfDoses
        {
            get
            {
                return this._numberOfDoses.ToString();
            }
            set
            {
                int noOfDoses = 0;
                // Text that does not parse stores null, which blanks the summary and makes CanNext
                // false.
                if (int.TryParse(value, out noOfDoses))
                {
                    this._numberOfDoses = noOfDoses;
                }
                else
                {
                    this._numberOfDoses = null;    
                }
            }
        }

        public String DoseAmount
        {
            get
            {
                return this._doseAmount.ToString();
            }
            set
            {
                decimal amount = 0;
                // The amount is parsed as a decimal, so "2.5" stores 2.5 and an empty string
                // stores null.
                if (decimal.TryParse(value, out amount))
                {
                    this._doseAmount = amount;
                }
                else
                {
                    this._doseAmount = null;
                }
            }
        }
        public DosageUnits DoseUnit { get; set; }

        public String DosageSummary
        {
            get
            {
                if (this._numberOfDoses.HasValue && this._doseAmount.HasValue)
                {
                    // The total is doses times amount, rounded to two decimal places. For example,
                    // 3 doses of 2.5 gives 7.5, shown as "Total: 7.5 tubes" followed by the
                    // treatment. The "s" is left off only when the total is exactly 1.
                    var summary = Math.Round(this._numberOfDoses.Value*this._doseAmount.Value, 2);

                    return string.Format("Total: {0} {1}{2} {3}", summary, this.DoseUnit.ToString().ToLower(), summary == 1 ? String.Empty : "s", this._treatment);
                }

                return string.Empty;
            }
        }

        public Boolean CanNext
        {
            get
            {
                // just contains a doses value
                if (!this._numberOfDoses.HasValue)
                {
                    return false;
                }

                // A valid dosage has 1 to 20 doses and an amount above 0 and no more than 9999.99.
                Boolean noOfDoses = (this._numberOfDoses.HasValue && this._numberOfDoses.Value > 0 && this._numberOfDoses.Value <= 20);
                Boolean doseAmount = (this._doseAmount.HasValue && this._doseAmount.Value > 0 && this._doseAmount.Value <= 9999.99M);

                return (noOfDoses && doseAmount);
            }
        }

        public void UpdateEvent()
        {
            // Null values are written through as they are, so a cleared field clears the event's
            // stored value.
            this.Event.Data.NumberOfDoses = this._numberOfDoses;
            this.Event.Data.DoseAmount = this._doseAmount;
            this.Event.Data.DoseUnitOfMeasure = this.DoseUnit;
        }
    }
}
