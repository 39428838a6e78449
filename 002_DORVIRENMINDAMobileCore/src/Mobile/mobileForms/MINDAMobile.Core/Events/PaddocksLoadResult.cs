/*
 * Paddock load outcomes; Error is 0, so an unset result reads as Error.
 */
namespace DORVIREN.MINDAMobile.Core.Events
{
    public enum PaddocksLoadResult
    {
        Error,
        NoPaddocksLoaded,
        Success
    }
}
