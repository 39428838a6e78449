/*
 * Pairs a header with its item list to form one displayable list section.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class GenericSectionModel<T>
    {
        public string Header { get; set; }

        public List<T> Items { get; set; }

        public bool HideHeader { get; set; } = false;
    }
}
