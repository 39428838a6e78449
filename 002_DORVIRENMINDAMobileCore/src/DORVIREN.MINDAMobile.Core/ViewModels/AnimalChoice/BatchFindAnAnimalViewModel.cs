using System.Linq;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// Finds the animal of a batch event (health, dry off, body condition score, liveweight, pregnancy diagnosis,
    /// EID): one animal per event, and an animal that already has an event in the batch is flagged.
    /// </summary>
    public class BatchFindAnAnimalViewModel : FindAnAnimalViewModel
    {
        public BatchFindAnAnimalViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public bool IsEventFromLookup => aqm.PreviousSection == MindaSection.Lookup;

        protected override FindCowResult GetFindAnimalResultInternal()
        {
            var result = base.GetFindAnimalResultInternal();

            if (_session.CurrentEventBatch?.Events.Any(e => e.AssociatedAnimals?.Any(a => a.AnimalKey == Animal.AnimalKey) == true) == true)
            {
                result |= FindCowResult.AlreadyInBatch;
            }

            return result;
        }

        public override DialogContent DialogFor(FindCowResult result)
        {
            if (result == FindCowResult.AlreadyInBatch)
            {
                return DuplicateAnimalDialog;
            }

            return base.DialogFor(result);
        }

        public DialogContent DeleteBatchItem => new DialogContent
        {
            Title = "Remove animal",
            Message = "Are you sure you want to remove this animal?",
            PositiveButtonText = "Remove",
            NegativeButtonText = "Cancel",
            Destructive = true
        };
    }
}
