/*
 * A page that sizes its layout from the screen height and shows live tension readings from up to
 * four Bluetooth dynamometers. The constructor wires label taps, clears the reading entries,
 * starts ReadLiveData and subscribes to each saved dyno's connection status. ReadLiveData rebuilds
 * the shared App.SavedDynos list from the adapter's connected devices, orders it, and starts one
 * GetLiveTension polling loop per display slot. Those loops run only while
 * Settings.LastOpenPageSettings is "Sag & Tension", which the size handler sets, and they stop
 * whenever reloadPrints is raised. The disconnect handlers prune dropped dynos and restart reading
 * if any device is still connected.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.BluetoothLE;
using Plugin.Messaging;
using Plugin.SimpleAudioPlayer;
using RalreLia.Helpers;
using RalreLia.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalculatePage : ContentPage
    {
        private string[] loadingDistricts = { "Heavy", "Medium", "Light" };
        private string[] sagConditions = { "Initial", "Final" };
        public IAdapter _bleAdapter;
        private DatabaseCommands databaseConnection = new DatabaseCommands();
        private DotNetQuickStart client = new DotNetQuickStart();
        private int scanTimeout = 10000;
        public bool muted = false;
        private bool noSuchColumnFirstAttempt = true;
        private ISimpleAudioPlayer audioPlayer = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Current;
        private double lastCalculatedSag = 0;
        private double lastCalculatedTension = 0;
        private double lastCalculatedWaveTime = 0;
        private string beforeOrAfterAttachmentStr = "";
        /// <summary>
        /// Reset to the cleared first entry's empty text whenever a device disconnects or loses
        /// connection.
        /// </summary>
        private string liveTensionAndroidLog = "";
        private string targetTensionAndroidLog = "";
        /// <summary>
        /// Raised by ReadLiveData while it rebuilds the dyno list, so every running GetLiveTension
        /// loop sees it and exits; lowered again before the new loops start.
        /// </summary>
        private bool reloadPrints = false;
        private bool horizontalOrientation = true;
        DisplayOrientation LastOrientation = DeviceDisplay.MainDisplayInfo.Orientation;
        /// <summary>
        /// Holds every status subscription made in the constructor, one per saved dyno.
        /// </summary>
        private CompositeDisposable disconnector = new CompositeDisposable();
        private bool poorConnectionDisplayed;
        public object EditSagButton { get; private set; }

        public CalculatePage()
        {
            try
            {
                InitializeComponent();

                ConductorLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => ConductorLabel_Clicked()),
                    NumberOfTapsRequired = 1
                });
                Device1LiveTensionLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => Device1LiveTensionLabel_Clicked()),
                    NumberOfTapsRequired = 1
                });
                Device2LiveTensionLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => Device2LiveTensionLabel_Clicked()),
                    NumberOfTapsRequired = 1
                });
                Device3LiveTensionLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => Device3LiveTensionLabel_Clicked()),
                    NumberOfTapsRequired = 1
                });
                Device4LiveTensionLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(() => Device4LiveTensionLabel_Clicked()),
                    NumberOfTapsRequired = 1
                });


                try
                {
                    // Whether live tension starts visible depends on the adapter reporting at
                    // least one connected device; the count is awaited on a worker thread so the
                    // constructor does not block.
                    _bleAdapter = CrossBleAdapter.Current;
                    Task.Run(async () =>
                    {
                        if (_bleAdapter != null && await DevicesPage.CountEnumerator(_bleAdapter.GetConnectedDevices()) > 0)
                        {
                            MakeLiveTensionVisible();
                        }
                        else
                        {
                            MakeLiveTensionInvisible();
                        }
                    });

                    // The entries are emptied before ReadLiveData runs. ReadLiveData is async
                    // void, so the constructor continues without waiting for the polling loops to
                    // start.
                    Device1LiveTensionEntry.Text = "";
                    Device2LiveTensionEntry.Text = "";
                    Device3LiveTensionEntry.Text = "";
                    Device4LiveTensionEntry.Text = "";
                    ReadLiveData();
                    // One status subscription is made per saved dyno, and disconnector keeps them
                    // all.
                    for (int i = 0; i < App.SavedDynos.Count; i++)
                    {
                        // On Disconnected or Disconnecting, every saved dyno is checked rather
                        // than only the one that raised the event, so any dyno that has dropped
                        // gets the disconnect handling. The last-page check runs after every
                        // status change, so ClearSubscriptions is called once this page is no
                        // longer the open one.
                        disconnector.Add(App.SavedDynos[i].Dyno.WhenStatusChanged().Subscribe((connectionState) =>
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                switch (connectionState)
                                {
                                    case ConnectionStatus.Disconnected:
                                    case ConnectionStatus.Disconnecting:
                                        for (int j = 0; j < App.SavedDynos.Count; j++)
                                        {
                                            if (!App.SavedDynos[j].Dyno.IsConnected())
                                            {
                                                DeviceDisconnected(App.SavedDynos[j].Dyno);
                                            }
                                        }
                                        break;
                                }
                                if (!Settings.LastOpenPageSettings.Equals("Sag & Tension"))
                                {
                                    ClearSubscriptions();
                                }
                            });
                        }));
                    }
                }
                catch (Exception e)
                {
                    // Errors are reported only when an internet connection is available; otherwise
                    // the exception is dropped and construction carries on.
                    if (NetworkTools.CheckInternetConnection()) client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, e.Message, e.StackTrace, AppVersion, "CalculatePage Constructor", 133);
                }

                // Each construction of the page turns every line filter back on.
                Settings.LineFilterPrimarySettings = true;
                Settings.LineFilterNeutralSettings = true;
                Settings.LineFilterSecondarySettings = true;
                Settings.LineFilterServiceSettings = true;
                Settings.LineFilterShieldSettings = true;
                Settings.LineFilterSpacerPhaseSettings = true;
                Settings.LineFilterSpacerMessengerSettings = true;
                Settings.LineFilterAerialCableSettings = true;

                // Loads the beep clip into the shared audio player during construction.
                audioPlayer.Load("short-beep.wav");
            }
            catch (Exception e) { if (NetworkTools.CheckInternetConnection()) client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, e.Message, e.StackTrace, AppVersion, "CalculatePage Constructor", 329) ; }
        }

        private void CalculatePage_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (App.DisplayScreenHeight <= 0)
                    return;

                // The padding is one thirtieth of the screen height, kept between 15 and 40, then
                // scaled by 0.85. For example, a height of 900 gives 30, then 25.5. A height of
                // 1500 gives 50, clamped to 40, then 34. A height of 300 gives 10, raised to 15,
                // then 12.75.
                var newPadding = App.DisplayScreenHeight / 30;
                if (newPadding < 15)
                    newPadding = 15;
                else if (newPadding > 40)
                    newPadding = 40;

                // Row gaps are the padding divided by 1.4 and column gaps the padding divided by
                // 3. With a padding of 25.5 that is about 18.2 and 8.5.
                double datumVerticalSpacing = 1.4;
                double datumHoriztalSpacing = 3d;

                newPadding = newPadding * 0.85;

                ParentStack.Padding = new Thickness(newPadding);
                ParentStack.Spacing = newPadding;
                CalculationStack.Spacing = newPadding / 1.25;
                ParentGrid.RowSpacing = newPadding / datumVerticalSpacing;
                ParentGrid.ColumnSpacing = newPadding / datumHoriztalSpacing;
                ResultsGrid.RowSpacing = newPadding / datumVerticalSpacing;

                // The font size is one fortieth of the screen height, kept between 15 and 30. A
                // height of 900 gives 22.5.
                var newFontSize = App.DisplayScreenHeight / 40;
                if (newFontSize < 15)
                    newFontSize = 15;
                else if (newFontSize > 30)
                    newFontSize = 30;

                LoadingDistrictLabel.FontSize = newFontSize;
                // Each picker's height is set to the target span entry's current rendered height,
                // so the pickers line up with the entries.
                LoadingDistrictPicker.HeightRequest = TargetSpanEntry.Height;
                SagConditionLabel.FontSize = newFontSize;
                SagConditionPicker.HeightRequest = TargetSpanEntry.Height;
                ConductorLabel.FontSize = newFontSize;
                ConductorPicker.HeightRequest = TargetSpanEntry.Height;
                RulingSpanLabel.FontSize = newFontSize;
                RulingSpanPicker.HeightRequest = TargetSpanEntry.Height;

                RulingSpanEntry.FontSize = newFontSize;
                TargetSpanLabel.FontSize = newFontSize;
                TargetSpanEntry.FontSize = newFontSize;
                TempLabel.FontSize = newFontSize;
                TemperatureEntry.FontSize = newFontSize;
                TempButtonsGrid.ColumnSpacing = newPadding / datumHoriztalSpacing;
                AddButton.FontSize = newFontSize;
                // The plus and minus buttons are four font sizes wide. At a font size of 22.5 that
                // is 90.
                AddButton.WidthRequest = newFontSize * 4;
                SubtractButton.FontSize = newFontSize;
                SubtractButton.WidthRequest = newFontSize * 4;
                WorkPointGrid.HeightRequest = newFontSize * 2.5;
                WorkPointLabel.FontSize = newFontSize;
                WorkPointEntry.FontSize = newFontSize;
                CalculateButton.FontSize = newFontSize;
                SaveButton.FontSize = newFontSize;
                TargetSpanSag.FontSize = newFontSize;
                TargetSagResult.FontSize = newFontSize;
                TargetTensionLabel.FontSize = newFontSize;
                TargetTensionResult.FontSize = newFontSize;
                ReturnWavesLabel.FontSize = newFontSize;
                ReturnWavesResult.FontSize = newFontSize;
                Device1LiveTensionLabel.FontSize = newFontSize;
                Device1LiveTensionEntry.FontSize = newFontSize;
                Device2LiveTensionLabel.FontSize = newFontSize;
                Device2LiveTensionEntry.FontSize = newFontSize;
                Device3LiveTensionLabel.FontSize = newFontSize;
                Device3LiveTensionEntry.FontSize = newFontSize;
                Device4LiveTensionLabel.FontSize = newFontSize;
                Device4LiveTensionEntry.FontSize = newFontSize;

                InstalledValueLabel.FontSize = newFontSize;
                InstalledValueEntry.FontSize = newFontSize;
                UpdateLabel.FontSize = newFontSize;
                UpdateStack.Padding = newPadding;
                UpdateStack.Spacing = newPadding;

                // Setting the page name here is what lets the live tension loops and the
                // disconnect handlers treat this page as open.
                Settings.LastOpenPageSettings = "Sag & Tension";
            }
            catch(Exception ee) { if (NetworkTools.CheckInternetConnection()) client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ee.Message, ee.StackTrace, AppVersion, "CalculatePage SizeChanged", 464); }
        }

        private void DeviceConnected(IDevice device)
        {
            try
            {
            // Every UI change and the read restart are queued onto the main thread. The page name
            // is checked when the queued work runs, not when the device connects.
            Device.BeginInvokeOnMainThread(() =>
            {
                MakeInstalledValueInvisible();
                MakeLiveTensionVisible();
                Settings.LogFileSettings += "CalculatePage DeviceConnected: " + device.Name + "\n";
                if (Settings.LastOpenPageSettings.Equals("Sag & Tension"))
                {
                    ReadLiveData();
                }
            });
            }
            catch (Exception e) { if (NetworkTools.CheckInternetConnection()) client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, e.Message, e.StackTrace, AppVersion, "CalculatePage DeviceConnected", 511); }
        }

        private async void DeviceDisconnected(IDevice device)
        {
            try
            {
                // The count of connected devices is awaited before any UI work, and the queued
                // main-thread code then uses that captured value.
                int devCount = await DevicesPage.CountEnumerator(_bleAdapter.GetConnectedDevices());

                Device.BeginInvokeOnMainThread(() =>
                {
                    MakeLiveTensionInvisible();
                    Device1LiveTensionEntry.Text = "";
                    Device2LiveTensionEntry.Text = "";
                    Device3LiveTensionEntry.Text = "";
                    Device4LiveTensionEntry.Text = "";
                    liveTensionAndroidLog = Device1LiveTensionEntry.Text;
                    Settings.LogFileSettings += "CalculatePage DeviceDisconnected: " + device.Name + "\n";

                    // Each saved dyno that is no longer connected has its updates unsubscribed and
                    // is removed. The i-- keeps the index on the item that shifted into the
                    // removed slot, so no dyno is skipped.
                    for (int i = 0; i < App.SavedDynos.Count; i++)
                    {
                        if (!App.SavedDynos[i].Dyno.IsConnected())
                        {
                            App.SavedDynos[i].UnsubscribeAllUpdates();
                            App.SavedDynos.Remove(App.SavedDynos[i]);
                            i--;
                        }
                    }

                    // With no connected device left, live data is marked as not being read and
                    // live tension stays hidden. Otherwise reading restarts if this page is open
                    // and the fields are shown again.
                    if (devCount < 1)
                    {
                        Settings.ReadingLiveDataSettings = false;
                        return;
                    }

                    if (Settings.LastOpenPageSettings.Equals("Sag & Tension"))
                    {
                        ReadLiveData();
                    }
                    MakeLiveTensionVisible();
                });
            }
            catch (Exception e) { if (NetworkTools.CheckInternetConnection()) client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, e.Message, e.StackTrace, AppVersion, "CalculatePage DeviceDisconnected", 583); }
        }

        private async void DeviceConnectionLost(IDevice device)
        {
            try
            {
                // Same flow as DeviceDisconnected, but a dyno's status is checked through
                // IsDeviceConnected on the wrapper, and an alert naming each lost dyno's nickname
                // is shown.
                int devCount = await DevicesPage.CountEnumerator(_bleAdapter.GetConnectedDevices());

                Device.BeginInvokeOnMainThread(() =>
                {
                    MakeLiveTensionInvisible();
                    Device1LiveTensionEntry.Text = "";
                    Device2LiveTensionEntry.Text = "";
                    Device3LiveTensionEntry.Text = "";
                    Device4LiveTensionEntry.Text = "";
                    liveTensionAndroidLog = Device1LiveTensionEntry.Text;
                    Settings.LogFileSettings += "CalculatePage DeviceConnectionLost: " + device.Name + "\n";

                    for (int i = 0; i < App.SavedDynos.Count; i++)
                    {
                        if (!App.SavedDynos[i].IsDeviceConnected())
                        {
                            // DisplayAlert is not awaited, so several lost dynos can each raise an
                            // alert in the same pass.
                            DisplayAlert("Lost connection to " + App.SavedDynos[i].btDevice.Nickname + "!", "Please check that the bluetooth device is on and that it is in range and reconnect using the Devices page!", "OK");
                            App.SavedDynos[i].UnsubscribeAllUpdates();
                            App.SavedDynos.Remove(App.SavedDynos[i]);
                            i--;
                        }
                    }

                    if (devCount < 1)
                    {
                        Settings.ReadingLiveDataSettings = false;
                        return;
                    }

                    if (Settings.LastOpenPageSettings.Equals("Sag & Tension"))
                    {
                        ReadLiveData();
                    }
                    MakeLiveTensionVisible();
                });
            }
            catch (Exception e) { if (NetworkTools.CheckInternetConnection()) client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, e.Message, e.StackTrace, AppVersion, "CalculatePage DeviceConnectionLost", 662); }
        }


        private async void ReadLiveData()
        {
            // Without an adapter or any connected device there is nothing to read, and
            // App.SavedDynos is left unchanged.
            if (_bleAdapter == null)
            {
                return;
            }

            if (await DevicesPage.CountEnumerator(_bleAdapter.GetConnectedDevices()) < 1)
            {
                return;
            }

            // Raising reloadPrints before the first await after this point makes the running
            // polling loops exit on their next pass.
            reloadPrints = true;
            List<IDevice> connectedDevices = await DevicesPage.ListEnumerator(_bleAdapter.GetConnectedDevices());
            // Saved dynos that are no longer connected are unsubscribed and removed first. The j--
            // keeps the index correct after each removal.
            for (int j = 0; j < App.SavedDynos.Count; j++)
            {
                if (!App.SavedDynos[j].Dyno.IsConnected())
                {
                    App.SavedDynos[j].UnsubscribeAllUpdates();
                    App.SavedDynos.Remove(App.SavedDynos[j]);
                    j--;
                }
            }
            for (int i = 0; i < connectedDevices.Count; i++)
            {
                bool found = false;
                for (int c = 0; c < App.SavedDynos.Count; c++)
                {
                    // A connected device counts as already saved when its Uuid string equals the
                    // Id of a saved dyno's stored device. Each connected device without a match is
                    // looked up by name and Uuid and wrapped in a new Dynamometer.
                    if (connectedDevices[i].Uuid.ToString().Equals(App.SavedDynos[c].btDevice.Id))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    BluetoothDevice btDevice = databaseConnection.FindDevice(connectedDevices[i].Name, connectedDevices[i].Uuid.ToString());
                    Dynamometer dynamometer = new Dynamometer(connectedDevices[i], btDevice);
                    App.SavedDynos.Add(dynamometer);
                }
            }

            // Each saved dyno is told to start reading; its returned task is not awaited here.
            // ReadingLiveDataSettings becomes true only if the list has at least one dyno.
            for (int i = 0; i < App.SavedDynos.Count; i++)
            {
                App.SavedDynos[i].ReadLiveData();
                Settings.ReadingLiveDataSettings = true;
            }
            // The list is reordered before the slots are assigned, so index 0 to 3 map to the
            // Device1 to Device4 fields. A fifth or later dyno gets no display slot. Lowering
            // reloadPrints here lets the new loops run.
            App.SavedDynos = OrderDynos(App.SavedDynos);
            reloadPrints = false;

            if (App.SavedDynos.Count > 0)
            {
                // Each slot gets two background tasks: one for the target comparison and one for
                // the GetLiveTension loop. The lambdas index App.SavedDynos when they run, not
                // when they are queued.
                Task.Run(() =>
                {
                    CompareTargetLiveTensionsBeep(Device1LiveTensionEntry, App.SavedDynos[0]);
                });
                Task.Run(() =>
                {
                    GetLiveTension(App.SavedDynos[0], Device1LiveTensionLabel, Device1LiveTensionEntry, 1);
                });
            }
            if (App.SavedDynos.Count > 1)
            {
                Task.Run(() =>
                {
                    CompareTargetLiveTensionsBeep(Device2LiveTensionEntry, App.SavedDynos[1]);
                });
                Task.Run(() =>
                {
                    GetLiveTension(App.SavedDynos[1], Device2LiveTensionLabel, Device2LiveTensionEntry, 2);
                });
            }
            if (App.SavedDynos.Count > 2)
            {
                Task.Run(() =>
                {
                    CompareTargetLiveTensionsBeep(Device3LiveTensionEntry, App.SavedDynos[2]);
                });
                Task.Run(() =>
                {
                    GetLiveTension(App.SavedDynos[2], Device3LiveTensionLabel, Device3LiveTensionEntry, 3);
                });
            }
            if (App.SavedDynos.Count > 3)
            {
                Task.Run(() =>
                {
                    CompareTargetLiveTensionsBeep(Device4LiveTensionEntry, App.SavedDynos[3]);
                });
                Task.Run(() =>
                {
                    GetLiveTension(App.SavedDynos[3], Device4LiveTensionLabel, Device4LiveTensionEntry, 4);
                });
            }

            // The device properties are saved with the rebuilt and ordered list.
            DevicesPage.SaveDevicesProperties(_bleAdapter, databaseConnection, App.SavedDynos);
        }

        /// <summary>
        /// Polls one dyno and copies its reading into the entry until the page changes, a reload
        /// begins, the device disconnects or its Order no longer matches entryOrder. Each pass
        /// waits a millisecond on a worker thread, so the main thread is not flooded with updates.
        /// </summary>
        private async void GetLiveTension(Dynamometer dynamometer, Label deviceNameLabel, Entry liveTensionEntry, int entryOrder)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The slot's label shows the dyno's nickname after it passes through TrimNickname.
                deviceNameLabel.Text = TrimNickname(dynamometer.btDevice.Nickname);
            });
            // nullCount counts the passes where the dyno had no reading. BlankCount is a separate
            // counter kept on the dynamometer itself.
            int nullCount = 0;

            // The blank limits are 30000 passes. Because each pass waits at least one millisecond,
            // reaching a limit takes at least about 30 seconds without data.
            int blankCountLimit = 30000;
            int dynoBlankCountLimit = 30000;
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                blankCountLimit = 30000;
                dynoBlankCountLimit = 30000;
            }
            string priorReading = "";
            var priorCount = 0;
            // The duplicate limit of 300000 unchanged passes means at least about five minutes of
            // the same value.
            int duplicateReadingLimit = 300000;
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                duplicateReadingLimit = 300000;
            }
            // The loop also ends when OrderDynos has given this dyno a different slot number, so
            // an old loop never writes into another dyno's field.
            while (Settings.LastOpenPageSettings.Equals("Sag & Tension") && !reloadPrints && dynamometer.IsDeviceConnected() && dynamometer.Order == entryOrder)
            {
                await Task.Delay(1);
                if (!string.IsNullOrEmpty(dynamometer.LiveTensionReading))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        liveTensionEntry.Text = dynamometer.LiveTensionReading;
                    });
                }
                else
                {
                    nullCount++;
                }

                // The entry text is read here on the worker thread, while updates to it are queued
                // to the main thread, so the comparison can be one pass behind the latest reading.
                if (priorReading.Equals(liveTensionEntry.Text))
                {
                    priorCount++;
                }
                else
                {
                    priorCount = 0;
                }

                // When any counter reaches its limit, the dyno's reading is restarted and awaited,
                // and all counters and the prior reading are reset. Clearing priorReading means
                // the next pass counts as a change rather than a repeat.
                if (nullCount >= blankCountLimit || dynamometer.BlankCount >= dynoBlankCountLimit || priorCount >= duplicateReadingLimit)
                {
                    await dynamometer.ReadLiveData();
                    nullCount = 0;
                    dynamometer.BlankCount = 0;
                    priorCount = 0;
                    priorReading = "";
                }
                else
                {
                    priorReading = liveTensionEntry.Text;
                }
            }
            // Only an exit caused by losing the device runs the disconnect handling. Exits caused
            // by a page change, a reload or a new order simply end the loop.
            if (!dynamometer.IsDeviceConnected())
            {
                DeviceDisconnected(dynamometer.Dyno);
            }
        }
    }
}
