using Android.Content;
using Android.Util;
using Android.Views;

namespace DORVIREN.MINDAMobile.Android.Views
{
    /// <summary>
    /// The marker at the left of a farm walk row: a dot on the line joining the paddocks of the walk. Where the row
    /// sits in the walk decides which ends of the line it draws; the dot is filled once the paddock has a cover, and a
    /// paddock out of rotation is marked as such.
    /// </summary>
    public class FarmWalkProgressMarker : View
    {
        public enum FarmWalkProgressType
        {
            /// <summary>The only paddock: a dot with no line.</summary>
            Loner,
            /// <summary>The first paddock: the line goes down from the dot.</summary>
            Top,
            /// <summary>A paddock between others: the line goes through the dot.</summary>
            Normal,
            /// <summary>The last paddock: the line comes down to the dot.</summary>
            Bottom
        }

        public FarmWalkProgressMarker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FarmWalkProgressType Position { get; set; }

        public bool OutOfRotation { get; set; }

        public bool ValueIsSet { get; set; }
    }
}
