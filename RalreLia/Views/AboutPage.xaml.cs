/*
 * Code-behind for an about screen. The constructor shows the app name and version from
 * CalculatePage, then attaches tap recognizers to five labels; each opens a web page or mail link
 * through Device.OpenUri. A size-change handler scales spacing, padding and font size to the page
 * height. Every method catches its own exceptions. When NetworkTools reports a connection, it
 * sends the message, stack trace, company and email settings, app version, a location string and a
 * number to the error service.
 */
using Plugin.LatestVersion;
using RalreLia.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalreLia.ViewModels;
using RalreLia.Views;
using RalreLia.Helpers;

namespace RalreLia.Views
{
    public partial class AboutPage 
    {
        /// <summary>
        /// The page's own client, used here only to report caught exceptions. It is created before
        /// the constructor body runs.
        /// </summary>
        DotNetQuickStart client = new DotNetQuickStart();
        public AboutPage()
        {
            try
            {
                // Must run first, because the named labels used below are not set until it builds
                // them.
                InitializeComponent();

                AppNameLabel.Text = CalculatePage.AppName;
                // If AppVersion were 2.1.0, the label would read "Version: 2.1.0".
                VersionLabel.Text = String.Format("Version: {0}", CalculatePage.AppVersion);

                // Each label gets its own recognizer. Its lambda ignores the tapped view and calls
                // a handler that takes no parameters.
                RalreLiaSite.GestureRecognizers.Add(new TapGestureRecognizer((view) =>
                {
                    StringAppSite_Clicked();
                }));

                PowerlineSite.GestureRecognizers.Add(new TapGestureRecognizer((view) =>
                {
                    PowerlineSite_Clicked();
                }));

                TechSupportLabel.GestureRecognizers.Add(new TapGestureRecognizer((view) =>
                {
                    TechSupport_Clicked();
                }));

                TermsAndConditionsLabel.GestureRecognizers.Add(new TapGestureRecognizer((view) =>
                {
                    TermsAndConditions_Clicked();
                }));

                PrivacyPolicyLabel.GestureRecognizers.Add(new TapGestureRecognizer((view) =>
                {
                    PrivacyPolicy_Clicked();
                }));
            }
            catch (Exception e)
            {
                // With no connection the exception is neither reported nor rethrown. The page
                // keeps whatever was set before the throw.
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                                                e.Message, e.StackTrace, CalculatePage.AppVersion, "AboutPage Constructor", 35);

                }


            }

        }

        private void AboutPage_SizeChanged(object sender, EventArgs e)
        {
            try
            {

                // Returns early until App.DisplayScreenHeight is positive, leaving earlier spacing
                // and fonts as they are.
                if (App.DisplayScreenHeight <= 0)
                    return;

                // Spacing is Height / 30 clamped to 15..40. Height 600 gives 20; 300 gives 10,
                // which is raised to 15; 1500 gives 50, which is cut to 40.
                var spacing = (Height / 30);

                if (spacing < 15)
                    spacing = 15;

                if (spacing > 40)
                    spacing = 40;

                ParentStack.Spacing = spacing;

                // The same value becomes equal padding on all four sides.
                ParentStack.Padding = spacing;

                // Font size is Height / 40 clamped to 15..30. Height 800 gives 20; 400 gives 10,
                // which is raised to 15; 1600 gives 40, which is cut to 30.
                var fontSize = (Height / 40);

                if (fontSize < 15)
                    fontSize = 15;
                else if (fontSize > 30)
                    fontSize = 30;

                // All ten labels share one size, so a new label must be listed here to scale with
                // the rest.
                DevelopedByLabel.FontSize = fontSize;
                AppNameLabel.FontSize = fontSize;
                VersionLabel.FontSize = fontSize;
                CopyrightLabel.FontSize = fontSize;
                RalreLiaSite.FontSize = fontSize;
                PowerlineSite.FontSize = fontSize;
                TechSupportLabel.FontSize = fontSize;
                TermsAndConditionsLabel.FontSize = fontSize;
                PrivacyPolicyLabel.FontSize = fontSize;
                NotesLabel.FontSize = fontSize;

            }

            catch (Exception ex)
            {
                // A failure partway through can leave some labels resized and others not.
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                                                ex.Message, ex.StackTrace, CalculatePage.AppVersion, "AboutPage SizeChanged", 89);
                }

            }


        }

        /// <summary>
        /// The five tap handlers share one shape: open a fixed URI and report any exception with
        /// their own location string and number.
        /// </summary>
        void StringAppSite_Clicked()
        {
            try
            {
                Device.OpenUri(new Uri("http://www.app-home.example"));
            }
            catch (Exception e)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                                                e.Message, e.StackTrace, CalculatePage.AppVersion, "AboutPage StringAppSite_Clicked", 104);
                }


            }

        }

        void PowerlineSite_Clicked()
        {
            try
            {
                Device.OpenUri(new Uri("http://vendor-home.example"));
            }
            catch (Exception e)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                                                e.Message, e.StackTrace, CalculatePage.AppVersion, "AboutPage PowerlineSite_Clicked", 122);
                }

            }

        }

        /// <summary>
        /// A mailto URI, so the platform passes it to a mail app instead of a browser.
        /// </summary>
        void TechSupport_Clicked()
        {
            try
            {
                Device.OpenUri(new Uri("mailto:support@app-home.example"));
            }
            catch (Exception e)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                                                e.Message, e.StackTrace, CalculatePage.AppVersion, "AboutPage TechSupport_Clicked", 140);
                }

            }

        }

        void TermsAndConditions_Clicked()
        {
            try
            {
                Device.OpenUri(new Uri("http://www.app-home.example/terms-conditions/"));
            }
            catch (Exception e)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                                                e.Message, e.StackTrace, CalculatePage.AppVersion, "AboutPage TermsAndConditions_Clicked", 159);
                }

            }

        }

        void PrivacyPolicy_Clicked()
        {
            try
            {
                Device.OpenUri(new Uri("http://www.app-home.example/privacy-policy/"));
            }
            catch (Exception e)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                                                e.Message, e.StackTrace, CalculatePage.AppVersion, "AboutPage PrivacyPolicy_Clicked", 178);
                }

            }

        }
    }
}
