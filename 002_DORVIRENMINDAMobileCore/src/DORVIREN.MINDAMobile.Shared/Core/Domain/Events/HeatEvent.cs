/*
 * Builds a warning about a recent heat, counted in calendar days from the animal's last heat date,
 * which is looked up with this event's Id.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    public class HeatEvent : AnimalEventBase<HeatEventData>
    {
        /// <summary>
        /// A null animal or a missing heat date gives empty text. 0 days gives "Heat today", 1
        /// gives "Heat 1 day ago", 2 to 17 give a plural count, and 18 or more give nothing.
        /// </summary>
        public override string GetAnimalWarnings(Animal animal)
        {
            string warnings = string.Empty;

            if(animal == null)
            {
                return string.Empty;
            }
            var heatDays = 0;
            //Days since heat was recorded
            DateTime? lastHeatDate = animal.GetLastHeatDateUnconfirmed(Id);
            if (lastHeatDate != null)
            {
                heatDays = (DateTime.Now.Date - lastHeatDate.Value.Date).Days;
                if (heatDays == 0)
                {
                    warnings = "Heat today";
                }
                else if (heatDays < 18)
                {
                    warnings = $"Heat {heatDays} day{(heatDays > 1 ? "s" : string.Empty)} ago";
                }
            }
            
            return warnings;
        }
    }
}
