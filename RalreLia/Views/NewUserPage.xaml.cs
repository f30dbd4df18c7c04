/*
 * Lets a user register an email address and closes the modal page once registration succeeds. Both
 * entries must hold the same address, which must also pass a pattern and character checks, before
 * OK is enabled. On OK the page checks the connection and takes the domain after '@'. It then
 * looks up a company name for that domain, rejects addresses that already have an employee id,
 * registers the address and saves it in settings. While a request runs, an activity indicator
 * replaces the form and the back button is swallowed, and each handler reports exceptions through
 * the shared client when a connection is found.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Xamarin.Forms;

using RalreLia.Helpers;
using RalreLia.Models;

namespace RalreLia.Views
{
    public partial class NewUserPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor from the settings URL and shared by every handler for
        /// lookups, registration and error reports.
        /// </summary>
        DotNetQuickStart client;

        public NewUserPage()
        {
            // Built before InitializeComponent so the catch below can already report through it;
            // when no connection is found, the exception is dropped and the page stays open.
            client = new DotNetQuickStart(new Uri(Settings.API_URLSettings));

            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "NewUserPage Constructor", 25);
                }
            }
        }

        void NewUserPage_SizeChanged(Object sender, EventArgs e)
        {
            try
            {
                // Skips all layout work until App.DisplayScreenHeight is positive.
                if (App.DisplayScreenHeight <= 0)
                    return;

                // Spacing is a thirtieth of the page height, clamped to 15–40: a height of 600
                // gives 20, 300 gives 10 raised to 15, and 1500 gives 50 cut to 40.
                double spacing = Height / 30;

                if (spacing < 15)
                    spacing = 15;
                else if (spacing > 40)
                    spacing = 40;

                ParentStack.Spacing = spacing;
                ParentStack.Padding = new Thickness(spacing);
                ParentGrid.RowSpacing = spacing;

                // Font size is a fortieth of the height, clamped to 15–30: 800 gives 20, 400 gives
                // 10 raised to 15, and 1600 gives 40 cut to 30.
                double fontsize = Height / 40;

                if (fontsize < 15)
                    fontsize = 15;
                else if (fontsize > 30)
                    fontsize = 30;

                EmailLabel.FontSize = fontsize;
                EmailEntry.FontSize = fontsize;
                ConfirmLabel.FontSize = fontsize;
                ConfirmEmailEntry.FontSize = fontsize;
                ButtonGrid.ColumnSpacing = spacing;
                OKButton.FontSize = fontsize;
                CancelButton.FontSize = fontsize;
            }
            catch(Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "NewUserPage SizeChanged", 72);
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The indicator is visible only while OKButton_Clicked is working, so returning true
            // keeps the back button from closing the page mid-request.
            if (MyActivityIndicator.IsVisible)
                return true;

            return false;
        }

        void EmailEntry_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            try
            {
                // The same pattern is built again on every keystroke, here and in
                // ConfirmEmailEntry_TextChanged.
                var validateEmailRegex = new Regex("^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase);

                if ((EmailEntry.Text != null) && (!EmailEntry.Text.Equals("'")) && (ConfirmEmailEntry.Text != null) && (!String.IsNullOrEmpty(ConfirmEmailEntry.Text))
                    && (EmailEntry.Text.Contains("@")) && (EmailEntry.Text.Contains(".")) && (EmailEntry.Text.IndexOf('\'') < 0) && (validateEmailRegex.IsMatch(EmailEntry.Text))
                    && !EmailEntry.Text.Contains("\\") && !EmailEntry.Text.Contains("/") && (EmailEntry.Text.IndexOf('@') == EmailEntry.Text.LastIndexOf('@')) && EmailEntry.Text.Equals(ConfirmEmailEntry.Text))
                    OKButton.IsEnabled = true;
                else
                    OKButton.IsEnabled = false;
            }
            catch(Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "NewUserPage EmailEntry_TextChanged", 113);
                }
            }
        }

        /// <summary>
        /// Runs the same check as EmailEntry_TextChanged, so editing either field re-evaluates the
        /// button.
        /// </summary>
        void ConfirmEmailEntry_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            try
            {
                var validateEmailRegex = new Regex("^(?(\")(\".+?(?<!\\\\)\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\\.)+[a-z0-9][\\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase);

                if ((EmailEntry.Text != null) && (!EmailEntry.Text.Equals("'")) && (ConfirmEmailEntry.Text != null) && (!String.IsNullOrEmpty(ConfirmEmailEntry.Text))
                    && (EmailEntry.Text.Contains("@")) && (EmailEntry.Text.Contains(".")) && (EmailEntry.Text.IndexOf('\'') < 0) && (validateEmailRegex.IsMatch(EmailEntry.Text))
                    && !EmailEntry.Text.Contains("\\") && !EmailEntry.Text.Contains("/") && (EmailEntry.Text.IndexOf('@') == EmailEntry.Text.LastIndexOf('@')) && EmailEntry.Text.Equals(ConfirmEmailEntry.Text))
                    OKButton.IsEnabled = true;
                else
                    OKButton.IsEnabled = false;
            }
            catch(Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "NewUserPage ConfirmEmailEntry_TextChanged", 145);
                }
            }
        }

        async void OKButton_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // The connection test is awaited with 5000 as its argument; on failure an alert is
                // shown and the form is left unchanged.
                if (!(await NetworkTools.CheckInternetStrength(5000)))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "No Internet connection found! Please connect to the Internet and try again!", "OK");

                        return;
                    });

                    return;
                }

                // Hides the form and shows the indicator; from here until a branch restores them,
                // the back button is ignored.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ParentStack.IsVisible = false;
                    MyActivityIndicator.IsVisible = true;
                });

                // The short pause lets the indicator draw before the client calls below block.
                await Task.Delay(100);

                // Rejects an address whose '@' is the last character: for "ab@", IndexOf gives 2,
                // and 2+1 is not below the length of 3.
                if (EmailEntry.Text.IndexOf('@') + 1 >= EmailEntry.Text.Length)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Invalid email! Please try again!", "OK");
                        ParentStack.IsVisible = true;
                        MyActivityIndicator.IsVisible = false;

                        return;
                    });

                    return;
                }

                var domain = EmailEntry.Text.Substring(EmailEntry.Text.IndexOf('@') + 1);
                var companyname = client.DotNetEmployees.GetCompanyNameFromDomain(domain);

                // A null or empty company name means the domain is not recognised, and the form is
                // restored with an error.
                if (companyname == null || String.IsNullOrEmpty(companyname))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Invalid email! Please try again!", "OK");
                        ParentStack.IsVisible = true;
                        MyActivityIndicator.IsVisible = false;

                        return;
                    });

                    return;
                }

                // A positive id means this address is already registered under that company, so no
                // new registration is attempted.
                if (client.DotNetEmployees.GetEmployeeId(companyname, EmailEntry.Text) > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Your email is already registered! If you have forgotten your password, please select the 'Forgot Password' option on the RalreLia sign in page!", "OK");
                        ParentStack.IsVisible = true;
                        MyActivityIndicator.IsVisible = false;

                        return;
                    });

                    return;
                }

                // On success the address is stored in Settings.EmailSettings, which later error
                // reports also send.
                if (client.DotNetEmployees.RegisterNewUser(companyname, EmailEntry.Text))
                {
                    Settings.EmailSettings = EmailEntry.Text;

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Success", "Your email has been registered! Your password has been sent to your email!", "OK");
                        ParentStack.IsVisible = true;
                        MyActivityIndicator.IsVisible = false;
                    });

                    // The success alert is queued on the main thread before the modal is popped.
                    Navigation.PopModalAsync();

                    return;
                }

                // Reached only when RegisterNewUser returns false.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Error", "An error occurred! Please try again!", "OK");
                    ParentStack.IsVisible = true;
                    MyActivityIndicator.IsVisible = false;
                });
            }
            catch (Exception ex)
            {
                // Any exception in the sequence is reported when a connection exists. The form is
                // then restored and the indicator hidden, so the page becomes usable again and the
                // back button works.
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "NewUserPage OKButton_Clicked", 260);
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    ParentStack.IsVisible = true;
                    MyActivityIndicator.IsVisible = false;
                });
            }
        }

        void CancelButton_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Closes the page without registering; failures are only reported, never shown to
                // the user.
                Navigation.PopModalAsync();
            }
            catch(Exception ex)
            {
                if(NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "NewUserPage CancelButton_Clicked", 284);
                }
            }
        }
    }
}
