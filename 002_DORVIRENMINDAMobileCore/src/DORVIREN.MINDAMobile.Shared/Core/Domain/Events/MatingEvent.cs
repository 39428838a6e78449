/*
 * Builds warnings about an animal's recent mating and about a current-season contract mating. The
 * mating line is counted in calendar days, as in the heat warning, from the animal's last mating
 * date looked up with this event's Id. When a contract line applies, it follows the mating line on
 * a new line.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.Domain.Events
{
    public class MatingEvent : AnimalEventBase<MatingEventData>
    {
        /// <summary>
        /// A null animal gives empty text. 0 days gives "Mated today", 1 to 17 give "Mated n day(s)
        /// ago", and 18 or more add nothing.
        /// </summary>
        public override string GetAnimalWarnings(Animal animal)
        {
            string warnings = string.Empty;

            if(animal == null)
            {
                return string.Empty;
            }

            var mateDays = 0;
            //Days since last mating was recorded
            DateTime? lastMatingDate = animal.GetLastMatingDateUnconfirmed(Id);
            if (lastMatingDate != null)
            {
                mateDays = (DateTime.Now.Date - lastMatingDate.Value.Date).Days;
                if (mateDays == 0)
                {
                    warnings = "Mated today";
                }
                else if (mateDays < 18)
                {
                    warnings = $"Mated {mateDays} day{(mateDays > 1 ? "s" : string.Empty)} ago";
                }
            }

            // The contract line is added only when the latest contract mating is in the season of
            // today's date and has no Status. A type not listed in the switch adds nothing.
            var contract = animal.LatestContractMating;
            // warning if this mating event is linked to a contract cow
            if (contract != null &&
                contract.Season == DomainHelper.Season(DateTime.Now) &&
                contract.Status == null )
            {
                switch (contract.ContractMatingType.Value)
                {
                    case ContractMatingType.Standard:
                        // The newline is added only when a mating line already exists, so the text
                        // never starts with a blank line.
                        warnings += $"{(string.IsNullOrEmpty(warnings) ? string.Empty : Environment.NewLine)}DORVIREN contract cow";
                        break;
                    case ContractMatingType.Shed:
                        warnings += $"{(string.IsNullOrEmpty(warnings) ? string.Empty : Environment.NewLine)}DORVIREN SR contract cow";
                        break;
                    case ContractMatingType.EmbryoTransfer:
                        warnings += $"{(string.IsNullOrEmpty(warnings) ? string.Empty : Environment.NewLine)}DORVIREN ET recipient cow";
                        break;
                }
            }
            return warnings;
        }
    }
}
