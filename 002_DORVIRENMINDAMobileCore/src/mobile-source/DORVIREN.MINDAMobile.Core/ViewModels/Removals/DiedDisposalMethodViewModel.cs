/*
 * Backs the disposal step for an animal that died. Initialise loads the disposal method options
 * allowed for the event's died type, and the chosen option is written straight onto the event.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class DiedDisposalMethodViewModel : AnimalEventStepBaseViewModel<RemovalEvent>
{
  public string Title => "Disposal";

  public List<MindaEnum> OptionsList { get; private set; } = [];

  public DiedDisposalMethodViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
  {
  }

  public void Initialise()
  {
    // DiedType may be null, in which case a null value is passed as the filter.
    OptionsList = _dataContext.MindaEnums.GetOptionsForType(MindaEnumType.AnimalDisposalMethod, Event.Data.DiedType?.Value);
  }

  public void SelectDisposalMethod(MindaEnum method)
  {
    Event.Data.DisposalMethod = method;
  }
}
