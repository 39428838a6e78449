/*
 * Exception carrying an EID string and the name of the device it came from.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.Events
{
	[Serializable]
	public class EidScannedParseException : Exception
	{
		public string Eid { get; }
		public string DeviceName { get; }

		/// <summary>
		/// The message names only the device; the EID is kept in the Eid property and in Data.
		/// </summary>
		public override string Message => "Failed to parse scanned EID from device " + DeviceName;

		public EidScannedParseException(string eid, string deviceName)
		{
			Eid = eid;
			DeviceName = deviceName;
			// Puts both values in Data so code that logs Exception.Data sees them without knowing
			// this type.
			Data["Eid"] = eid;
			Data["DeviceName"] = deviceName;
		}
	}
}
