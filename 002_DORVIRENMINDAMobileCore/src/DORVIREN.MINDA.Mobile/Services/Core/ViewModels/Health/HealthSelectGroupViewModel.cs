/*
 * Sets up group selection for health events: animals are taken out of the picker if they already
 * belong to an event in the current batch, and male animals are offered as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class HealthSelectGroupViewModel : SelectGroupViewModel
	{
		public HealthSelectGroupViewModel(DataContext dataContext) : base(dataContext)
		{
		}

		protected override List<Int32> AlreadyAddedAnimalKeys
		{
			get
			{
				// we need to process each held event
				return _session.CurrentEventBatch?.Events?.SelectMany(e => e.AssociatedAnimals.Select(a => a.AnimalKey)).ToList();
			}

		}

		public override bool ShouldExcludeMaleAnimals
		{
			get
			{
				return false;
			}
		}
	}
}
