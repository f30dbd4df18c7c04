/*
 * Drives one Bluetooth LE dynamometer. It writes text commands to one GATT characteristic and
 * parses the text notifications that arrive on another. ReadDeviceProperties and ReadLiveData are
 * the two entry points. Each fetches the characteristic pair, then a matching ...Discovered method
 * sends setup commands and subscribes a parser: PropertiesCharacteristicUpdated fills firmware,
 * serial, load limit and calibration date and saves them to btDevice, while
 * DynoCharacteristicUpdated turns force lines into LiveTensionReading and raises negative and
 * overload alerts. The two parsers share the bluetoothReadings buffer and the rxChar/txChar
 * fields, and live setup copies any property values already parsed into btDevice. Subscriptions
 * sit in IDisposable fields so each pass can drop the previous ones, and a continuous RSSI
 * subscription raises a weak-signal alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Plugin.BluetoothLE;
using Xamarin.Forms;
using System.Diagnostics;
using System.Reactive.Subjects;
using System.Text.RegularExpressions;

namespace RalreLia.Models
{
    /// <summary>
    /// Parsing counters, alert flags and subscriptions all live in instance fields, so every
    /// dynamometer being tracked needs its own instance.
    /// </summary>
    public class Dynamometer
    {
        /// <summary>
        /// Set to CrossBleAdapter.Current by the two-argument constructor; read only when counting
        /// connected devices before taking a serial number from the device name.
        /// </summary>
        public IAdapter adapter { get; set; }
        /// <summary>
        /// The connected BLE device; IsDeviceConnected dereferences it directly, so nearly every
        /// method needs it set.
        /// </summary>
        public IDevice Dyno { get; set; }
        /// <summary>
        /// Stored record for this dynamometer, updated as properties are parsed and persisted
        /// through databaseConnection.SaveDevice; its LoadLimit also drives the overload alert and
        /// the load limit command.
        /// </summary>
        public BluetoothDevice btDevice { get; set; }
        /// <summary>
        /// Display text of the form "&lt;value&gt; lbs", written on the main thread. ReadLiveData
        /// clears it, and an empty value makes DataCharacteristicDiscovered send the full setup
        /// sequence.
        /// </summary>
        public string LiveTensionReading { get; set; }
        /// <summary>
        /// Accumulates decoded notification text until a carriage return completes a line; both
        /// parsers append to it and clear it.
        /// </summary>
        public string bluetoothReadings { get; set; }
        /// <summary>
        /// Mirror of LiveTensionReading, copied after each displayed reading and cleared with it by
        /// the watchdog.
        /// </summary>
        public string AndroidReadingsLog { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// Incremented on every live notification and reset to 0 when an lbf reading is displayed,
        /// so it counts notifications since the last displayed value.
        /// </summary>
        public int BlankCount { get; set; }
        /// <summary>
        /// Latest RSSI value from the continuous subscription made in GetRssi.
        /// </summary>
        public int RssiReading { get; set; }
        /// <summary>
        /// Empty until a "REV:" reply is parsed; while empty the XI3 query keeps being resent, and
        /// short comma-separated live lines are accepted.
        /// </summary>
        private string firmwareVersion = "";
        /// <summary>
        /// Empty until a "DUE:" reply is parsed; accepted into btDevice only with at least two
        /// slashes.
        /// </summary>
        private string calibrationDate = "";
        /// <summary>
        /// Number of consecutive over-limit readings needed before the overload alert: with 2, the
        /// second such reading in a row triggers it.
        /// </summary>
        private int overloadLimit = 2;
        /// <summary>
        /// Gates both the negative-tension and the overload alert: set when either alert is shown
        /// and cleared by the ContinueWith after it is dismissed, so only one of these alerts is on
        /// screen at a time.
        /// </summary>
        private bool negativeTension = false;
        /// <summary>
        /// Consecutive readings above btDevice.LoadLimit, reset by any reading that does not count
        /// toward an overload.
        /// </summary>
        private int overloadCount = 0;
        /// <summary>
        /// 0 means no limit has been parsed yet; any nonzero parsed value ends the XI6 query loop,
        /// but only values of 2500 or more reach btDevice.
        /// </summary>
        private int dynoLimit = 0;
        private string dynoSerialNumber = "";
        /// <summary>
        /// Unit text of the last kgf or N line for which the "U" command was sent.
        /// </summary>
        private string lastReadUnits = "";
        /// <summary>
        /// Starts at 100 so the first kgf or N reading sends "U" at once; it then counts such
        /// readings since the last send.
        /// </summary>
        private int forceChangeUnits = 100;
        /// <summary>
        /// False while DynoCharacteristicUpdated is working on a notification and set back to true
        /// on each of its normal exits.
        /// </summary>
        private bool parsingDone = true;
        /// <summary>
        /// Service and characteristic identifiers used with GetKnownCharacteristics: commands are
        /// written to the rx characteristic, and replies arrive as notifications on the tx
        /// characteristic.
        /// </summary>
        private string serviceUuid = "569a1101-b87f-490c-92cb-11ba5ea5167c";
        private string rx_uuid = "569a2001-b87f-490c-92cb-11ba5ea5167c";
        private string tx_uuid = "569a2000-b87f-490c-92cb-11ba5ea5167c";
        /// <summary>
        /// Cached after the first lookup; ReadLiveData fetches them again only when one is null,
        /// while ReadDeviceProperties always fetches them again.
        /// </summary>
        private IGattCharacteristic rxChar;
        private IGattCharacteristic txChar;
        /// <summary>
        /// Loop condition for TestLiveReading; DataCharacteristicDiscovered sets it true and
        /// DynoCharacteristicUpdated sets it false when live reading stops.
        /// </summary>
        private bool testLiveReading = true;
        /// <summary>
        /// Re-entry guard for ReadLiveData, cleared on every exit path so the reconnect handler can
        /// call it again.
        /// </summary>
        private bool calledReadLiveData = false;
        /// <summary>
        /// Re-entry guard for RandomizeReadings.
        /// </summary>
        private bool startedRandom = false;
        /// <summary>
        /// Subscription to live notifications; its notifications go to DynoCharacteristicUpdated.
        /// </summary>
        IDisposable reader;
        /// <summary>
        /// Disposed by UnsubscribeFromDynoCharacterUpdates and UnsubscribeAllUpdates.
        /// </summary>
        IDisposable charReader;
        /// <summary>
        /// Subscription to property notifications; its notifications go to
        /// PropertiesCharacteristicUpdated.
        /// </summary>
        IDisposable propertyReader;
        /// <summary>
        /// Disposed by UnsubscribeFromPropertyCharacterUpdates and UnsubscribeAllUpdates.
        /// </summary>
        IDisposable charPropertyReader;
        /// <summary>
        /// Continuous RSSI subscription created in GetRssi.
        /// </summary>
        IDisposable rssiSub;
        /// <summary>
        /// WhenConnected subscriptions that rerun ReadLiveData or ReadDeviceProperties after an
        /// Android reconnect; each is disposed before its method tries again so handlers do not
        /// pile up.
        /// </summary>
        IDisposable liveDataReconnect;
        IDisposable devicePropsReconnect;
        /// <summary>
        /// Ticks counted by TestLiveReading since the last live notification; each tick awaits
        /// Task.Delay(1), which waits at least one millisecond, so the count tracks elapsed
        /// milliseconds only roughly.
        /// </summary>
        private double timeSinceLastReading = 0;
        private bool alreadyTestingLiveReading = false;
        private int goodParseCount = 0;
        private int badParseCount = 0;
        /// <summary>
        /// Short or malformed live lines since the last good nine-field parse; 25 of them make
        /// TestLiveReading restart live reading.
        /// </summary>
        private int countSinceGoodParse = 0;
        /// <summary>
        /// Ticks counted by RssiCheck since the last RSSI value; the RSSI callback resets it.
        /// </summary>
        private int waitingForRssi = 0;
        /// <summary>
        /// Setting it true ends the RssiCheck loop; GetRssi sets it back to false when it
        /// subscribes again.
        /// </summary>
        private bool resetRssi = false;

        /// <summary>
        /// Remote error reporter; every catch block that reports sends through it, and only when
        /// NetworkTools finds an internet connection.
        /// </summary>
        DotNetQuickStart client = new DotNetQuickStart();

        /// <summary>
        /// Persists btDevice whenever a property is parsed or copied.
        /// </summary>
        DatabaseCommands databaseConnection = new DatabaseCommands();

        /// <summary>
        /// Leaves Dyno, btDevice and adapter null, and the reading methods need all three set
        /// before they run.
        /// </summary>
        public Dynamometer()
        {
        }

        public Dynamometer(IDevice iDevice, BluetoothDevice btDev)
        {
            Dyno = iDevice;
            btDevice = btDev;
            adapter = CrossBleAdapter.Current;
        }


        /// <summary>
        /// Returns false when another call is already running, the device is not connected, or
        /// setup throws. A true result only means DataCharacteristicDiscovered was started: that
        /// method is async void and is not awaited, so the commands may still be in flight.
        /// </summary>
        public async Task<bool> ReadLiveData()//Polls the load cell for live data.
        {
            try
            {
                // A second call while one is running returns false at once instead of starting
                // another setup.
                if (calledReadLiveData)
                {
                    return false;
                }
                calledReadLiveData = true;
                // Clearing the reading before setup makes DataCharacteristicDiscovered send the
                // full command sequence, not just "A".
                LiveTensionReading = String.Empty;
                if (!IsDeviceConnected())
                {
                    calledReadLiveData = false;
                    return false;
                }

                // Every subscription, RSSI included, is dropped so that only the new live
                // subscription remains. Setting resetRssi ends any RssiCheck loop before GetRssi
                // subscribes again and sets it back to false.
                UnsubscribeAllUpdates();
                UnsubscribeFromRssiUpdates();
                resetRssi = true;
                GetRssi();

                try
                {
                    // The earlier reconnect subscription is disposed so that repeated failures do
                    // not each leave a handler calling ReadLiveData.
                    if (liveDataReconnect != null)
                        liveDataReconnect.Dispose();

                    // Each lookup turns the observable into a list and takes its first element, so
                    // a characteristic that is not found stays null and
                    // DataCharacteristicDiscovered then does nothing.
                    if ((rxChar == null || txChar == null) && Dyno != null)
                    {
                        rxChar = (await Dyno.GetKnownCharacteristics(new Guid(serviceUuid), new Guid[] { new Guid(rx_uuid) })
                            .ToList()).FirstOrDefault();
                        txChar = (await Dyno.GetKnownCharacteristics(new Guid(serviceUuid), new Guid[] { new Guid(tx_uuid) })
                            .ToList()).FirstOrDefault();
                        // Null tells DataCharacteristicDiscovered to use the cached rxChar and
                        // txChar fields.
                        DataCharacteristicDiscovered(null);
                    }
                    else
                    {
                        DataCharacteristicDiscovered(null);
                    }
                }
                catch (Exception ex)
                {
                    // On Android a null-reference message is handled by reconnecting with
                    // AutoConnect off and running ReadLiveData again once WhenConnected fires. The
                    // guard is cleared below so that the rerun is not rejected.
                    if (Device.RuntimePlatform.Equals("Android") && ex.Message.ToLower().Contains("not set to an instance of an object"))
                    {
                        if (Dyno != null)
                        {
                            ConnectionConfig conf = new ConnectionConfig() { AutoConnect = false };
                            Dyno.Connect(conf);
                            liveDataReconnect = Dyno.WhenConnected().Subscribe(d => {
                                ReadLiveData();
                            });
                        }
                    }
                    else
                    {
                        // Every other setup error is reported and not retried.
                        if (NetworkTools.CheckInternetConnection())
                        {
                            client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, RalreLia.Views.CalculatePage.AppVersion, "Dynamometer ReadLiveData", 243);
                        }
                    }
                    calledReadLiveData = false;
                    return false;
                }
                calledReadLiveData = false;
                return true;
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner block, for example from IsDeviceConnected
                // when Dyno is null, and clears the guard so later calls can proceed.
                calledReadLiveData = false;
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, RalreLia.Views.CalculatePage.AppVersion, "Dynamometer ReadLiveData", 263);
                }
                return false;
            }

        }
        /// <summary>
        /// Async void, so callers cannot await it and its exceptions are handled inside. A non-null
        /// characteristic is first stored in rxChar or txChar according to its identifier. With
        /// both set, it writes "A", sends the setup commands when no reading is shown yet, enables
        /// tx notifications, subscribes DynoCharacteristicUpdated on the main thread, and finally
        /// copies the already parsed device properties into btDevice and saves it.
        /// </summary>
        private async void DataCharacteristicDiscovered(IGattCharacteristic characteristic)//This function sends the BT commands needed to start polling the load cell and then subscribes to the updates it pushes to the device.
        {
            try
            {
                // An identifier matching neither characteristic ends the call without any command.
                if (characteristic != null)
                {
                    if (characteristic.Uuid.ToString().Contains(rx_uuid)) rxChar = characteristic;
                    else if (characteristic.Uuid.ToString().Contains(tx_uuid)) txChar = characteristic;
                    else return;
                }

                // Both characteristics are required: commands go out on rxChar and readings come
                // back on txChar.
                if (rxChar != null && txChar != null)
                {
                    // Property subscriptions are dropped so tx notifications are parsed only as
                    // live data.
                    UnsubscribeFromDynoCharacterUpdates();
                    UnsubscribeFromPropertyCharacterUpdates();
                    UnsubscribeFromPropertyUpdates();
                    await rxChar.Write(SendBluetoothCommand("A"));
                    if (string.IsNullOrEmpty(LiveTensionReading))
                    {
                        try
                        {
                            await rxChar.Write(SendBluetoothCommand("A"));
                            // A LoadLimit of 0 sends 15000. Otherwise the stored limit is
                            // appended, so a limit of 10000 gives "XVS1001:10000".
                            if (btDevice.LoadLimit == 0)
                            {
                                await rxChar.Write(SendBluetoothCommand("XVS1001:15000"));
                            }
                            else
                            {
                                await rxChar.Write(SendBluetoothCommand("XVS1001:" + btDevice.LoadLimit.ToString()));
                            }
                            await rxChar.Write(SendBluetoothCommand("XBF103"));
                            // Android is sent "XBR1" and every other platform "XBR3".
                            if (Device.RuntimePlatform.Equals("Android"))
                            {
                                await rxChar.Write(SendBluetoothCommand("XBR1"));
                            }
                            else
                            {
                                await rxChar.Write(SendBluetoothCommand("XBR3"));
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed write is tried again only while the device is still linked;
                            // once the link drops, disconnect handling takes over.
                            Debug.WriteLine(ex.Message);
                            if (IsDeviceConnected())
                                DataCharacteristicDiscovered(characteristic);
                            return;
                        }

                    }
                    // Lets TestLiveReading keep watching for notifications.
                    testLiveReading = true;

                    // DynoCharacteristicUpdated unsubscribes itself as soon as this setting is
                    // false, so it is set before notifications start.
                    RalreLia.Helpers.Settings.ReadingLiveDataSettings = true;

                    // Notifications are enabled before the subscription is made; the subscription
                    // itself is created on the main thread and stored in reader.
                    await txChar.EnableNotifications();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            reader = txChar.WhenNotificationReceived().Subscribe(reading =>
                            {
                                DynoCharacteristicUpdated(reading);
                            });
                        }
                        catch (Exception ex)
                        {
                            if (NetworkTools.CheckInternetConnection())
                            {
                                client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, RalreLia.Views.CalculatePage.AppVersion, "Dynamometer ReadLiveData", 361);
                            }
                        }

                    });

                    // Only values already parsed by PropertiesCharacteristicUpdated are copied, the
                    // load limit and calibration date only in a form accepted there. Empty or zero
                    // fields keep whatever the stored device already has.
                    if (!String.IsNullOrEmpty(firmwareVersion))
                    {
                        btDevice.Firmware = firmwareVersion;
                    }
                    if (dynoLimit >= 2500)
                    {
                        btDevice.LoadLimit = dynoLimit;
                    }
                    if (!String.IsNullOrEmpty(dynoSerialNumber))
                    {
                        btDevice.SerialNumber = dynoSerialNumber;
                    }
                    if (calibrationDate.Split('/').Length > 2)
                    {
                        btDevice.CalibrationDate = calibrationDate;
                    }
                    // Saved even when none of the fields above changed.
                    databaseConnection.SaveDevice(btDevice);
                }
            }
            catch (Exception ex)
            {
                // && binds tighter than ||, so a "reference not set" message retries on every
                // platform, while "failed to write" retries only on Android; either only while the
                // device is still linked.
                if (Device.RuntimePlatform.Equals("Android") && ex.Message.ToLower().Contains("failed to write") ||
                ex.Message.ToLower().Contains("reference not set"))
                {
                    if (IsDeviceConnected())
                        DataCharacteristicDiscovered(characteristic);
                    return;
                }
                // Errors other than the retried ones are reported, and the setup is not tried
                // again.
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, RalreLia.Views.CalculatePage.AppVersion, "Dynamometer DataCharacteristicDiscovered", 398);
                }
            }
        }

        /// <summary>
        /// Async void; callers cannot observe completion. Unlike ReadLiveData it always fetches the
        /// characteristics again, then hands off to PropertyCharacteristicDiscovered with null so
        /// the fetched fields are used.
        /// </summary>
        public async void ReadDeviceProperties()//Tells the device to send its name, firmware version, serial number, calibration date, and load limit.
        {
            try
            {
                // Drops the previous reconnect handler so retries do not stack.
                if (devicePropsReconnect != null)
                    devicePropsReconnect.Dispose();

                if (Dyno != null)
                {
                    rxChar = (await Dyno.GetKnownCharacteristics(new Guid(serviceUuid), new Guid[] { new Guid(rx_uuid) })
                        .ToList()).FirstOrDefault();
                    txChar = (await Dyno.GetKnownCharacteristics(new Guid(serviceUuid), new Guid[] { new Guid(tx_uuid) })
                        .ToList()).FirstOrDefault();
                    PropertyCharacteristicDiscovered(null);
                }
            }
            catch (Exception ex)
            {
                // Every failure other than the Android null-reference case with Dyno set is
                // reported.
                if (Dyno != null)
                {
                    if (Device.RuntimePlatform.Equals("Android") && ex.Message.ToLower().Contains("not set to an instance of an object"))
                    {
                        if (Dyno != null)
                        {
                            ConnectionConfig conf = new ConnectionConfig() { AutoConnect = false };
                            Dyno.Connect(conf);
                            // After the reconnect succeeds, the whole properties read is run
                            // again.
                            devicePropsReconnect = Dyno.WhenConnected().Subscribe(d =>
                            {
                                ReadDeviceProperties();
                            });
                        }
                    }
                    else if (NetworkTools.CheckInternetConnection())
                    {
                        client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, RalreLia.Views.CalculatePage.AppVersion, "Dynamometer ReadDeviceProperties", 444);
                    }
                }
                else
                {
                    if (NetworkTools.CheckInternetConnection())
                    {
                        client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, RalreLia.Views.CalculatePage.AppVersion, "Dynamometer ReadDeviceProperties", 444);
                    }
                }

            }
        }
        /// <summary>
        /// Async void. With both characteristics known, it writes "A", enables notifications and
        /// subscribes PropertiesCharacteristicUpdated, sends "XBR0", and then queries firmware
        /// (XI3), serial (XI4), load limit (XI6) and calibration date (XI11) in that order. Each
        /// query is resent until the parser has filled its field or the attempt limit is reached,
        /// and a serial number can be taken from the device name instead.
        /// </summary>
        private async void PropertyCharacteristicDiscovered(IGattCharacteristic characteristic)//Sends the commands to dynamometer then subscribes to its response containing dyno properties.
        {
            try
            {
                if (characteristic != null)
                {
                    if (characteristic.Uuid.ToString().Contains(rx_uuid)) rxChar = characteristic;
                    else if (characteristic.Uuid.ToString().Contains(tx_uuid)) txChar = characteristic;
                    else return;
                }

                if (rxChar != null && txChar != null)
                {
                    // Removes the live reader so property replies are not parsed as force
                    // readings.
                    UnsubscribeFromPropertyCharacterUpdates();
                    UnsubscribeFromUpdates();
                    await rxChar.Write(SendBluetoothCommand("A"));
                    await txChar.EnableNotifications();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            propertyReader = txChar.WhenNotificationReceived().Subscribe(reading =>
                            {
                                PropertiesCharacteristicUpdated(reading);
                            });
                        }
                        catch (Exception ex)
                        {
                            if (NetworkTools.CheckInternetConnection())
                            {
                                client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, RalreLia.Views.CalculatePage.AppVersion, "Dynamometer ReadLiveData", 494);
                            }
                        }

                    });

                    // Attempt limit per query: 4 writes, or 1 on Android. Replies are parsed by
                    // the notification handler while this loop runs, so the loop stops as soon as
                    // the field has been filled when the condition is checked; if the REV reply is
                    // parsed before the second write completes, only two writes are made.
                    int count = 0;
                    int limit = 4;
                    if (Device.RuntimePlatform.Equals("Android"))
                    {
                        limit = 1;
                    }
                    await rxChar.Write(SendBluetoothCommand("XBR0"));
                    while (String.IsNullOrEmpty(firmwareVersion) && count < limit)
                    {
                        try
                        {
                            // A failed write still counts as an attempt, so the loop always ends
                            // within its limit.
                            await rxChar.Write(SendBluetoothCommand("XI3"));
                        }
                        catch (Exception ex)
                        {
                            _ = ex.Message;
                        }
                        count++;
                    }
                    count = 0;
                    limit = 4;
                    if (Device.RuntimePlatform.Equals("Android"))
                    {
                        limit = 1;
                    }
                    while (String.IsNullOrEmpty(dynoSerialNumber) && count < limit)
                    {
                        try
                        {
                            await rxChar.Write(SendBluetoothCommand("XI4"));
                        }
                        catch (Exception ex)
                        {
                            _ = ex.Message;
                        }
                        count++;
                    }
                    // Fallback when no serial was parsed: if the adapter reports at least one
                    // connected device and the name contains a hyphen, the text between the first
                    // and second hyphen is used, so "ABC-0001299" gives "0001299" and "A-B-C"
                    // gives "B".
                    bool takeSerialFromName = String.IsNullOrEmpty(dynoSerialNumber);
                    if(takeSerialFromName) {
                        // CountEnumerator counts the devices returned by GetConnectedDevices; with
                        // none, the name is not used.
                        takeSerialFromName = (await RalreLia.Views.DevicesPage.CountEnumerator(adapter.GetConnectedDevices()) > 0);
                    }
                    if (takeSerialFromName && Dyno.Name != null && Dyno.Name.Contains("-"))
                    {
                        dynoSerialNumber = Dyno.Name.Split('-')[1];
                        btDevice.SerialNumber = dynoSerialNumber;
                        databaseConnection.SaveDevice(btDevice);
                    }
                    count = 0;
                    limit = 4;
                    if (Device.RuntimePlatform.Equals("Android"))
                    {
                        limit = 1;
                    }
                    // Ends as soon as dynoLimit is nonzero, including values below 2500 that are
                    // not stored in btDevice.
                    while(dynoLimit == 0 && count < limit) {
                        try {
                            await rxChar.Write(SendBluetoothCommand("XI6"));
                        } catch(Exception ex) {
                            _ = ex.Message;
                        }
                        count++;
                    }
                    count = 0;
                    limit = 4;
                    if (Device.RuntimePlatform.Equals("Android"))
                    {
                        limit = 1;
                    }
                    while (string.IsNullOrEmpty(calibrationDate) && count < limit)
                    {
                        try
                        {
                            await rxChar.Write(SendBluetoothCommand("XI11"));
                        }
                        catch (Exception ex)
                        {
                            _ = ex.Message;
                        }
                        count++;
                    }
                    // Clears the shared buffer once all queries have been sent, so replies
                    // arriving later start a new buffer.
                    bluetoothReadings = "";
                }
            }
            catch (Exception ex)
            {
                if (Device.RuntimePlatform.Equals("Android") && ex.Message.ToLower().Contains("failed to write") ||
                ex.Message.ToLower().Contains("reference not set"))
                {
                    if (IsDeviceConnected())
                        PropertyCharacteristicDiscovered(characteristic);
                    return;
                }
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, RalreLia.Views.CalculatePage.AppVersion, "Dynamometer PropertyCharacteristicDiscovered", 614);
                }
            }
        }
        /// <summary>
        /// Async void notification handler. Each notification is decoded with Encoding.Default,
        /// appended to the buffer and logged. Keys are searched only in this notification's trimmed
        /// text, not in the accumulated buffer, and each field is set only while it is still empty
        /// or zero, so the first match wins. After parsing, it unsubscribes when the current page
        /// name no longer contains "Devices" or the link is gone.
        /// </summary>
        private async void PropertiesCharacteristicUpdated(CharacteristicGattResult reading)//This function deals with thedata received from the dyno regarding its properties and parses it down to individual pieces.
        {
            try
            {
                // Notifications with no bytes skip the parsing, but the page and connection check
                // below still runs.
                if (reading.Data != null && reading.Data.Length > 0 && !String.IsNullOrEmpty(reading.Data.ToString().Trim()))
                {
                    string readString = System.Text.Encoding.Default.GetString(reading.Data);
                    bluetoothReadings += readString;
                    RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "Device Properties Reading (" + btDevice.Nickname + "): " + readString + "\n";
                    // Used only to decide when to clear the buffer below.
                    string[] splitReadings = bluetoothReadings.Split(new string[] { "\r" }, StringSplitOptions.None);
                    // Trim removes a trailing carriage return, so a single "REV:1.2.3\r" reply
                    // gives "1.2.3" and takes the no-CR branch. A combined "REV:1.2.3\rSN:
                    // 0001299" gives "1.2.3\rSN: 0001299", which is cut at the carriage return to
                    // "1.2.3". Text after "REV:" needs at least three non-empty dot-separated
                    // parts.
                    if (readString.Trim().Contains("REV:") &&
                        String.IsNullOrEmpty(firmwareVersion) && readString.Trim().Substring(readString.Trim().IndexOf("REV:") + "REV:".Length).Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries).Length > 2)
                    {//REV:0.0.0\r
                        firmwareVersion = readString.Trim().Substring(readString.Trim().IndexOf("REV:") + "REV:".Length);
                        if (firmwareVersion.Contains("\r"))
                        {
                            firmwareVersion = firmwareVersion.Substring(0, firmwareVersion.IndexOf("\r"));
                            btDevice.Firmware = firmwareVersion;
                            RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "Set Firmware (" + btDevice.Nickname + "): " + firmwareVersion + "\n";
                            databaseConnection.SaveDevice(btDevice);
                        }
                        else
                        {
                            if (firmwareVersion.Split('.').Length > 2)
                            {
                                btDevice.Firmware = firmwareVersion;
                                RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "Set Firmware (" + btDevice.Nickname + "): " + firmwareVersion + "\n";
                                databaseConnection.SaveDevice(btDevice);
                            }
                        }
                    }
                    // "SN: 0001299" gives " 0001299", which has no carriage return; once trimmed
                    // it is seven characters and is saved as "0001299". In the carriage-return
                    // branch the cut value is saved without trimming. If neither branch applies,
                    // the field keeps the raw remainder: this ends the XI4 loop and blocks later
                    // matches, but btDevice is not updated here.
                    if (readString.Trim().Contains("SN:") && String.IsNullOrEmpty(dynoSerialNumber))
                    {//SN: 0001299
                        dynoSerialNumber = readString.Trim().Substring(readString.Trim().IndexOf("SN:") + "SN:".Length);
                        if (dynoSerialNumber.Contains("\r"))
                        {
                            dynoSerialNumber = dynoSerialNumber.Substring(0, dynoSerialNumber.IndexOf("\r"));
                            btDevice.SerialNumber = dynoSerialNumber;
                            RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "Set DynoSerialNumber (" + btDevice.Nickname + "): " + dynoSerialNumber + "\n";
                            databaseConnection.SaveDevice(btDevice);
                        }
                        else if (dynoSerialNumber.Trim().Length == 7)
                        {
                            dynoSerialNumber = dynoSerialNumber.Trim();
                            btDevice.SerialNumber = dynoSerialNumber;
                            RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "Set DynoSerialNumber (" + btDevice.Nickname + "): " + dynoSerialNumber + "\n";
                            databaseConnection.SaveDevice(btDevice);
                        }
                    }
                    else if(readString.Trim().Contains("SN :") && String.IsNullOrEmpty(dynoSerialNumber))
                    {//SN : 0001299
                        dynoSerialNumber = readString.Trim().Substring(readString.Trim().IndexOf("SN :") + "SN :".Length);
                        if (dynoSerialNumber.Contains("\r"))
                        {
                            dynoSerialNumber = dynoSerialNumber.Substring(0, dynoSerialNumber.IndexOf("\r"));
                            btDevice.SerialNumber = dynoSerialNumber;
                            RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "Set DynoSerialNumber (" + btDevice.Nickname + "): " + dynoSerialNumber + "\n";
                            databaseConnection.SaveDevice(btDevice);
                        }
                        else if(dynoSerialNumber.Trim().Length == 7)
                        {
                            dynoSerialNumber = dynoSerialNumber.Trim();
                            btDevice.SerialNumber = dynoSerialNumber;
                            RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "Set DynoSerialNumber (" + btDevice.Nickname + "): " + dynoSerialNumber + "\n";
                            databaseConnection.SaveDevice(btDevice);
                        }
                    }
                    // "CAP:lbf:12000:..." leaves "12000:..." after the prefix, which is cut at the
                    // next colon to "12000" and parsed. A non-numeric value leaves dynoLimit at 0,
                    // so later replies are still examined.
                    if (readString.Trim().Contains("CAP:lbf:") && dynoLimit == 0)
                    {
                        string dynoLimitString = "";
                        dynoLimitString = readString.Trim().Substring(readString.Trim().IndexOf("CAP:lbf:") + "CAP:lbf:".Length);
                        if (dynoLimitString.Contains(":"))
                        {
                            dynoLimitString = dynoLimitString.Substring(0, dynoLimitString.IndexOf(":"));
                        }
                        if (dynoLimitString.Contains("\r"))
                        {
                            dynoLimitString = dynoLimitString.Substring(0, dynoLimitString.IndexOf("\r"));
                        }
                        if (int.TryParse(dynoLimitString, out int iDynoLimit))
                        {
                            dynoLimit = iDynoLimit;
                            // Smaller parsed limits still end the query loop but leave
                            // btDevice.LoadLimit unchanged.
                            if (dynoLimit >= 2500)
                            {
                                btDevice.LoadLimit = dynoLimit;
                                RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "Set DynoLoadLimit (" + btDevice.Nickname + "): " + dynoLimit.ToString() + "\n";
                                databaseConnection.SaveDevice(btDevice);
                            }
                        }
                    }
                    // The value after "DUE:" is stored if it is cut at a carriage return, or,
                    // without one, if it splits on '/' into more than two parts, such as " a/b/c".
                    // Either way it is trimmed before being saved.
                    if (readString.Trim().Contains("DUE:") && String.IsNullOrEmpty(calibrationDate))
                    {//DUE: 01/01/2019
                        calibrationDate = readString.Trim().Substring(readString.Trim().IndexOf("DUE:") + "DUE:".Length);
                        if (calibrationDate.Contains("\r"))
                        {
                            calibrationDate = calibrationDate.Substring(0, calibrationDate.IndexOf("\r")).Trim();
                            btDevice.CalibrationDate = calibrationDate;
                            RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "Set CalibrationDate (" + btDevice.Nickname + "): " + calibrationDate + "\n";
                            databaseConnection.SaveDevice(btDevice);
                        }
                        else if(calibrationDate.Split('/').Length > 2)
                        {
                            calibrationDate = calibrationDate.Trim();
                            btDevice.CalibrationDate = calibrationDate;
                            RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "Set CalibrationDate (" + btDevice.Nickname + "): " + calibrationDate + "\n";
                            databaseConnection.SaveDevice(btDevice);
                        }
                    }
                    // More than two parts means at least two carriage returns are buffered, so the
                    // whole buffer is discarded.
                    if (splitReadings.Length > 2)
                    {
                        bluetoothReadings = "";
                    }
                }
                // Runs for every notification; the Devices check uses Contains, so any page name
                // containing that word keeps the subscription alive.
                if (!RalreLia.Helpers.Settings.LastOpenPageSettings.Contains("Devices") || !IsDeviceConnected())
                {
                    UnsubscribeFromPropertyCharacterUpdates();
                    UnsubscribeFromPropertyUpdates();
                    return;
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, RalreLia.Views.CalculatePage.AppVersion, "Dynamometer PropertiesCharacteristicUpdated", 768);
                }
            }
        }

        /// <summary>
        /// Async void live-data handler. After resetting the watchdog it stops itself when live
        /// reading is switched off, the page is not exactly "Sag &amp; Tension", or the link is
        /// gone. Otherwise it buffers the text, and once a carriage return has arrived it parses
        /// only the first line in one of three shapes: exactly nine comma fields, more than nine
        /// (scanned for a valid nine-field window), or fewer than nine (accepted only while
        /// firmwareVersion is empty).
        /// </summary>
        private async void DynoCharacteristicUpdated(CharacteristicGattResult reading)//Parses the live force data from the load cell.
        {
            try
            {
                
                // Counted before any check, so notifications that are later rejected also count.
                BlankCount++;
                // Any notification, parseable or not, resets the TestLiveReading timeout.
                timeSinceLastReading = 0;
                parsingDone = false;
                if (!RalreLia.Helpers.Settings.ReadingLiveDataSettings)
                {
                    RalreLia.Helpers.Settings.ReadingLiveDataSettings = false;
                    UnsubscribeFromDynoCharacterUpdates();
                    UnsubscribeFromUpdates();
                    testLiveReading = false;
                    return;
                }
                else if (!RalreLia.Helpers.Settings.LastOpenPageSettings.Equals("Sag & Tension") || !IsDeviceConnected())
                {
                    RalreLia.Helpers.Settings.ReadingLiveDataSettings = false;
                    UnsubscribeFromDynoCharacterUpdates();
                    UnsubscribeFromUpdates();
                    testLiveReading = false;
                    return;
                }
                else if (reading.Data != null && reading.Data.Length > 0 && !String.IsNullOrEmpty(reading.Data.ToString().Trim()))
                {
                    RalreLia.Helpers.Settings.ReadingLiveDataSettings = true;
                    string readString = System.Text.Encoding.Default.GetString(reading.Data);
                    bluetoothReadings += readString;
                    string[] splitReadings = bluetoothReadings.Split(new string[] { "\r" }, StringSplitOptions.None);
                    // At least one carriage return means the first line is complete: "x\r" splits
                    // into "x" and an empty tail.
                    if (splitReadings.Length > 1)
                    {
                        string[] splitForCount = splitReadings[0].Split(new char[] { ',' });
                        RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "Live Force Reading (" + btDevice.Nickname + "): " + splitReadings[0].ToString() + "\n";
                        // Nine fields carry the force at index 2 and the unit at index 5; for
                        // example "t,d,250.5,a,b, lbf,c,e,f" shows "250.5 lbs".
                        if (splitForCount.Length == 9)
                        {
                            // A force that does not parse discards the buffer and ends the call
                            // without touching the counters.
                            if (double.TryParse(splitForCount[2], out double liveForce))
                            {
                                goodParseCount++;
                                countSinceGoodParse = 0;
                                string unitToUse = splitForCount[5].Trim();
                                var dyn = this;
                                // Only lbf readings are shown. The display properties are changed
                                // on the main thread, while the alert checks below run on the
                                // notification thread.
                                if (unitToUse.Contains("lbf"))
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        BlankCount = 0;
                                        LiveTensionReading = liveForce.ToString() + " lbs";
                                        RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "Live Force (" + dyn.btDevice.Nickname + "): " + liveForce.ToString() + "\n";
                                        dyn.AndroidReadingsLog = dyn.LiveTensionReading;
                                    });
                                    // Readings below -99 raise the re-zero alert: -100 triggers it
                                    // and -99 does not. The flag then suppresses both alerts until
                                    // the alert is dismissed.
                                    if (liveForce < -99 && !negativeTension)
                                    {
                                        negativeTension = true;
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "A negative tension was read on " + btDevice.Nickname + "! Please re-zero the dynamometer!", "OK").ContinueWith(t => negativeTension = false);
                                        });
                                    }
                                    else if (btDevice.LoadLimit != 0 && liveForce > btDevice.LoadLimit && !negativeTension)
                                    {
                                        overloadCount++;
                                        if (overloadCount >= overloadLimit)
                                        {
                                            overloadCount = 0;
                                            negativeTension = true;
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "A live tension greater than the dynamometer's working load limit was read on " + btDevice.Nickname + "! Do not to exceed the dynamometer's working load limit of " + btDevice.LoadLimit.ToString() + "!", "OK").ContinueWith(t => negativeTension = false);
                                            });
                                        }

                                    }
                                    else
                                    {
                                        overloadCount = 0;
                                    }
                                    bluetoothReadings = "";
                                }
                                else if (unitToUse.Contains("kgf") || unitToUse.Contains("N"))
                                {
                                    bluetoothReadings = "";
                                    if (!lastReadUnits.Equals(unitToUse) || forceChangeUnits >= 100)
                                    {
                                        if (rxChar != null)
                                        {
                                            await rxChar.Write(SendBluetoothCommand("U"));
                                            lastReadUnits = unitToUse;
                                            forceChangeUnits = 0;
                                        }
                                    }
                                    forceChangeUnits++;
                                }
                            }
                            else
                            {
                                bluetoothReadings = "";
                                parsingDone = true;
                                return;
                            }
                        }
                        else if (splitForCount.Length > 9)
                        {
                            List<string> splitForCountList = new List<string>(splitForCount);
                            while (splitForCountList.Count >= 9)
                            {
                                if (splitForCountList[0].Split(new char[] { ':' }).Length != 3)
                                {
                                    splitForCountList.RemoveAt(0);
                                    continue;
                                }
                                if (splitForCountList[1].Split(new char[] { '/' }).Length != 3)
                                {
                                    splitForCountList.RemoveAt(0);
                                    continue;
                                }
                                if (!double.TryParse(splitForCountList[2], out double liveForce))
                                {
                                    splitForCountList.RemoveAt(0);
                                    continue;
                                }
                                string unitToUse = splitForCountList[5].Trim();
                                var dyn = this;
                                // The unit also counts when any remaining field is exactly " lbf",
                                // not only field 5.
                                if (unitToUse.Contains("lbf") || splitForCountList.Contains(" lbf"))
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        BlankCount = 0;
                                        LiveTensionReading = liveForce.ToString() + " lbs";
                                        RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "Live Force (" + dyn.btDevice.Nickname + "): " + liveForce.ToString() + "\n";
                                        dyn.AndroidReadingsLog = dyn.LiveTensionReading;
                                    });
                                    if (liveForce < -99 && !negativeTension)
                                    {
                                        negativeTension = true;
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "A negative tension was read on " + btDevice.Nickname + "! Please re-zero the dynamometer!", "OK").ContinueWith(t => negativeTension = false);
                                        });
                                    }
                                    else if (btDevice.LoadLimit != 0 && liveForce > btDevice.LoadLimit && !negativeTension)
                                    {
                                        overloadCount++;
                                        if (overloadCount >= overloadLimit)
                                        {
                                            overloadCount = 0;
                                            negativeTension = true;
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "A live tension greater than the dynamometer's working load limit was read on " + btDevice.Nickname + "! Do not to exceed the dynamometer's working load limit of " + btDevice.LoadLimit.ToString() + "!", "OK").ContinueWith(t => negativeTension = false);
                                            });
                                        }

                                    }
                                    else
                                    {
                                        overloadCount = 0;
                                    }
                                    bluetoothReadings = "";
                                }
                                else if (unitToUse.Contains("kgf") || unitToUse.Contains("N") || splitForCountList.Contains(" kgf") || splitForCountList.Contains(" N"))
                                {
                                    bluetoothReadings = "";
                                    if (!lastReadUnits.Equals(unitToUse) || forceChangeUnits >= 100)
                                    {
                                        if (rxChar != null)
                                        {
                                            await rxChar.Write(SendBluetoothCommand("U"));
                                            lastReadUnits = unitToUse;
                                            forceChangeUnits = 0;
                                        }
                                    }
                                    forceChangeUnits++;
                                }
                                // Leaves after the first valid window. If no window qualifies,
                                // nothing is shown and the buffer is cleared only by the check
                                // further down.
                                break;
                            }
                        }
                        else
                        {
                            // Short lines are read only while no firmware version is known: 4 to 7
                            // fields, a numeric force in field 0, the unit in field 1, and no
                            // letters in field 2. Other short lines, and every short line once
                            // firmware is known, are counted as bad parses and discarded.
                            if (String.IsNullOrEmpty(firmwareVersion))
                            {
                                badParseCount++;
                                countSinceGoodParse++;
                                // Fewer than 4 fields would make the indexed reads below fail;
                                // more than 7 fields is rejected as well.
                                if (splitForCount.Length > 7 || splitForCount.Length < 4)
                                {
                                    bluetoothReadings = "";
                                    parsingDone = true;
                                    return;
                                }
                                else if (!double.TryParse(splitForCount[0], out double liveForce) || Regex.Matches(splitForCount[2], "[a-zA-Z]").Count > 0)
                                {
                                    bluetoothReadings = "";
                                    parsingDone = true;
                                    return;
                                }
                                else if (splitForCount[1].Contains("lbf"))
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        BlankCount = 0;
                                        RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "Live Force (" + btDevice.Nickname + "): " + liveForce.ToString() + "\n";
                                        LiveTensionReading = liveForce.ToString() + " lbs";
                                        AndroidReadingsLog = LiveTensionReading;
                                    });
                                    if (liveForce < -99 && !negativeTension)
                                    {
                                        negativeTension = true;
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "A negative tension was read on " + btDevice.Nickname + "! Please re-zero the dynamometer!", "OK").ContinueWith(t => negativeTension = false);
                                        });
                                    }
                                    else if (btDevice.LoadLimit != 0 && liveForce > btDevice.LoadLimit && !negativeTension)
                                    {
                                        overloadCount++;
                                        if (overloadCount >= overloadLimit)
                                        {
                                            overloadCount = 0;
                                            negativeTension = true;
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "A live tension greater than the dynamometer's working load limit was read on " + btDevice.Nickname + "! Do not to exceed the dynamometer's working load limit of " + btDevice.LoadLimit.ToString() + "!", "OK").ContinueWith(t => negativeTension = false);
                                            });
                                        }

                                    }
                                    else
                                    {
                                        overloadCount = 0;
                                    }
                                    bluetoothReadings = "";
                                }
                                else
                                {
                                    bluetoothReadings = "";
                                }
                            }
                            else
                            {
                                badParseCount++;
                                countSinceGoodParse++;
                                bluetoothReadings = "";
                            }
                        }

                        // When more than one complete line was buffered, everything after the
                        // first line is dropped as well, including any partial tail.
                        if (splitReadings.Length > 2)
                        {
                            bluetoothReadings = "";
                        }
                        splitReadings = null;
                    }
                }
                parsingDone = true;
            }
            catch (Exception ex)
            {
                // On Android a write failure, for example from the "U" command, and on every
                // platform a null-reference message, are dropped without a report or retry.
                if (Device.RuntimePlatform.Equals("Android") && ex.Message.ToLower().Contains("failed to write") ||
                ex.Message.ToLower().Contains("reference not set"))
                {
                    return;
                }
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(RalreLia.Helpers.Settings.CompanyNameSettings, RalreLia.Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, RalreLia.Views.CalculatePage.AppVersion, "Dynamometer DynoCharacteristicUpdated", 1152);
                }
            }
        }
        /// <summary>
        /// Every command is logged before sending. Encoding.Unicode yields UTF-16 bytes whose zero
        /// bytes are removed in the next step, so "A" (65, 0) is sent as {10, 65, 13}.
        /// </summary>
        private byte[] SendBluetoothCommand(string command)//All the call for sending BT commands, centralized for logging and preparing in a central place for sending.
        {
            RalreLia.Helpers.Settings.LogFileSettings = RalreLia.Helpers.Settings.LogFileSettings + "SendCommand: " + command + "\n";
            return AddLineFeedAndCarriageReturn(System.Text.Encoding.Unicode.GetBytes(command));
        }

        /// <summary>
        /// Frames a command as line feed, payload, carriage return. Removing zero bytes leaves one
        /// byte per character for ASCII text.
        /// </summary>
        private byte[] AddLineFeedAndCarriageReturn(byte[] data)//Prepends and appends needed characters for BT transmissions to dynos.
        {
            List<byte> bytes = new List<byte>();
            bytes.Add((byte)10);
            for (int i = 0; i < data.Length; i++)
            {
                if (!data[i].Equals((byte)0))
                    bytes.Add(data[i]);
            }
            bytes.Add((byte)13);
            return bytes.ToArray();
        }

        /// <summary>
        /// Frames each character separately, so "AB" becomes {10, 65, 13, 10, 66, 13}.
        /// </summary>
        private byte[] SendMultilineBluetoothCommand(string command)//Wraps each character of a command in its own line feed and carriage return.
        {
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < command.Length; i++)
            {
                byte[] frame = AddLineFeedAndCarriageReturn(System.Text.Encoding.Unicode.GetBytes(command[i].ToString()));
                for (int j = 0; j < frame.Length; j++)
                {
                    bytes.Add(frame[j]);
                }
            }
            return bytes.ToArray();
        }
        /// <summary>
        /// Live-data watchdog. Each tick waits at least one millisecond, and after millisecondLimit
        /// ticks without a notification, or 25 bad parses since the last good one, it clears the
        /// display and calls ReadLiveData without awaiting it. The loop keeps going while live
        /// reading is active on the "Sag &amp; Tension" page and the device is connected.
        /// </summary>
        private async void TestLiveReading(int millisecondLimit)//Checks that data is still being received from the dyno within a set number of milliseconds.
        {
            if (!IsDeviceConnected()) {
                return;
            }
            // Only one watchdog loop runs per instance; later calls return at once.
            if (alreadyTestingLiveReading) {
                return;
            }
            alreadyTestingLiveReading = true;
            while (testLiveReading && IsDeviceConnected() && RalreLia.Helpers.Settings.LastOpenPageSettings.Equals("Sag & Tension") && RalreLia.Helpers.Settings.ReadingLiveDataSettings)
            {
                
                await Task.Delay(1);
                timeSinceLastReading++;
                if (timeSinceLastReading >= millisecondLimit || countSinceGoodParse >= 25)
                {
                    goodParseCount = 0;
                    countSinceGoodParse = 0;
                    timeSinceLastReading = 0;
                    // Only the live reader is dropped here; ReadLiveData removes the remaining
                    // subscriptions itself.
                    UnsubscribeFromUpdates();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        LiveTensionReading = "";
                        AndroidReadingsLog = LiveTensionReading;
                    });
                    ReadLiveData();
                }
            }
            alreadyTestingLiveReading = false;
        }

        

        /// <summary>
        /// Throws if Dyno is null, so the parameterless constructor must be followed by setting
        /// Dyno.
        /// </summary>
        public bool IsDeviceConnected()
        {
            return Dyno.IsConnected();
        }

        /// <summary>
        /// Each unsubscribe method disposes its subscription but leaves the field set, so later
        /// calls dispose the same subscription again.
        /// </summary>
        public void UnsubscribeFromUpdates()
        {
            if (reader != null)
            {
                reader.Dispose();
            }
        }

        public void UnsubscribeFromDynoCharacterUpdates()
        {
            if (charReader != null)
            {
                charReader.Dispose();
            }
        }

        public void UnsubscribeFromPropertyCharacterUpdates()
        {
            if (charPropertyReader != null)
            {
                charPropertyReader.Dispose();
            }
        }

        public void UnsubscribeFromPropertyUpdates()
        {
            if (propertyReader != null)
            {
                propertyReader.Dispose();
            }
        }

        /// <summary>
        /// Also sets resetRssi, which ends the RssiCheck loop.
        /// </summary>
        public void UnsubscribeFromRssiUpdates() {
            if (rssiSub != null) {
                rssiSub.Dispose();
                resetRssi = true;
            }
        }

        /// <summary>
        /// Removes all five subscriptions, RSSI included.
        /// </summary>
        public void UnsubscribeAllUpdates()
        {
            UnsubscribeFromUpdates();
            UnsubscribeFromDynoCharacterUpdates();
            UnsubscribeFromPropertyUpdates();
            UnsubscribeFromPropertyCharacterUpdates();
            UnsubscribeFromRssiUpdates();
        }

        /// <summary>
        /// Fills LiveTensionReading with random whole values from 1 to 2499 lbs and keeps the
        /// watchdog counter at 0. The loop has no await, so it runs on the calling thread until the
        /// page changes or the link drops.
        /// </summary>
        private void RandomizeReadings()
        {
            if (startedRandom)
            {
                return;
            }
            startedRandom = true;
            Random rand = new Random();
            while (RalreLia.Helpers.Settings.LastOpenPageSettings.Equals("Sag & Tension") && IsDeviceConnected())
            {
                LiveTensionReading = rand.Next(1, 2500).ToString() + " lbs";
                timeSinceLastReading = 0;
            }
            startedRandom = false;
        }

        /// <summary>
        /// Subscribes to continuous RSSI readings and counts consecutive weak values, meaning an
        /// absolute value of 97 or more. For example -98 counts, while -96 resets the count. Eight
        /// in a row show the weak-signal alert if none is already showing and the page is "Sag
        /// &amp; Tension". The counter is a local captured by the callback, so each call starts its
        /// own count.
        /// </summary>
        private void GetRssi() {
            int poorConnectionCount = 0;
            int poorConnectionLimit = 8;   // We can experiment with this setting to make it robust or sensitive
            int weakSignalThreshold = -97;  // We can experiment with this setting to make it robust or sensitive

            resetRssi = false;
            // When no observable is returned, no subscription is made and rssiSub keeps its
            // earlier value.
            var readRssi = Dyno.ReadRssiContinuously();
            if(readRssi != null) {
                rssiSub = readRssi.Subscribe(reading => {
                    // Each RSSI value resets the RssiCheck timeout.
                    waitingForRssi = 0;
                    RssiReading = reading;
                    if(Math.Abs(RssiReading) >= Math.Abs(weakSignalThreshold)) {
                        poorConnectionCount++;
                    } else {
                        poorConnectionCount = 0; // Reset the count if no problem is seen
                    }
                    // The count is reset even when the alert is suppressed, so another eight weak
                    // readings are needed before the next attempt.
                    if(poorConnectionCount >= poorConnectionLimit) {
                        poorConnectionCount = 0;
                        if(!RalreLia.Helpers.Settings.WeakSignalSettings && RalreLia.Helpers.Settings.LastOpenPageSettings.Equals("Sag & Tension")) {
                            RalreLia.Helpers.Settings.WeakSignalSettings = true;
                            Device.BeginInvokeOnMainThread(() => {
                                // Dismissing the alert clears the shared flag so a later weak run
                                // can alert again.
                                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Warning", "A weak bluetooth signal has been detected. Reposition RalreLia to establish a clear line-of-sight and/or move closer to the dynamometer(s). If live tension readings do not refresh, power cycle the dynamometer(s) and reconnect.", "OK").ContinueWith(t => { RalreLia.Helpers.Settings.WeakSignalSettings = false; poorConnectionCount = 0; });
                            });
                        }
                        
                    }
                });
            }
        }
        /// <summary>
        /// RSSI watchdog: counts ticks since the last RSSI value and, after millisecondLimit ticks,
        /// shows the weak-signal alert. After it is dismissed, the counter resets and ReadLiveData
        /// runs again. The loop stops when resetRssi is set, the link drops, or rssiSub is null.
        /// </summary>
        private async void RssiCheck(int millisecondLimit) {
            while (rssiSub != null && !resetRssi && IsDeviceConnected()) {
                await Task.Delay(1);
                waitingForRssi++;
                // While an alert is showing, the shared flag blocks a second one, and
                // waitingForRssi keeps growing until the alert is dismissed.
                if (waitingForRssi >= millisecondLimit && !RalreLia.Helpers.Settings.WeakSignalSettings && RalreLia.Helpers.Settings.LastOpenPageSettings.Equals("Sag & Tension")) {
                    RalreLia.Helpers.Settings.WeakSignalSettings = true;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Warning", "A weak bluetooth signal has been detected. Reposition RalreLia to establish a clear line-of-sight and/or move closer to the dynamometer(s). If live tension readings do not refresh, power cycle the dynamometer(s) and reconnect.", "OK").ContinueWith(t => { RalreLia.Helpers.Settings.WeakSignalSettings = false; waitingForRssi = 0; ReadLiveData(); });
                    });
                }
            }
        }

    }


}
