/*
 * Runs the sign-in screen. It scales padding and fonts to the page height, fills in the saved
 * email, enables the sign-in button only for plausible input, and filters password keystrokes. On
 * sign-in it checks the connection, finds a company from the email domain, confirms the employee
 * and password through the shared client, then checks out a license for this device. Success saves
 * the settings and replaces the main page. Every handler catches its own exceptions and reports
 * them through the client when a connection is found, and each failure after the activity
 * indicator appears restores the form.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.Connectivity;
using RalreLia.Helpers;
using RalreLia.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreLia.Views
{
    public partial class SignInPage : ContentPage
    {
        #region Declarations
        /// <summary>
        /// One client built from the saved API URL serves every handler on this page, both for
        /// sign-in calls and for error reports.
        /// </summary>
        DotNetQuickStart client = new DotNetQuickStart(new Uri(Settings.API_URLSettings));
        #endregion
        #region Constructor
        public SignInPage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                // Errors are reported only when a connection is detected; otherwise the exception
                // is dropped silently.
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, e.Message, e.StackTrace, CalculatePage.AppVersion, "SignInPage Constructor", 29);
                }
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Runs on every size change, so spacing and text follow the page height.
        /// </summary>
        private void SignInPage_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // Sizing is skipped until the app has recorded a positive screen height.
                if (App.DisplayScreenHeight <= 0)
                {
                    return;
                }
                // Padding is a thirtieth of the page height, clamped to 15–40: a height of 900
                // gives 30, while 300 gives 10 and is raised to 15.
                double paddingSize = this.Height / 30;
                if (paddingSize < 15)
                {
                    paddingSize = 15;
                }
                else if (paddingSize > 40)
                {
                    paddingSize = 40;
                }
                // Top padding is twice the padding on the other sides.
                this.ParentContentView.Padding = new Thickness(paddingSize, paddingSize * 2, paddingSize, paddingSize);
                this.ParentStack.Spacing = paddingSize;
                this.ParentStack.Padding = new Thickness(paddingSize);
                this.ParentGrid.RowSpacing = paddingSize;
                // Font size is a fortieth of the height, clamped to 15–30: a height of 900 gives
                // 22.5, while 1600 gives 40 and is capped at 30.
                double baseFontSize = this.Height / 40;
                if (baseFontSize < 15)
                {
                    baseFontSize = 15;
                }
                else if (baseFontSize > 30)
                {
                    baseFontSize = 30;
                }
                this.TitleLabel.FontSize = baseFontSize;
                EmaiLabel.FontSize = baseFontSize;
                EmailEntry.FontSize = baseFontSize;
                PasswordLabel.FontSize = baseFontSize;
                PasswordEntry.FontSize = baseFontSize;
                ShowPasswordStack.Spacing = paddingSize;
                ShowPasswordLabel.FontSize = baseFontSize;
                ButtonGrid.RowSpacing = paddingSize;
                SignInButton.FontSize = baseFontSize;
                ForgotPasswordButton.FontSize = baseFontSize;
                NewUserButton.FontSize = baseFontSize;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "SignInPage SizeChanged", 88);
                }
            }
        }

        public void SignInPage_Appearing(object sender, EventArgs e)
        {
            try
            {
                //Fill the email entry with the saved setting
                if (!string.IsNullOrEmpty(Settings.EmailSettings))
                {
                    // Only a non-empty saved email overwrites the entry, so typed text stays when
                    // nothing is saved.
                    this.EmailEntry.Text = Settings.EmailSettings;
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "SignInPage SignInPage_Appearing", 107);
                }
            }
        }

        /// <summary>
        /// Runs the sign-in steps in order. Each failed check shows an alert, restores the form and
        /// returns, so later steps can assume the earlier ones passed.
        /// </summary>
        private async void SignInButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The trimmed email is saved before any check, so it stays for the next visit even
                // when sign-in fails. A null Text throws here and goes to the catch.
                Settings.EmailSettings = EmailEntry.Text.Trim();

                // The connection test runs before the indicator is shown, so on failure only an
                // alert is needed and the form stays visible.
                if (!await NetworkTools.CheckInternetStrength(5000))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "No Internet connection found! Please connect to the Internet and try again!", "OK");
                    });
                    return;
                }
                //show activity indicator
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.ParentScroll.IsVisible = false;
                    this.MyActivityIndicator.IsVisible = true;
                });
                // The short delay yields so the indicator swap queued above can render before the
                // client calls below, which return their results directly.
                await Task.Delay(100);
                //Get email domain
                if ((EmailEntry.Text.IndexOf('@') + 1) >= EmailEntry.Text.Length)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "The email domain was not found! Please try again!", "OK");
                        this.ParentScroll.IsVisible = true;
                        this.MyActivityIndicator.IsVisible = false;
                    });
                    return;
                }
                string emailDomain = EmailEntry.Text.Substring(EmailEntry.Text.IndexOf('@') + 1);
                //Attempt to find company name with provided email domain
                string companyName = client.DotNetEmployees.GetCompanyNameFromDomain(emailDomain);
                // A null or empty company name means the server does not know the domain. The
                // company found here scopes every later employee and license call.
                if (companyName == null || string.IsNullOrEmpty(companyName))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "The email domain was not found! Please try again!", "OK");
                        this.ParentScroll.IsVisible = true;
                        this.MyActivityIndicator.IsVisible = false;
                    });
                    return;
                }
                // Check if email is valid
                if ((client.DotNetEmployees.GetEmployeeId(companyName, EmailEntry.Text)) < 1)
                {
                    // Reached when the employee id for this email is below 1, which is treated as
                    // an unregistered email.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Email not found! Please register using the 'New User' button!", "OK");
                        this.ParentScroll.IsVisible = true;
                        this.MyActivityIndicator.IsVisible = false;
                    });
                    return;

                }
                //Check whether the password meets the format 
                Regex regex = new Regex(@"^[a-zA-Z0-9]*$");
                // The password must be letters and digits only, and the pattern also accepts empty
                // text. Any other character gets the same wrong-password message as a failed
                // match, without calling the server.
                if (!regex.IsMatch(PasswordEntry.Text))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Incorrect password for the provided email! Try again!", "OK");
                        this.ParentScroll.IsVisible = true;
                        this.MyActivityIndicator.IsVisible = false;
                    });
                    return;
                }
                //Attempt to find employee for this company name with provided email, password combination
                if (client.DotNetEmployees.CheckPassword(companyName, EmailEntry.Text, PasswordEntry.Text.Trim()))
                {
                    // The license request identifies the device by the app UUID plus the device
                    // name, model and OS version from Xamarin.Essentials.
                    string id = App.UUID;
                    string deviceName = Xamarin.Essentials.DeviceInfo.Name;
                    string deviceType = Xamarin.Essentials.DeviceInfo.Model.ToString();
                    string os = Xamarin.Essentials.DeviceInfo.Version.ToString();
                    //Try to check out license for this device
                    var response = client.DotNetLicenses.CheckOutLicense(companyName, EmailEntry.Text, id, deviceName, deviceType, os);
                    // A null response and a rejected response both show an alert and then fall
                    // through to restore the form below.
                    if (response == null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Error", "An error occurred! Please try again!", "OK");
                        });
                    }
                    else if (!response.Success)
                    {
                        // An empty text from ProcessLicenseRequestError is treated as a
                        // server-side fault. It is reported with the request parameters and
                        // replaced by a generic support message.
                        string error = response.ProcessLicenseRequestError();
                        if (string.IsNullOrEmpty(error))
                        {//An error has occurred on the server
                            // This report checks the connection through
                            // CrossConnectivity.IsConnected rather than NetworkTools.
                            if (CrossConnectivity.Current.IsConnected)
                            {
                                //Send error message
                                client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, "Sign In Error", "Could not check out license with paramters CompanyName - " + companyName + "Email - " + EmailEntry.Text + "UIDeviceId - " + id + "DeviceName - " + deviceName + "DeviceType - " + deviceType + "OS = " + os, CalculatePage.AppVersion, "SignInPage SignInButton_Clicked", 228);
                            }
                            error = "An error has occurred! Please contact support@helpdesk.example!";
                        }
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert("Error", error, "OK");
                        });
                    }
                    else
                    {
                        //Save sign in settings
                        Settings.SignedInSettings = true;
                        // On success the sign-in flag, email and company are saved, and
                        // CustomRulingSpansSettings is reset to false before the main page is
                        // replaced.
                        Settings.EmailSettings = EmailEntry.Text.Trim();
                        Settings.CompanyNameSettings = companyName;
                        Settings.CustomRulingSpansSettings = false;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Replacing MainPage takes this page out of view, so the return skips
                            // restoring the form.
                            Application.Current.MainPage = new MainPage();
                        });
                        return;
                    }
                    // Reached after a null or rejected license response. The alert is already
                    // queued, so only the form is restored.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.ParentScroll.IsVisible = true;
                        this.MyActivityIndicator.IsVisible = false;
                    });
                    return;
                }

                // Reached when CheckPassword rejects the email and password pair.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Error", "Incorrect password for the provided email! Try again!", "OK");
                    this.ParentScroll.IsVisible = true;
                    this.MyActivityIndicator.IsVisible = false;
                });
            }
            catch (Exception ex)
            {
                // Any exception in the flow, including a null Text in either entry, is reported
                // when online, and the form is restored so the user can try again.
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "SignInPage SignInButton_Clicked", 283);
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.ParentScroll.IsVisible = true;
                    this.MyActivityIndicator.IsVisible = false;
                });
            }
        }

        private void SignInEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Sign-in is enabled only when both entries are non-empty and the email contains
                // both '@' and '.' in any order, so "a.b@c" qualifies. PasswordEntry_TextChanged
                // repeats this rule, so the two must change together.
                if (this.EmailEntry.Text != null && this.PasswordEntry.Text != null && !string.IsNullOrEmpty(this.EmailEntry.Text) && !string.IsNullOrEmpty(this.PasswordEntry.Text) && this.EmailEntry.Text.Contains("@") && this.EmailEntry.Text.Contains("."))
                {
                    this.SignInButton.IsEnabled = true;
                }
                else
                {
                    this.SignInButton.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "SignInPage SignInEntry_TextChanged", 317);
                }
            }
        }

        private void PasswordEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (this.EmailEntry.Text != null && this.PasswordEntry.Text != null && !string.IsNullOrEmpty(this.EmailEntry.Text) && !string.IsNullOrEmpty(this.PasswordEntry.Text) && this.EmailEntry.Text.Contains("@") && this.EmailEntry.Text.Contains("."))
                {
                    this.SignInButton.IsEnabled = true;
                }
                else
                {
                    this.SignInButton.IsEnabled = false;
                }
                // When the text grows, its last character must be a letter or digit or the old
                // text comes back: typing "ab!" reverts to "ab". Only the final character is
                // tested, and the sign-in regex covers the rest.
                if (e.OldTextValue != null && e.NewTextValue != null && e.NewTextValue.Length > e.OldTextValue.Length)
                {
                    if (!Char.IsLetterOrDigit(e.NewTextValue.ToCharArray()[e.NewTextValue.Length - 1]))
                    {
                        // Setting Text raises TextChanged again, but the new value is not longer
                        // than the old one, so the nested call skips this check.
                        this.PasswordEntry.Text = e.OldTextValue;
                    }
                }
                // Caps the password at 15 characters: typing a sixteenth character restores the
                // previous 15-character text.
                if(this.PasswordEntry.Text != null && this.PasswordEntry.Text.Length > 15)
                {
                    this.PasswordEntry.Text = e.OldTextValue;
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "SignInPage PasswordEntry_TextChanged", 351);
                }
            }
        }

        private void ShowPasswordSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                // The entry masks input while the switch is off, so turning the switch on shows
                // the password.
                this.PasswordEntry.IsPassword = !this.ShowPasswordSwitch.IsToggled;
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "SignInPage ShowPasswordSwitch_Toggled", 369);
                }
            }
        }

        private void ForgotPasswordButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // PushModalAsync is not awaited, so a failure reported only through its returned
                // task does not reach this catch.
                Navigation.PushModalAsync(new NavigationPage(new ForgotPasswordPage()));
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "SignInPage ForgotPasswordButton_Clicked", 387);
                }
            }
        }

        private void NewUserButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Wrapping the page in a NavigationPage gives the modal page its own navigation
                // stack, as the forgot-password button also does.
                Navigation.PushModalAsync(new NavigationPage(new NewUserPage()));
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, ex.Message, ex.StackTrace, CalculatePage.AppVersion, "SignInPage NewUserButton_Clicked", 405);
                }
            }
        }
        #endregion
    }
}
