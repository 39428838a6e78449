/*
 * Plain mutable struct holding colour channels as ushort values, plus a hex string.
 */
namespace DORVIREN.MINDASuite.Core.Utilities
{
    public struct Colour
    {
        public ushort red;
        public ushort green;
        public ushort blue;
        public ushort alpha;
        public string hex;
    }
}
