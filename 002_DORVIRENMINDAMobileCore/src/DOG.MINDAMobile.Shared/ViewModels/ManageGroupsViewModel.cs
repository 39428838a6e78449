/*
 * Lists the current herd's groups, filters them by a search text and saves which groups the user
 * is interested in. LoadGroups fills the full list and runs Filter, which raises ItemsChanged so
 * the view can redraw. SaveInterestedGroups writes the interest flags of all groups, including any
 * hidden by the filter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class ManageGroupsViewModel
	{
		DataContext _dataContext;

		List<GroupModel> _allGroups;
		public List<GroupModel> FilteredGroups;
		ApplicationSession _session => IoC.Get<ApplicationSession>();

		public bool HasLoadedGroups { get; set; }
		public string Search { get; set; }
		/// <summary>
		/// A whitespace-only search counts as no search.
		/// </summary>
		bool _isSearching => !string.IsNullOrWhiteSpace(Search);

		public Action ItemsChanged;

		readonly string TAG = $"{MobileAppConstants.TAG} {nameof(ManageGroupsViewModel)}";
		public ManageGroupsViewModel(DataContext dataContext)
		{
			_dataContext = dataContext;

			_allGroups = new List<GroupModel>();
			FilteredGroups = new List<GroupModel>();
		}
		public Herd CurrentHerd => _session.CurrentHerd;
		public string NoGroupsText => _isSearching ? "No groups match the search" : "No groups";
		/// <summary>
		/// Counts across all groups, not just the filtered ones.
		/// </summary>
		public int InterestedCount => _allGroups.Count(x => x.Interested);

		public void LoadGroups()
		{
			// With no herd the groups stay unloaded and HasLoadedGroups keeps its value.
			if (CurrentHerd == null)
			{
				return;
			}
			_allGroups = _dataContext.Groups.GetAllForHerd(CurrentHerd.AnimalGroupBPNumber);
			Filter();
			HasLoadedGroups = true;
		}

		public void SaveInterestedGroups()
		{
			_dataContext.Groups.SetInterest(CurrentHerd.AnimalGroupBPNumber, _allGroups);
		}

		public void Filter()
		{
			// Matches names by case-insensitive substring. With no search, FilteredGroups is the
			// same list instance as the full list.
			FilteredGroups = _isSearching
					? _allGroups.Where(g => g.Name.ToLowerInvariant().Contains(Search.ToLowerInvariant())).ToList()
					: _allGroups;
			ItemsChanged?.Invoke();
		}

		// Analytics

		public void AnalyticsInterestChanged(GroupModel group)
		{
			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Groups, group.Interested ? "Mark interested" : "Mark uninterested", group.Name);
		}

		public void AnalyticsManageFinished()
		{
			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Groups, "Interested groups count updated", InterestedCount.ToString());
		}
	}
}
