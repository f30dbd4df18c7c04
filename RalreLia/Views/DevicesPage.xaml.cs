/*
 * Runs a Xamarin.Forms page that scans for Bluetooth LE devices whose names contain "laird" or
 * "dillon", lists their stored BluetoothDevice records, and connects or disconnects a device when
 * its row is selected. The constructor first rebuilds the list from the adapter's connected
 * devices and then calls StartScan. Each scan result goes to DeviceDiscovered, which subscribes to
 * that device's status changes; those changes drive DeviceConnectedLambda and
 * DeviceConnectionLost. A one-shot Device.StartTimer callback, TimeoutElapsed, restarts the scan
 * or asks the user whether to keep scanning. The page, the database records and App.SavedDynos all
 * share devicesFound and viewModel.btDevices, and both lists are matched by device name.
 */
using System;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.BluetoothLE;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Geolocator;

using RalreLia.Models;

using Acr.UserDialogs;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Diagnostics;

using RalreLia.ViewModels;
using System.Net.Sockets;

namespace RalreLia.Views
{
    public partial class DevicesPage : ContentPage
    {
        /// <summary>
        /// Set as the page's BindingContext; its btDevices collection is the list's ItemsSource, so
        /// adding to it or clearing it changes the rows shown.
        /// </summary>
        DevicesViewModel viewModel;

        /// <summary>
        /// Assigned from CrossBleAdapter.Current in the constructor and in StartScan; the rest of
        /// the page calls CrossBleAdapter.Current directly.
        /// </summary>
        public IAdapter _bleAdapter;

        /// <summary>
        /// Subscription to the running ScanExtra stream. StartScan replaces it and
        /// ClearSubscriptions disposes it.
        /// </summary>
        IDisposable scanner;
        /// <summary>
        /// Holds one status-change subscription per device DeviceDiscovered has added.
        /// CompositeDisposable.Clear disposes them but leaves the container usable, so later
        /// sightings can add new ones.
        /// </summary>
        CompositeDisposable disconnector = new CompositeDisposable();

        /// <summary>
        /// True from the moment StartScan arms a timer until TimeoutElapsed decides not to keep it,
        /// which keeps a second timer from being armed.
        /// </summary>
        private Boolean timeoutEstablished = false;

        /// <summary>
        /// Adapter IDevice objects matched to listed rows by name. Bleconnect and BleDisconnect
        /// find the device to act on here, so a row can only be connected once its device is in
        /// this collection.
        /// </summary>
        private ObservableCollection<IDevice> devicesFound = new ObservableCollection<IDevice>();

        private TimeSpan scanTimeout = new TimeSpan(0, 0, 0, 0, 10000);

        DotNetQuickStart client = new DotNetQuickStart();
        DatabaseCommands databaseConnection = new DatabaseCommands();

        /// <summary>
        /// True while the "No Devices Found" prompt is open. It stops TimeoutElapsed from opening a
        /// second prompt when dynamometers are connected but both lists are empty.
        /// </summary>
        private Boolean alertDisplayed = false;

        /// <summary>
        /// Limit used by OnItemsSelected to refuse new connections and by DeviceConnectedLambda to
        /// drop extra links.
        /// </summary>
        private int maxConnectedDevices = 4;

        /// <summary>
        /// False while a disconnect or a category pick is in progress, so TimeoutElapsed does not
        /// rebuild the list underneath it.
        /// </summary>
        private Boolean CanReloadList = true;

        public event EventHandler DeviceConnected;
        /// <summary>
        /// Raised by DeviceConnectionLost and DeviceDisconnectedLambda through
        /// OnDeviceDisconnected.
        /// </summary>
        public event EventHandler DeviceDisconnected;

        private Boolean _isNotScanning;
        /// <summary>
        /// The setter only stores the value and, through RaisePropertyChanged, shows the scan
        /// button when true and hides it when false. Nothing else observes it.
        /// </summary>
        public Boolean IsNotScanning
        {
            get
            {
                return _isNotScanning;
            }
            set
            {
                _isNotScanning = value;
                RaisePropertyChanged("IsNotScanning");
            }
        }

