// Stand-in of the Android host: Android.Bluetooth on a device with no radio. The adapter has
// no paired devices; the device host feeds scanned EIDs to the app's wand code instead.
using Java.Util;

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        private BluetoothAdapter()
        {
        }

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public ICollection<BluetoothDevice> BondedDevices => new List<BluetoothDevice>();
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        private BluetoothDevice()
        {
        }

        public string Name { get; private set; }

        public string Address { get; private set; }

        public Android.OS.ParcelUuid[] GetUuids() => null;

        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(UUID uuid) => throw new Java.IO.IOException("No Bluetooth radio");
    }

    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private BluetoothSocket()
        {
        }

        public Stream InputStream => Stream.Null;

        public Stream OutputStream => Stream.Null;

        public bool IsConnected => false;

        public void Connect() => throw new Java.IO.IOException("No Bluetooth radio");

        public void Close()
        {
        }
    }
}

namespace Android.OS
{
    public sealed class ParcelUuid : Java.Lang.Object
    {
        public ParcelUuid(Java.Util.UUID uuid)
        {
            Uuid = uuid;
        }

        public Java.Util.UUID Uuid { get; }
    }
}
