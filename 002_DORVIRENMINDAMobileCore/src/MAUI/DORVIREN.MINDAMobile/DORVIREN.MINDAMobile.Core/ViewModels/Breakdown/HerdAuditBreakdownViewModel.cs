/*
 * Builds the animal list for a herd audit breakdown screen, either from a membership list already
 * placed in the session or, when none is set, from cached herd animals that have no live record in
 * the current audit. ReloadSummaryDataFromSession fills the list and raises AnimalsLoaded, the
 * edit methods put the chosen animal into the session, and the scroll helpers map between rows and
 * items. CreateFinalValidatedGroupName must run before CreateGroup, because CreateGroup names the
 * group with FinalGroupName. CreateGroup then saves the listed animal keys as a pick-your-own
 * group and raises CreatedGroup.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using static DORVIREN.MINDAMobile.Core.Domain.DomainHelper;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HerdAuditBreakdownViewModel
    {
        DataContext _dataContext;
        ApplicationSettings _settings;
        ApplicationSession _session;
        List<HerdAuditAnimalModel> _herdAuditBreakdown = new List<HerdAuditAnimalModel>();
        List<HerdAuditMembership> _animalList;

        public HerdAuditBreakdownViewModel(DataContext dataContext, ApplicationSettings settings, ApplicationSession session)
        {
            _dataContext = dataContext;
            _settings = settings;
            _session = session;
        }

        public string Title => _session.HerdAuditBreakdownTitle;
        public string NameLabel => "Name";
        public string NameDisplay => _session.CurrentHerdAudit?.Name;
        /// <summary>
        /// Base name for a new group. CreateFinalValidatedGroupName may add a numeric suffix to it.
        /// </summary>
        string GroupName => NameDisplay + " " + Title;
        public string FinalGroupName { get; private set; }
        public string ToastText => $"\"{FinalGroupName}\" group created";
        public bool IsEmpty => HerdAuditBreakdown.Count == 0;
        public string IsEmptyText => "No animals in this list";
        public Action AnimalsLoaded { get; set; }
        public Action CreatedGroup { get; set; }
        public Action FinalGroupNameValidated { get; set; }

        /// <summary>
        /// Each access returns a new copy. Callers can reorder or change that list without
        /// affecting the stored one, but each call builds a fresh list.
        /// </summary>
        public List<HerdAuditAnimalModel> HerdAuditBreakdown { get { return _herdAuditBreakdown.ToList(); } }

        public void ReloadSummaryDataFromSession()
        {
            if (_session.CurrentHerdAuditBreakdownAnimals != null)
            {
                if (_session.CurrentHerdAuditBreakdownAnimals.Count > 0)
                {
                    _animalList = _session.CurrentHerdAuditBreakdownAnimals;

                    // The state of the first membership decides the branch for the whole list.
                    // State 0 uses membership data alone, sorted by entered id. Any other state
                    // joins each membership to its cached animal by AnimalKey.
                    if (_session.CurrentHerdAuditBreakdownAnimals.First().HerdAuditAnimalState == 0)
                    {
                        _herdAuditBreakdown = _animalList
                            .Select(x => new HerdAuditAnimalModel(x))
                            .OrderBy(o => o.HerdAuditEnteredId)
                            .ToList();
                    }
                    else
                    {
                        // First throws if a membership has no cached animal with the same key. The
                        // result is sorted by primary identifier, or by secondary identifier when
                        // the primary is null.
                        _herdAuditBreakdown = _animalList
                            .Select(x => new HerdAuditAnimalModel(_session.CurrentHerdAuditDataCache.Where(c=>c.AnimalKey == x.AnimalKey).First(), x))
                            .OrderBy(x => x.PrimaryIdentifier ?? x.SecondaryIdentifier, new IdComparer())
                            .ToList();
                    }
                }
                else
                {
                    _herdAuditBreakdown = new List<HerdAuditAnimalModel>();
                }

            } else
            {
                // With no session list, the breakdown lists cached animals that have no
                // non-deleted audit record. The cache is the selected group's cache when a group
                // is set. For example, with cache keys 1, 2 and 3, a live record for 2 and a
                // deleted record for 3, animals 1 and 3 are listed.
                List<AnimalWithIds> pyoItems;
                if (_session.CurrentHerdAudit.SelectedGroupId != null)
                {
                    pyoItems = _session.CurrentHerdAuditSelectedGroupDataCache
                        .Where(x => !_session.CurrentHerdAudit.Animals.Any(a => !a.Deleted && a.AnimalKey == x.AnimalKey)).ToList();
                }
                else
                {
                    pyoItems = _session.CurrentHerdAuditDataCache
                        .Where(x => !_session.CurrentHerdAudit.Animals.Any(a => !a.Deleted && a.AnimalKey == x.AnimalKey)).ToList();
                }

                if (pyoItems.Count > 0)
                {
                    _herdAuditBreakdown = pyoItems
                        .Select(x => new HerdAuditAnimalModel(x, new HerdAuditMembership() { AnimalKey = x.AnimalKey }))
                        .OrderBy(x => x.PrimaryIdentifier ?? x.SecondaryIdentifier, new IdComparer())
                        .ToList();
                }
                else
                {
                    _herdAuditBreakdown = new List<HerdAuditAnimalModel>();
                }
            }
            
            // Raised on every path, including when the list ends up empty.
            AnimalsLoaded?.Invoke();
        }

        public void EditFoundHerdAuditAnimal(int? animalKey)
        {
            // animalKey must be non-null, and the key must exist in both the data cache and the
            // audit's animals. Otherwise Value or First throws.
            var animalIdModel = _session.CurrentHerdAuditDataCache.Where(x => x.AnimalKey == animalKey.Value).First();

            _session.CurrentHerdAuditAnimal = _session.CurrentHerdAudit.Animals
                .Where(x => x.AnimalKey == animalKey.Value)
                .Select(x => new HerdAuditAnimalModel(animalIdModel, x))
                .First();
            TrackBreakdownEdit();
        }

        /// <summary>
        /// Not-found animals are matched by membership Id instead of AnimalKey, and they are built
        /// without cached animal data.
        /// </summary>
        public void EditNotFoundHerdAuditAnimal(Guid animalId)
        {
            _session.CurrentHerdAuditAnimal = _session.CurrentHerdAudit.Animals
                .Where(x => x.Id == animalId)
                .Select(x => new HerdAuditAnimalModel(x)).First();
            TrackBreakdownEdit();
        }

        public void TrackBreakdownEdit()
        {
            TroubleshootingSupportService.Instance.RecordEvent(
                EventCategory.HerdAudit,
                "Breakdown",
                $"Edit {Title.ToLower()} animal");
        }
        
        /// <summary>
        /// An empty list gives null. A non-empty list requires topViewRowNumber to be from 0 to
        /// Count-1, or the indexer throws.
        /// </summary>
        public HerdAuditAnimalModel GetListScrollPosition(int topViewRowNumber)
        {
            if (HerdAuditBreakdown.Count == 0)
            {
                return null;
            }

            return HerdAuditBreakdown[topViewRowNumber];
        }

        /// <summary>
        /// Matching by Id rather than by reference lets an item remembered before a reload be found
        /// among the newly built models. Returns -1 when it is absent.
        /// </summary>
        public int GetPositionOf(HerdAuditAnimalModel listScrollItem)
        {
            HerdAuditAnimalModel existingBreakdownItem = HerdAuditBreakdown.Where(x => x.Id == listScrollItem.Id).FirstOrDefault();

            if (existingBreakdownItem == null)
            {
                return -1;
            }

            return HerdAuditBreakdown.IndexOf(existingBreakdownItem);
        }

        public void ClearBreakdownSessionItems()
        {
            // Once this is cleared, the next reload takes the path that lists unrecorded animals.
            _session.CurrentHerdAuditBreakdownAnimals = null;
            _session.HerdAuditBreakdownTitle = null;
        }

        public void CreateGroup()
        {
            // Gives the group fresh database and entity ids and marks it ready for upload, under
            // the current herd's group number.
            var group = new Group
            {
                DatabaseId = Guid.NewGuid(),
                Id = Guid.NewGuid(),
                Name = FinalGroupName,
                Status = GroupStatus.ReadyForUpload,
                Type = SetType.PickYourOwn,
                AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber
            };
            // Listed animals without a key are left out of the group.
            List<int> animalKeys = HerdAuditBreakdown
                .Where(x => x.AnimalKey != null)
                .Select(x => x.AnimalKey.Value)
                .ToList();
            _dataContext.Groups.CreateGroupFromAnimalKeys(group, animalKeys);

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"{Title} breakdown group created");
            
            CreatedGroup?.Invoke();
        }

        public DialogContent CreateGroupConfirmationDialog
        {
            get
            {
                return new DialogContent
                {
                    Title = "Create group",
                    Message = $"Are you sure you want to create group \"{FinalGroupName}\"?",
                    PositiveButtonText = "Create",
                    NegativeButtonText = "Cancel",
                    Destructive = false,
                };
            }
        }

        /// <summary>
        /// Fetches existing pick-your-own groups whose names start with GroupName, then adds (1),
        /// (2) and so on until the name is unused. For example, if "X Missing" and "x missing(1)"
        /// exist, the result is "X Missing(2)".
        /// </summary>
        public void CreateFinalValidatedGroupName()
        {
            List<Group> allGroups = _dataContext.Groups
                .GetAllStartsWithNameByType(GroupName, SetType.PickYourOwn, _session.CurrentHerd.AnimalGroupBPNumber);
            if (allGroups != null && allGroups.Count > 0)
            {
                int num = 0;
                string name = GroupName;
                while (GroupNameExists(name, allGroups))
                {
                    num++;
                    name = $"{GroupName}({num})";
                }

                FinalGroupName = name;
            }
            else
            {
                FinalGroupName = GroupName;
            }

            FinalGroupNameValidated?.Invoke();
        }

        private bool GroupNameExists(string groupName, List<Group> groups)
        {
            // Compares in lower case, so names that differ only in case count as duplicates.
            Group match = groups.FirstOrDefault(x => x.Name.ToLower() == groupName.ToLower());

            return match != null;
        }



    }
}
