/*
 * Holds an outcome a test can force on a holding pen action: success, failure, or an invalid state
 * carrying a count. The static factories build each kind, and only InvalidState sets a count.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Utilities.Testing
{
    public struct ForcedHoldingPenActionResponse
    {
        public enum ResponseType
        {
            Success,
            Failure,
            InvalidState
        }

        public ResponseType Type { get; }

        public int InvalidCount { get; }

        /// <summary>
        /// invalidCount defaults to 0, so Success and Failure always report an InvalidCount of 0.
        /// </summary>
        public ForcedHoldingPenActionResponse(ResponseType type, int invalidCount = 0)
        {
            Type = type;
            InvalidCount = invalidCount;
        }

        public static ForcedHoldingPenActionResponse Success()
        {
            return new ForcedHoldingPenActionResponse(ResponseType.Success);
        }

        public static ForcedHoldingPenActionResponse Failure()
        {
            return new ForcedHoldingPenActionResponse(ResponseType.Failure);
        }

        public static ForcedHoldingPenActionResponse InvalidState(int count)
        {
            return new ForcedHoldingPenActionResponse(ResponseType.InvalidState, count);
        }
    }
}
