/*
 * Lets a user who has forgotten a password request a new one by email. Two matching email fields
 * gate the OK button. On OK, the page checks connectivity, hides the form behind an activity
 * indicator, and looks up a company name from the domain after the '@'. It then asks the client
 * for the employee id, the password reset and, if the reset fails, whether the password may be
 * changed at all. Each handler except the back-button override catches exceptions and, when
 * online, passes them to client.DotNetErrorMessages.SendErrorMessage with a label naming the
 * handler.
 */
using System;
using Xamarin.Forms;
using RalreLia.Helpers;
using RalreLia.Models;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace RalreLia.Views
{
    public partial class ForgotPasswordPage : ContentPage
    {
        /// <summary>
        /// The client is built from the API URL in Settings. It serves both the account lookups in
        /// OKButton_Clicked and the error reports in the catch blocks.
        /// </summary>
        private DotNetQuickStart client = new DotNetQuickStart(new Uri(Settings.API_URLSettings));

        public ForgotPasswordPage()
        {
            try
            {
                InitializeComponent();

                // Only the first field is pre-filled from the stored email. The confirmation stays
                // empty, so the match check in the text-change handlers only enables OK once the
                // user types the same address again.
                if (!string.IsNullOrEmpty(Settings.EmailSettings))
                {
                    EmailEntry.Text = Settings.EmailSettings;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported only when NetworkTools detects a connection; otherwise the
                // exception is dropped and the page carries on.
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                        ex.Message, ex.StackTrace, CalculatePage.AppVersion, "ForgotPasswordPage Constructor", 26);
                }
            }
        }

        private void ForgotPasswordPage_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // The layout is recomputed only once App.DisplayScreenHeight is positive, but the
                // values themselves come from this page's own Height.
                if (App.DisplayScreenHeight > 0)
                {
                    // Spacing scales with page height and is clamped to 15..40: a 600-unit page
                    // gives 20, a 300-unit page gives 10, which rises to 15, and 1500 gives 50,
                    // which drops to 40.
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
                    ParentGrid.RowSpacing = space;

                    // Font size uses a larger divisor and a 15..30 clamp: a height of 600 gives
                    // 15, 1000 gives 25, and 1400 gives 35, which is capped to 30.
                    double fontSize = this.Height / 40;

                    if (fontSize < 15)
                    {
                        fontSize = 15;
                    }
                    else if (fontSize > 30)
                    {
                        fontSize = 30;
                    }

                    EmailLabel.FontSize = fontSize;
                    EmailEntry.FontSize = fontSize;
                    ConfirmLabel.FontSize = fontSize;
                    ConfirmEmailEntry.FontSize = fontSize;
                    ButtonGrid.ColumnSpacing = space;
                    OKButton.FontSize = fontSize;
                    CancelButton.FontSize = fontSize;
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                        ex.Message, ex.StackTrace, CalculatePage.AppVersion, "ForgotPasswordPage SizeChanged", 73);
                }
            }
        }

        /// <summary>
        /// Returning true swallows the hardware back press while the activity indicator shows, so
        /// the user cannot leave mid-request; returning false lets the default back navigation run.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (MyActivityIndicator.IsVisible)
            {
                return true;
            }

            return false;
        }

        private void EmailEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (EmailEntry.Text != null && !string.IsNullOrEmpty(EmailEntry.Text) && ConfirmEmailEntry.Text != null &&
                    !string.IsNullOrEmpty(ConfirmEmailEntry.Text) && EmailEntry.Text.Contains("@") && EmailEntry.Text.Contains(".") &&
                    EmailEntry.Text.Equals(ConfirmEmailEntry.Text))
                {
                    OKButton.IsEnabled = true;
                }
                else
                {
                    OKButton.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                        ex.Message, ex.StackTrace, CalculatePage.AppVersion, "ForgotPasswordPage EmailEntry_TextChanged", 106);
                }
            }
        }

        /// <summary>
        /// This mirrors EmailEntry_TextChanged. Any change to the rule must be made in both
        /// handlers, or the button state will depend on which field was edited last.
        /// </summary>
        private void ConfirmEmailEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (EmailEntry.Text != null && !string.IsNullOrEmpty(EmailEntry.Text) && ConfirmEmailEntry.Text != null &&
                    !string.IsNullOrEmpty(ConfirmEmailEntry.Text) && EmailEntry.Text.Contains("@") && EmailEntry.Text.Contains(".") &&
                    EmailEntry.Text.Equals(ConfirmEmailEntry.Text))
                {
                    OKButton.IsEnabled = true;
                }
                else
                {
                    OKButton.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                        ex.Message, ex.StackTrace, CalculatePage.AppVersion, "ForgotPasswordPage ConfirmEmailEntry_TextChanged", 130);
                }
            }
        }

        private async void OKButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // If the connectivity check fails, the handler stops before touching the form or
                // the client, and the form stays visible.
                if (!await NetworkTools.CheckInternetStrength(5000))
                {
                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        DisplayAlert("Error", "No Internet connection found! Please connect to the Internet and try again!", "OK");
                    });

                    return;
                }

                // Swaps the form for the activity indicator; while the indicator is visible,
                // OnBackButtonPressed blocks back navigation.
                Device.BeginInvokeOnMainThread(delegate ()
                {
                    ParentStack.IsVisible = false;
                    MyActivityIndicator.IsVisible = true;
                });

                // The client calls below are synchronous, so this short await gives the queued
                // visibility change a chance to render before they block.
                await Task.Delay(100);

                var companyName = "";

                // Rejects an address whose first '@' is its last character. For 'user@' the index
                // is 4, and 4 + 1 = 5 equals the length, so there is no domain to look up.
                if (EmailEntry.Text.IndexOf('@') + 1 >= EmailEntry.Text.Length)
                {
                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        DisplayAlert("Error", "Email not found! Please register using the 'New User' option on the RalreLia sign in page!", "OK");
                        ParentStack.IsVisible = true;
                        MyActivityIndicator.IsVisible = false;
                    });

                    return;
                }

                var emailDomain = EmailEntry.Text.Substring(EmailEntry.Text.IndexOf('@') + 1);

                companyName = client.DotNetEmployees.GetCompanyNameFromDomain(emailDomain);

                // An unknown domain, then an employee id below 1, are checked before the reset is
                // attempted. Both show the same 'Email not found' message as the empty-domain
                // case.
                if (companyName == null || companyName == "")
                {
                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        DisplayAlert("Error", "Email not found! Please register using the 'New User' option on the RalreLia sign in page!", "OK");
                        ParentStack.IsVisible = true;
                        MyActivityIndicator.IsVisible = false;
                    });

                    return;
                }
                else if (client.DotNetEmployees.GetEmployeeId(companyName, EmailEntry.Text) < 1)
                {
                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        DisplayAlert("Error", "Email not found! Please register using the 'New User' option on the RalreLia sign in page!", "OK");
                        ParentStack.IsVisible = true;
                        MyActivityIndicator.IsVisible = false;
                    });

                    return;
                }
                else if (client.DotNetEmployees.ForgotPassword(companyName, EmailEntry.Text))
                {
                    // On a successful reset, the address is saved to Settings so the constructor
                    // pre-fills it next time. The form is restored inside the alert delegate, and
                    // the modal is popped without awaiting.
                    Settings.EmailSettings = EmailEntry.Text;

                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        DisplayAlert("Success", "Your new password was sent to your email!", "OK");
                        ParentStack.IsVisible = true;
                        MyActivityIndicator.IsVisible = false;
                    });

                    Navigation.PopModalAsync();
                    return;
                }
                else if (!client.DotNetEmployees.GetChangePassword(companyName, EmailEntry.Text))
                {
                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        DisplayAlert("Error", "The password for '" + EmailEntry.Text + "' cannot be changed! Please contact the program administrator for " +
                            companyName + " in order to retrieve the password!", "OK");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(delegate ()
                    {
                        DisplayAlert("Error", "An error occurred! Please try again!", "OK");
                    });
                }

                // Both failure branches fall through to here to bring the form back and hide the
                // indicator.
                Device.BeginInvokeOnMainThread(delegate ()
                {
                    ParentStack.IsVisible = true;
                    MyActivityIndicator.IsVisible = false;
                });
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                        ex.Message, ex.StackTrace, CalculatePage.AppVersion, "ForgotPasswordPage OKButton_Clicked", 269);
                }

                // Restoring the form here keeps an exception from leaving the indicator up, which
                // would also keep the back button blocked.
                Device.BeginInvokeOnMainThread(delegate ()
                {
                    ParentStack.IsVisible = true;
                    MyActivityIndicator.IsVisible = false;
                });
            }
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Closes the modal without validating or saving anything.
                Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings,
                        ex.Message, ex.StackTrace, CalculatePage.AppVersion, "ForgotPasswordPage CancelButton_Clicked", 293);
                }
            }
        }
    }
}
