/*
 * Backs the first step of a herd audit, where the user names and describes it. CheckName checks
 * the trimmed name against a minimum length and against the current herd's other audits, and
 * GetDialogForResult turns a failing result into a ready-made dialog. CreateOrUpdateHerdAudit
 * either writes a changed name and description onto the session's current audit or creates, stores
 * and places a new audit in the session. All audit state lives in the shared ApplicationSession,
 * so LoadHerdAudit must run first for HasChanges to compare against the stored values. A second
 * class saves the user's group choice for that audit straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HerdAuditNameViewModel
    {
        public enum HerdAuditNameResult
        {
            AlreadyExists,
            InsufficientLength,
            Valid
        }

        private DataContext _dataContext;
        private ApplicationSettings _settings;
        /// <summary>
        /// With trimming applied first, a whitespace-only name has length 0 and fails this minimum.
        /// </summary>
        private const int _minNameLength = 1;
        public bool HasSelectedWholeHerd = false;
        /// <summary>
        /// Resolved on every access rather than held, so each read sees whatever audit the session
        /// currently holds.
        /// </summary>
        ApplicationSession _session => IoC.Get<ApplicationSession>();
        /// <summary>
        /// Validation and storage use the trimmed text, so "  ab " counts as 2 characters and is
        /// saved as "ab".
        /// </summary>
        private string _herdAuditName => HerdAuditNameDisplay.Trim();
        private string _herdAuditDescription => HerdAuditDescriptionDisplay.Trim();

        public string HerdAuditNameDisplay { get; set; } = string.Empty;
        public string HerdAuditDescriptionDisplay { get; set; } = string.Empty;

        public string CharCounterDisplay
        {
            get
            {
                // Counts the untrimmed display text, so "ab " shows "3 / 13" even though
                // validation counts 2.
                return $"{HerdAuditNameDisplay.Length} / {MaxNameLength}";
            }
        }

        public int MaxNameLength => 13;
        public int MaxDescriptionLength => 60;

        /// <summary>
        /// A 13-character trimmed name passes and a 14-character one fails; an empty description is
        /// allowed, and one of up to 60 characters passes.
        /// </summary>
        public bool IsValidAudit => (_herdAuditName.Length >= _minNameLength && _herdAuditName.Length <= MaxNameLength) && !(_herdAuditDescription.Length > MaxDescriptionLength);
        public bool CanNext => HasSelectedGroup || HasSelectedWholeHerd;
        public bool IsAnimalAdded => _session.CurrentHerdAudit != null ? _session.CurrentHerdAudit.Animals.Count > 0 : false;
        public bool HasSelectedGroup => _session.CurrentHerdAudit != null ? _session.CurrentHerdAudit.SelectedGroupId.HasValue : false;
        /// <summary>
        /// Reads CurrentHerdAudit without a null check, so it is only evaluated where an audit
        /// exists, as inside CreateOrUpdateHerdAudit.
        /// </summary>
        public bool HasChanges => _session.CurrentHerdAudit.Name != _herdAuditName || _session.CurrentHerdAudit.Description != _herdAuditDescription;
        public bool ShowDiscardDialog => _session.CurrentHerdAudit != null;
        /// <summary>
        /// Once an audit exists in the session, leaving this page is offered as deleting it rather
        /// than going back.
        /// </summary>
        public string BackButtonText => ShowDiscardDialog ? "Delete" : "Back";

        public bool ShouldShowReturnHomeDiscard
        {
            get
            {
                // If user has clicked Home in one of the steps (2-4) and this is still an in-progress herd audit show the option
                if (_session.ForceHomeNavigationSaved)
                {
                    return true;
                }

                // Or if still showing the introduction screen
                if (_settings.GetShowHerdAuditIntroductionForDevice())
                {
                    return true;
                }

                return false;
            }
        }

        public readonly DialogContent AlreadyExistsDialog = new DialogContent()
        {
            Title = "Already exists",
            Message = $"There is already an audit with this name for the herd.",
            PositiveButtonText = "OK"
        };

        /// <summary>
        /// The message is built once per instance, using Pluralise for the suffix of the
        /// minimum-length count.
        /// </summary>
        public readonly DialogContent InsufficientLengthDialog = new DialogContent()
        {
            Title = "Invalid name",
            Message = $"Herd audit names must be at least {_minNameLength} character{_minNameLength.Pluralise()}.",
            PositiveButtonText = "OK"
        };

        public readonly DialogContent DiscardDialog = new DialogContent()
        {
            Title = "Delete audit",
            Message = "Are you sure you want to delete this new herd audit?",
            NegativeButtonText = "Cancel",
            PositiveButtonText = "Delete",
            Destructive = true
        };

        public HerdAuditNameViewModel(DataContext dataContext, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            _settings = settings;
        }

        public void LoadHerdAudit()
        {
            // With no session audit both fields start empty, so a new audit begins blank.
            HerdAuditNameDisplay = _session.CurrentHerdAudit?.Name ?? string.Empty;
            HerdAuditDescriptionDisplay = _session.CurrentHerdAudit?.Description ?? string.Empty;
        }

        public void ClearSelectedGroupCache()
        {
            _session.CurrentHerdAuditSelectedGroupDataCache = null;
        }

        /// <summary>
        /// For an existing audit, the name and description are written and persisted only when
        /// HasChanges is true. The group reset under shouldUpdateGroup runs regardless and changes
        /// only the session object, since no Update follows it here. With no session audit, a new
        /// one is created, added to the store and wrapped into the session.
        /// </summary>
        public void CreateOrUpdateHerdAudit(bool isWholeHerdAudit = false, bool shouldUpdateGroup = true)
        {
            if (_session.CurrentHerdAudit != null)
            {
                // If changes were made, update the model
                if (HasChanges)
                {
                    // One timestamp feeds both the name-change and the modified dates so they
                    // match exactly.
                    var now = DateTime.Now;

                    _session.CurrentHerdAudit.Name = _herdAuditName;
                    _session.CurrentHerdAudit.Description = _herdAuditDescription;
                    _session.CurrentHerdAudit.LastNameDescriptionChangedByUserId = _settings.UserID;
                    _session.CurrentHerdAudit.LastNameDescriptionChangedDate = now;
                    _session.CurrentHerdAudit.LastModifiedByUserId = _settings.UserID;
                    _session.CurrentHerdAudit.LastModifiedDate = now;
                    _session.CurrentHerdAudit.Status = HerdAuditStatus.Editing;

                    _dataContext.HerdAudits.Update(_session.CurrentHerdAudit);
                }
                // If session already has Herd Audit data, we want to clear that selectedGroup data
                if (shouldUpdateGroup)
                {
                    _session.CurrentHerdAudit.SelectedGroupId = null;
                    // "Whole herd" marks a whole-herd audit by name only, because SelectedGroupId
                    // stays null.
                    _session.CurrentHerdAudit.GroupName = isWholeHerdAudit ? "Whole herd" : null;
                }
            }
            else
            {
                var now = DateTime.Now;
                var herdAudit = new HerdAudit()
                {
                    Id = Guid.NewGuid(),
                    Name = _herdAuditName,
                    SelectedGroupId = null,
                    GroupName = null,
                    Description = _herdAuditDescription,
                    Status = HerdAuditStatus.Editing,
                    AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                    CreatedByUserId = _settings.UserID,
                    CreatedDate = now,
                    LastNameDescriptionChangedByUserId = _settings.UserID,
                    LastNameDescriptionChangedDate = now,
                    LastModifiedByUserId = _settings.UserID,
                    LastModifiedDate = now
                };

                _dataContext.HerdAudits.Add(herdAudit);

                // From here ShowDiscardDialog is true and the back button reads "Delete", because
                // the session now holds this audit with an empty membership list.
                _session.CurrentHerdAudit = new HerdAuditWithMembership(herdAudit, new List<HerdAuditMembership>());
            }
        }

        public void LogUserConfirmedDelete()
        {
            LogHelper.Info("HerdAudit", "User confirmed delete from name page");
        }

        public void DeleteHerdAudit()
        {
            if (_session.CurrentHerdAudit != null)
            {
                // The store is keyed by herd number and audit id. Both session references are then
                // cleared, so the page returns to create mode.
                _dataContext.HerdAudits.Delete(_session.CurrentHerd.AnimalGroupBPNumber, _session.CurrentHerdAudit.Id);
                _session.CurrentHerdAudit = null;
                _session.OriginalHerdAudit = null;
            }
        }

        public HerdAuditNameResult CheckName()
        {
            // The length check comes first, so an empty name never reaches the store lookup.
            if (_herdAuditName.Length < _minNameLength)
            {
                return HerdAuditNameResult.InsufficientLength;
            }

            var targetAudit = _dataContext.HerdAudits.GetByName(_herdAuditName, _session.CurrentHerd.AnimalGroupBPNumber);
            if (targetAudit != null)
            {
                // A match is acceptable only when it is the audit being edited. Renaming audit A
                // to its own name returns Valid, while matching audit B, or any match while
                // creating, returns AlreadyExists.
                if (_session.CurrentHerdAudit == null || targetAudit.Id != _session.CurrentHerdAudit.Id)
                {
                    return HerdAuditNameResult.AlreadyExists;
                }
            }

            return HerdAuditNameResult.Valid;
        }

        public DialogContent GetDialogForResult(HerdAuditNameResult result)
        {
            switch (result)
            {
                case HerdAuditNameResult.AlreadyExists:
                {
                    return AlreadyExistsDialog;
                }
                case HerdAuditNameResult.InsufficientLength:
                {
                    return InsufficientLengthDialog;
                }
                default:
                    break;
            }

            // Valid falls through to null, meaning there is no dialog to show.
            return null;
        }

        public void EditAnalytics()
		{
			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, "Edited name or description", null);
		}

		public void SelectHerdGroupForAuditAnalytics()
		{
			// The label depends on HasSelectedWholeHerd, so the caller must set that field before
			// calling this.
			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, HasSelectedWholeHerd ? "Click_whole_herd" :  "Click_select_group", null);
		}
    }

    /// <summary>
    /// Group picker for herd audits; it keeps male animals in the list.
    /// </summary>
    public class HerdAuditSelectGroupViewModel : SelectGroupViewModel
    {
        public HerdAuditSelectGroupViewModel(DataContext dataContext) : base(dataContext)
        {
        }

        public override bool ShouldExcludeMaleAnimals => false;

        /// <summary>
        /// Takes the keys from the current event's animals, not from the audit, and is null when
        /// there is no current event.
        /// </summary>
        protected override List<int> AlreadyAddedAnimalKeys => _session.CurrentEvent?.AssociatedAnimals.Select(a => a.AnimalKey).ToList();

        public override void SelectGroup(GroupModel group)
        {
            _session.CurrentHerdAudit.SelectedGroupId = group.Id;
            _session.CurrentHerdAudit.GroupName = group.Name;
            // Clearing the cache makes the next screen reload data for the newly chosen group
            // instead of the previous one.
            _session.CurrentHerdAuditSelectedGroupDataCache = null;
            // Needs a session audit to exist; the choice is persisted at once.
            _dataContext.HerdAudits.Update(_session.CurrentHerdAudit);
			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, "Selected_group", _session.CurrentHerdAudit.GroupName);
        }
    }
}
