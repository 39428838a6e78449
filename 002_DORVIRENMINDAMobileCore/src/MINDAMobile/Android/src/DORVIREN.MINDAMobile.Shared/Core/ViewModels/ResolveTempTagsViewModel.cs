/*
 * Loads the current herd's calving events that carry temporary tags, groups them by event date for
 * display, and lets the user pick one to resolve or delete. RecentCalvingModel wraps one
 * CalvingEvent and turns its data into display strings, while RecentCalvingDateGroupModel holds
 * the calvings that share a date. ResolveTempTagsViewModel reads the herd from the
 * ApplicationSession and writes the chosen event, dam and resolving flag back to it.
 * LoadTempTagCalvings must run before DeleteTempTag or AllTempTagsRemoved can see any calvings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class RecentCalvingDateGroupModel
	{
		public DateTime CalvingDate { get; set; }
		
		public string CalvingDateDisplay
		{
			// The stored date is converted to local time before formatting.
			get { return CalvingDate.ToLocalTime().GetDateTheWayEliLikesIt(); }
		}
		
		public List<RecentCalvingModel> Calvings { get; set; }

		public RecentCalvingDateGroupModel()
		{ 
			Calvings = new List<RecentCalvingModel>();
		}
	}
	
	public class RecentCalvingModel
	{
		public CalvingEvent Event;

		public RecentCalvingModel(CalvingEvent animalEvent)
		{
			Event = animalEvent;
		}
		
		public string DamID
		{
			// The dam is taken to be the first associated animal, and First throws if the event
			// has no associated animals.
			get { return Event.AssociatedAnimals.First().AnimalDisplayID; }
		}
		
		public string DamIDWithAnimal
		{
			get { return "Animal " + DamID; }
		}
		
		public bool CalvingDataRecorded
		{
			// True as soon as any one of sex, fate or birth ID is set. For example, an event with
			// only a birth ID counts as recorded.
			get { return (Event.Data.CalfSex == null && Event.Data.CalfFate == null && string.IsNullOrEmpty(Event.Data.BirthId)) == false; }
		}
		
		public string NoCalvingDataRecordedMessage
		{
			get { return "No calf details recorded"; }
		}
		
		public string CalfSex
		{
			get 
			{
				if (Event.Data.CalfSex == null)
					return string.Empty;
				else
					return Event.Data.CalfSex.ToString(); 	
			}
		}

		public string CalfFate
		{
			get
			{
				if (Event.Data.CalfFate == null)
					return string.Empty;
				else
					return Event.Data.CalfFate.ToString();
			}
		}
		
		public string CalfIDDisplay
		{
			get
			{
				// A birth ID is shown only for reared calves. A calf with a birth ID but any other
				// fate still shows "No birth ID".
				if (string.IsNullOrEmpty(Event.Data.BirthId) == false && Event.Data.CalfFate == Domain.Model.CalfFate.Reared)
					return Event.Data.BirthId;
				else
					return "No birth ID";
			}
		}

		public string TempTagId
		{
			get { return Event.Data.TemporaryTagIdAlphanumeric; }
		}

		public TemporaryTagColor TempTagColour
		{
			get { return Event.Data.TemporaryTagColour ?? TemporaryTagColor.White; }
		}
		
		public EventStatus Status { get { return Event.Status; } }
	}

	public class ResolveTempTagsViewModel
	{
		/// <summary>
		/// The session is resolved from the container on every access and is never cached.
		/// </summary>
		private ApplicationSession _session { get { return IoC.Get<ApplicationSession>(); } }
		private DataContext _dataContext;
		
		public bool DamIsInHerd { get; set; }
		
		public ResolveTempTagsViewModel(DataContext dataContext)
		{
			_dataContext = dataContext;
			TempTagCalvings = new List<RecentCalvingDateGroupModel>();
		}
		
		public List<RecentCalvingDateGroupModel> TempTagCalvings { get; private set; }
		
		public string Title { get { return "Resolve temp tags"; } }
		
		public void LoadTempTagCalvings()
		{
		    // With no herd selected, the list is emptied so the view shows no stale calvings.
		    if (_session.CurrentHerd == null)
		    {
				TempTagCalvings.Clear();
				return;
		    }
		    
		    // Grouping uses the exact EventDate value, so two events on the same day but at
		    // different times form separate groups. Groups are sorted by date and calvings within
		    // a group by CreatedDate. The list instance is replaced, not refilled.
		    TempTagCalvings = _dataContext.AnimalEvents.GetTempTagCalvingEvents(_session.CurrentHerd.AnimalGroupBPNumber)
										.GroupBy(x  => x.EventDate)
										.OrderBy(x => x.Key)
										.Select(x => new RecentCalvingDateGroupModel()
															{
																CalvingDate = x.Key,
														 		Calvings = x.Select(c => new RecentCalvingModel(c)).OrderBy(c => c.Event.CreatedDate).ToList()
															}).ToList();
		}
		
		public void SelectCalvingEvent(CalvingEvent calvingEvent)
		{
			_session.CurrentEvent = calvingEvent;
			// This is null when the dam is no longer in the herd.
			_session.CurrentCalvingDam = _dataContext.Animals.Get(calvingEvent.AssociatedAnimals.First().AnimalKey, getChildren: true, getEvents: false);
		    _session.IsResolvingTempTag = true;

			// The event and the resolving flag are set even when the dam is missing. Callers check
			// DamIsInHerd to decide whether to show DamNoLongerInHerdDialog.
			DamIsInHerd = _session.CurrentCalvingDam != null;
			if (!DamIsInHerd)
			{
				var e = new Exception("Resolving a temp tag with dam that is no longer in the herd.");
				LogHelper.Error("ResolveTempTagsViewModel", e);
			}

			if (calvingEvent.Data.TemporaryTagDownloaded)
				TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Calving, "Downloaded temporary tag viewed");
		}
		
		public void DeleteTempTag(RecentCalvingModel calving)
		{
			// Removal goes by reference, so the instance passed in must come from TempTagCalvings.
			// Groups that become empty are kept.
			TempTagCalvings.ForEach(e => e.Calvings.Remove(calving));
			_dataContext.AnimalEvents.Delete(calving.Event);
			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.TempTag, "Delete temp tag");
		}
		
		public bool AllTempTagsRemoved()
		{
			// Because empty groups stay in the list, this checks each group's count. It returns
			// true when there are no groups at all.
			foreach (var group in TempTagCalvings)
			{
				if (group.Calvings.Count > 0)
					return false;
			}
			
			return true;
		}
		
		public DialogContent DamNoLongerInHerdDialog
		{
			get
			{
				return new DialogContent()
				{
					Title = "Dam no longer in herd",
					Message = "The dam associated with this temp tag is no longer in your herd.",
					PositiveButtonText = "OK"
				};
			}
		}
		
		public DialogContent GetDeleteTempTagDialog(string tempTagId)
		{
			return new DialogContent()
			{
				Title = "Delete temp tag",
				Message = "Are you sure you want to delete the temp tag '" + tempTagId + "'?",
				PositiveButtonText = "Delete",
				NegativeButtonText = "Cancel",
				Destructive = true
			};
		}
	}
}
