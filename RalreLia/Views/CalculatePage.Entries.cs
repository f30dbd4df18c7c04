/*
 * Event handlers for a calculation page's input controls: a ruling-span picker and entry, a
 * target-span entry, a temperature entry with plus/minus buttons and a location-based temperature
 * lookup, a work-point text entry, and a save action. Text-changed handlers cap or filter what is
 * typed by putting the old text back, then call CheckInputs and ClearPastResults so shown results
 * never outlive an edit. Unfocused handlers check the typed value, fall back to the matching
 * Settings.Last* value when it fails, and then store the result, so those settings hold the last
 * accepted input. Saving reads the position and a temperature when location access is already
 * granted, then writes either one record or one record per saved dyno. Most failures are sent
 * through client.DotNetErrorMessages, but only when an internet connection is detected.
 */
using RalreLia.Helpers;
using RalreLia.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions.Abstractions;
using Newtonsoft.Json.Linq;
using Plugin.Permissions;
using System.Threading.Tasks;

namespace RalreLia.Views
{
    public partial class CalculatePage : ContentPage
    {
        void RulingSpanPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // A negative index means nothing is selected; the picker is cleared and the
                // handler returns without storing a value or calling CheckInputs.
                if (RulingSpanPicker.SelectedIndex < 0)
                {
                    RulingSpanPicker.SelectedIndex = -1;
                    RulingSpanPicker.SelectedItem = "";
                    return;
                }

                // Stores the chosen item in the same setting that RulingSpanEntry_Unfocused falls
                // back to, so picker and entry share one last-ruling-span value.
                Settings.LastRulingSpanSettings = RulingSpanPicker.SelectedItem.ToString();

                CheckInputs();

