/*
 * Sets the chosen temp tag colour on the current calving event, and lists the colours that the
 * herd's other temp-tag calving events already hold so the step can show them as taken.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The temp tag colour step of a calving.</summary>
    public class TempTagColourViewModel : CalvingStepViewModel
    {
        public TempTagColourViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        /// <summary>The colours of the herd's other unresolved temp tags.</summary>
        public List<TemporaryTagColor> GetUsedColors()
        {
            // The current event is left out by Id, so its own colour never counts as used. Events
            // without a colour are skipped, and repeated colours are collapsed to one.
            return _dataContext.AnimalEvents.GetTempTagCalvingEvents(_session.CurrentHerd.AnimalGroupBPNumber)
                .Where(x => x.Id != Event.Id && x.Data.TemporaryTagColour.HasValue)
                .Select(x => x.Data.TemporaryTagColour.Value)
                .Distinct()
                .ToList();
        }

        public void Update(TemporaryTagColor colour)
        {
            Event.Data.TemporaryTagColour = colour;
        }
    }
}
