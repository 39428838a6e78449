/*
 * Turns a single Assign EID event into two display strings, one for the first associated animal
 * and one for the new EID.
 */
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecentAssignEidModel
    {
        public AssignEidEvent Event;

        public string AnimalDisplay
        {
            get
            {
                // With no associated animal the null-conditional yields nothing after the prefix,
                // giving just "Animal ".
                return "Animal " + Event.AssociatedAnimals.FirstOrDefault()?.AnimalDisplayID;
            }
        }
        public string NewEidDisplay
        {
            get
            {
                return "New EID " + Event.Data.Eid;
            }
        }

        public RecentAssignEidModel(AssignEidEvent animalEvent)
        {
            Event = animalEvent;
        }
    }
}
