/*
 * Lets the user pick which of the herd's cows to mate for the event in progress. Initialise loads
 * the herd's cows-to-mate list and preselects those already on the event. AddCowsToEvent passes
 * the selection to AddContracts and adds an AssociatedCow for each newly chosen animal.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
  public class SelectCowsToMateViewModel : AnimalEventStepBaseViewModel<MatingEvent>
  {
    public SelectCowsToMateViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
    {
      CowsToMate = new List<CowToMate>();
    }

    public List<CowToMate> CowsToMate { get; set; }
    /// <summary>
    /// Not set by the constructor, so it stays null until Initialise or a caller assigns it.
    /// </summary>
    public List<CowToMate> SelectedCowsToMate { get; set; }

    public string Title => "Select animals";

    public void Initialise()
    {
      CowsToMate = _dataContext.CowsToMate.GetAll(_session.CurrentHerd.AnimalGroupBPNumber);

      SelectedCowsToMate = CowsToMate.Where(x => Event.AssociatedAnimals.Any(y => y.AnimalKey == x.AnimalKey)).ToList();
    }

    public void AddCowsToEvent()
    {
      _dataContext.CowsToMate.AddContracts(SelectedCowsToMate);

      foreach (var cow in SelectedCowsToMate)
      {
        // Matched by AnimalKey so cows already on the event are not added twice; cows left
        // unselected are not removed.
        if (!Event.AssociatedAnimals.Any(x => x.AnimalKey == cow.AnimalKey))
        {
          var associated = new AssociatedCow
          {
            Id = Guid.NewGuid(),
            EventID = _session.CurrentEvent.Id,
            AnimalKey = cow.AnimalKey,
            AnimalDisplayID = cow.AnimalDisplayID,
            AnimalManagementNumber = cow.Animal.ManagementNumber?.ToString(),
            AnimalBirthId = cow.Animal.BirthId,
            AnimalAhbId = cow.Animal.AhbId,
            AnimalEid = cow.Animal.EId,
            Warnings = Event.GetAnimalWarnings(cow.Animal)
          };

          // Each cow is inserted at the front in turn, so selecting A then B leaves B first, then
          // A, ahead of earlier animals.
          Event.AssociatedAnimals.Insert(0, associated);
        }
      }
    }
  }
}
