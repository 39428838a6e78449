/*
 * Wraps an Android Bluetooth device so callers read its name and address, and open an insecure
 * RFCOMM socket, through one type. A null device yields null for each of these instead of
 * throwing.
 */
using Android.Bluetooth;
using Java.Util;

namespace DORVIREN.MINDAMobile.Android.Services
{
    public class BluetoothDeviceWrapper
    {
        private readonly BluetoothDevice _device;

        private BluetoothDeviceWrapper(BluetoothDevice device)
        {
            _device = device;
        }

        public string Name => _device?.Name;

        public string Address => _device?.Address;

        /// <summary>
        /// The constructor is private, so this factory is the only way to build a wrapper, and it
        /// accepts a null device.
        /// </summary>
        public static BluetoothDeviceWrapper GetWrapper(BluetoothDevice device)
        {
            return new BluetoothDeviceWrapper(device);
        }

        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(UUID uuid)
        {
            return _device?.CreateInsecureRfcommSocketToServiceRecord(uuid);
        }
    }
}
