using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

/// <summary>
/// Changes the animal of a holding pen event being edited (the event's summary screen opens it)
/// </summary>
public class HoldingPenEditSingleAnimalViewModel : FindAnAnimalViewModel
{
	public HoldingPenEditSingleAnimalViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
	{
	}

	private HoldingPenEventModel EditEvent => _session.CurrentEditHoldingPenEvent;

	/// <summary>
	/// The animal tab that shows events of the edited event's type
	/// </summary>
	public Tab TabFromEventType
	{
		get
		{
			switch (Event?.EventType)
			{
				case EventType.Calving:
				case EventType.DIYMating:
				case EventType.NaturalMating:
				case EventType.Heat:
				case EventType.PregnancyDiagnosis:
				case EventType.DryOff:
					return Tab.Reproduction;
				case EventType.HealthRecord:
				case EventType.CompleteHealthPlan:
				case EventType.AddDose:
				case EventType.GiveDose:
					return Tab.Health;
				case EventType.BodyConditionScore:
				case EventType.Liveweight:
					return Tab.Weight;
				default:
					return Tab.Summary;
			}
		}
	}

	/// <summary>
	/// Lookup results that stop the animal being used for the edited event
	/// </summary>
	public List<FindCowResult> PrioritizedErrorResults()
	{
		var results = new List<FindCowResult> { FindCowResult.NoHerd, FindCowResult.MultipleMatches };

		switch (Event?.EventType)
		{
			case EventType.Calving:
			case EventType.DIYMating:
			case EventType.NaturalMating:
			case EventType.Heat:
			case EventType.PregnancyDiagnosis:
			case EventType.DryOff:
				results.Add(FindCowResult.IsMale);
				break;
		}

		return results;
	}

	public override void UpdateEvent(Animal animal)
	{
		if (EditEvent != null && EditEvent.AnimalKey != animal.AnimalKey)
		{
			EditEvent.AnimalWasEdited = true;
		}

		base.UpdateEvent(animal);
	}
}
