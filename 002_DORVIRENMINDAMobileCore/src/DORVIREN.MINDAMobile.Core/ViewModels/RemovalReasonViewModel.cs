/*
 * Drives the reason step of a removal event. Initialise loads the reasons for the event's removal
 * type, sorts them so "No reason" and then "Other causes" lead, and fetches up to three recently
 * used reasons for the current herd. FilterReasons then rebuilds the display sections from those
 * lists, so Initialise must run first. SelectReason copies the chosen reason into the event, and
 * NextScreen picks the next step from the removal type and EnrolledInNait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RemovalReasonViewModel : AnimalEventStepBaseViewModel<RemovalEvent>
    {
        public string Title { get { return "Reason"; } }

        public enum RemovalScreen
        {
            Destination = 0,
            BuyerDetails = 1,
            Summary = 2,
            DisposalMethod = 3,
        }

        public RemovalReasonViewModel(DataContext dataContext, ApplicationSettings settings)
            : base(dataContext, settings)
        {
            Sections = new List<SectionModel>();
        }

        //Reasons
        private const int RECENT_REASONS_TO_DISPLAY = 3;
        /// <summary>
        /// Sorted once in Initialise and only filtered afterwards; FilterReasons reads it without a
        /// null check.
        /// </summary>
        private List<RemovalReason> _allReasons;
        /// <summary>
        /// Stays null when there is no current herd, and FilterReasons then shows no "Recently
        /// used" section.
        /// </summary>
        private List<RemovalReason> _recentlyUsed;

        //Expose these objects to the UI
        public Herd CurrentHerd { get { return _session.CurrentHerd; } }

        public void Initialise()
        {
            _allReasons = _dataContext.RemovalReasons.GetForFate(Event.Data.RemovalType);
            _allReasons.Sort(new RemovalReasonsSortComparer());
            if (CurrentHerd != null)
            {
                _recentlyUsed = _dataContext.AnimalEvents.GetRecentRemovalReasons(CurrentHerd.AnimalGroupBPNumber, Event.Data.RemovalType, RECENT_REASONS_TO_DISPLAY);
            }
            // An empty filter gives the unfiltered view, including the recent section.
            FilterReasons(string.Empty);
        }

        public bool EnrolledInNait { get { return _session.NaitEnrolled; } }

        public List<SectionModel> Sections { get; private set; }

        /// <summary>
        /// Culled goes to Destination only when enrolled, otherwise Summary; Sold always goes to
        /// BuyerDetails; Died goes to DisposalMethod only when enrolled; any other type goes to
        /// Summary.
        /// </summary>
        public RemovalScreen NextScreen
        {
            get
            {
                switch (Event.Data.RemovalType)
                {
                    case RemovalType.Culled: return EnrolledInNait ? RemovalScreen.Destination : RemovalScreen.Summary;
                    case RemovalType.Sold: return RemovalScreen.BuyerDetails;
                    case RemovalType.Died: return EnrolledInNait ? RemovalScreen.DisposalMethod : RemovalScreen.Summary;
                    default: return RemovalScreen.Summary;
                }
            }
        }

        public RemovalType RemovalType
        {
            get
            {
                return Event.Data.RemovalType;
            }
        }

        public void FilterReasons(string filter)
        {
            Sections.Clear();
            var hasPrevious = false;
            // The recent section appears only for an exactly empty filter, so typing any text
            // leaves only the "All" section.
            if (filter == string.Empty && _recentlyUsed != null && _recentlyUsed.Any())
            {
                Sections.Add(new SectionModel { HideHeader = false, Header = "Recently used", Items = _recentlyUsed.Cast<object>().ToList() });
                hasPrevious = true;
            }
            string lowerFilter = filter.ToLower();
            // Matching is a case-insensitive substring test, so the filter "lame" matches
            // "Lameness". The "All" header is hidden when it is the only section.
            Sections.Add(new SectionModel { HideHeader = !hasPrevious, Header = "All", Items = _allReasons.Where(r => r.DescriptionSentenceCase.ToLower().Contains(lowerFilter)).Cast<object>().ToList() });
        }

        public void SelectReason(RemovalReason reason)
        {
            Event.Data.ReasonCode = reason.Code;
            Event.Data.ReasonDescription = reason.DescriptionSentenceCase;
        }

        private class RemovalReasonsSortComparer : IComparer<RemovalReason>
        {
            private readonly string NO_REASON_LABEL = "No reason";
            private readonly string OTHER_CAUSES_LABEL = "Other causes";
            private StringComparer _baseComparer = StringComparer.InvariantCultureIgnoreCase;

            public int Compare(RemovalReason x, RemovalReason y)
            {
                // The special labels are matched on DescriptionSentenceCase, but equality and the
                // final order use Description, ignoring case. "No reason" is checked before "Other
                // causes", so comparing the two puts "No reason" first.
                if (this._baseComparer.Compare(x.Description, y.Description) == 0) { return 0; }
                if (this._baseComparer.Compare(x.DescriptionSentenceCase, NO_REASON_LABEL) == 0) { return -1; }
                if (this._baseComparer.Compare(y.DescriptionSentenceCase, NO_REASON_LABEL) == 0) { return 1; }
                if (this._baseComparer.Compare(x.DescriptionSentenceCase, OTHER_CAUSES_LABEL) == 0) { return -1; }
                if (this._baseComparer.Compare(y.DescriptionSentenceCase, OTHER_CAUSES_LABEL) == 0) { return 1; }
                return this._baseComparer.Compare(x.Description, y.Description);
            }
        }
    }
}
