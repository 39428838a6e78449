/*
 * Reports whether the device has a usable network connection by asking the platform connectivity
 * manager for the active network on every read of IsConnected; nothing is cached.
 */
using Android.Net;
using Android.App;
using System;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDASuite.Core.Domain;

namespace DORVIREN.MINDASuite.Core.Android.Services
{
	public class ConnectivityService : IConnectivityService
	{
		public ConnectivityService ()
		{

		}
		#region [ Variables ]

		private readonly string TAG = string.Format ("{0} {1}", AppConstants.TAG, "ConnectivityService");

		#endregion[ Variables ]

		public bool IsConnected {
			get { 
				ConnectivityManager cm = (ConnectivityManager)Application.Context.GetSystemService ("connectivity");

				NetworkInfo networkInfo = cm.ActiveNetworkInfo;
				if (networkInfo != null && networkInfo.IsConnected) {
					// Only Wi-Fi and mobile data count, compared without regard to case. Any other
					// connected type returns false and has its type name logged below.
					if (networkInfo.TypeName.ToUpper () == "WIFI" || networkInfo.TypeName.ToUpper () == "MOBILE") { 
						return true;
					}
				}
				if (networkInfo != null) {
					LogHelper.Info (TAG + " IsConnected", "Active connection type: " + networkInfo.TypeName);
				}
				return false;
			}
		}
	}
}
