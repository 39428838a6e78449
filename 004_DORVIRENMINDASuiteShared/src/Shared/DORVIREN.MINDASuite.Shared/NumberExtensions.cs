namespace DORVIREN.MINDASuite.Core.Utilities
{
    public static class NumberExtensions
    {
        /// <summary>
        /// Round up the integer value to the next power of 2
        /// From https://graphics.stanford.edu/~seander/bithacks.html#RoundUpPowerOf2
        /// </summary>
        /// <param name="val">The integer to round up</param>
        /// <returns>The rounded integer</returns>
        public static int RoundUpToPowerOfTwo(this int val)
        {
            val--;
            val |= val >> 1;
            val |= val >> 2;
            val |= val >> 4;
            val |= val >> 8;
            val |= val >> 16;
            return val + 1;
        }
    }
}