        /// <summary>
        /// Ignores propertyName and copies _isNotScanning into the button's visibility. It posts to
        /// the main thread because the setter is also called from scan, status and ContinueWith
        /// callbacks.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                StartScanButton.IsVisible = _isNotScanning;
            });
        }

        /// <summary>
        /// Any exception here is reported only when an internet connection is available; otherwise
        /// it is dropped and the page stays partly initialised.
        /// </summary>
        public DevicesPage()
        {
            try
            {
                InitializeComponent();

                this.BindingContext = viewModel = new DevicesViewModel();

                if (Device.RuntimePlatform.Equals("Android"))
                {
                    MyActivityIndicator.Scale = 1;
                }

                // Starts in the searching state: the spinner is visible and both the scan button
                // and the list are hidden until a device appears.
                ActivityIndicatorStack.IsVisible = true;
                IsNotScanning = false;
                DevicesListView.IsVisible = false;

                _bleAdapter = CrossBleAdapter.Current;
                DevicesListView.ItemsSource = viewModel.btDevices;

                // Lists the devices that are already connected before new ones are scanned for.
                MoveConnectedDevicesToTop();
                StartScan();
            }
            catch(Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Helpers.Settings.CompanyNameSettings, Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "DevicesPage InitializeComponent", 133);
                }
            }
            
        }

        /// <summary>
        /// Scales padding and font with screen height. Padding is height/30 limited to 7..10, the
        /// font is height/40 limited to 15..30, and the button is four times the font wide. For a
        /// height of 900: padding 30 becomes 10, the font is 22.5 and the width is 90. For 480:
        /// padding 16 becomes 10, the font 12 becomes 15 and the width is 60. Nothing changes while
        /// DisplayScreenHeight is 0 or less.
        /// </summary>
        private void DevicesPage_SizeChanged(Object sender, EventArgs e)
        {
            try
            {
                if (App.DisplayScreenHeight > 0)
                {
                    Double dynamicPadding = (App.DisplayScreenHeight / 30.0);
                    Double dynamicFontSize = (App.DisplayScreenHeight / 40.0);
                    if (dynamicPadding < 7)
                    {
                        dynamicPadding = 7;
                    }
                    else if (dynamicPadding > 10)
                    {
                        dynamicPadding = 10;
                    }

                    if (dynamicFontSize < 15)
                    {
                        dynamicFontSize = 15;
                    }
                    else if (dynamicFontSize > 30)
                    {
                        dynamicFontSize = 30;
                    }

                    DeviceListStackLayout.Padding = new Thickness(dynamicPadding);
                    StartScanButton.FontSize = dynamicFontSize;
                    StartScanButton.WidthRequest = (dynamicFontSize * 4);
                }
                
            }
            catch(Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Helpers.Settings.CompanyNameSettings, Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "DevicesPage SizeChanged", 175);
                }
            }
        }

        /// <summary>
        /// Called for every scan result. The name filter ignores case, and devices with a null name
        /// are skipped. Only the first sighting of a name (one not yet in devicesFound) subscribes
        /// to status changes and switches the page to show the list; later sightings return early.
        /// </summary>
        private async void DeviceDiscovered(IDevice scanResult)
        {
            try
            {
                String deviceName = scanResult.Name;

                if (deviceName != null && (deviceName.ToLower().Contains("laird") || deviceName.ToLower().Contains("dillon")))
                {
                    // Fetches the stored record for this name and UUID. It is added to the view
                    // model only if no row with the same name exists, so two devices sharing a
                    // name show as a single row.
                    BluetoothDevice newDev = databaseConnection.FindDevice(scanResult.Name, scanResult.Uuid.ToString());

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if(!CheckViewModelContainsName(newDev.Name))
                        {
                            viewModel.btDevices.Add(newDev);
                        }
                    });

                    if (!CheckDevicesFoundContainsName(scanResult.Name))
                    {
                        devicesFound.Add(scanResult);

                        // When a device is already connected as it is first seen, it is connected
                        // and then disconnected in sequence. Both calls find it by name in
                        // devicesFound, which is why it is added first.
                        if(scanResult.IsConnected())
                        {
                            await Bleconnect(scanResult.Name);
                            await BleDisconnect(scanResult.Name);
                        }
                        
                        // Each newly seen device adds its subscription to disconnector.
                        // ClearSubscriptions disposes all it holds at that moment.
                        disconnector.Add(scanResult
                        .WhenStatusChanged()
                        .Subscribe(connectionState =>
                        {
                            // Handled on the main thread. Disconnecting and Disconnected run
                            // DeviceConnectionLost only if the listed row is marked Connected, so
                            // devices that were never connected raise nothing. Connected runs
                            // DeviceConnectedLambda, and other statuses are ignored.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                switch (connectionState)
                                {
                                    case ConnectionStatus.Disconnecting:
                                    case ConnectionStatus.Disconnected:
                                        BluetoothDevice listedDevice = GetViewModelDevice(scanResult.Name);

                                        if(listedDevice != null && listedDevice.Connected)
                                        {
                                            DeviceConnectionLost(scanResult);
                                        }
                                        break;
                                    case ConnectionStatus.Connected:
                                        DeviceConnectedLambda(scanResult);
                                        break;
                                }

                                // Once another page is recorded as last open, the status callbacks
                                // dispose every subscription, including their own.
                                if (!Helpers.Settings.LastOpenPageSettings.Contains("Devices"))
                                {
                                    ClearSubscriptions();
                                }
                            });
                        }));
                    }
                    else
                    {
                        return;
                    }

                    if (!Helpers.Settings.LastOpenPageSettings.Contains("Devices"))
                    {
                        ClearSubscriptions();
                    }

                    // Reached only on a first sighting: it hides the spinner, keeps the scan
                    // button hidden and shows the list.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsBusy = false;

                        ActivityIndicatorStack.IsVisible = false;
                        IsNotScanning = false;
                        DevicesListView.IsVisible = true;
                    });
                }
            }
            catch(Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Helpers.Settings.CompanyNameSettings, Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "DevicesPage DeviceDiscovered", 273);
                }
            }
        }

        /// <summary>
        /// Runs when a device reports Connected. It appends to the log setting and brings
        /// App.SavedDynos in line with the adapter, then has the matching dynamometer read its
        /// properties. Next it trims connections above the limit, syncs again and rebuilds the
        /// list.
        /// </summary>
        private async void DeviceConnectedLambda(IDevice device)
        {
            try
            {
                Helpers.Settings.LogFileSettings += "DevicePage DeviceConnected: " + device.Name + "\n";

                databaseConnection.FindDevice(device.Name, device.Uuid.ToString());

                await CheckDeviceToSavedDynos();

                Dynamometer dynamometer = GetDynamometer(device.Uuid.ToString(), App.SavedDynos);

                if (dynamometer != null)
                {
                    dynamometer.ReadDeviceProperties();
                }

                // While more than maxConnectedDevices report Connected, it cancels the last entry
                // in the adapter's connected list and waits for that device's first disconnect.
                // With 5 connected, one is dropped and the count of 4 ends the loop.
                while (await CountEnumerator(CrossBleAdapter.Current.GetConnectedDevices()) > maxConnectedDevices)
                {
                    List<IDevice> connDevs = await ListEnumerator(CrossBleAdapter.Current.GetConnectedDevices());

                    connDevs[connDevs.Count - 1].CancelConnection();

                    await connDevs[connDevs.Count - 1].WhenDisconnected().Take(1);
                }

                // Synced again so that dynamometers for devices dropped by the loop are removed.
                await CheckDeviceToSavedDynos();

                MoveConnectedDevicesToTop();

                if (!Helpers.Settings.LastOpenPageSettings.Contains("Devices"))
                {
                    ClearSubscriptions();
                }
            }
            catch(Exception exe)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Helpers.Settings.CompanyNameSettings, Helpers.Settings.EmailSettings, exe.Message, exe.StackTrace, CalculatePage.AppVersion, "DevicesPage DeviceConnectedLambda", 341);
                }
            }
        }

        /// <summary>
        /// Logs the disconnect, rebuilds the list and raises DeviceDisconnected, then releases
        /// subscriptions if another page is now open.
        /// </summary>
        private void DeviceDisconnectedLambda(IDevice device)
        {
            try
            {
                Helpers.Settings.LogFileSettings += "DevicePage DeviceDisconnected: " + device.Name + "\n";

                MoveConnectedDevicesToTop();

                OnDeviceDisconnected();

                if (!Helpers.Settings.LastOpenPageSettings.Contains("Devices"))
                {
                    ClearSubscriptions();
                }
            }
            catch(Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Helpers.Settings.CompanyNameSettings, Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "DevicesPage DeviceDisconnectedLambda", 385);
                }
            }
        }

        /// <summary>
        /// Acts only when the lost device's UUID matches a dynamometer in App.SavedDynos. The sync
        /// then removes dynamometers that are no longer connected, the list is rebuilt on the main
        /// thread and DeviceDisconnected is raised.
        /// </summary>
        private async void DeviceConnectionLost(IDevice device)
        {
            try
            {
                Helpers.Settings.LogFileSettings += "DevicePage DeviceConnectionLost: " + "\n";

                Dynamometer dynamometer = GetDynamometer(device.Uuid.ToString(), App.SavedDynos);

                if (dynamometer != null)
                {
                    await CheckDeviceToSavedDynos();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        MoveConnectedDevicesToTop();
                    });

                    OnDeviceDisconnected();

                    if (!Helpers.Settings.LastOpenPageSettings.Contains("Devices"))
                    {
                        ClearSubscriptions();
                    }
                }
                else
                {
                    return;
                }
            }
            catch(Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Helpers.Settings.CompanyNameSettings, Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "DevicesPage DeviceConnectionLost", 439);
                }
            }
        }

        private void OnDeviceConnected()
        {
            try
            {
                // The sender is a new object rather than this page, so handlers cannot use it to
                // identify the source.
                DeviceConnected?.Invoke(new object(), EventArgs.Empty);
            }
            catch(Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Helpers.Settings.CompanyNameSettings, Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "DevicesPage OnDeviceConnected", 463);
                }
            }
        }

        private void OnDeviceDisconnected()
        {
            try
            {
                DeviceDisconnected?.Invoke(new object(), EventArgs.Empty);
            }
            catch(Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Helpers.Settings.CompanyNameSettings, Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "DevicesPage OnDeviceDisconnected", 486);
                }
            }
        }

        /// <summary>
        /// On Android, location permission must be granted, or granted after a request, before
        /// anything else runs; a refusal shows an alert and returns to the scan-button state. A
        /// powered-off, unsupported or unauthorized adapter also ends in that state, and the last
        /// two open the Bluetooth settings as well. If a scan is already running, this call stops
        /// it and clears subscriptions instead of starting another.
        /// </summary>
        private async void StartScan()
        {
            _bleAdapter = CrossBleAdapter.Current;

            if (Device.RuntimePlatform.Equals("Android"))
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);

                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.LocationWhenInUse);

                    // Keeps the earlier status if the result holds no entry for this permission,
                    // so a missing entry counts as not granted.
                    if (results.ContainsKey(Permission.LocationWhenInUse))
                    {
                        status = results[Permission.LocationWhenInUse];
                    }

                    if (status != PermissionStatus.Granted)
                    {
                        await DisplayAlert("Error", "Please enable location services for RalreLia in order to search for Bluetooth devices.", "OK");

                        StopScan();

                        return;
                    }
                }
            }
            
            if (CrossBleAdapter.Current.Status == Plugin.BluetoothLE.AdapterStatus.PoweredOff)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Error", "Please enable Bluetooth in the settings in order to connect to Bluetooth devices!", "OK");
                    ActivityIndicatorStack.IsVisible = false;
                    IsNotScanning = true;
                    DevicesListView.IsVisible = false;
                });

                return;
            }
            else if (CrossBleAdapter.Current.Status == Plugin.BluetoothLE.AdapterStatus.Unsupported
                  || CrossBleAdapter.Current.Status == Plugin.BluetoothLE.AdapterStatus.Unauthorized)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Error", "Bluetooth connections are not available on this device!", "OK");
                    CrossBleAdapter.Current.OpenSettings();
                    ActivityIndicatorStack.IsVisible = false;
                    IsNotScanning = true;
                    DevicesListView.IsVisible = false;
                });

                return;
            }
            else if (CrossBleAdapter.Current.Status == Plugin.BluetoothLE.AdapterStatus.PoweredOff)
            {
                return;
            }

            if (!CrossBleAdapter.Current.IsScanning)
            {
                int timeout = 10;

                Boolean isAndroid = Device.RuntimePlatform.Equals("Android");

                // On Android the timer runs 15 seconds instead of 10 while the adapter lists any
                // connected device, counted whatever its status.
                if (isAndroid && (await ListEnumerator(CrossBleAdapter.Current.GetConnectedDevices())).Count > 0)
                {
                    timeout = 15;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Only one timeout timer may be pending at a time. TimeoutElapsed clears the
                    // flag when its timer ends.
                    if (!timeoutEstablished)
                    {
                        timeoutEstablished = true;

                        // Device.StartTimer runs the callback on the main thread, and
                        // TimeoutElapsed's return value decides whether it fires again.
                        Device.StartTimer(new TimeSpan(0, 0, timeout), () =>
                        {
                            return TimeoutElapsed();
                        });
                    }
                });

                var scanConfig = new ScanConfig
                {
                    ScanType = BleScanType.Balanced
                };

                // Stops any scan and sets the Android scanner option before subscribing, so the
                // new subscription is the only scan and starts with that setting.
                Device.BeginInvokeOnMainThread(() =>
                {
                    CrossBleAdapter.Current.StopScan();
                    CrossBleAdapter.AndroidConfiguration.UseNewScanner = true;

                    IsNotScanning = false;

                    // The spinner is shown only when nothing is listed and no saved dynamometer
                    // reports connected; otherwise the current list stays visible during the scan.
                    if(viewModel.btDevices.Count < 1 && CountConnectedDynos() < 1)
                    {
                        ActivityIndicatorStack.IsVisible = true;
                        DevicesListView.IsVisible = false;
                    }

                    try
                    {
                        scanner = CrossBleAdapter.Current.ScanExtra(scanConfig, true)
                            .Subscribe(scanResult =>
                            {
                                DeviceDiscovered(scanResult.Device);

                                // Each result is first passed to DeviceDiscovered; after that the
                                // scan ends itself as soon as another page is recorded as last
                                // open.
                                if (!Helpers.Settings.LastOpenPageSettings.Contains("Devices"))
                                {
                                    ClearSubscriptions();
                                    return;
                                }

                                if (viewModel.btDevices.Count > 0)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        IsBusy = false;

                                        ActivityIndicatorStack.IsVisible = false;
                                        IsNotScanning = false;
                                        DevicesListView.IsVisible = true;
                                    });
                                }
                            });
                    }
                    catch(Exception exe)
                    {
                        // Catches only exceptions thrown while starting the scan. Any failure
                        // leaves the scan button showing, and a "no bluetooth adapter found"
                        // message also shows an alert.
                        String errorMessage = exe.Message;

                        if(errorMessage.ToLower().Contains("no bluetooth adapter found"))
                        {
                            DisplayAlert("Error", "Bluetooth connections may not be available on this device!", "OK");
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ActivityIndicatorStack.IsVisible = false;
                            IsNotScanning = true;
                            DevicesListView.IsVisible = false;
                        });
                    }
                });
            }
            else
            {
                CrossBleAdapter.Current.StopScan();
                ClearSubscriptions();
            }
        }

        /// <summary>
        /// Runs the timeout logic and returns the adapter's connected-devices stream; the scan
        /// result argument is not read.
        /// </summary>
        IObservable<object> Timeout(IScanResult arg)
        {
            TimeoutElapsed();

            return CrossBleAdapter.Current.GetConnectedDevices();
        }

        /// <summary>
        /// Stops the adapter and clears subscriptions only if a scan is running. It always resets
        /// the view to the scan-button state with the list hidden, so callers that want the list
        /// visible must show it again, as MoveConnectedDevicesToTop does.
        /// </summary>
        private async void StopScan()
        {
            if (CrossBleAdapter.Current.IsScanning)
            {
                CrossBleAdapter.Current.StopScan();
                ClearSubscriptions();
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityIndicatorStack.IsVisible = false;
                IsNotScanning = true;
                DevicesListView.IsVisible = false;
            });
        }

        private Boolean TimeoutElapsed()
        {
            try
            {
                // Skips the reload while a disconnect or a category pick holds CanReloadList
                // false, while the scan button is showing, or once another page is open. Returning
                // false makes Device.StartTimer fire this only once; StartScan arms the next
                // timer. While only a disconnect or a category pick holds the reload off, true keeps
                // this timer to fire again a period later; otherwise the flag is cleared for the
                // next StartScan.
                if (!CanReloadList || IsNotScanning || !Helpers.Settings.LastOpenPageSettings.Contains("Devices"))
                {
                    timeoutEstablished = !IsNotScanning && Helpers.Settings.LastOpenPageSettings.Contains("Devices");
                    return timeoutEstablished;
                }

                // The sync is started without being awaited, so the rebuild can run before
                // App.SavedDynos has been updated.
                CheckDeviceToSavedDynos();
                MoveConnectedDevicesToTop();

                timeoutEstablished = false;

                // The prompt appears when nothing is listed or found and no dynamometer is
                // connected. It also appears when dynamometers are connected but both lists are
                // empty, provided no prompt is already open. For example, with 0 dynamometers, 0
                // rows and 0 found, the first clause is true. With 1 dynamometer and 2 rows, the
                // scan simply restarts.
                if ((CountConnectedDynos() < 1 && viewModel.btDevices.Count < 1 && devicesFound.Count < 1)
                        || (viewModel.btDevices.Count < 1 && devicesFound.Count < 1 && !alertDisplayed))
                {
                    StopScan();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        String alertMessage = "No Devices have been found. Please verify the Dynamometer is powered on and in range. Would you like to continue scanning?";

                        if (Device.RuntimePlatform.Equals("UWP"))
                        {
                            alertMessage = "No Devices have been found. Please verify that Bluetooth is enabled on this device, that the Dynamometer is powered on, and that the Dynamometer is in range. Would you like to continue scanning?";
                        }

                        alertDisplayed = true;
                        // The continuation can run off the UI thread. Yes restarts the scan; No
                        // leaves the scan button showing. Either answer clears alertDisplayed so
                        // that a later timeout can prompt again.
                        DisplayAlert("No Devices Found", alertMessage, "Yes", "No").ContinueWith(t =>
                        {
                            if (!t.Result)
                            {
                                StopScan();

                                alertDisplayed = false;
                                IsNotScanning = true;
                            }
                            else
                            {
                                StartScan();

                                alertDisplayed = false;
                                IsNotScanning = false;
                            }
                        });
                    });
                }
                else
                {
                    StartScan();
                    IsNotScanning = false;
                }

                // Always false here, because StartScan arms a fresh timer whenever it starts a new
                // scan.
                return false;
            }
            catch(Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Helpers.Settings.CompanyNameSettings, Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "DevicesPage TimeoutElapsed", 773);
                }

                return false;
            }
        }

        /// <summary>
        /// Rebuilds both lists from the adapter's current devices. It reads them, stops scanning,
        /// then on the main thread clears both lists and marks every stored record disconnected.
        /// Each current device's record is then set to Connected in memory only and appended in
        /// category order. Devices seen by the scan but not connected drop out until
        /// DeviceDiscovered sees them again.
        /// </summary>
        private async void MoveConnectedDevicesToTop()
        {
            List<IDevice> devices = await ListEnumerator(CrossBleAdapter.Current.GetConnectedDevices());

            StopScan();

            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;

                viewModel.ClearDevices();
                devicesFound.Clear();

                // Must run before the loop below, so only devices the adapter lists now end up
                // marked connected.
                DisconnectDevices();

                List<SortedDevice> sortConnectedList = new List<SortedDevice>();

                for (int index = 0; index < devices.Count; index++)
                {
                    IDevice device = devices[index];
                    BluetoothDevice storedDevice = databaseConnection.FindDevice(device.Name, device.Uuid.ToString());

                    storedDevice.Connected = true;
                    storedDevice.Disconnected = false;

                    sortConnectedList.Add(new SortedDevice()
                    {
                        iDevice = device,
                        bluetoothDev = storedDevice
                    });
                }

                List<SortedDevice> sortedList = OrderBluetoothDevices(sortConnectedList);

                for (int index = 0; index < sortedList.Count; index ++)
                {
                    if (!CheckViewModelContainsName(sortedList[index].bluetoothDev.Name))
                    {
                        viewModel.btDevices.Add(sortedList[index].bluetoothDev);
                    }

                    if(!CheckDevicesFoundContainsName(sortedList[index].iDevice.Name))
                    {
                        devicesFound.Add(sortedList[index].iDevice);
                    }
                }

                // Goes over devicesFound again by name and appends only names that are not yet
                // listed, so no row or device appears twice.
                for (int index = 0; index < devicesFound.Count; index++)
                {
                    BluetoothDevice storedDevice = databaseConnection.FindDevice(devicesFound[index].Name, devicesFound[index].Uuid.ToString());

                    if (!CheckViewModelContainsName(storedDevice.Name))
                    {
                        viewModel.btDevices.Add(storedDevice);
                    }

                    if (!CheckDevicesFoundContainsName(storedDevice.Name))
                    {
                        devicesFound.Add(devicesFound[index]);
                    }
                }

                // Shows the list when it has rows; otherwise the spinner comes back and the scan
                // button stays hidden.
                if (viewModel.btDevices.Count > 0)
                {
                    IsBusy = false;

                    ActivityIndicatorStack.IsVisible = false;
                    IsNotScanning = false;
                    DevicesListView.IsVisible = true;
                }
                else
                {
                    IsBusy = false;

                    ActivityIndicatorStack.IsVisible = true;
                    IsNotScanning = false;
                    DevicesListView.IsVisible = false;
                }
            });
        }

        /// <summary>
        /// An exact, case-sensitive name match; the first row with that name wins.
        /// </summary>
        private Boolean CheckViewModelContainsName(String name)
        {
            for(int inx = 0; inx < viewModel.btDevices.Count; inx++)
            {
                if(viewModel.btDevices[inx].Name.Equals(name))
                {
                    return true;
                }
            }

            return false;
        }

        private BluetoothDevice GetViewModelDevice(String name)
        {
            for (int inx = 0; inx < viewModel.btDevices.Count; inx++)
            {
                if (viewModel.btDevices[inx].Name.Equals(name))
                {
                    return viewModel.btDevices[inx];
                }
            }

            return null;
        }

        private Boolean CheckDevicesFoundContainsName(String name)
        {
            for (int inx = 0; inx < devicesFound.Count; inx++)
            {
                if (devicesFound[inx].Name.Equals(name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns at once on a null selection, which the resets below cause. With no connected
        /// devices it connects; if the selected row's Id matches a connected device it disconnects;
        /// otherwise it connects only below the limit. For example, with 4 connected, tapping a
        /// fifth row shows the limit alert, while tapping a connected row disconnects it.
        /// </summary>
        protected async void OnItemsSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (args.SelectedItem == null)
            {
                return;
            }

            String deviceName = ((BluetoothDevice)args.SelectedItem).Name;
            BluetoothDevice bt = (BluetoothDevice)args.SelectedItem;

            try
            {
                // The adapter states Unknown and PoweredOff both stop the action with an alert and
                // leave the selection as it is.
                if (CrossBleAdapter.Current.Status == AdapterStatus.Unknown)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Connection Failed", "Bluetooth is being used by another process! Please disconnect and try again!", "OK");
                    });

                    return;
                }

                if (CrossBleAdapter.Current.Status == AdapterStatus.PoweredOff)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Connection Failed", "Bluetooth connections are not enabled! Please enable Bluetooth in the settings!", "OK");
                    });

                    return;
                }

                // Counts only devices whose status is Connected. isDevConn compares the row's Id
                // with each connected device's UUID string.
                int connDevsCount = await CountEnumerator(CrossBleAdapter.Current.GetConnectedDevices());
                Boolean isDevConn = await CheckIfDeviceIsConnected(CrossBleAdapter.Current, bt.Id);

                if (connDevsCount == 0)
                {
                    await Bleconnect(deviceName);
                }
                else
                {
                    if (isDevConn)
                    {
                        await BleDisconnect(deviceName);
                    }
                    else
                    {
                        if (!isDevConn)
                        {
                            if (connDevsCount >= maxConnectedDevices)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    DisplayAlert("Maximum Devices Reached", "The maximum number of devices that can be connected to has been reached. Please disconnect from a device before connecting to a new device.", "OK");
                                });

                                return;
                            }
                            else
                            {
                                await Bleconnect(deviceName);
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Helpers.Settings.CompanyNameSettings, Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "DevicesPage OnItemsSelected", 986);
                }
            }

            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Clears the selection on every tap, including after OnItemsSelected has returned early.
        /// </summary>
        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Connects a device found by name in devicesFound with AutoConnect off, and does nothing
        /// if the name is missing. Errors during the connect are dropped, and on platforms other
        /// than Android the list is rebuilt at once. A "GattCallback error  133" message is
        /// ignored; other failures are reported when online.
        /// </summary>
        public async Task Bleconnect(String deviceName)
        {
            try
            {
                if (devicesFound.Count > 0)
                {
                    IDevice device = GetDevice(deviceName, devicesFound);

                    if (device != null)
                    {
                        try
                        {
                            var config = new ConnectionConfig()
                            {
                                AutoConnect = false
                            };

                            device.Connect(config);

                            // Awaiting an observable yields its last value, so Take(1) completes
                            // the wait on the first Connected emission.
                            await device.WhenConnected().Take(1);
                        }
                        catch (Exception connect)
                        {
                        }

                        if(!Device.RuntimePlatform.Equals("Android"))
                        {
                            MoveConnectedDevicesToTop();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("GattCallback error  133"))
                {
                    
                }
                else if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Helpers.Settings.CompanyNameSettings, Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "DevicesPage Bleconnect", 1054);
                }
            }
        }

        /// <summary>
        /// Does nothing unless at least one device reports Connected and the name is in
        /// devicesFound. Only a device that has a dynamometer in App.SavedDynos is cancelled, after
        /// that dynamometer's updates are unsubscribed. The method then waits for the first
        /// disconnect and rebuilds the list.
        /// </summary>
        public async Task BleDisconnect(String deviceName)
        {
            try
            {
                // Holds off the timed reload while the link is closing. It is set back to true
                // once the disconnect attempt below ends, however it ends.
                CanReloadList = false;

                var iCount = await CountEnumerator(CrossBleAdapter.Current.GetConnectedDevices());

                if (iCount > 0)
                {
                    IDevice device = GetDevice(deviceName, devicesFound);

                    if (device != null)
                    {
                        try
                        {
                            Dynamometer remove = GetDynamometer(device.Uuid.ToString(), App.SavedDynos);

                            if (remove != null)
                            {
                                remove.UnsubscribeAllUpdates();
                                device.CancelConnection();

                                await device.WhenDisconnected().Take(1);
                            }
                        }
                        catch (Exception disconnect)
                        {
                        }

                        CanReloadList = true;
                        MoveConnectedDevicesToTop();
                    }
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Helpers.Settings.CompanyNameSettings, Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "DevicesPage BleDisconnect", 1109);
                }
            }
            finally
            {
                CanReloadList = true;
            }
        }

        /// <summary>
        /// On Android it first requests a position with a one-second limit; an exception whose
        /// message contains "unauthorized" stops the scan and shows a permissions alert. Otherwise
        /// it hides the button, rebuilds the list and starts scanning.
        /// </summary>
        private async void StartScanButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (Device.RuntimePlatform.Equals("Android"))
                {
                    await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromMilliseconds(1000));
                }

                IsNotScanning = false;

                MoveConnectedDevicesToTop();
                StartScan();
            }
            catch(Exception ex)
            {
                if(ex.Message.ToLower().Contains("unauthorized"))
                {
                    StopScan();

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Please make sure RalreLia has all permissions granted in the device's settings before searching for Bluetooth devices!", "OK").GetAwaiter();
                    });
                }
                else if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Helpers.Settings.CompanyNameSettings, Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "DevicesPage StartScanButton_Clicked", 1144);
                }
            }
        }

        /// <summary>
        /// Returns the index of the first device whose Name equals deviceName, or -1 when none
        /// match. A null deviceName throws.
        /// </summary>
        public static int GetDeviceIndexInList(String deviceName, IList<IDevice> devices)
        {
            for(int index = 0; index < devices.Count; index ++)
            {
                if(deviceName.Equals(devices[index].Name))
                {
                    return index;
                }
            }

            return -1;
        }

        private void NicknameGrid_Tapped(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Replaces focusing the entry with a category action sheet and holds the timed reload off
        /// meanwhile. A choice other than Cancel, null or empty is written into the entry. The
        /// records are then saved and the list rebuilt, which reorders rows by Nickname.
        /// </summary>
        private async void NicknameEntry_Focused(object sender, FocusEventArgs e)
        {
            try
            {
                CanReloadList = false;

                e.VisualElement.Unfocus();

                String selection = await DisplayActionSheet("Conductor Category", "Cancel", null, CalculatePage.ConductorCategories);

                if (selection != null && !String.IsNullOrEmpty(selection) && !selection.Equals("Cancel"))
                {
                    ((Entry)e.VisualElement).Text = selection;
                }

                CanReloadList = true;
                UpdateDevices();
                MoveConnectedDevicesToTop();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Helpers.Settings.CompanyNameSettings, Helpers.Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "DevicesPage NicknameEntry_Focused", 1227);
                }
            }
        }

        private void NicknameEntry_Unfocused(Object sender, FocusEventArgs e)
        {

        }

        private void ViewCellStackLayout_Tapped(object sender, EventArgs e)
        {

        }
        
        /// <summary>
        /// Marks and saves as disconnected each stored record flagged Connected whose name is not
        /// listed. It then saves every listed record and points the matching dynamometer, found by
        /// Id, at that listed record object.
        /// </summary>
        private void UpdateDevices()
        {
            IList<BluetoothDevice> oldConnectedDevices = databaseConnection.ExecuteSqlStatementOnBluetoothDevice("Select * From BluetoothDevice Where Connected = 1");

            for(int index = 0; index < oldConnectedDevices.Count; index ++)
            {
                if(!CheckViewModelContainsName(oldConnectedDevices[index].Name))
                {
                    BluetoothDevice storedDevice = databaseConnection.FindDevice(oldConnectedDevices[index].Name, oldConnectedDevices[index].Id.ToString());

                    storedDevice.Connected = false;
                    storedDevice.Disconnected = true;

                    databaseConnection.SaveDevice(storedDevice);
                }
            }

            for (int index = 0; index < viewModel.btDevices.Count; index ++)
            {
                databaseConnection.SaveDevice(viewModel.btDevices[index]);

                Dynamometer dynamometer = GetDynamometer(viewModel.btDevices[index].Id, App.SavedDynos);

                if (dynamometer != null)
                {
                    dynamometer.btDevice = viewModel.btDevices[index];
                }
            }
        }

        /// <summary>
        /// Uses its own DatabaseCommands so it can be static, and sets every record flagged
        /// Connected = 1 to Connected false and Disconnected true before saving it.
        /// </summary>
        public static void DisconnectDevices()
        {
            DatabaseCommands databaseCommands = new DatabaseCommands();

            IList<BluetoothDevice> oldConnectedDevices = databaseCommands.ExecuteSqlStatementOnBluetoothDevice("Select * From BluetoothDevice Where Connected = 1");

            for (int index = 0; index < oldConnectedDevices.Count(); index++)
            {
                oldConnectedDevices[index].Connected = false;
                oldConnectedDevices[index].Disconnected = true;

                databaseCommands.SaveDevice(oldConnectedDevices[index]);
            }
        }
        
        /// <summary>
        /// Marks all stored records disconnected, then saves each device the adapter lists as
        /// connected. Being async void, it returns to its caller at the first await that does not
        /// complete at once, so callers cannot wait for the second half.
        /// </summary>
        public static async void RefreshDevices(IAdapter adapter, DatabaseCommands connection)
        {
            DisconnectDevices();
            List<IDevice> devices = await ListEnumerator(adapter.GetConnectedDevices());

            for (int index = 0; index < devices.Count; index++)
            {
                BluetoothDevice storedDevice = connection.FindDevice(devices[index].Name, devices[index].Uuid.ToString());

                storedDevice.Connected = true;
                storedDevice.Disconnected = false;

                connection.SaveDevice(storedDevice);
            }
        }

        public static void SaveDevicesProperties(IAdapter adapter, DatabaseCommands connection, List<Dynamometer> devices)
        {
            // The dynamometer records below can therefore be saved before RefreshDevices has
            // written its connected marks.
            RefreshDevices(adapter, connection);

            for (int index = 0; index < devices.Count; index ++)
            {
                connection.SaveDevice(devices[index].btDevice);
            }
        }

        /// <summary>
        /// Awaits Count and Any on the observable, which needs it to complete, then takes its first
        /// list and counts only entries whose status is Connected. For example, a first list of 3
        /// devices with 2 Connected returns 2. An empty sequence returns 0.
        /// </summary>
        public static async Task<int> CountEnumerator(IObservable<IEnumerable<IDevice>> list)
        {
            int count = await list.Count();
            Boolean any = await list.Any();

            if(list != null && any && count > 0)
            {
                return FilterConnectedDevices((await list.ElementAt(0)).ToList()).Count();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Keeps the input order and only devices whose Status is Connected.
        /// </summary>
        public static List<IDevice> FilterConnectedDevices(List<IDevice> list)
        {
            List<IDevice> connectedDevices = new List<IDevice>();

            for (int index = 0; index < list.Count(); index++)
            {
                if (list[index].Status == ConnectionStatus.Connected)
                {
                    connectedDevices.Add(list[index]);
                }
            }

            return connectedDevices;
        }

        /// <summary>
        /// Returns the first list the observable emits, without filtering by status. It returns a
        /// new empty list when there is no emission or the list is empty, so callers never receive
        /// null.
        /// </summary>
        public static async Task<List<IDevice>> ListEnumerator(IObservable<IEnumerable<IDevice>> list)
        {
            if(await list.Count() > 0)
            {
                List<IDevice> devices = (await list.ElementAt(0)).ToList();

                if(devices.Count() > 0)
                {
                    return devices;
                }
            }

            return new List<IDevice>();
        }

        /// <summary>
        /// Reads CrossBleAdapter.Current and matches the UUID string exactly, requiring
        /// IsConnected() too.
        /// </summary>
        public static async Task<Boolean> CheckIfDeviceIsConnected(IAdapter adapter, String uuid)
        {
            List<IDevice> connectedDevices = await ListEnumerator(CrossBleAdapter.Current.GetConnectedDevices());

            for (int index = 0; index < connectedDevices.Count; index++)
            {
                if (connectedDevices[index].Uuid.ToString().Equals(uuid) && connectedDevices[index].IsConnected())
                {
                    return true;
                }
            }

            return false;
        }

        private void DevicesPage_Disappearing(Object sender, EventArgs e)
        {
            ClearSubscriptions();
        }

        /// <summary>
        /// Disposes the scan subscription and every status subscription. The scanner field keeps
        /// the disposed object until StartScan replaces it.
        /// </summary>
        private void ClearSubscriptions()
        {
            if (scanner != null)
            {
                scanner.Dispose();
            }

            if (disconnector != null)
            {
                disconnector.Clear();
            }
        }

        /// <summary>
        /// Exact name match against the given collection, returning null if absent.
        /// </summary>
        private IDevice GetDevice(String deviceName, ObservableCollection<IDevice> list)
        {
            for(int index = 0; index < list.Count; index ++)
            {
                if(list[index].Name.Equals(deviceName))
                {
                    return list[index];
                }
            }

            return null;
        }
        
        /// <summary>
        /// Matches the dynamometer's stored btDevice.Id against the UUID string and returns the
        /// first match, or null.
        /// </summary>
        private Dynamometer GetDynamometer(String uuid, List<Dynamometer> dynamometers)
        {
            for(int index = 0; index < dynamometers.Count; index ++)
            {
                if(dynamometers[index].btDevice.Id.Equals(uuid))
                {
                    return dynamometers[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a task that completes with true after the action's task finishes on the main
        /// thread, or faults with the action's exception.
        /// </summary>
        private Task<bool> BeginInvokeOnMainThreadAsync(Func<Task> action)
        {
            var tcs = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () => {
                try {
                await action();
                tcs.SetResult(true);
                } catch (Exception ex) {
                    tcs.SetException(ex);
                }
            });
            return tcs.Task;
        }
        
        /// <summary>
        /// Groups devices by the order of CalculatePage.ConductorCategories, keeping the input
        /// order within each category and appending non-matching devices last. For example, with
        /// categories [A, B] and input [x(B), y(none), z(A)], the result is [z, x, y].
        /// </summary>
        private List<SortedDevice> OrderBluetoothDevices(List<SortedDevice> unsorted)
        {
            List<SortedDevice> sorted = new List<SortedDevice>();

            for(int row = 0; row < CalculatePage.ConductorCategories.Length; row ++)
            {
                for(int col = 0; col < unsorted.Count; col ++)
                {
                    // Contains compares SortedDevice references, since the class defines no
                    // equality; this keeps one entry from being added twice.
                    if(unsorted[col].bluetoothDev.Nickname.Equals(CalculatePage.ConductorCategories[row]) && !sorted.Contains(unsorted[col]))
                    {
                        sorted.Add(unsorted[col]);
                    }
                }
            }

            for(int col = 0; col < unsorted.Count; col ++)
            {
                if(!sorted.Contains(unsorted[col]))
                {
                    sorted.Add(unsorted[col]);
                }
            }

            return sorted;
        }

        /// <summary>
        /// First removes every saved dynamometer whose Dyno reports not connected, after
        /// unsubscribing its updates. It then adds a Dynamometer for each adapter-listed device
        /// whose UUID matches no saved btDevice.Id.
        /// </summary>
        private async Task CheckDeviceToSavedDynos()
        {
            for(int i = 0; i < App.SavedDynos.Count; i++)
            {
                if(!App.SavedDynos[i].Dyno.IsConnected())
                {
                    App.SavedDynos[i].UnsubscribeAllUpdates();
                    App.SavedDynos.Remove(App.SavedDynos[i]);
                    // Steps back after a removal so the item that shifted into this index is
                    // checked. For example, with [a(off), b(on)], a is removed, i goes to -1 and
                    // the next pass checks b at 0.
                    i--;
                }
            }

            List<IDevice> connectedDevs = await ListEnumerator(CrossBleAdapter.Current.GetConnectedDevices());

            for(int x = 0; x < connectedDevs.Count; x ++)
            {
                Boolean exists = false;

                for(int y = 0; y < App.SavedDynos.Count; y++)
                {
                    if(connectedDevs[x].Uuid.ToString().Equals(App.SavedDynos[y].btDevice.Id))
                    {
                        exists = true;
                        break;
                    }
                }

                if(!exists)
                {
                    BluetoothDevice bluetoothDevice = databaseConnection.FindDevice(connectedDevs[x].Name, connectedDevs[x].Uuid.ToString());
                    App.SavedDynos.Add(new Dynamometer(connectedDevs[x], bluetoothDevice));
                }
            }
        }

        /// <summary>
        /// Counts saved dynamometers whose IsDeviceConnected is true.
        /// </summary>
        private int CountConnectedDynos()
        {
            int connectedDynos = 0;

            for(int index = 0; index < App.SavedDynos.Count; index ++)
            {
                if(App.SavedDynos[index].IsDeviceConnected())
                {
                    connectedDynos += 1;
                }
            }

            return connectedDynos;
        }

        /// <summary>
        /// Pairs an adapter device with its stored record so that ordering by Nickname moves both
        /// together.
        /// </summary>
        private class SortedDevice
        {
            public IDevice iDevice { get; set; }
            public BluetoothDevice bluetoothDev { get; set; }

            public SortedDevice()
            {

            }
        }
    }
}
