using System.Runtime.InteropServices;

namespace DORVIREN.MINDAMobile.Core.Services
{
    /// <summary>
    /// Describes this app and the device it runs on, e.g. for support emails.
    /// </summary>
    public class UserAgentService : IUserAgentService
    {
        public string UserAgentString()
        {
            var version = typeof(UserAgentService).Assembly.GetName().Version;
            return $"MINDAMobile/{version} ({RuntimeInformation.OSDescription}; {RuntimeInformation.OSArchitecture}; {RuntimeInformation.FrameworkDescription})";
        }
    }
}
