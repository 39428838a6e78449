/*
 * Stores the free-text notes of the calving being edited: blank or whitespace-only input clears
 * them to null, and any other text is kept trimmed.
 */
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The notes step of a calving.</summary>
    public class NotesViewModel : CalvingStepViewModel
    {
        public NotesViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public void Update(string notes)
        {
            Event.Notes = string.IsNullOrWhiteSpace(notes) ? null : notes.Trim();
        }
    }
}
