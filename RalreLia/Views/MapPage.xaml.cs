/*
 * Shows a map where the user picks a search centre and radius, and plots the records a remote
 * client returns within that radius. A start-up position comes from the saved last-used
 * coordinates or from the device location, and every path ends in Map_Tapped. Map_Tapped draws the
 * circle and the chosen pin, fills the entry fields, then calls PopulateMap, which adds one pin
 * per returned record. The apiHasBeenCalled flag lets only one PopulateMap request run at a time.
 * The entries are saved back to Settings when the page disappears, and each handler sends any
 * caught exception to the error service when a connection is available.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using RalreLia.Helpers;
using RalreLia.Models;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Position = Xamarin.Forms.Maps.Position;

namespace RalreLia.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MapPage : ContentPage
	{
        /// <summary>
        /// Shared remote client, used both for record searches and for error reports.
        /// </summary>
        DotNetQuickStart client = new DotNetQuickStart();
        /// <summary>
        /// True while PopulateMap has a request in flight; RadiusEntry_Focused polls it before
        /// redrawing.
        /// </summary>
        bool apiHasBeenCalled = false;
		public MapPage ()
		{
			try
			{
				InitializeComponent();

				// Gives the map a circle before any location is known; Map_Tapped replaces it.
				RecordsMap.Circle = new CustomCircle
				{
					Position = new Position(0, 0),
					Radius = 10000
				};
				RadiusEntry.Text = Settings.LastUsedRadiusSettings.ToString();

				// Both saved coordinates at zero is taken to mean no saved location, so the device
				// position is used instead.
				if (Settings.LastUsedLatitudeSettings==0 && Settings.LastUsedLongitudeSettings==0)
				{
					MyLocationButton_Clicked(new object(), EventArgs.Empty);
				}
				else
				{
					// Replays a tap at the saved location so the circle, pins and records are
					// restored the same way a real tap builds them.
					MapTapEventArgs e = new MapTapEventArgs();
					e.Position = new Position(Settings.LastUsedLatitudeSettings, Settings.LastUsedLongitudeSettings);
					Map_Tapped(new object(), e);
				}		
			}
			catch (Exception ex)
			{
                // Errors are reported only when a connection is available; otherwise they are
                // dropped silently.
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "MapPage InitializeComponent", 50);
			}
		}

        private void MapPage_SizeChanged(object sender, EventArgs e)
        {
			try
			{
				// Skips the layout until a screen height is known; the Math below would otherwise
				// give zero or negative sizes.
				if (App.DisplayScreenHeight <= 0)
				{
					return;
				}
				// Worked example with height 900: rowSpacing = 30 (inside the 15..40 clamp), then
				// 25.5 after the 0.85 factor, RowSpacing = 25.5 / 1.4 * 0.85 ≈ 15.48 and
				// ColumnSpacing = 25.5 / 3 = 8.5.
				double rowSpacing = App.DisplayScreenHeight / 30;
				if (rowSpacing < 15)
				{
					rowSpacing = 15;
				}
				if (rowSpacing > 40)
				{
					rowSpacing = 40;
				}
				double rowSpacingScaleFactor = 1.4;
				double columnSpacingScaleFactor = 3.0;
				rowSpacing *= 0.85;
				ParentGrid.RowSpacing = (rowSpacing / rowSpacingScaleFactor)*0.85;
				ParentGrid.ColumnSpacing = (rowSpacing / columnSpacingScaleFactor);

				// Same example: 900 / 40 = 22.5, inside the 15..30 clamp, then scaled by 0.95 to
				// 21.375 for every label and entry.
				double labelSize = App.DisplayScreenHeight / 40;
				if (labelSize < 15)
				{
					labelSize = 15;
				}
				else if (labelSize > 30)
				{
					labelSize = 30;
				}
				labelSize *= 0.95;
                
                RadiusLabel.FontSize = labelSize;
                RadiusEntry.FontSize = labelSize;
                LatitudeLabel.FontSize = labelSize;
                LatitutdeEntry.FontSize = labelSize;
                LongitudeLabel.FontSize = labelSize;
                LongitudeEntry.FontSize = labelSize;
                RecordCountLabel.FontSize = labelSize;
                RecordCountValueLabel.FontSize = labelSize;
            }
			catch (Exception ex)
			{
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "MapPage SizeChanged", 104);
			}
		}


        private void MapPage_Appearing(object sender, EventArgs e)
        {
			// The page sits two levels below MainPage; gestures are turned off there while the map
			// is shown, presumably so map drags are not taken by the menu gesture, and turned back
			// on in MapPage_Disappearing.
			try
			{
                (Parent.Parent as MainPage).IsGestureEnabled = false;
			}
			catch (Exception ex)
			{
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "MapPage MapPage_Appearing", 123);
			}
        }

        private void MapPage_Disappearing(object sender, EventArgs e)
        {
			try
			{
				double latitude;
				double longitude;
				// Coordinates are saved only when both entries parse, so a half-valid pair never
				// overwrites the stored location.
				if (double.TryParse(LatitutdeEntry.Text, out latitude) && double.TryParse(LongitudeEntry.Text, out longitude))
				{
					Settings.LastUsedLatitudeSettings = latitude;
					Settings.LastUsedLongitudeSettings = longitude;
				}

				double radius;
				// The radius is saved on its own, even when the coordinates fail to parse.
				if (double.TryParse(RadiusEntry.Text, out radius))
				{
					Settings.LastUsedRadiusSettings = radius;
				}

                (Parent.Parent as MainPage).IsGestureEnabled = true;
			}
			catch (Exception ex)
			{
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "MapPage MapPage_Disappearing", 154);
			}
        }

        void Map_Tapped(object sender, MapTapEventArgs e)
        {
			try
			{
				// Falls back to 10 when the radius entry is empty or not a number.
				double searchRadius = 10.0;
				double inputRadius;
				if (double.TryParse(RadiusEntry.Text, out inputRadius))
				{
					searchRadius = inputRadius;
				}

				Pin pin = new Pin();
				pin.Position = e.Position;

				// calculate multiplier for scaling when finding area of circle on the map
				double multiplier = (5.0505050505051E-05 * Math.Pow(searchRadius, 2)) + (0.10555555555556 * searchRadius) + 1603.9393939394;

				RecordsMap.Circle = new CustomCircle
				{
					Position = pin.Position,
					Radius = searchRadius * multiplier
				};
				pin.Label = "(" + pin.Position.Latitude.ToString() + ", " + pin.Position.Longitude.ToString() + ")";
				pin.Address = "Chosen Location";

				// Clearing before adding keeps the chosen-location pin at index 0, which
				// RadiusEntry_Focused relies on when it redraws.
				RecordsMap.Pins.Clear();
				RecordsMap.Pins.Add(pin);
				// The visible region is sized from the same radius, read as miles.
				RecordsMap.MoveToRegion(MapSpan.FromCenterAndRadius(pin.Position, Distance.FromMiles(searchRadius)));

				LatitutdeEntry.Text = pin.Position.Latitude.ToString();
				LongitudeEntry.Text = pin.Position.Longitude.ToString();
				RadiusEntry.Text = searchRadius.ToString();

				// Runs without being awaited; if a previous search is still running, PopulateMap
				// returns at once and only the chosen pin is shown.
				PopulateMap(pin.Position, searchRadius);
			}
			catch (Exception ex)
			{
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "MapPage Map_Tapped", 199);
			}
        }

        async void MyLocationButton_Clicked(object sender, EventArgs e)
        {
            try
			{
				var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.LocationWhenInUse);            
				// Asks for permission only when it is not already granted; if the result has no
				// entry for this permission, the earlier status is kept.
				if (status != PermissionStatus.Granted)
				{
					var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.LocationWhenInUse);
					if (results.ContainsKey(Permission.LocationWhenInUse))
					{
						status = results[Permission.LocationWhenInUse];
					}
				   
					if (status != PermissionStatus.Granted)
					{
						Device.BeginInvokeOnMainThread(() => {
							DisplayAlert("Error", "Please enable location services for RalreLia in order to search based on your location. Location services are found under Settings.", "OK");
						});
						return;
					}
				}
				IGeolocator locator = CrossGeolocator.Current;
				// Position timeout of 1 second, or 10 seconds on UWP.
				int dataRetrievelTime = 1000;

				if (Device.RuntimePlatform.Equals("UWP"))
				{
					dataRetrievelTime = 10000;
				}
				Plugin.Geolocator.Abstractions.Position myPos = await locator.GetPositionAsync(TimeSpan.FromMilliseconds(dataRetrievelTime));
				
				Pin pin = new Pin();
				pin.Position = new Position(myPos.Latitude, myPos.Longitude);

				MapTapEventArgs mapTapEventArgs = new MapTapEventArgs();
				mapTapEventArgs.Position = pin.Position;
				// The device position goes through the same path as a map tap.
				Map_Tapped(new object(), mapTapEventArgs);
			}
			catch (Exception ex)
			{
				// An exception whose message contains "unauthorized" is shown to the user as a
				// location-access alert instead of being reported.
				if (ex.Message.ToLower().Contains("unauthorized"))
				{
					Device.BeginInvokeOnMainThread(() => {
						DisplayAlert("Error", "Please make sure RalreLia has access to your location in order to search based on your location!", "OK");
					});
				}
				else
				{
					if (NetworkTools.CheckInternetConnection())
						client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "MapPage MyLocationButton_Clicked", 277);
				}
			}
        }

        async void RadiusEntry_Focused(object sender, FocusEventArgs e)
        {
			try
			{			
				// Drops focus at once so the entry's own keyboard does not open; the radius is
				// taken through a prompt instead.
				Device.BeginInvokeOnMainThread(() => {
					RadiusEntry.Unfocus();
				});

				await InputRadius();

				if (RecordsMap.Pins.Count > 0)
				{
					// Waits for any running search to finish, polling every 100 ms for at most
					// 10000 tries (about 1000 seconds), then redraws even if the flag is still
					// set.
					for (int i = 0; i < 10000; i++)
					{
						if (!apiHasBeenCalled)
						{
							break;
						}
						await Task.Delay(100);
					}

					MapTapEventArgs mapTapEventArgs = new MapTapEventArgs();
					// Pin 0 is the chosen location, because Map_Tapped adds it first, so the
					// redraw keeps the same centre with the new radius.
					mapTapEventArgs.Position = RecordsMap.Pins[0].Position;
					Map_Tapped(new object(), mapTapEventArgs);
				}
			}
			catch (Exception ex)
			{
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "MapPage RadiusEntry_Focused", 313);
			}
        }

		async Task InputRadius()
		{
			double searchRadius = -1;
			string originalUnformattedInput;

			PromptResult result = await UserDialogs.Instance.PromptAsync("(mi)", "Search Radius", "OK", "Cancel", null, InputType.DecimalNumber);

			// Prompts again until the value is a non-negative number, showing the last input as
			// the placeholder; Cancel leaves the entry unchanged.
			while (!result.Ok || string.IsNullOrEmpty(result.Value) || !double.TryParse(result.Value, out searchRadius) || searchRadius < 0)
			{
				if (!result.Ok)
				{
					RadiusEntry.Unfocus();
					return;
				}

				originalUnformattedInput = result.Value;
				result = await UserDialogs.Instance.PromptAsync("(mi)", "Search Radius", "OK", "Cancel", originalUnformattedInput, InputType.DecimalNumber);
			}
			// Clamps the value to 0.1..10000 and rounds it to two decimals: "0.05" becomes 0.1,
			// "20000" becomes 10000 and "3.14159" becomes 3.14.
			if (double.Parse(result.Value) > 10000)
			{
				searchRadius = 10000;
			}
			else if (double.Parse(result.Value) < .1)
			{
				searchRadius = 0.1;
			}
			else
			{
				searchRadius = Math.Round(double.Parse(result.Value), 2);
			}

			RadiusEntry.Text = searchRadius.ToString();
		}

		private async void PopulateMap(Position pos, double radius)
		{
            // Drops the call when a search is already running, so results from two searches never
            // mix on the map.
            if (apiHasBeenCalled)
            {
                return;
            }
            apiHasBeenCalled = true;
            
			try
			{
				// clear record count
				Device.BeginInvokeOnMainThread(() => {
					RecordCountValueLabel.Text = "";});
            
				// Asks the remote service for records within radius of the position, scoped by
				// company name and the app's UUID.
				List<SagTensionRecord> recs = await client.DotNetSagTensionRecord.FindRecordsByDistanceAsync(Settings.CompanyNameSettings , App.UUID, pos.Latitude, pos.Longitude, radius);
            
				// plot pins
				foreach (SagTensionRecord record in recs)
				{
					// Each record gets a pin labelled with its coordinates, and its ID is shown as
					// the pin address.
					Device.BeginInvokeOnMainThread(() => {
						RecordsMap.Pins.Add(new Pin
							{
								Label = "(" + record.Latitude.ToString() + ", " + record.Longitude.ToString() + ")",
								Position = new Position(record.Latitude, record.Longitude),
								Address = record.ID
							});
					});
				}

				// update record count
				Device.BeginInvokeOnMainThread(() => {
					RecordCountValueLabel.Text = recs.Count.ToString();});
			}
			catch (Exception ex)
			{
                if (NetworkTools.CheckInternetConnection())
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "MapPage PopulateMap");
			}

			// Cleared after both success and a caught failure, so later searches are not blocked.
			apiHasBeenCalled = false;
		}
    }
}
