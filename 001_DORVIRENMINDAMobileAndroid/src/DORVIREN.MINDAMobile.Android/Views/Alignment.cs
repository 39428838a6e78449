/*
 * Defines a two-value enumeration choosing left or right alignment for views.
 */
namespace DORVIREN.MINDAMobile.Android.Views
{
    public enum Alignment
    {
        LEFT,
        RIGHT
    }
}
