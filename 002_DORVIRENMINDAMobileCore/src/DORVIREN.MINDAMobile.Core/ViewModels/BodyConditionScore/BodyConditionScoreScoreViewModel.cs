using System.Globalization;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The score step of a body condition score session: the tapped score is set on the current event,
    /// which then joins the batch (or, in the holding pen, replaces the score of the event being edited).
    /// </summary>
    public class BodyConditionScoreScoreViewModel : AnimalEventStepBaseViewModel<BodyConditionScoreEvent>
    {
        public BodyConditionScoreScoreViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public string Title => "Score";

        public void SelectScore(string score)
        {
            Event.Data.Score = decimal.Parse(score, CultureInfo.InvariantCulture);
            Event.UpdateData();
        }

        public void UpdateHoldingPenEdit()
        {
            if (_session.CurrentEventBatch?.Events.FirstOrDefault() is BodyConditionScoreEvent batchEvent && batchEvent != Event)
            {
                batchEvent.Data.Score = Event.Data.Score;
                batchEvent.UpdateData();
            }
        }
    }
}
