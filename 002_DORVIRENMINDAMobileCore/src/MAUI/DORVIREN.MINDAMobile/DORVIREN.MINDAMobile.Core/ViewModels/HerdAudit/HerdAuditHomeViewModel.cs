/*
 * Backs the herd audit home screen for the session's current herd. LoadHerdAudits pulls every
 * audit for that herd into a private list, and Filter narrows it by Search into
 * FilteredHerdAudits, raising ItemsChanged afterwards. Removing, resuming and cache reloading read
 * or write the shared ApplicationSession and the DataContext store. Resuming fills the session's
 * audit fields, and ReloadDataCacheFromSession then rebuilds the animal caches from them.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HerdAuditHomeViewModel
    {
        readonly string TAG = $"{MobileAppConstants.TAG} {nameof(HerdAuditHomeViewModel)}";
        private DataContext _dataContext;
        private ApplicationSettings _settings;
        private ApplicationSession _session => IoC.Get<ApplicationSession>();
        /// <summary>
        /// Replaced, not changed in place, by Filter. With no active search it is the same list
        /// object as _allHerdAudits.
        /// </summary>
        public List<HerdAuditModel> FilteredHerdAudits;
        private List<HerdAuditModel> _allHerdAudits;
        /// <summary>
        /// Upper age of the last herd audit download before ShouldDownloadHerdAudits reports that a
        /// new one is needed.
        /// </summary>
        readonly TimeSpan HerdAuditsMaxTimeBetweenDownloads = TimeSpan.FromHours(1);

        /// <summary>
        /// Fixed at false, so UnsentHerdAuditsMessage returns an empty string.
        /// </summary>
        public bool ShouldShowUploadMessage => false;
        public int HerdAuditsCount => _allHerdAudits.Count();
        public bool HasLoadedHerdAudits { get; set; }

        public string Search { get; set; }
        private bool _isSearching => !String.IsNullOrWhiteSpace(Search);

        public bool ShouldShowHerdAuditIntrodutionScreen { get { return _settings.GetShowHerdAuditIntroductionForDevice(); } }

        public HerdAuditHomeViewModel(DataContext dataContext, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            _settings = settings;
            _allHerdAudits = new List<HerdAuditModel>();
            FilteredHerdAudits = new List<HerdAuditModel>();
        }

        public Herd CurrentHerd => _session.CurrentHerd;
        public string HerdAuditsDownloadedMessage => CurrentHerd?.HerdAuditsLastDownloadedDisplay ?? string.Empty;

        public System.Action ItemsChanged;

        /// <summary>
        /// Updates the lists on screen at once. The stored audit is marked deleted on a thread-pool
        /// thread, so the method returns before the store changes.
        /// </summary>
        public void RemoveHerdAudit(Guid id)
        {
            _allHerdAudits.RemoveAll(x => x.Id == id);
            // When no search is active both fields point to one list, so this call finds nothing
            // left to remove.
            FilteredHerdAudits.RemoveAll(x => x.Id == id);

            System.Threading.ThreadPool.QueueUserWorkItem(w =>
            {
                _dataContext.HerdAudits.SetHerdAuditDeleted(id, _settings.UserID, true);
            });
        }

        public string UnsentHerdAuditsMessage
        {
            get
            {
                if (!ShouldShowUploadMessage)
                {
                    return string.Empty;
                }
                else if (HerdAuditsCount == 0)
                {
                    return $"All herd audits uploaded";
                }
                else
                {
                    // The plural "s" is added for any count other than one, e.g. 1 gives "1 unsent
                    // herd audit" and 3 gives "3 unsent herd audits".
                    return $"{HerdAuditsCount} unsent herd audit{(HerdAuditsCount == 1 ? string.Empty : "s")}";
                }
            }
        }

        /// <summary>
        /// The text differs only when audits have loaded and a search is active, so an empty result
        /// can be told apart from a herd with no audits.
        /// </summary>
        public string NoHerdAuditsMessage
        {
            get
            {
                if (!HasLoadedHerdAudits)
                {
                    return "No herd audits";
                }
                else if (!_isSearching)
                {
                    return "No herd audits";
                }
                else
                {
                    return "No herd audits match the search";
                }
            }
        }

        public void LoadHerdAudits()
        {
            // With no current herd the lists and HasLoadedHerdAudits are left as they were.
            if (CurrentHerd == null)
                return;

            _allHerdAudits = _dataContext.HerdAudits.GetAllForHerd(CurrentHerd.AnimalGroupBPNumber);
            
            Filter();

            HasLoadedHerdAudits = true;
        }

        /// <summary>
        /// Requires _session.CurrentHerd to be set, since its BP number is read here without a null
        /// check.
        /// </summary>
        public void ResumeHerdAudit(HerdAuditModel model)
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, "Resume audit");

            _session.CurrentHerdAudit = _dataContext.HerdAudits.GetHerdAuditWithMemberships(model.Id, _session.CurrentHerd.AnimalGroupBPNumber, true);

            _session.HerdAuditResumed = true;

            // The same audit is fetched a second time and kept as OriginalHerdAudit next to
            // CurrentHerdAudit.
            _session.OriginalHerdAudit = _dataContext.HerdAudits.GetHerdAuditWithMemberships(model.Id, _session.CurrentHerd.AnimalGroupBPNumber, true);
        }

        /// <summary>
        /// Matching is a case-insensitive substring test on Name, e.g. Search "north" matches
        /// "North Paddock". A blank or whitespace-only Search shows every audit.
        /// </summary>
        public void Filter()
        {
            if (!_isSearching)
            {
                FilteredHerdAudits = _allHerdAudits;
            }
            else
            {
                var lowerSearch = Search.ToLowerInvariant();
                FilteredHerdAudits = _allHerdAudits
                    .Where(g => g.Name.ToLowerInvariant().Contains(lowerSearch))
                    .ToList();
            }

            ItemsChanged?.Invoke();
        }

        public bool ShouldDownloadHerdAudits(string animalGroupBPNumber)
        {
            // Uses local time. A download 90 minutes ago gives 1.5 hours, which is more than one
            // hour, so true. Exactly one hour gives false.
            return DateTime.Now - _dataContext.Herds.Get(animalGroupBPNumber).HerdAuditsLastDownloaded > HerdAuditsMaxTimeBetweenDownloads;
        }

        public DialogContent GetRemoveHerdAuditDialog(string auditName)
        {
            return new DialogContent
            {
                Title = "Delete herd audit",
                Message = $"Are you sure you want to delete the '{auditName}' herd audit?",
                PositiveButtonText = "Delete",
                NegativeButtonText = "Cancel",
                Destructive = true,
            };
        }

        /// <summary>
        /// Both caches are cleared first, so without a current herd they stay null. The group cache
        /// is filled only when the current audit names a selected group. The herd-wide cache is
        /// filled whenever a herd is set.
        /// </summary>
        public void ReloadDataCacheFromSession()
        {
            _session.HerdAuditResumed = false;

            _session.CurrentHerdAuditDataCache = null;

            _session.CurrentHerdAuditSelectedGroupDataCache = null;

            if (_session.CurrentHerd != null)
            {
                if (_session.CurrentHerdAuditSelectedGroupDataCache == null && _session.CurrentHerdAudit != null)
                {
                    if (_session.CurrentHerdAudit.SelectedGroupId != null)
                    {
                        // Resolves the group's animal keys first, then loads those animals by id.
                        List<int> animalKeysFromGroup = _dataContext.Groups.GetAnimals((Guid)_session.CurrentHerdAudit.SelectedGroupId, _session.CurrentHerd.AnimalGroupBPNumber);
                        _session.CurrentHerdAuditSelectedGroupDataCache = _dataContext.Animals.GetWithIds(animalKeysFromGroup);
                    }
                }

                _session.CurrentHerdAuditDataCache = _dataContext.Animals
                    .GetWithIdsForHerd(_session.CurrentHerd.AnimalGroupBPNumber);
            }
        }

        /// <summary>
        /// True only when the audit names a group that GroupExists no longer finds for its herd.
        /// Audits without a group give false.
        /// </summary>
        public bool ShowGroupDeletedDialog(HerdAuditModel selectedHerdAudit)
        {
            if (selectedHerdAudit.SelectedGroupId != null)
            {
                return !_dataContext.Groups.GroupExists((Guid)selectedHerdAudit.SelectedGroupId, selectedHerdAudit.AnimalGroupBPNumber);
            }

            return false;
        }

        public void RecordAnalyticsOnGroupDeletedTapped(HerdAuditModel selectedHerdAudit)
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, "Unable to resume group deleted", selectedHerdAudit.GroupName);
        }

        public DialogContent GroupDeletedDialog
        {
            get
            {
                return new DialogContent
                {
                    Title = "Unable to resume",
                    Message = "The group selected for this audit has been deleted and audit cannot be resumed.",
                    PositiveButtonText = "OK",
                };
            }
        }
    }
}
