/*
 * Contract returning the user agent string from a method call.
 */
namespace DORVIREN.MINDAMobile.Core.Services
{
    public interface IUserAgentService
    {
        string UserAgentString();
    }
}
