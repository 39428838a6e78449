/*
 * Splits groups into favourites and others by Interested; both are deferred queries, so each
 * enumeration re-reads the source and current flags.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class GroupsModel
    {
        public GroupsModel(IEnumerable<GroupModel> groups)
        {
            InterestedGroups = groups.Where(g => g.Interested);
            UninterestedGroups = groups.Where(g => !g.Interested);
        }

        public IEnumerable<GroupModel> InterestedGroups { get; private set; }
        public IEnumerable<GroupModel> UninterestedGroups { get; private set; }
    }
}
