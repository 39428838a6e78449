using System.ComponentModel;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The calf fate step of a calving; only a reared calf keeps a birth ID, production type and NAIT location.</summary>
    public class CalfFateViewModel : CalvingStepViewModel
    {
        public enum EnterCalfFateOption
        {
            Reared,
            Bobbied,
            Died,
            [Description("Sold or transferred")]
            SoldOrTransferred,
            [Description("Record temp tag")]
            RecordTemporaryTag
        }

        public CalfFateViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public void MarkAsReared()
        {
            Event.IsTempTag = false;
            Event.Data.CalfFate = CalfFate.Reared;
        }

        public void MarkAsBobbied() => MarkAsNotReared(CalfFate.Bobbied);

        public void MarkAsDied() => MarkAsNotReared(CalfFate.Died);

        public void MarkAsSold() => MarkAsNotReared(CalfFate.Sold);

        /// <summary>The calf gets a temporary tag; its fate and birth ID are recorded when the tag is resolved.</summary>
        public void MarkAsRecordTemporaryTag()
        {
            Event.IsTempTag = true;
            Event.Data.CalfFate = null;
            ResetNotRearedData();
        }

        /// <summary>Clears what only a reared calf has.</summary>
        public void ResetNotRearedData()
        {
            ClearRearedCalfDetails();
        }

        private void MarkAsNotReared(CalfFate fate)
        {
            Event.IsTempTag = false;
            Event.Data.CalfFate = fate;
            ResetNotRearedData();
        }
    }
}
