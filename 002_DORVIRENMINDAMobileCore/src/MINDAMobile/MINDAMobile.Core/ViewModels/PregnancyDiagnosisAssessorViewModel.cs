/*
 * Edits the assessor code shared by the pregnancy-diagnosis events in the current batch. Input is
 * cleaned letter by letter as it is set, then validated, and listeners are told about both the
 * cleaned value and the validation message through events. Validation stays silent while the user
 * is still typing a short code, until the code first reaches the minimum length or validation is
 * forced. EventAssessorChanged then copies the accepted value onto the current event and every
 * diagnosis event in the batch.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class PregnancyDiagnosisAssessorViewModel : AnimalEventStepBaseViewModel<PregnancyDiagnosisEvent>
    {
        private const int MIN_LENGTH = 3;

        /// <summary>
        /// Matches one uppercase letter other than A, E, I, O, U, S or Z. It is applied to single
        /// characters.
        /// </summary>
        private Regex validCharacters = new Regex(@"^(?:(?![AEIOUSZ])[A-Z])$", RegexOptions.Compiled);

        private string _assessor;
        private string _validationMessage;
        private bool _shouldValidate;

        public string Title => "Assessor";

        public string Assessor
        {
            get => _assessor;
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // The value is uppercased, then every character the regex rejects is dropped.
                    // For example, "abc1d" becomes "BCD". Null or whitespace input clears the
                    // assessor to null.
                    var builder = value.ToUpper().Where(x => validCharacters.IsMatch(x.ToString()));

                    _assessor = new string(builder.ToArray());
                }
                else
                    _assessor = null;

                UpdateValidation();

                // Listeners receive the cleaned value, which can differ from what was typed.
                AssessorValueChanged?.Invoke(this, _assessor);
            }
        }

        /// <summary>
        /// Compares against string.Empty, so it is false while the message is still null, before
        /// any validation has run.
        /// </summary>
        public bool CanNext => ValidationMessage == string.Empty;

        public string ValidationMessage
        {
            get => _validationMessage;
            private set
            {
                _validationMessage = value;
                ValidationChanged?.Invoke(this, _validationMessage);
            }
        }

        public event EventHandler<string> AssessorValueChanged;

        public event EventHandler<string> ValidationChanged;

        private System.Collections.Generic.List<PregnancyDiagnosisEvent> Events => _session.CurrentEventBatch.GetEventsAsType<PregnancyDiagnosisEvent>();

        public PregnancyDiagnosisAssessorViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
            Initialise();
        }

        /// <summary>
        /// Prefers the assessor already on the batch's first diagnosis event, so later events in a
        /// batch inherit it, and falls back to the current event's value. Setting Assessor here
        /// also cleans the value and raises its events.
        /// </summary>
        public new void Initialise()
        {
            var events = _session.CurrentEventBatch.GetEventsAsType<PregnancyDiagnosisEvent>();
            if (events != null && events.Any())
            {
                Assessor = events.First().Data.Assessor;
            }
            else
            {
                Assessor = Event.Data.Assessor;
            }

            UpdateValidation();
        }

        public void UpdateValidation(bool force = false)
        {
            if (force)
            {
                _shouldValidate = true;
            }

            // An empty assessor is never reported as invalid, so CanNext is true with no assessor
            // set.
            if (string.IsNullOrEmpty(Assessor))
            {
                ValidationMessage = "";
                return;
            }

            // Once true, this stays true. After a code has reached three letters, shortening it
            // shows the length error. For example, "B" and "BC" show nothing, "BCD" is checked
            // against the participant-code pattern, and going back to "BC" then reports the
            // minimum length.
            _shouldValidate = _shouldValidate || ( Assessor.Length >= MIN_LENGTH );
            if (_shouldValidate == false)
            {
                ValidationMessage = "";
                return;
            }

            if (Assessor.Length < MIN_LENGTH)
            {
                ValidationMessage = $"{nameof(PregnancyDiagnosisEventData.Assessor)} must be at least {MIN_LENGTH} characters";
            }
            else if (!DomainHelper.BirthIDPrefixRegex.IsMatch(Assessor))
            {
                ValidationMessage = nameof(PregnancyDiagnosisEventData.Assessor) + " must be a valid participant code";
            }
            else
                ValidationMessage = string.Empty;
        }

        /// <summary>
        /// Brings every diagnosis event in the batch onto the same assessor, and updates only the
        /// ones that differ.
        /// </summary>
        public void EventAssessorChanged()
        {
            if (Event != null)
                Event.Data.Assessor = Assessor;
            if (this.Events != null)
            {
                foreach (var pdEvent in this.Events)
                {
                    if (pdEvent.Data.Assessor != this.Assessor)
                    {
                        pdEvent.Data.Assessor = this.Assessor;
                    }
                }
            }
        }
    }
}
