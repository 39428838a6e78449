/*
 * Holds fixed Android package and service name strings as constants, which the compiler copies
 * into any assembly that uses them.
 */
namespace DORVIREN.MINDASuite.Core.Android.Domain
{
    public static class AndroidApplicationConstants
    {
        public const string ApplicationManagerPackageName = "nz.co.minda.authentication.MindaAuthenticatorService";
        public const string LookupPackageName = "nz.co.minda.lookup";
        public const string CalvingPackageName = "nz.co.dorviren.minda";
    }
}
