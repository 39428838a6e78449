/*
 * Reads the IsEdit flag from the launching intent, defaulting to false when the extra is absent,
 * before base creation runs so the flag is already set during it.
 */
using Android.OS;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android
{
    public abstract class EventStepBaseActivity : MindaNoTitleBaseActivity
    {
        public bool IsEdit { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            IsEdit = Intent.GetBooleanExtra("IsEdit", false);

            base.OnCreate(savedInstanceState);
        }
    }
}
