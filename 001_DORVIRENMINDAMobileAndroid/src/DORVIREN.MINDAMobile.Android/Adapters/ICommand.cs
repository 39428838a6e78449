/*
 * Declares a contract exposing one read-only command name for implementers.
 */
namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public interface ICommand
    {
        string CommandName { get; }
    }
}
