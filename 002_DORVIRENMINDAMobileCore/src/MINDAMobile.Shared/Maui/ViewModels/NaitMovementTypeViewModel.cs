/*
 * Drives the step where the user picks the type of a NAIT movement, and supplies the row models
 * for a list of recent NAIT movements. NaitMovementTypeViewModel offers every MovementType value
 * as an option. The chosen value is written straight onto the shared event that the base step view
 * model exposes. RecentNaitMovementDateGroupModel collects RecentNaitMovementModel rows under one
 * date. Each row wraps a NaitMovementEvent and turns its data into display strings at read time,
 * so the rows reflect any later change to the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class NaitMovementTypeViewModel : AnimalEventStepBaseViewModel<NaitMovementEvent>
    {
        #region Private variables

        /// <summary>
        /// Built once in the constructor and never replaced, so every read of OptionsList returns
        /// the same list instance.
        /// </summary>
        private List<MovementType> _optionsList = null;

        #endregion

        #region Constructor

        public NaitMovementTypeViewModel(DataContext dataContext, ApplicationSettings settings)
            : base(dataContext, settings)
        {
            _optionsList = EnumUtil.ToList<MovementType>();
        }

        #endregion

        #region Public properties

        public List<MovementType> OptionsList { get { return _optionsList; } }

        public string Title
        {
            get
            {
                return "Type";
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Nothing is saved here; the choice only updates Event.Data, and it stays on the
        /// in-progress event that later steps share.
        /// </summary>
        public void SelectType(MovementType type)
        {
            Event.Data.NaitMovementType = type;
        }

        #endregion
    }

    #region Recent NAIT movement list

    /// <summary>
    /// Groups movements under one date heading; Date is converted to local time only when
    /// DateDisplay is read.
    /// </summary>
    public class RecentNaitMovementDateGroupModel
    {
        #region Public properties

        public DateTime Date { get; set; }

        public string DateDisplay
        {
            get
            {
                return Date.ToLocalTime().GetDateTheWayEliLikesIt();
            }
        }

        public List<RecentNaitMovementModel> NaitMovements { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Starts NaitMovements as an empty list so callers can Add rows without checking for null.
        /// </summary>
        public RecentNaitMovementDateGroupModel()
        {
            NaitMovements = new List<RecentNaitMovementModel>();
        }

        #endregion
    }

    /// <summary>
    /// Every property reads through the wrapped event on each access, so nothing is cached here.
    /// </summary>
    public class RecentNaitMovementModel
    {
        #region Public properties

        /// <summary>
        /// A public field, not a property, that is set by the constructor; all of the display
        /// properties below dereference it.
        /// </summary>
        public NaitMovementEvent Event;

        public string EventDateDisplay
        {
            get
            {
                return Event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();
            }
        }

        public bool ShowHeader { get; set; }

        public string AnimalSummary
        {
            get
            {
                // Exactly one animal shows its display ID, as in "Animal 123". Any other count,
                // including zero, takes the plural form, as in "0 animals" or "3 animals".
                if (Event.AssociatedAnimals.Count == 1)
                {
                    return string.Format("Animal {0}", Event.AssociatedAnimals.First().AnimalDisplayID);
                }

                return string.Format("{0} animals", Event.AssociatedAnimals.Count);
            }
        }

        public EventStatus Status
        {
            get
            {
                return this.Event.Status;
            }
        }

        public List<AssociatedCow> Animals
        {
            get { return Event.AssociatedAnimals; }
        }

        public string EventId
        {
            get
            {
                return Event.Id.ToString("N");
            }
        }

        public string DestinationDisplay
        {
            get
            {
                // The number is shown on its own when no name is recorded, so a name-only
                // destination is never shown.
                if (Event.Data.NaitDestinationName != null)
                {
                    return $"{Event.Data.NaitDestinationNumber} - {Event.Data.NaitDestinationName}";
                }

                return Event.Data.NaitDestinationNumber.ToString();
            }
        }

        public string CurrentLocationDisplay
        {
            get
            {
                if (Event.Data.NaitCurrentLocationName != null)
                {
                    return $"{Event.Data.NaitCurrentLocationNumber} - {Event.Data.NaitCurrentLocationName}";
                }

                return Event.Data.NaitCurrentLocationNumber.ToString();
            }
        }

        public string MovementTypeDisplay
        {
            get
            {
                // A movement type that was never picked shows as "Type not set" rather than a
                // default enum value.
                if (Event.Data.NaitMovementType.HasValue)
                {
                    return Event.Data.NaitMovementType.Description();
                }

                return "Type not set";
            }
        }

        #endregion

        #region Constructor

        public RecentNaitMovementModel(NaitMovementEvent animalEvent)
        {
            this.Event = animalEvent;
        }

        #endregion
    }

    #endregion
}
