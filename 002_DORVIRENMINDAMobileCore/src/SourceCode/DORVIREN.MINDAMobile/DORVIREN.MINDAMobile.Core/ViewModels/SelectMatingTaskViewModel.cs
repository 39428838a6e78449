/*
 * Offers every MatingTask value and turns the chosen one into a new mating event held in the
 * session. The two recording tasks start a DIY or natural mating event; any other task clears the
 * session's current event.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using AutoMapper;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
  public class SelectMatingTaskViewModel
  {
    private ApplicationSession _session => IoC.Get<ApplicationSession>();
    private List<MatingTask> _optionsList;
    public ApplicationSettings Settings;

    public SelectMatingTaskViewModel(ApplicationSettings settings)
    {
      _optionsList = EnumUtil.ToList<MatingTask>();
      Settings = settings;
    }

    public List<MatingTask> OptionsList => _optionsList;

    public string Title { get { return "Mating tasks"; } }

    public void SelectTask(MatingTask type)
    {
      switch (type)
      {
        case MatingTask.RecordDIYMating:
          StartEvent(EventType.DIYMating);
          break;
        case MatingTask.RecordNaturalMating:
          StartEvent(EventType.NaturalMating);
          break;

        default:
          _session.CurrentEvent = null;
          break;
      }
    }

    public void StartEvent(EventType type)
    {
      // Needs a current herd or this throws. EventDate is local midnight today converted to UTC,
      // so on a UTC+12 device it is noon UTC the previous day, and readers such as
      // LoadRecentEvents convert it back with ToLocalTime.
      _session.CurrentEvent = new MatingEvent
      {
        Id = Guid.NewGuid(),
        CreatedDate = DateTime.Now,
        EventDate = DateTime.Now.Date.ToUniversalTime(),
        Status = EventStatus.ReadyForUpload,
        AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
        AssociatedAnimals = new List<AssociatedCow>(),
        EventType = type
      };
    }

  }
}
