/*
 * A calving step that loads the production type options and writes the user's pick onto the event
 * data.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
  public class CalvingProductionTypeViewModel : AnimalEventStepBaseViewModel<CalvingEvent>
  {
    public string Title => "Production";
    /// <summary>
    /// True whenever the current location number is non-null, even if it is empty.
    /// </summary>
    public bool IsLocationPopulated => Event.Data.NaitCurrentLocationNumber != null;
    public List<MindaEnum> OptionsList { get; private set; } = new List<MindaEnum>();

    public CalvingProductionTypeViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings) { }

    public void Initialise()
    {
      // OptionsList stays an empty list until Initialise runs.
      OptionsList = _dataContext.MindaEnums.GetOptionsForType(MindaEnumType.ProductionType);
    }
    public void SelectProductionType(MindaEnum productionType)
    {
      // A later selection overwrites the earlier one.
      Event.Data.ProductionType = productionType;
    }
  }
}
