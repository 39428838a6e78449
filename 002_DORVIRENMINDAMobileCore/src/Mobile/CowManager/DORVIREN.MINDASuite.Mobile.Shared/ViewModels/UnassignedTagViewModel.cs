/*
 * Holds a tag number and exposes it as text for display.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class UnassignedTagViewModel
    {
        public int Tag { get; set; }

        public string TagText => Tag.ToString();
    }
}
