/*
 * Exposes the generated Android resource constants under the app's own Resource class name.
 */
using _Microsoft.Android.Resource.Designer;

namespace DORVIREN.MINDAMobile.Android
{
    public class Resource : ResourceConstant
    {
    }
}
