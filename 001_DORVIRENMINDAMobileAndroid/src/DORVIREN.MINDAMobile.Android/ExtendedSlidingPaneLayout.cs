/*
 * Wraps a sliding pane layout so sliding can be switched off. While SlidingEnabled is false, it
 * intercepts every touch and forwards it to its second child instead of sliding. While it is true,
 * touches go to the base layout, and any exception from base touch handling is logged and the
 * event is reported as unhandled.
 */
using System;
using AndroidX.SlidingPaneLayout.Widget;
using Android.Content;
using Android.Util;
using Android.Views;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Views;

public class ExtendedSlidingPaneLayout : SlidingPaneLayout
{
    public ExtendedSlidingPaneLayout(Context context) : base(context) { }

    public ExtendedSlidingPaneLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

    public ExtendedSlidingPaneLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

    public bool SlidingEnabled { get; set; }

    public override bool OnInterceptTouchEvent(MotionEvent? ev)
    {
        // Intercepting everything while sliding is disabled sends each gesture to OnTouchEvent,
        // which then hands it to the second child.
        return !SlidingEnabled || base.OnInterceptTouchEvent(ev);
    }

    public override bool OnTouchEvent(MotionEvent? e)
    {
        if (!SlidingEnabled && GetChildAt(1) is not null)
        {
            GetChildAt(1).DispatchTouchEvent(e);
            return true;
        }

        try
        {
            return base.OnTouchEvent(e);
        }
        catch (Exception ex)
        {
            LogHelper.Error(nameof(ExtendedSlidingPaneLayout), new Exception($"Error in {nameof(OnTouchEvent)}. [ChildCount={ChildCount}][RawPosition=({e!.RawX},{e!.RawY})]", ex));
            return false;
        }
    }
}