                ClearPastResults();
            }
            catch (Exception ex)
            {
                // Error reports go out only when a connection is detected; offline, the exception
                // is dropped silently. The string argument names the handler that failed.
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage RulingSpanPicker_SelectedIndexChanged", 1697);
                }
            }
        }

        void RulingSpanEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue != null)
                {
                    // Caps input at four characters: typing "12345" over "1234" puts "1234" back.
                    // Setting Text raises this handler again with the restored value, which then
                    // passes the check.
                    if (e.NewTextValue.Length > 4)
                    {
                        RulingSpanEntry.Text = e.OldTextValue;
                    }
                }

                // Runs even after a revert, so any keystroke re-checks inputs and clears stale
                // results. The bool returned by CheckInputs is ignored here; only the save path
                // uses it as a gate.
                CheckInputs();

                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage RulingSpanEntry_TextChanged", 1719);
                }
            }
        }

        void RulingSpanEntry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                int n = 0;
                // Non-integers, including empty text, and values below 1 are replaced by the last
                // stored ruling span, so "0", "-3" and "abc" all revert.
                if (!int.TryParse(RulingSpanEntry.Text, out n))
                {
                    RulingSpanEntry.Text = Settings.LastRulingSpanSettings;
                }
                else if (int.Parse(RulingSpanEntry.Text) < 1)
                {
                    RulingSpanEntry.Text = Settings.LastRulingSpanSettings;
                }

                // Stores whatever the entry now holds, either the accepted number or the restored
                // previous value.
                Settings.LastRulingSpanSettings = RulingSpanEntry.Text;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage RulingSpanEntry_Unfocused", 1743);
                }
            }
        }

        void TargetSpanEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue != null)
                {
                    if (e.NewTextValue.Length > 4)
                    {
                        TargetSpanEntry.Text = e.OldTextValue;
                    }
                }

                CheckInputs();

                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage TargetSpanEntry_TextChanged", 1765);
                }
            }
        }

        void TargetSpanEntry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                int n = 0;
                // Unlike the ruling span, empty text is allowed here and stored as empty; only
                // non-empty text that is not an integer or is below 1 is reverted.
                if (!string.IsNullOrEmpty(TargetSpanEntry.Text))
                {
                    if (!int.TryParse(TargetSpanEntry.Text, out n))
                    {
                        TargetSpanEntry.Text = Settings.LastTargetSpanSettings;
                    }
                    else if (int.Parse(TargetSpanEntry.Text) < 1)
                    {
                        TargetSpanEntry.Text = Settings.LastTargetSpanSettings;
                    }
                }

                Settings.LastTargetSpanSettings = TargetSpanEntry.Text;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage TargetSpanEntry_Unfocused", 1789);
                }
            }
        }

        void TemperatureEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (e.NewTextValue != null)
                {
                    // Same four-character cap as the span entries, which leaves room for values
                    // from "-999" to "9999".
                    if (e.NewTextValue.Length > 4)
                    {
                        TemperatureEntry.Text = e.OldTextValue;
                    }
                }

                CheckInputs();

                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage TemperatureEntry_TextChanged", 1811);
                }
            }
        }

        void TemperatureEntry_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                int n = 0;
                // Any integer is accepted, including zero and negative values; there is no lower
                // bound as there is for the spans.
                if (!int.TryParse(TemperatureEntry.Text, out n))
                {
                    TemperatureEntry.Text = Settings.LastTemperatureSettings;
                }

                Settings.LastTemperatureSettings = TemperatureEntry.Text;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage TemperatureEntry_Unfocused", 1835);
                }
            }
        }

        void AddTemp_Clicked(object sender, EventArgs e)
        {
            try
            {
                int n = 0;
                // The button does nothing to the value unless the current text is an integer.
                if (int.TryParse(TemperatureEntry.Text, out n))
                {
                    // "72" becomes "73". Setting Text raises TemperatureEntry_TextChanged first,
                    // so a result with five characters ("9999" + 1 = "10000") is reverted by its
                    // length cap before the next line stores the text.
                    TemperatureEntry.Text = (Convert.ToInt32(TemperatureEntry.Text) + 1).ToString();
                    Settings.LastTemperatureSettings = TemperatureEntry.Text;
                }

                CheckInputs();

                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage AddTemp_Clicked", 1859);
                }
            }
        }

        void SubTemp_Clicked(object sender, EventArgs e)
        {
            try
            {
                int n = 0;
                if (int.TryParse(TemperatureEntry.Text, out n))
                {
                    // "-999" - 1 gives "-1000", which the TextChanged length cap reverts in the
                    // same way as with the plus button.
                    TemperatureEntry.Text = (Convert.ToInt32(TemperatureEntry.Text) - 1).ToString();
                    Settings.LastTemperatureSettings = TemperatureEntry.Text;
                }

                CheckInputs();

                ClearPastResults();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage SubTemp_Clicked", 1883);
                }
            }
        }

        void TemperatureStepper_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Reads only the entry text, not the stepper's own value, and stores it as the
                // last temperature.
                Settings.LastTemperatureSettings = TemperatureEntry.Text;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage TemperatureStepper_ValueChanged", 1901);
                }
            }
        }

        async void TempLocationButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // UWP asks for the general Location permission; other platforms ask for location
                // while in use.
                Permission permission = Permission.LocationWhenInUse;
                if (Device.RuntimePlatform.Equals("UWP"))
                {
                    permission = Permission.Location;
                }
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
                if (status != PermissionStatus.Granted)
                {
                    var permissionresults = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                    // If the request result has no entry for this permission, status keeps the
                    // earlier non-granted value and the denial alert below is shown.
                    if (permissionresults.ContainsKey(permission))
                    {
                        status = permissionresults[permission];
                    }
                }

                // An empty string means connected; otherwise the returned text describes the
                // problem and is appended to the alert. This check runs before the permission
                // check, so the offline alert comes first.
                var network = NetworkTools.CheckInternetMessage();

                if (!string.IsNullOrEmpty(network))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Please connect to the Internet in order to access your location's temperature! " + network, "OK");
                    });
                    return;
                }

                if (status != PermissionStatus.Granted)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Please enable the Location permission for RalreLia in order to access your location's temperature!","OK");
                    });
                    return;
                }

                double temp = await GetLocationTemp();

                // double.Epsilon is how the parameterless GetLocationTemp says no temperature was
                // parsed; the handler then stops silently.
                if (temp == double.Epsilon)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The cast truncates toward zero: 71.9 becomes "71" and -3.7 becomes "-3". The
                    // unfocused handler is then called directly to check and store the value, as
                    // if the user had left the field.
                    TemperatureEntry.Text = ((int)temp).ToString();
                    TemperatureEntry_Unfocused(new object(), new FocusEventArgs(TemperatureEntry, false));
                });
            }
            catch (Exception ex)
            {
                // Only exceptions whose message contains "denied" or "unauthorized", in any case,
                // produce an alert. Timeouts, HTTP failures and parse errors end here with no
                // message and no error report, unlike the other handlers.
                if (ex.Message.ToLower().Contains("denied") || ex.Message.ToLower().Contains("unauthorized"))
                {
                    DisplayAlert("Error", "Please enable the Location permission for RalreLia in order to access your location's temperature!", "OK");
                }
            }
        }

        /// <summary>
        /// Gets the current position, waiting up to 1 s (10 s on UWP), then asks the weather URL
        /// for that point's temperature. Exceptions from the position request, the HTTP call or
        /// JSON access are not caught here and reach the caller.
        /// </summary>
        async Task<double> GetLocationTemp()
        {
            var locator = CrossGeolocator.Current;
            var time = 1000;
            if (Device.RuntimePlatform.Equals("UWP"))
            {
                time = 10000;
            }

            var position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(time));

            // Invariant culture keeps '.' as the decimal separator, so a latitude of 45.5 is sent
            // as "45.5" and not "45,5" on devices with a comma locale. The query asks for imperial
            // units.
            var url = Settings.WeatherUrlSettings + "?lat=" + position.Latitude.ToString(CultureInfo.InvariantCulture) + "&lon=" + position.Longitude.ToString(CultureInfo.InvariantCulture) + "&appid=YOUR_OPENWEATHERMAP_API_KEY&units=imperial";

            var request = new HttpRequestMessage();
            request.Method = HttpMethod.Get;
            request.RequestUri = new Uri(url);

            var httpClient = new HttpClient();
            HttpResponseMessage response = await httpClient.SendAsync(request);

            if (response != null)
            {
                double curTemp = 0.0;
                // Reads main.temp from the JSON body, formats it as text and parses it back with
                // the same culture. If "main" is missing, the chained Value call throws rather
                // than returning false.
                if (Double.TryParse(JToken.Parse(response.Content.ReadAsStringAsync().Result).Value<JToken>("main").Value<double>("temp").ToString(), out curTemp))
                {
                    return curTemp;
                }
            }

            // Reached only when there was no response or parsing failed; a successful read returns
            // above.
            await locator.StopListeningAsync();

            return double.Epsilon;
        }

        /// <summary>
        /// Overload for a position the caller already has. Any failure, including exceptions,
        /// returns NaN instead of Epsilon, so SaveButton_Clicked can store NaN as "unknown" next to
        /// NaN coordinates.
        /// </summary>
        async Task<double> GetLocationTemp(Position position)
        {
            try
            {
                var url = Settings.WeatherUrlSettings + "?lat=" + position.Latitude.ToString(CultureInfo.InvariantCulture) + "&lon=" + position.Longitude.ToString(CultureInfo.InvariantCulture) + "&appid=YOUR_OPENWEATHERMAP_API_KEY&units=imperial";

                var request = new HttpRequestMessage();
                request.Method = HttpMethod.Get;
                request.RequestUri = new Uri(url);

                var httpClient = new HttpClient();
                HttpResponseMessage response = await httpClient.SendAsync(request);

                if (response != null)
                {
                    double curTemp = 0.0;
                    if (Double.TryParse(JToken.Parse(response.Content.ReadAsStringAsync().Result).Value<JToken>("main").Value<double>("temp").ToString(), out curTemp))
                    {
                        return curTemp;
                    }
                }

                return Double.NaN;
            }
            catch (Exception ex)
            {
                return Double.NaN;
            }
        }

        void WorkPointEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Allow-list: letters, digits, space and the listed punctuation, with the empty
                // string matching. A text that contains any other character reverts to the old
                // text. A null new value makes IsMatch throw, and the catch reports it.
                Regex isValid = new Regex(@"^[a-zA-Z0-9@#$()'""+=;:,._^{}|~!\[\] -]*$");
                if (!isValid.IsMatch(e.NewTextValue))
                {
                    WorkPointEntry.Text = e.OldTextValue;
                }

                if (WorkPointEntry.Text != null)
                {
                    // Caps the work point at 100 characters.
                    if (WorkPointEntry.Text.Length > 100)
                    {
                        WorkPointEntry.Text = e.OldTextValue;
                    }
                }

                // The text may also not contain any of these four runs of three repeated
                // characters.
                if (WorkPointEntry.Text.Contains("%%%") || WorkPointEntry.Text.Contains("***") ||
                    WorkPointEntry.Text.Contains("!!!") || WorkPointEntry.Text.Contains("___"))
                {
                    WorkPointEntry.Text = e.OldTextValue;
                }

                // Unlike the span entries, the work point is stored on every accepted change, not
                // when focus is lost.
                Settings.LastWorkPointSettings = WorkPointEntry.Text;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage WorkPointEntry_TextChanged", 2098);
                }
            }
        }

        async void SaveButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Disabled while the awaits below run so a second tap cannot start a second
                    // save. Every exit path enables it again: invalid inputs, no saved dynos, the
                    // normal end and the catch.
                    SaveButton.IsEnabled = false;
                });
                // Invalid inputs stop the save before any location work is done.
                if (!CheckInputs())
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        SaveButton.IsEnabled = true;
                        DisplayAlert("Not Saved", "Record could not be saved!", "OK");
                    });
                    return;
                }

                // Permission is only checked here, never requested. If it is not granted,
                // latitude, longitude and temperature stay NaN and records are saved without them.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);

                bool dynoTension = false;

                // Dyno mode is chosen by whether the first live-tension entry is visible. In that
                // mode records come from the live readings, not from InstalledValueEntry.
                if (Device1LiveTensionEntry.IsVisible)
                {
                    dynoTension = true;
                }

                double latitude = double.NaN;
                double longitude = double.NaN;
                double installedTemp = double.NaN;

                try
                {
                    if (status == PermissionStatus.Granted)
                    {
                        var locator = CrossGeolocator.Current;
                        var time = 1000;
                        if (Device.RuntimePlatform.Equals("UWP"))
                        {
                            time = 10000;
                        }
                        var position = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(time));
                        await locator.StopListeningAsync();
                        longitude = position.Longitude;
                        latitude = position.Latitude;
                        installedTemp = await GetLocationTemp(position);
                    }
                }
                catch (Exception ex)
                {
                    // A failure while getting the position resets all three values, so a record
                    // never carries coordinates from a half-finished lookup.
                    latitude = double.NaN;
                    longitude = double.NaN;
                    installedTemp = double.NaN;
                }

                if (!dynoTension)
                {
                    // One record from the installed value with no dyno. The alert appears only
                    // when SaveRecord returns true; false gives no message here.
                    if (await (SaveRecord(InstalledValueEntry.Text, false, latitude, longitude,installedTemp, null)))
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Saved", "Record has been saved!", "OK");
                        });
                    }
                }
                else
                {
                    // Dyno mode with no saved dynos saves nothing and shows no alert.
                    if (App.SavedDynos.Count == 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SaveButton.IsEnabled = true;
                        });
                        return;
                    }
                    List<bool> saved = new List<bool>();
                    string liveTension1 = "";
                    string liveTension2 = "";
                    string liveTension3 = "";
                    string liveTension4 = "";

                    // Read one after another; each hidden entry returns "" at once, each visible
                    // but empty one can wait up to 500 ms.
                    liveTension1 = await CheckLiveTensionReading(Device1LiveTensionEntry);
                    liveTension2 = await CheckLiveTensionReading(Device2LiveTensionEntry);
                    liveTension3 = await CheckLiveTensionReading(Device3LiveTensionEntry);
                    liveTension4 = await CheckLiveTensionReading(Device4LiveTensionEntry);

                    // Entry N is paired with App.SavedDynos[N-1] and saved only if that dyno
                    // exists and the entry has text. With two dynos and all four entries filled,
                    // only entries 1 and 2 are saved.
                    if (App.SavedDynos.Count > 0 && !string.IsNullOrEmpty(liveTension1))
                    {
                        saved.Add(await (SaveRecord(liveTension1, true, latitude, longitude, installedTemp, App.SavedDynos[0])));
                    }
                    if (App.SavedDynos.Count > 1 && !string.IsNullOrEmpty(liveTension2))
                    {
                        saved.Add(await (SaveRecord(liveTension2, true, latitude, longitude, installedTemp, App.SavedDynos[1])));
                    }
                    if (App.SavedDynos.Count > 2 && !string.IsNullOrEmpty(liveTension3))
                    {
                        saved.Add(await (SaveRecord(liveTension3, true, latitude, longitude, installedTemp, App.SavedDynos[2])));
                    }
                    if (App.SavedDynos.Count > 3 && !string.IsNullOrEmpty(liveTension4))
                    {
                        saved.Add(await (SaveRecord(liveTension4, true, latitude, longitude, installedTemp, App.SavedDynos[3])));
                    }

                    // True only when at least one save ran and all returned true; the loop stops
                    // at the first false. [true, false, true] gives false at index 1, and an empty
                    // list also gives false, so no alert is shown.
                    bool allSaved = false;
                    for (int i = 0; i < saved.Count; i++)
                    {
                        if (!saved[i])
                        {
                            allSaved = false;
                            break;
                        }
                        allSaved = true;
                    }
                    if (allSaved)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Saved", "Record has been saved!", "OK");
                        });
                    }
                }

                // Not reached when an exception is caught below, which enables the button again
                // itself.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SaveButton.IsEnabled = true;
                });
            }
            catch (Exception ex)
            {
                // Enables the button again because the end of the try block is skipped.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SaveButton.IsEnabled = true;
                });

                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, AppVersion, "CalculatePage SaveButton_Clicked", 2291);
                }
            }
        }

        /// <summary>
        /// Returns "" for a hidden entry. For a visible one it returns the first non-empty text
        /// seen, giving the entry time to receive a value before the save uses it.
        /// </summary>
        async Task<string> CheckLiveTensionReading(Entry livetensionentry)
        {
            string liveTension = "";

            if (livetensionentry.IsVisible)
            {
                liveTension = livetensionentry.Text;
                // Checks the text, waits 100 ms and reads it again, up to five times, so an empty
                // entry costs at most 500 ms and may still return "".
                for (int i = 0; i < 5; i++)
                {
                    if (!string.IsNullOrEmpty(liveTension))
                    {
                        break;
                    }

                    await Task.Delay(100);

                    liveTension = livetensionentry.Text;
                }
            }

            return liveTension;
        }
    }
}
