/*
 * Lets the user choose the removal type. The constructor builds OptionsList once from every
 * RemovalType value, and SelectType writes the choice onto the session's current event, which must
 * be a removal event.
 */
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class NaitOnlyRemovalTypeViewModel
	{
		private List<RemovalType> _optionsList;
		private ApplicationSession Session => IoC.Get<ApplicationSession>();
		protected ApplicationSettings Settings { get; set; }

		/// <summary>
		/// True when the session forces a discard, or when a Register or FeederCalf event has its
		/// introduction turned off for this herd and device. For any other event type, only the
		/// forced flag counts.
		/// </summary>
		public bool ShouldShowReturnHomeDiscard
		{
			get
			{
				if (Session.ForceHomeNavigationDiscard)
				{
					return true;
				}
				else if (Session.CurrentNaitOnlyEventType == NaitOnlyType.Register && !Settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.Register, Session.CurrentHerd.AnimalGroupBPNumber))
				{
					return true;
				}
				else if (Session.CurrentNaitOnlyEventType == NaitOnlyType.FeederCalf && !Settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.FeederCalf, Session.CurrentHerd.AnimalGroupBPNumber))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		public NaitOnlyRemovalTypeViewModel(ApplicationSettings settings)
		{
			_optionsList = EnumUtil.ToList<RemovalType>();
			Settings = settings;
		}

		public bool IsNaitEnrolled => Session.NaitEnrolled;

		public List<RemovalType> OptionsList => _optionsList;

		public string Title => "Removal type";

		public void SelectType(RemovalType type)
		{
			(Session.CurrentNaitOnlyEvent as NaitOnlyRemovalEvent).Data.RemovalType = type;
		}
	}
}
