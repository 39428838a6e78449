/*
 * Copies a domain Group into a bindable model and defines a section of groups whose header is
 * chosen by favourite status.
 */
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class GroupModel
    {
        protected GroupModel()
        {
        }

        /// <summary>
        /// AnimalCount and Interested are not copied here and stay 0 and false until set.
        /// </summary>
        public GroupModel(Group group)
        {
            Id = group.Id;
            Name = group.Name;
            AnimalGroupBPNumber = group.AnimalGroupBPNumber;
            Status = group.Status;
            Type = group.Type;
        }
        
        public Guid Id { get; set; }
        public string Name { get; set; } = null!;
        public string AnimalGroupBPNumber { get; set; }
        public GroupStatus Status { get; set; }
        public int AnimalCount { get; set; }
        public SetType Type { get; set; }

        public bool Interested { get; set; }
    }

    public class GroupSection
    {
        public bool Interested { get; set; }
        public IEnumerable<GroupModel> Groups { get; set; }

        /// <summary>
        /// These header texts match the ones built in GroupsHomeViewModel.
        /// </summary>
        public string HeaderText => Interested ? "Favourite groups" : "Other groups";
    }
}
