using System.ComponentModel;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The calf sex step of a calving; it can also leave the calf's details out or mark the calf as temp tagged.</summary>
    public class CalfSexViewModel : CalvingStepViewModel
    {
        public enum EnterCalfSexOption
        {
            Heifer,
            Bull,
            [Description("Do not record calf details")]
            DoNotRecordDetails,
            [Description("Record temp tag")]
            MarkAsTempTag
        }

        public CalfSexViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public void MarkAsHeifer() => SetSex(CalfSex.Heifer);

        public void MarkAsBull() => SetSex(CalfSex.Bull);

        /// <summary>The calving is recorded against the dam with no calf details.</summary>
        public void MarkAsDoNotRecordDetails()
        {
            Event.IsTempTag = false;
            Event.Data.CalfSex = null;
            Event.Data.CalfFate = null;
            ClearRearedCalfDetails();
        }

        /// <summary>The calf gets a temporary tag; its sex, fate and birth ID are recorded when the tag is resolved.</summary>
        public void MarkAsTempTag()
        {
            Event.IsTempTag = true;
            Event.Data.CalfSex = null;
            Event.Data.CalfFate = null;
            ClearRearedCalfDetails();
        }

        private void SetSex(CalfSex sex)
        {
            Event.IsTempTag = false;
            Event.Data.CalfSex = sex;
        }
    }
}
