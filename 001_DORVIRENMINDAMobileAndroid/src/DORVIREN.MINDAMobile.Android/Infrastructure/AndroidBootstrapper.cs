/*
 * Configures the app's TinyIoC container for Android. The shared registrations run first. On
 * devices below SDK 21 it then limits which properties the container may inject. Next it registers
 * the Android versions of the settings, connectivity, database, notification, threading and email
 * services. Last, it scans every loaded assembly for analytics provider classes whose SDK
 * requirement the device meets and registers them together.
 */
using System;
using System.Linq;
using System.Reflection;
using Android.Transitions;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Util;
using DORVIREN.MINDAMobile.Android.Components;
using DORVIREN.MINDAMobile.Android.Services;
using DORVIREN.MINDAMobile.Android.Utilities;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Core.Components;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Android.Services;
using DORVIREN.MINDASuite.Core.Services;
using TinyIoC;

namespace DORVIREN.MINDAMobile.Android.Infrastructure
{
    public class AndroidBootstrapper : SharedBootstrapper
    {
        private readonly string TAG = string.Format("{0} {1}", MobileAppConstants.TAG, nameof(AndroidBootstrapper));

        public override AppOsType GetAppOsType()
        {
            return AppOsType.Android;
        }

        protected override void RegisterTypes()
        {
            Log.Info(TAG, "Registering types with IoC container.");

            // The shared registrations run before the Android ones, so any type registered again
            // below replaces the shared entry.
            base.RegisterTypes();

            // The property rules are set only on SDK levels below 21; newer devices keep the
            // container's default property resolution.
            if ((int)Build.VERSION.SdkInt < 21)
            {
                var brokenIoCTypes = new List<Type> {
                    typeof (Transition)
                };

                var brokenIoCProperties = new List<(Type Type, string Name)>
                {
                    (typeof (Activity), "ContentTransitionManager"),
                    (typeof (Activity), "MediaController")
                };

                // Returning false makes the container skip a property. A property is skipped if
                // its type is Transition. It is also skipped if it is named
                // ContentTransitionManager or MediaController on Activity or any subclass, since
                // IsAssignableFrom matches derived reflected types.
                TinyIoCContainer.Current.PropertyPredicate = delegate(PropertyInfo arg)
                {
                    return !brokenIoCTypes.Contains(arg.PropertyType) &&
                           brokenIoCProperties.Any(x => x.Type.IsAssignableFrom(arg.ReflectedType) && x.Name == arg.Name) == false;
                };
            }

            // Registered as a ready-made instance, so every resolve returns this same settings
            // object.
            TinyIoCContainer.Current.Register<ISettingsService>(new AndroidSettingsService("nz.co.minda"));
            TinyIoCContainer.Current.Register<IConnectivityComponent, AndroidConnectivityComponent>().AsSingleton();
            TinyIoCContainer.Current.Register<AndroidBluetoothService>().AsSingleton();
            TinyIoCContainer.Current.Register<IDatabaseDefinition, AndroidDatabaseDefinition>().AsSingleton();
            TinyIoCContainer.Current.Register<AndroidItemBadgeHelper>().AsSingleton();

            TinyIoCContainer.Current.Register<MindaAndroidNotificationComponent>().AsSingleton();
            TinyIoCContainer.Current.Register<CustomDialogBase, CustomDialog>();

            TinyIoCContainer.Current.Register<ThreadHelper, AndroidThreadHelper>().AsSingleton();
            TinyIoCContainer.Current.Register<EmailHelper, AndroidEmailHelper>().AsSingleton();

            // A class passes only if each SupportedInSdkVersion attribute on it is at or below the
            // device SDK. A class with no attribute passes, because All is true on an empty set.
            // For example, FirebaseAnalyticsProvider is marked 21, so it is left out on SDK 19 and
            // included on 21 or higher.
            var types =
                AppDomain.CurrentDomain.GetAssemblies()
                    .ToList()
                    .SelectMany(s => s.GetTypes())
                    .Where(x =>
                    {
                        //FirebaseAnalyticsProvider uses Firebase.Analyics
                        // >= SDK 21, to prevent a crash when the type is registered.
                        return typeof(IAnalyticsProvider).IsAssignableFrom(x)
                        && x.IsClass
                        //only add analytics providers that's supported as safety if naming changes
                        && x.GetCustomAttributes(typeof(SupportedInSdkVersionAttribute), false).Cast<SupportedInSdkVersionAttribute>().All(a => a.SdkVersion <= (int)Build.VERSION.SdkInt);
                    }).ToArray();
            // RegisterMultiple lets consumers resolve every matching provider together as a
            // collection.
            TinyIoCContainer.Current.RegisterMultiple<IAnalyticsProvider>(types);
        }
    }
}
