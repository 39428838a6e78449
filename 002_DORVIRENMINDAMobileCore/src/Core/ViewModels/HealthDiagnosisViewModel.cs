/*
 * Builds the list of choices for the diagnosis step of a health event and applies the chosen one
 * to the events being edited. Initialise caches every diagnosis category and common treatment, and
 * Filter turns those cached lists into Sections. Select sends a diagnosis type or a common
 * treatment to its own handler. Each handler writes the choice onto every health event in the
 * current batch and onto Event. DeleteCommonTreatment removes an entry from storage and from the
 * cache, then rebuilds the sections with the last filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class HealthDiagnosisViewModel : AnimalEventStepBaseViewModel<HealthEvent>
	{
		public String Title
		{
			get
			{
				return "Diagnosis";
			}
		}

		public HealthDiagnosisViewModel(Services.DataContext dataContext, Services.ApplicationSettings settings) : base(dataContext, settings)
		{
			Sections = new List<SectionModel>();
		}

		private bool _isEdit;

		private List<CommonTreatment> _allCommonTreatments;
		private List<DiagnosisTypeCategory> _allDiagnosisTypeCategories;

		public const string CommonTreatmentsHeader = "Common treatments";

		/// <summary>
		/// Call this before Filter, Select or DeleteCommonTreatment, since Filter reads both cached
		/// lists. It stores the edit flag that Filter checks and builds the first, unfiltered
		/// sections.
		/// </summary>
		public void Initialise(Boolean isEdit)
		{
			this._isEdit = isEdit;

			this._allDiagnosisTypeCategories = _dataContext.DiagnosisTypes.GetAll();
			this._allCommonTreatments = _dataContext.CommonTreatments.GetAll();

			this.Filter(string.Empty);
		}

		public List<SectionModel> Sections { get; private set; }

		private string _lastFilter;

		/// <summary>
		/// Sections is cleared and rebuilt on each call, with the filter matched as a
		/// case-insensitive substring. An empty filter matches every name, because Contains of an
		/// empty string is true.
		/// </summary>
		public void Filter(String filter)
		{
			_lastFilter = filter;

			var lowerFilter = filter.ToLower();

			this.Sections.Clear();


			// The "No diagnosis" entry is offered when creating an event, or when editing one that
			// already has a treatment code.
			if(!_isEdit || this.IsTreatment)
			{
				this.Sections.Add(new SectionModel
						{
							HideHeader = true,
							Header = "No diagnosis",
							Items = new List<object>
								{
									new DiagnosisType { Description = "No diagnosis" }
								}
						});
			}

			// Common treatments are offered only when creating, and their section is added only if
			// at least one name matches.
			if (!_isEdit)
			{
				var commonTreatments = _allCommonTreatments.Where(x => x.Name.ToLower().Contains(lowerFilter)).ToList();
				if(commonTreatments.Any())
				{
					var ctSectionModel = new SectionModel { Header = CommonTreatmentsHeader, Items = new List<object>() };
					foreach (var ct in commonTreatments)
					{
						ctSectionModel.Items.Add(ct);
					}

					this.Sections.Add(ctSectionModel);
				}
			}
			
			foreach (var category in _allDiagnosisTypeCategories.OrderBy(c => c.Description))
			{
				// If the category name matches, the whole category is listed. Otherwise only its
				// matching types are listed, and the category is dropped if none match. For
				// example, filter "lame" against a category named "Lameness" shows every type in
				// it.
				if (category.Description.ToLower().Contains(lowerFilter))
				{
					this.Sections.Add(new SectionModel { Header = category.Description, Items = category.DiagnosisTypes.OrderBy(d => d.Description).ToList<object>() });
				}
				else
				{
					var diagnosisTypes = category.DiagnosisTypes.Where(x => x.Description.ToLower().Contains(lowerFilter)).OrderBy(d => d.Description).ToList();

					if (diagnosisTypes.Any())
					{
						var sectionModel = new SectionModel {Header = category.Description, Items = new List<object>()};

						sectionModel.Items.AddRange(diagnosisTypes);

						this.Sections.Add(sectionModel);
					}
				}
			}
		}

		/// <summary>
		/// Any item that is not a DiagnosisType is cast with "as", so an item of another type
		/// reaches SelectCommonTreatment as null.
		/// </summary>
		public void Select(Object item)
		{
			if (item is DiagnosisType)
			{
				SelectDiagnosis(item as DiagnosisType);
			}
			else
			{
				SelectCommonTreatment(item as CommonTreatment);
			}
		}

		protected void SelectCommonTreatment(CommonTreatment commonTreatment)
		{
			Services.TroubleshootingSupportService.Instance.RecordEvent(Services.EventCategory.Health, "Create health event", "Common treatment used");

			var diagnosis = _dataContext.DiagnosisTypes.GetDescription(commonTreatment.DiagnosisCode);
			var treatment = _dataContext.TreatmentTypes.GetDescription(commonTreatment.TreatmentCode);

			// Union joins the batch events with Event and removes duplicates. Event is therefore
			// updated even when it is not in the batch, and only once when it is.
			var healthEvents = _session.CurrentEventBatch.GetEventsAsType<HealthEvent>().Union(new List<HealthEvent>() {Event}).ToList();
			healthEvents.ForEach(x =>
			{
				x.UsedCommonTreatment = true;
				x.Data.DiagnosisCode = commonTreatment.DiagnosisCode;
				x.Data.DiagnosisDescription = diagnosis;
				x.Data.TreatmentCode = commonTreatment.TreatmentCode;
				x.Data.TreatmentDescription = treatment;
				x.Data.DoseAmount = commonTreatment.DoseAmount;
				x.Data.DoseUnitOfMeasure = commonTreatment.DoseUnit;
				x.Data.NumberOfDoses = commonTreatment.NumberOfDoses;
				x.Data.Frequency = commonTreatment.Frequency;
				x.Data.FrequencyInterval = commonTreatment.FrequencyInterval;
				x.Data.MilkWithholdingPeriod = commonTreatment.MilkWithholdingPeriod;
				x.Data.MilkWithholdingInDays = commonTreatment.MilkWitholdingInDays;
				x.Data.MeatWithholdingPeriod = commonTreatment.MeatWithholdingPeriod;
				x.Data.GivenBy = commonTreatment.GivenBy;
			});

			// Update last used
			commonTreatment.LastUsed = DateTime.Now;
			_dataContext.CommonTreatments.Update(commonTreatment);
		}

		protected void SelectDiagnosis(DiagnosisType type)
		{
			var healthEvents = _session.CurrentEventBatch.GetEventsAsType<HealthEvent>().Union(new List<HealthEvent> {Event}).ToList();
			healthEvents.ForEach(x =>
			{
				x.Data.DiagnosisCode = type.Code;
				x.Data.DiagnosisDescription = type.Description;
				// Choosing a plain diagnosis clears the common-treatment flag but leaves any
				// treatment and dose fields already set.
				x.UsedCommonTreatment = false;
			});
		}

		public Boolean IsTreatment
		{
			get
			{
				return !string.IsNullOrEmpty(this.BatchEventWithData.Data.TreatmentCode);	
			}
		}

		public void DeleteCommonTreatment(CommonTreatment commonTreatment)
		{
			_dataContext.CommonTreatments.Delete(commonTreatment);

			// Removing the entry from the cache lets Filter rerun with the last filter without
			// reloading from storage.
			this._allCommonTreatments.Remove(commonTreatment);

			this.Filter(_lastFilter);
		}
	}
}
