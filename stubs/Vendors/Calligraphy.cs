// Stand-in of Calligraphy (custom fonts): the app only names the namespace; fonts do not matter here.
namespace Calligraphy
{
    internal static class Marker
    {
    }
}
