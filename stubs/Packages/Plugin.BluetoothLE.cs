// Stands in for Plugin.BluetoothLE: a simulated adapter whose dynamometers in range are the
// "dynamometers" of phone.json. Each one answers the commands the app writes (framed 0x0A ... 0x0D)
// with the replies Dynamometer.cs reads, and while streaming sends a live line every 500 ms with
// the force read anew from phone.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Plugin.BluetoothLE
{
    public enum AdapterStatus { Unknown, Unsupported, Unauthorized, PoweredOff, PoweredOn }
    public enum ConnectionStatus { Disconnected, Disconnecting, Connected }
    public enum BleScanType { Balanced }

    public class ScanConfig { public BleScanType ScanType { get; set; } }
    public class ConnectionConfig { public bool AutoConnect { get; set; } = true; }
    public class AndroidConfig { public bool UseNewScanner { get; set; } }

    public class CharacteristicGattResult
    {
        internal CharacteristicGattResult(byte[] data) => Data = data;
        public byte[] Data { get; }
    }

    public interface IScanResult { IDevice Device { get; } }

    public interface IGattCharacteristic
    {
        Guid Uuid { get; }
        IObservable<CharacteristicGattResult> EnableNotifications(bool useIndicationsIfAvailable = false);
        IObservable<CharacteristicGattResult> WhenNotificationReceived();
        IObservable<CharacteristicGattResult> Write(byte[] value);
    }

    public interface IDevice
    {
        string Name { get; }
        Guid Uuid { get; }
        ConnectionStatus Status { get; }
        void Connect(ConnectionConfig config = null);
        void CancelConnection();
        IObservable<ConnectionStatus> WhenStatusChanged();
    }

    public interface IAdapter
    {
        AdapterStatus Status { get; }
        bool IsScanning { get; }
        IObservable<IEnumerable<IDevice>> GetConnectedDevices(Guid? serviceUuid = null);
        void StopScan();
        void OpenSettings();
    }

    public static class CrossBleAdapter
    {
        public static IAdapter Current { get; } = new SimAdapter();
        public static AndroidConfig AndroidConfiguration { get; } = new AndroidConfig();
    }

    public static class Extensions
    {
        public static bool IsConnected(this IDevice device) => device.Status == ConnectionStatus.Connected;

        public static IObservable<IDevice> WhenConnected(this IDevice device) =>
            device.WhenStatusChanged().Where(s => s == ConnectionStatus.Connected).Select(_ => device);

        public static IObservable<IDevice> WhenDisconnected(this IDevice device) =>
            device.WhenStatusChanged().Where(s => s == ConnectionStatus.Disconnected).Select(_ => device);

        /// <summary>
        /// The ScanConfig is ignored: every dynamometer in range is reported once a second until
        /// StopScan, whereas the library reports devices as their advertisements arrive.
        /// </summary>
        public static IObservable<IScanResult> ScanExtra(this IAdapter adapter, ScanConfig config = null, bool restart = false) =>
            ((SimAdapter)adapter).Scan(restart);

        public static IObservable<IGattCharacteristic> GetKnownCharacteristics(this IDevice device, Guid serviceUuid, params Guid[] characteristicIds) =>
            ((SimDynamometer)device).Characteristics(serviceUuid, characteristicIds);

        public static IObservable<int> ReadRssiContinuously(this IDevice device, TimeSpan? frequency = null) =>
            Observable.Interval(frequency ?? TimeSpan.FromSeconds(1)).TakeWhile(_ => device.IsConnected())
                .Select(_ => ((SimDynamometer)device).Rssi()).Where(r => r.HasValue).Select(r => r.Value);
    }

    class ScanResult : IScanResult
    {
        public ScanResult(IDevice device) => Device = device;
        public IDevice Device { get; }
    }

    class SimAdapter : IAdapter
    {
        readonly Dictionary<Guid, SimDynamometer> known = new Dictionary<Guid, SimDynamometer>();
        readonly Subject<Unit> stopScan = new Subject<Unit>();
        int scans;

        public AdapterStatus Status => StatusIn(Phone.State());
        public bool IsScanning => scans > 0;

        static AdapterStatus StatusIn(JObject state) =>
            Enum.TryParse((string)state["adapterStatus"] ?? "PoweredOn", out AdapterStatus s) ? s : AdapterStatus.Unknown;

        // The dynamometers in range with their phone.json entries: none while the adapter is not
        // powered on; null while phone.json can't be read (it is being rewritten).
        internal List<(SimDynamometer Device, JObject Entry)> InRange()
        {
            JObject state;
            try { state = Phone.State(); }
            catch (Exception e) when (e is IOException || e is JsonException) { return null; }
            var found = new List<(SimDynamometer, JObject)>();
            if (StatusIn(state) != AdapterStatus.PoweredOn || !(state["dynamometers"] is JArray entries))
                return found;
            lock (known)
                foreach (JObject entry in entries.OfType<JObject>())
                {
                    var uuid = Guid.Parse((string)entry["uuid"]);
                    if (!known.TryGetValue(uuid, out var device))
                        known[uuid] = device = new SimDynamometer(this, uuid);
                    device.Name = (string)entry["name"];
                    found.Add((device, entry));
                }
            return found;
        }

        /// <summary>
        /// The serviceUuid is ignored, and only devices already created from phone.json can be
        /// listed, while the library asks the system for all of its connected devices.
        /// </summary>
        public IObservable<IEnumerable<IDevice>> GetConnectedDevices(Guid? serviceUuid = null) => Observable.Defer(() =>
        {
            lock (known)
                return Observable.Return<IEnumerable<IDevice>>(known.Values.Where(d => d.IsConnected()).ToList());
        });

        internal IObservable<IScanResult> Scan(bool restart) => Observable.Defer(() =>
        {
            if (restart)
                StopScan();
            Interlocked.Increment(ref scans);
            return Observable.Timer(TimeSpan.Zero, TimeSpan.FromSeconds(1)).TakeUntil(stopScan)
                .SelectMany(_ => InRange() ?? new List<(SimDynamometer, JObject)>())
                .Select(found => (IScanResult)new ScanResult(found.Device))
                .Finally(() => Interlocked.Decrement(ref scans));
        });

        public void StopScan() => stopScan.OnNext(Unit.Default);

        /// <summary>
        /// Only a line is written here; the library opens the phone's Bluetooth settings screen.
        /// </summary>
        public void OpenSettings() => Phone.Say("Bluetooth settings open");
    }

    class SimDynamometer : IDevice
    {
        static readonly Guid Service = new Guid("569a1101-b87f-490c-92cb-11ba5ea5167c");
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        // The signal strength when phone.json gives the device no "rssi": a dynamometer close by.
        const int NearbyRssi = -60;

        readonly SimAdapter adapter;
        readonly BehaviorSubject<ConnectionStatus> status = new BehaviorSubject<ConnectionStatus>(ConnectionStatus.Disconnected);
        readonly Subject<CharacteristicGattResult> notifications = new Subject<CharacteristicGattResult>();
        readonly SimCharacteristic rx, tx;
        IDisposable link;
        bool notify, streaming;
        double peak, valley;
        int readings;

        public SimDynamometer(SimAdapter adapter, Guid uuid)
        {
            this.adapter = adapter;
            Uuid = uuid;
            rx = new SimCharacteristic(this, new Guid("569a2001-b87f-490c-92cb-11ba5ea5167c"), true);
            tx = new SimCharacteristic(this, new Guid("569a2000-b87f-490c-92cb-11ba5ea5167c"), false);
        }

        public string Name { get; set; }
        public Guid Uuid { get; }
        public ConnectionStatus Status => status.Value;

        public IObservable<ConnectionStatus> WhenStatusChanged() => status.AsObservable();

        JObject Entry() => adapter.InRange()?.FirstOrDefault(f => f.Device == this).Entry;

        // The link is made 200 ms after Connect when the device is in range, and lost when it leaves
        // range or the adapter is switched off; while it lasts the device works every 500 ms.
        public void Connect(ConnectionConfig config = null)
        {
            // The config is ignored: after a lost link the device stays disconnected until Connect
            // is called again, whereas with AutoConnect the library reconnects by itself when the
            // device comes back.
            lock (this)
                if (link == null)
                    link = Observable.Timer(TimeSpan.FromMilliseconds(200), TimeSpan.FromMilliseconds(500)).Subscribe(_ => Tick());
        }

        public void CancelConnection() => Drop();

        void Drop()
        {
            lock (this)
            {
                link?.Dispose();
                link = null;
                notify = streaming = false;
                if (Status != ConnectionStatus.Disconnected)
                    status.OnNext(ConnectionStatus.Disconnected);
            }
        }

        void Tick()
        {
            var found = adapter.InRange();
            if (found == null)
                return;
            var entry = found.FirstOrDefault(f => f.Device == this).Entry;
            if (entry == null)
            {
                Drop();
                return;
            }
            lock (this)
            {
                if (link == null)
                    return;
                if (!this.IsConnected())
                    status.OnNext(ConnectionStatus.Connected);
                else if (streaming && entry["force"] != null)
                    Notify(LiveLine((double)entry["force"], entry));
            }
        }

        // hh:mm:ss,MM/dd/yyyy,force,peak,valley, lbf,capacity,serial,readings since the stream began
        string LiveLine(double force, JObject entry)
        {
            var now = DateTime.Now;
            lock (this)
            {
                peak = readings == 0 ? force : Math.Max(peak, force);
                valley = readings == 0 ? force : Math.Min(valley, force);
                readings++;
                return string.Join(",", now.ToString("HH:mm:ss", Inv), now.ToString("MM/dd/yyyy", Inv), force.ToString(Inv),
                    peak.ToString(Inv), valley.ToString(Inv), " lbf", (string)entry["capacity"], (string)entry["serial"], readings.ToString(Inv)) + "\r";
            }
        }

        // One notification at a time, as a device's link delivers them.
        void Notify(string text)
        {
            lock (this)
                if (notify && this.IsConnected())
                    notifications.OnNext(new CharacteristicGattResult(Encoding.ASCII.GetBytes(text)));
        }

        // A GATT operation: fails while the link is down, otherwise done and answered after 20 ms.
        internal IObservable<CharacteristicGattResult> Operation(Action work, byte[] data) => Observable.Defer(() =>
        {
            if (!this.IsConnected())
                return Observable.Throw<CharacteristicGattResult>(new InvalidOperationException("Device is not connected"));
            work();
            // Each GATT operation succeeds after a fixed 20 ms once connected; in the library it
            // takes as long as the radio link needs and can still fail with a GATT error.
            return Observable.Return(new CharacteristicGattResult(data)).Delay(TimeSpan.FromMilliseconds(20));
        });

        internal void EnableNotifications() => notify = true;

        internal IObservable<CharacteristicGattResult> Notifications => notifications.AsObservable();

        // The commands of one write: XBR0 stops the live stream, XBRn starts it; XI3, XI4, XI6 and
        // XI11 ask for firmware, serial number, capacity and calibration date, answered 50 ms later
        // when phone.json gives the device that value. Other commands change nothing here.
        internal void Receive(byte[] frame)
        {
            foreach (var command in Encoding.ASCII.GetString(frame).Split('\n', '\r').Where(c => c.Length > 0))
            {
                var entry = Entry();
                if (entry == null)
                    return;
                string key = null, prefix = null;
                switch (command)
                {
                    case "XI3": key = "firmware"; prefix = "REV:"; break;
                    case "XI4": key = "serial"; prefix = "SN:"; break;
                    case "XI6": key = "capacity"; prefix = "CAP:lbf:"; break;
                    case "XI11": key = "calibrationDate"; prefix = "DUE: "; break;
                    default:
                        if (command.StartsWith("XBR"))
                            lock (this)
                            {
                                streaming = command != "XBR0";
                                readings = 0;
                            }
                        break;
                }
                if (key != null && entry[key] != null)
                {
                    var reply = prefix + (string)entry[key] + "\r";
                    Observable.Timer(TimeSpan.FromMilliseconds(50)).Subscribe(_ => Notify(reply));
                }
            }
        }

        internal IObservable<IGattCharacteristic> Characteristics(Guid serviceUuid, Guid[] ids) => Observable.Defer(() =>
            !this.IsConnected() ? Observable.Throw<IGattCharacteristic>(new InvalidOperationException("Device is not connected"))
            : ids.Select(id => new[] { rx, tx }.FirstOrDefault(c => serviceUuid == Service && c.Uuid == id))
                .Where(c => c != null).Cast<IGattCharacteristic>().ToObservable());

        internal int? Rssi()
        {
            var entry = Entry();
            return entry == null ? (int?)null : (int?)entry["rssi"] ?? NearbyRssi;
        }
    }

    // 569a2001 takes the commands (write), 569a2000 sends the replies and live lines (notify).
    class SimCharacteristic : IGattCharacteristic
    {
        readonly SimDynamometer device;
        readonly bool commands;

        public SimCharacteristic(SimDynamometer device, Guid uuid, bool commands)
        {
            this.device = device;
            Uuid = uuid;
            this.commands = commands;
        }

        public Guid Uuid { get; }

        public IObservable<CharacteristicGattResult> EnableNotifications(bool useIndicationsIfAvailable = false) => commands
            ? Observable.Throw<CharacteristicGattResult>(new InvalidOperationException("This characteristic does not notify"))
            : device.Operation(device.EnableNotifications, null);

        public IObservable<CharacteristicGattResult> WhenNotificationReceived() =>
            commands ? Observable.Never<CharacteristicGattResult>() : device.Notifications;

        public IObservable<CharacteristicGattResult> Write(byte[] value) => commands
            ? device.Operation(() => device.Receive(value), value)
            : Observable.Throw<CharacteristicGattResult>(new InvalidOperationException("This characteristic does not take writes"));
    }
}
