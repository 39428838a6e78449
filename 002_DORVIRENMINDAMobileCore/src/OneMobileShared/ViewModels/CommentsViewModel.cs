using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The comments step of a calving: the birthing codes ticked for the calf.</summary>
    public class CommentsViewModel : CalvingStepViewModel
    {
        public CommentsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public void Update(BirthingCode[] comments)
        {
            Event.Data.CommentCodes = comments;
        }
    }
}
