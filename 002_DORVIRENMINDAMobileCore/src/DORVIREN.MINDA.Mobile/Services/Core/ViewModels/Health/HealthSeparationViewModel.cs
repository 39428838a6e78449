/*
 * Backs the separation step of a health event, offering the SeparationOptions values as a list and
 * binding a separated flag. The flag has no field of its own: it reads and writes the current
 * event's data, so a change is held on the event.
 */
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HealthSeparationViewModel : AnimalEventStepBaseViewModel<HealthEvent>
    {
        public string Title
        {
            get
            {
                return "Separate animal";
            }
        }

        public HealthSeparationViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
            // The list is built once, in the constructor, from the SeparationOptions enum.
            this.Options = EnumUtil.ToList<SeparationOptions>();
        }

        public List<SeparationOptions> Options { get; private set; }

        public bool IsSeparated
        {
            get { return this.Event.Data.IsSeparated; }
            set { this.Event.Data.IsSeparated = value; }
        }

        public void Initialise()
        {
            this.IsSeparated = this.Event.Data.IsSeparated;
        }
    }
}
