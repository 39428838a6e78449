/*
 * Maintains the current herd's list of cows queued for mating and keeps it in step with the
 * CowsToMate store. Initialise loads the herd's entries. Add, Delete and DeleteAll change the
 * store and the in-memory list together and raise CowsToMateChanged so views can refresh. A lookup
 * that finds a cow already on the list is reported as AlreadyAdded.
 */
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class ManageCowsToMateViewModel : FindAnAnimalViewModel
    {
        private List<CowToMate> _cowsToMate;

        public ManageCowsToMateViewModel(DataContext dataContext,
                                         ApplicationSettings settings)
            : base(dataContext, settings)
        {
            CowsToMate = new List<CowToMate>();
        }

        public List<CowToMate> CowsToMate
        {
            get => _cowsToMate;
            set
            {
                _cowsToMate = value;
                // Replacing the whole list notifies with this view model as sender, while Add and
                // Delete pass the list itself.
                CowsToMateChanged?.Invoke(this, null);

            }
        }

        public event EventHandler CowsToMateChanged;

        public override void Initialise()
        {
            base.Initialise();

            var cowsToMate = _dataContext.CowsToMate.GetAll(_session.CurrentHerd.AnimalGroupBPNumber);
            CowsToMate = cowsToMate;
        }

        public override string Title => "Animals to mate";

        public override bool CanNext => true;

        protected override FindCowResult GetFindAnimalResultInternal()
        {
            // Compares by animal key; a null Animal compares against a null key.
            if (CowsToMate.Any(x => x.AnimalKey == Animal?.AnimalKey))
            {
                return FindCowResult.AlreadyAdded;
            }

            return base.GetFindAnimalResultInternal();
        }

        public void Add(Animal animal)
        {
            var cow = new CowToMate
            {
                AnimalKey = animal.AnimalKey,
                AnimalDisplayID = GetScopeIdentifier(animal),
                AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                DateAdded = DateTime.Now,
                Animal = animal
            };

            // when the EID was scanned, the display ID should only contain the EID
            if (Scope == LookupScope.Eid && EidWasScanned)
            {
                // Resetting the flag makes the next added animal use its scope identifier unless a
                // new scan happens.
                cow.AnimalDisplayID = animal.PrimaryIdentifier;
                EidWasScanned = false;
            }
            _dataContext.CowsToMate.Add(cow);
            // Inserted at the front so the newest cow is listed first.
            CowsToMate.Insert(0, cow);
            CowsToMateChanged?.Invoke(CowsToMate, null);
        }

        public void Delete(CowToMate item)
        {
            _dataContext.CowsToMate.Delete(item);
            CowsToMate.Remove(item);
            CowsToMateChanged?.Invoke(CowsToMate, null);
        }

        public void DeleteAll()
        {
            foreach (var cow in CowsToMate)
            {
                _dataContext.CowsToMate.Delete(cow);
            }

            // Assigning a new list raises CowsToMateChanged once for the whole clear.
            CowsToMate = new List<CowToMate>();
        }
    }
}
