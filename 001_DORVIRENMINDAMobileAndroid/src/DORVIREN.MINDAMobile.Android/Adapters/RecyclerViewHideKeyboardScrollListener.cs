namespace DORVIREN.MINDAMobile.Android.Adapters
{
	/// <summary>
	/// Scroll listener for the android RecyclerView class that hide the android keyboard when scrolling.
	/// </summary>
	public class RecyclerViewHideKeyboardScrollListener : AndroidX.RecyclerView.Widget.RecyclerView.OnScrollListener
    {
        MindaMobileBaseActivity _activity;

        public RecyclerViewHideKeyboardScrollListener(MindaMobileBaseActivity activity)
        {
            _activity = activity;
        }

        public override void OnScrollStateChanged(AndroidX.RecyclerView.Widget.RecyclerView recyclerView, int newState)
        {
            base.OnScrollStateChanged(recyclerView, newState);
            _activity.SafeRunOnUiThread(() => {
                _activity.HideKeyboard(null);
            });
        }
    }
}
