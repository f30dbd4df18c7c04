/*
 * Edits eight conductor-type filter flags held in Settings. The constructor copies each stored
 * flag into its switch, and the size handler scales spacing and fonts to the page height. Apply
 * writes all eight switches back and closes the modal, but only when at least one is on. The
 * client is used only to report caught exceptions.
 */
using System;
using Xamarin.Forms;
using RalreLia.Helpers;
using RalreLia.Models;

namespace RalreLia.Views
{
    public partial class LineFilterPage : ContentPage
    {
        /// <summary>
        /// Created without a URI, unlike on the forgot-password page; here it serves only the error
        /// reports in the catch blocks.
        /// </summary>
        private DotNetQuickStart client = new DotNetQuickStart();

        public LineFilterPage()
        {
            try
            {
                InitializeComponent();

                // The switches mirror the stored values when the page opens; edits reach Settings
                // only through Apply.
                PrimaryConductorSwitch.IsToggled = Settings.LineFilterPrimarySettings;
                NeutralConductorSwitch.IsToggled = Settings.LineFilterNeutralSettings;
                SecondaryConductorSwitch.IsToggled = Settings.LineFilterSecondarySettings;
                ServiceConductorSwitch.IsToggled = Settings.LineFilterServiceSettings;
                ShieldConductorSwitch.IsToggled = Settings.LineFilterShieldSettings;
                SpacerPhaseConductorSwitch.IsToggled = Settings.LineFilterSpacerPhaseSettings;
                SpacerMessengerConductorSwitch.IsToggled = Settings.LineFilterSpacerMessengerSettings;
                AerialCableConductorSwitch.IsToggled = Settings.LineFilterAerialCableSettings;
            }
            catch (Exception ex)
            {
                // Reporting happens only when a connection is detected; otherwise the exception is
                // dropped, and the switches keep whatever values were set before the failure.
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                        ex.Message, ex.StackTrace, CalculatePage.AppVersion, "LineFilterPage Constructor", 31);
                }
            }
        }

        private void LineFilterPage_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (App.DisplayScreenHeight > 0)
                {
                    // Spacing is Height/30 held to 15..40, so a 900-unit page gets 30.
                    double space = this.Height / 30;

                    if (space < 15)
                    {
                        space = 15;
                    }

                    if (space > 40)
                    {
                        space = 40;
                    }

                    ParentStack.Spacing = space;
                    ParentStack.Padding = new Thickness(space);

                    // Font size is Height/40 held to 15..30, which gives 22.5 at a height of 900.
                    // Only the five labels and the Apply button below receive it.
                    double fontSize = this.Height / 40;

                    if (fontSize < 15)
                    {
                        fontSize = 15;
                    }
                    else if (fontSize > 30)
                    {
                        fontSize = 30;
                    }

                    PrimaryLabel.FontSize = fontSize;
                    NeutralLabel.FontSize = fontSize;
                    SecondaryLabel.FontSize = fontSize;
                    ServiceLabel.FontSize = fontSize;
                    ShieldLabel.FontSize = fontSize;
                    ApplyButton.FontSize = fontSize;
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                        ex.Message, ex.StackTrace, CalculatePage.AppVersion, "LineFilterPage SizeChanged", 78);
                }
            }
        }

        private void ApplyButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // At least one conductor type must stay selected. With all eight off, an alert is
                // shown, nothing is saved, and the stored filters keep their previous values.
                if (PrimaryConductorSwitch.IsToggled || NeutralConductorSwitch.IsToggled || SecondaryConductorSwitch.IsToggled || 
                    ServiceConductorSwitch.IsToggled || ShieldConductorSwitch.IsToggled || SpacerPhaseConductorSwitch.IsToggled || 
                    SpacerMessengerConductorSwitch.IsToggled || AerialCableConductorSwitch.IsToggled)
                {
                    // All eight flags are written together, then the modal is closed without
                    // awaiting PopModalAsync.
                    Settings.LineFilterPrimarySettings = PrimaryConductorSwitch.IsToggled;
                    Settings.LineFilterNeutralSettings = NeutralConductorSwitch.IsToggled;
                    Settings.LineFilterSecondarySettings = SecondaryConductorSwitch.IsToggled;
                    Settings.LineFilterServiceSettings = ServiceConductorSwitch.IsToggled;
                    Settings.LineFilterShieldSettings = ShieldConductorSwitch.IsToggled;
                    Settings.LineFilterSpacerPhaseSettings = SpacerPhaseConductorSwitch.IsToggled;
                    Settings.LineFilterSpacerMessengerSettings = SpacerMessengerConductorSwitch.IsToggled;
                    Settings.LineFilterAerialCableSettings = AerialCableConductorSwitch.IsToggled;

                    Navigation.PopModalAsync();
                }
                else
                {
                    DisplayAlert("Error", "Please select at least one type of conductor!", "OK");
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                        ex.Message, ex.StackTrace, CalculatePage.AppVersion, "LineFilterPage ApplyButton_Clicked", 117);
                }
            }
        }
    }
}
