/*
 * Keeps a Bluetooth serial (SPP) link open to a paired wand, feeds the characters it receives into
 * an EID decoder, and republishes scanned EIDs and connection status changes. SetDevice and
 * StartService queue a ConnectToDevice loop as a continuation of the previous connect task, so a
 * new loop starts only after the earlier one has ended. The loop opens an RFCOMM socket and
 * connects it, then starts a read task and a keepalive task under a per-connection token linked to
 * the service token. Those tasks report failure through the shared _socketError flag, which the
 * loop checks on each pass so it can close the connection and reconnect. If opening or connecting
 * keeps failing past its retry window, the service reports ConnectionFailed, stops and forgets the
 * device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Java.IO;
using Java.Util;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Services
{
    public class AndroidBluetoothService : IDisposable
    {
        #region Constants

        /// <summary>
        /// Opening and connecting each get a 120-second window measured from their own start
        /// timestamps; once a window is exceeded, ConnectToDevice aborts.
        /// </summary>
        private static readonly TimeSpan OpenSocketRetryTime = TimeSpan.FromSeconds(120);
        private static readonly TimeSpan ConnectRetryTime = TimeSpan.FromSeconds(120);
        /// <summary>
        /// Intervals are milliseconds passed to Thread.Sleep.
        /// </summary>
        private const int OpenSocketRetryInterval = 500;
        private const int ConnectRetryInterval = 500;
        private const int ConnectionMonitorInterval = 1000;
        private const int KeepaliveInterval = 2000;
        private const int ReadRetryInterval = 100;
        /// <summary>
        /// ReadData gives up after 5 consecutive failed reads and KeepAlive after 3 consecutive
        /// failed writes; any success resets its count.
        /// </summary>
        private const int ReadMaxRetryCount = 5;
        private const int KeepaliveMaxRetryCount = 3;
        private const string GallagherHR3PingCommand = "p";

        private readonly ApplicationSettings _settings;
        private readonly EidDecoderService _eidDecoderService;
        
        // Registered UUID for SPP profile
        private readonly UUID SppUuid = UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");

        #endregion

        #region Private Variables

        private BluetoothAdapter _adapter;
        private BluetoothDeviceWrapper _device;
        private BluetoothSocket _socket;
        private InputStreamReader _reader;
        private BufferedReader _readBuffer;
        private OutputStreamWriter _writer;
        private BufferedWriter _writeBuffer;

        /// <summary>
        /// Replaced on every StartService, because a cancelled source can't be reused; cancelling
        /// it ends the connect loop and, through the linked connection token, the read and
        /// keepalive tasks.
        /// </summary>
        private CancellationTokenSource _serviceTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Scoped to one connected socket; cancelled by CloseConnection and again before each new
        /// connection starts its tasks.
        /// </summary>
        private CancellationTokenSource _connectionTokenSource = new CancellationTokenSource();
        private Task _readThread;
        private Task _writeThread;
        private Task _connectTask;

        private DateTime _openSocketStartTime;
        private DateTime _connectStartTime;
        private DateTime _connectedTimestamp = DateTime.MinValue;
        private int _readRetryCount;
        private int _keepaliveRetryCount;

        /// <summary>
        /// Set by ReadData or KeepAlive when they give up; ConnectToDevice reacts to it, and
        /// CloseConnection clears it.
        /// </summary>
        private bool _socketError;
        private bool _started;
        /// <summary>
        /// Lets status events raised after the device has been cleared, as in SetDevice(null),
        /// still carry the wand's name.
        /// </summary>
        private string _previousDeviceName;
        /// <summary>
        /// True from SetDevice until the first successful connect, so the troubleshooting log can
        /// tell "Connected" from "Reconnected".
        /// </summary>
        private bool _newConnection;

        private WandConnectionStatus _wandConnectionStatus;

        #endregion
        
        #region Events

        public event EventHandler<WandConnectionStatusChangedEventArgs> WandConnectionStatusChangedEvent;

        public event EventHandler<EidScannedEventArgs> EidScannedEvent;

        #endregion

        /// <summary>
        /// Decoder handlers are attached before the saved wand is restored, because SetDevice
        /// starts connecting straight away.
        /// </summary>
        public AndroidBluetoothService(ApplicationSettings settings)
        {
            _adapter = BluetoothAdapter.DefaultAdapter;
            _settings = settings;
            _eidDecoderService = new EidDecoderService();
            _eidDecoderService.EidScannedEvent += (s, e) =>
            {
                LogHelper.Verbose("AndroidBluetoothService", "EID scanned: " + e.Eid);
                EidScannedEvent?.Invoke(s, e);
            };
            _eidDecoderService.EidScanFailedEvent += (s, e) =>
            {
                // Parse failures are only logged; they are not passed on to subscribers.
                LogHelper.Error("AndroidBluetoothService", new EidScannedParseException(e, SelectedDeviceName));
            };

            // Load previously connected device, if there is one
            if (_settings.SelectedWandIdentifier != null)
            {
                var foundDevice = _adapter.BondedDevices.SingleOrDefault(x => x.Address == _settings.SelectedWandIdentifier);
                SetDevice(BluetoothDeviceWrapper.GetWrapper(foundDevice));
            }

            WandConnectionStatusChangedEvent += AndroidBluetoothService_WandConnectionStatusChangedEvent;
        }

        private void AndroidBluetoothService_WandConnectionStatusChangedEvent(object sender, WandConnectionStatusChangedEventArgs e)
        {
            // The status setter raises the event on every assignment, so only real transitions are
            // recorded.
            if (!e.Changed)
            {
                return;
            }

            switch (e.NewStatus)
            {
                case WandConnectionStatus.Connected:
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.EidReader, _newConnection ? "Connected" : "Reconnected", e.WandName);
                    break;
                case WandConnectionStatus.Disconnected:
                case WandConnectionStatus.ConnectionFailed:
                    // Example: connected at 10:00:00 and disconnected at 10:02:30 records 150.
                    var connectDurationSeconds = Convert.ToInt64((DateTime.Now - _connectedTimestamp).TotalSeconds);
                    string abortReason = e.NewStatus == WandConnectionStatus.Disconnected ? "Disconnected" : "Connection failed";
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.EidReader, "Seconds connected", connectDurationSeconds.ToString());
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.EidReader, abortReason, e.WandName);
                    break;
            }
        }

        /// <summary>
        /// The name of the currently selected device, or <c>null</c> 
        /// if no device is selected.
        /// </summary>
        public string SelectedDeviceName => _device?.Name;

        /// <summary>
        /// The setter always raises the event and marks whether the value actually changed; the
        /// name falls back to the previous device's name once the current device is cleared.
        /// </summary>
        public WandConnectionStatus WandConnectionStatus
        {
            get => _wandConnectionStatus;
            private set
            {
                var oldStatus = _wandConnectionStatus;
                _wandConnectionStatus = value;
                WandConnectionStatusChangedEvent?.Invoke(this,
                    new WandConnectionStatusChangedEventArgs(SelectedDeviceName ?? _previousDeviceName, WandConnectionStatus, WandConnectionStatus != oldStatus));
            }
        }

        /// <summary>
        /// Returns true if it would be reasonable to show a banner on the
        /// home page. This is the case if the wand was connected and scanning with
        /// in the last 2 days.
        /// </summary>
        public bool ShouldShowBanner
        {
            // DateTime.Today is midnight, so any last-connect time from midnight two days earlier
            // onward counts.
            get { return _settings.WandLastConnectDate >= DateTime.Today.AddDays(-2); }
        }

        /// <summary>
        /// Returns a list of <see cref="BluetoothDeviceWrapper"/> which represent the
        /// available paired devices that contain the SPP (Serial Port Profile) service.
        /// </summary>
        public List<BluetoothDeviceWrapper> GetDevices()
        {
            // Devices whose UUID list is null are excluded rather than treated as lacking SPP.
            return _adapter.BondedDevices
                .Where(x =>
                {
                    var deviceUuids = x.GetUuids();
                    if (deviceUuids == null)
                    {
                        return false;
                    }

                    bool hasSppUuid = deviceUuids.Any(u => u.Uuid.Equals(SppUuid));
                    return hasSppUuid;
                })
                .Select(x => BluetoothDeviceWrapper.GetWrapper(x))
                .ToList();
        }

        /// <summary>
        /// Sets the given device as the available device, but does not
        /// attempt to connect to it via <see cref="StartService"/>.
        /// </summary>
        private void SetDeviceInternal(BluetoothDeviceWrapper device)
        {
            // Captures the old name before it is replaced and persists the new address, so a null
            // device also clears the saved wand.
            _previousDeviceName = _device?.Name;
            _device = device;
            _settings.SelectedWandIdentifier = _device?.Address;
        }

        /// <summary>
        /// Sets the device to be used to decode EIDs.
        /// </summary>
        public void SetDevice(BluetoothDeviceWrapper device)
        {
            // Stopping first cancels the running loop; the loop started next is queued behind it.
            StopService();
            SetDeviceInternal(device);
            if (_device != null)
            {
                _newConnection = true;
                StartService();
            }
            else
            {
                WandConnectionStatus = WandConnectionStatus.Disconnected;
            }
        }

        /// <summary>
        /// Disconnect from the wand.
        /// </summary>
        public void StopService()
        {
            // Cancelling doesn't wait for the loop; it exits at its next cancellation check.
            if (_started)
            {
                _serviceTokenSource.Cancel();
                _started = false;
            }
        }

        /// <summary>
        /// Connect to the wand.
        /// </summary>
        public void StartService()
        {
            if (!_started)
            {
                _serviceTokenSource = new CancellationTokenSource();
                // Starts the open-socket window for the new loop.
                _openSocketStartTime = DateTime.Now;
                if (_device != null)
                {
                    // Captured in a local so the queued loop keeps this token even if a later
                    // StartService replaces the field.
                    var tokenSource = _serviceTokenSource;
                    var previousTask = _connectTask ?? Task.CompletedTask;
                    // Chaining onto the previous connect task means the new loop runs only after
                    // the old loop has closed its connection.
                    _connectTask = previousTask.ContinueWith(_ => ConnectToDevice(tokenSource), TaskScheduler.Default);
                }
                // Set even when no device is selected, so further StartService calls do nothing
                // until StopService runs.
                _started = true;
            }
        }

        private void ConnectToDevice(CancellationTokenSource tokenSource)
        {
            WandConnectionStatus = WandConnectionStatus.Connecting;

            // Each pass recovers from errors, makes sure a socket exists, makes sure it is
            // connected, then waits about a second before checking again.
            while (!tokenSource.IsCancellationRequested)
            {
                // A task counts as died when its status is anything other than Running;
                // CloseConnection nulls both tasks, which clears this condition.
                bool threadDied = (_readThread != null && _readThread.Status != TaskStatus.Running) ||
                                  (_writeThread != null && _writeThread.Status != TaskStatus.Running);
                if (_socketError || threadDied)
                {
                    if (threadDied)
                    {
                        LogHelper.Info("AndroidBluetoothService", "One of the bluetooth threads died! Restarting connection...");
                    }
                    CloseConnection();
                    WandConnectionStatus = WandConnectionStatus.Connecting;
                }

                // Open socket
                if (DateTime.Now - _openSocketStartTime >= OpenSocketRetryTime)
                {
                    Abort();
                    break;
                }
                if (TryOpenSocket())
                {
                    _openSocketStartTime = DateTime.Now;
                }
                else
                {
                    Thread.Sleep(OpenSocketRetryInterval);
                    continue;
                }

                // Connect socket
                if (DateTime.Now - _connectStartTime >= ConnectRetryTime)
                {
                    Abort();
                    break;
                }
                if (TryConnectSocket(tokenSource))
                {
                    _connectStartTime = DateTime.Now;
                }
                else
                {
                    Thread.Sleep(ConnectRetryInterval);
                    continue;
                }
                //check connection when connected to device
                if (_socket.IsConnected)
                {
                    Thread.Sleep(ConnectionMonitorInterval);
                }
            }
            // Reached after cancellation or after Abort.
            CloseConnection();
        }

        private bool TryOpenSocket()
        {
            // An existing socket is reused, so while connected this step does nothing.
            if (_socket != null)
            {
                return true;
            }

            try
            {
                // A null device gives a null socket, which is reported as failure.
                _socket = _device?.CreateInsecureRfcommSocketToServiceRecord(SppUuid);
            }
            catch (Exception ex)
            {
                LogHelper.Info("AndroidBluetoothService", "Error opening socket to wand: " + ex.Message);
                _socket = null;
            }

            if (_socket == null)
            {
                return false;
            }

            _reader = new InputStreamReader(_socket.InputStream);
            _readBuffer = new BufferedReader(_reader);
            _writer = new OutputStreamWriter(_socket.OutputStream);
            _writeBuffer = new BufferedWriter(_writer);
            // Starts the connect window for this new socket.
            _connectStartTime = DateTime.Now;
            return true;
        }

        private bool TryConnectSocket(CancellationTokenSource tokenSource)
        {
            // A socket that is already connected skips the blocking connect.
            if (_socket.IsConnected)
            {
                return true;
            }

            try
            {
                // Blocks until the attempt finishes; success is judged by IsConnected afterwards,
                // not by whether an exception was thrown.
                _socket.Connect();
            }
            catch (Exception ex)
            {
                LogHelper.Info("AndroidBluetoothService", "Error connecting to wand: " + ex.Message);
            }

            if (!_socket.IsConnected)
            {
                // The failed socket is discarded and a fresh one created. The saved start time is
                // restored because TryOpenSocket resets it, and without that the connect window
                // could never expire.
                var connectStartTime = _connectStartTime;
                CloseConnection();
                TryOpenSocket();
                _connectStartTime = connectStartTime;
                return false;
            }

            WandConnectionStatus = WandConnectionStatus.Connected;

            // Stops the previous connection's tasks; the new source is linked to the service
            // token, so StopService also stops the new tasks.
            _connectionTokenSource.Cancel();
            _connectionTokenSource = CancellationTokenSource.CreateLinkedTokenSource(tokenSource.Token);
            // Both counters are reset for each connection.
            _readRetryCount = 0;
            _keepaliveRetryCount = 0;
            _readThread = Task.Run(() => ReadData(_connectionTokenSource), _connectionTokenSource.Token);
            _writeThread = Task.Run(() => KeepAlive(_connectionTokenSource), _connectionTokenSource.Token);
            _connectedTimestamp = DateTime.Now;
            _newConnection = false;
            return true;
        }

        private void ReadData(CancellationTokenSource tokenSource)
        {
            // Takes up to 64 characters per read.
            var buffer = new char[64];
            Exception lastException = null;

            while (!tokenSource.IsCancellationRequested) 
            {
                if (_readRetryCount >= ReadMaxRetryCount)
                {
                    LogHelper.Info("AndroidBluetoothService", "Error reading from wand: " + (lastException?.Message ?? "null exception"));
                    _socketError = true;
                    break;
                }

                try
                {
                    // At end of stream Read returns -1; Take then yields an empty array, which is
                    // passed to the decoder and resets the retry count like any other read.
                    int bytesRead = _readBuffer.Read(buffer);
                    char[] b = buffer.Take(bytesRead).ToArray();
                    _eidDecoderService.ParseBytes(b);

                    _readRetryCount = 0; //Reset read retry count on successful read
                }
                catch (Exception ex)
                {
                    lastException = ex;
                    _readRetryCount++;
                    // Five failures with a 100 ms pause after each mean the task gives up roughly
                    // half a second after reads start failing.
                    Thread.Sleep(ReadRetryInterval);
                    continue;
                }
            }
        }

        /// <summary>
        /// This method occasionally send a character to the wand to keep the
        /// connection from sitting in an unresponsive state.
        /// </summary>
        private void KeepAlive(CancellationTokenSource tokenSource)
        {
            Exception lastException = null;

            while (!tokenSource.IsCancellationRequested)
            {
                // Sleeping first means the first ping goes out about 2 seconds after connecting.
                // After the third consecutive failure, the flag is set on the next wake, about 2
                // seconds later.
                Thread.Sleep(KeepaliveInterval);

                if (_keepaliveRetryCount >= KeepaliveMaxRetryCount)
                {
                    LogHelper.Info("AndroidBluetoothService", "Error sending keepalive to wand: " + (lastException?.Message ?? "null exception"));
                    // Ending the task also moves its status out of Running, which ConnectToDevice
                    // treats as a dead thread.
                    _socketError = true;
                    break;
                }

                try
                {
                    _writeBuffer.Write(GallagherHR3PingCommand);
                    _writeBuffer.Flush();
                    LogHelper.Verbose("AndroidBluetoothService", "Keepalive sent");
                    _keepaliveRetryCount = 0; //Reset keepalive retry count on successful write
                }
                catch (Exception ex)
                {
                    lastException = ex;
                    _keepaliveRetryCount++;
                    continue;
                }
            }
        }

        /// <summary>
        /// The status is set while the device is still selected, so the event carries its name;
        /// clearing the device also removes the saved address, so the constructor won't restore it.
        /// </summary>
        private void Abort()
        {
            WandConnectionStatus = WandConnectionStatus.ConnectionFailed;
            StopService();
            SetDeviceInternal(null);
        }

        /// <summary>
        /// Cancels the connection tasks, drops their references, closes the socket and buffered
        /// streams, clears the error flag and restarts the open-socket window.
        /// </summary>
        private void CloseConnection()
        {
            _connectionTokenSource.Cancel();
            _readThread = null;
            _writeThread = null;
            _socket?.Close();
            _socket = null;
            _readBuffer?.Close();
            _readBuffer = null;
            _reader = null;
            _writeBuffer?.Close();
            _writeBuffer = null;
            _writer = null;
            _socketError = false;
            _openSocketStartTime = DateTime.Now;
        }

        /// <summary>
        /// Closes the connection and cancels the connect loop, then releases the adapter, which
        /// this instance uses for device lookup.
        /// </summary>
        public void Dispose()
        {
            CloseConnection();
            _serviceTokenSource.Cancel();
            _adapter.Dispose();
            _adapter = null;
        }
    }
}
