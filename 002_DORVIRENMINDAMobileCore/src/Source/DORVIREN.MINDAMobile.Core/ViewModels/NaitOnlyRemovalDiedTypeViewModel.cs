/*
 * Lets the user pick how an animal died for a NAIT-only removal. Initialise fills OptionsList with
 * the DiedType options from the data context, and SelectDiedType writes the chosen option onto the
 * session's current event, which must be a removal event. The session is looked up from the IoC
 * container on each access.
 */
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class NaitOnlyRemovalDiedTypeViewModel
	{
		protected DataContext _dataContext;

		private ApplicationSession _session => IoC.Get<ApplicationSession>();

		public NaitOnlyEvent Event => _session.CurrentNaitOnlyEvent;

		public List<MindaEnum> OptionsList { get; private set; } = new List<MindaEnum>();

		public NaitOnlyRemovalDiedTypeViewModel(DataContext dataContext)
		{
			_dataContext = dataContext;
		}

		public void Initialise()
		{
			OptionsList = _dataContext.MindaEnums.GetOptionsForType(MindaEnumType.DiedType);
		}

		public void SelectDiedType(MindaEnum diedType)
		{
			(Event as NaitOnlyRemovalEvent).Data.DiedType = diedType;
		}

		public DialogContent SlaughteredDialog
		{
			get
			{
				return new DialogContent
				{
					Title = "Died",
					Message = "Select whether slaughtered",
				};
			}
		}
	}
}
