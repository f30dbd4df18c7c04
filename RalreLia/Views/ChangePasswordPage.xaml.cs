/*
 * Lets the user change their password: the email field is prefilled from saved settings, three
 * password fields control whether OK is enabled, and OK sends the old and new passwords to the
 * server before closing the modal page. The page is sized from its own height whenever its size
 * changes. While a request runs, the form is hidden and MyActivityIndicator is shown, and that
 * visibility is the busy flag OnBackButtonPressed reads. Every handler catches its own exceptions
 * and reports them through client, but only when a connection check passes, so offline failures
 * are silently dropped.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalreLia.Helpers;
using RalreLia.Models;
using System.Text.RegularExpressions;

namespace RalreLia.Views
{
    public partial class ChangePasswordPage : ContentPage
    {
        /// <summary>
        /// One instance serves both the password update call and the error reports sent from every
        /// catch block on this page.
        /// </summary>
        DotNetQuickStart client = new DotNetQuickStart();

        public ChangePasswordPage()
        {
            try
            {
                InitializeComponent();

                // The email comes from stored settings, and it is this field's text, not the
                // setting, that is later sent with the password update.
                EmailEntry.Text = Settings.EmailSettings;
            }
            catch (Exception _ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, _ex.Message,
                                                                _ex.StackTrace, CalculatePage.AppVersion, "ChangePasswordPage Constructor");
                }
            }
        }

        /// <summary>
        /// Derives spacing and font size from the page height, each clamped to a range. For
        /// example, height 900 gives spacing 30 and font 22.5; height 300 gives 10 and 7.5, both
        /// raised to 15; height 1500 gives 50 and 37.5, lowered to 40 and 30.
        /// </summary>
        void ChangePasswordPage_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                // Until a positive screen height is known, the layout keeps the values set in
                // XAML.
                if (App.DisplayScreenHeight <= 0)
                {
                    return;
                }

                // Spacing is height / 30, kept within 15 to 40.
                double SpacingDBL = Height / 30;

                if (SpacingDBL < 15)
                {
                    SpacingDBL = 15;
                }
                else if (SpacingDBL > 40)
                {
                    SpacingDBL = 40;
                }

                ParentStack.Spacing = SpacingDBL;
                ParentStack.Padding = new Thickness(SpacingDBL, SpacingDBL, SpacingDBL, SpacingDBL);
                ParentGrid.RowSpacing = SpacingDBL;

                // Font size is height / 40, kept within 15 to 30, so it grows more slowly than
                // spacing.
                double FontSizeDBL = Height / 40;

                if (FontSizeDBL < 15)
                {
                    FontSizeDBL = 15;
                }
                else if (FontSizeDBL > 30)
                {
                    FontSizeDBL = 30;
                }

                EmailLabel.FontSize = FontSizeDBL;
                EmailEntry.FontSize = FontSizeDBL;
                OldPasswordLabel.FontSize = FontSizeDBL;
                OldPasswordEntry.FontSize = FontSizeDBL;
                NewPasswordLabel.FontSize = FontSizeDBL;
                NewPasswordEntry.FontSize = FontSizeDBL;
                ConfirmNewPasswordLabel.FontSize = FontSizeDBL;
                ConfirmNewPasswordEntry.FontSize = FontSizeDBL;
                ShowPasswordStack.Spacing = SpacingDBL;
                ShowPasswordLabel.FontSize = FontSizeDBL;
                // The two buttons sit half a spacing apart.
                ButtonGrid.ColumnSpacing = SpacingDBL/ 2;
                OKButton.FontSize = FontSizeDBL;
                CancelButton.FontSize = FontSizeDBL;
            }
            catch (Exception _ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, _ex.Message,
                                                                _ex.StackTrace, CalculatePage.AppVersion, "ChangePasswordPage SizeChanged");
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            //disable the Android Back Button
            if (MyActivityIndicator.IsVisible == true)
            {
                // Returning true consumes the press, so the modal page cannot be dismissed while
                // OKButton_Clicked has the spinner showing.
                return true;
            }

            return false;
        }

        /// <summary>
        /// All three TextChanged handlers apply the same rule: OK is enabled only when every field
        /// is non-empty and the new and confirm texts are equal by case-sensitive comparison. Each
        /// handler also caps its own field at 15 characters.
        /// </summary>
        private void OldPasswordEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (NewPasswordEntry.Text != null && !string.IsNullOrEmpty(NewPasswordEntry.Text)
                    && ConfirmNewPasswordEntry.Text != null && !string.IsNullOrEmpty(ConfirmNewPasswordEntry.Text)
                    && NewPasswordEntry.Text.Equals(ConfirmNewPasswordEntry.Text)
                    && OldPasswordEntry.Text != null && !string.IsNullOrEmpty(OldPasswordEntry.Text))
                {
                    OKButton.IsEnabled = true;
                }
                else
                {
                    OKButton.IsEnabled = false;
                }

                // Text over 15 characters is replaced with the previous value, so a 20-character
                // paste into a 5-character field leaves the 5 characters. Setting Text raises this
                // handler again, and that second pass recomputes the OK state for the restored
                // text.
                if (OldPasswordEntry.Text != null && OldPasswordEntry.Text.Length > 15)
                {
                    OldPasswordEntry.Text = e.OldTextValue;
                }
            }
            catch (Exception _ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, _ex.Message,
                                                                _ex.StackTrace, CalculatePage.AppVersion, "ChangePasswordPage OldPasswordEntry_TextChanged");
                }
            }
        }

        /// <summary>
        /// Same enable rule and 15-character cap as the old-password handler, applied to the
        /// new-password field.
        /// </summary>
        private void NewPasswordEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (NewPasswordEntry.Text != null && !string.IsNullOrEmpty(NewPasswordEntry.Text)
                    && ConfirmNewPasswordEntry.Text != null && !string.IsNullOrEmpty(ConfirmNewPasswordEntry.Text)
                    && NewPasswordEntry.Text.Equals(ConfirmNewPasswordEntry.Text)
                    && OldPasswordEntry.Text != null && !string.IsNullOrEmpty(OldPasswordEntry.Text))
                {
                    OKButton.IsEnabled = true;
                }
                else
                {
                    OKButton.IsEnabled = false;
                }

                if (NewPasswordEntry.Text != null && NewPasswordEntry.Text.Length > 15)
                {
                    NewPasswordEntry.Text = e.OldTextValue;
                }
            }
            catch (Exception _ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, _ex.Message,
                                                                _ex.StackTrace, CalculatePage.AppVersion, "ChangePasswordPage NewPasswordEntry_TextChanged");
                }
            }
        }

        /// <summary>
        /// Same enable rule and 15-character cap, applied to the confirmation field, so typing here
        /// can enable OK once it matches the new password.
        /// </summary>
        private void ConfirmNewPasswordEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (NewPasswordEntry.Text != null && !string.IsNullOrEmpty(NewPasswordEntry.Text)
                    && ConfirmNewPasswordEntry.Text != null && !string.IsNullOrEmpty(ConfirmNewPasswordEntry.Text)
                    && NewPasswordEntry.Text.Equals(ConfirmNewPasswordEntry.Text)
                    && OldPasswordEntry.Text != null && !string.IsNullOrEmpty(OldPasswordEntry.Text))
                {
                    OKButton.IsEnabled = true;
                }
                else
                {
                    OKButton.IsEnabled = false;
                }

                if (ConfirmNewPasswordEntry.Text != null && ConfirmNewPasswordEntry.Text.Length > 15)
                {
                    ConfirmNewPasswordEntry.Text = e.OldTextValue;
                }
            }
            catch (Exception _ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, _ex.Message,
                                                                _ex.StackTrace, CalculatePage.AppVersion, "ChangePasswordPage ConfirmNewPasswordEntry_TextChanged");
                }
            }
        }

        /// <summary>
        /// When the switch is on, all three fields show plain text; when off, they are masked
        /// again.
        /// </summary>
        private void ShowPasswordSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                OldPasswordEntry.IsPassword = !ShowPasswordSwitch.IsToggled;
                NewPasswordEntry.IsPassword = !ShowPasswordSwitch.IsToggled;
                ConfirmNewPasswordEntry.IsPassword = !ShowPasswordSwitch.IsToggled;
            }
            catch (Exception _ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, _ex.Message,
                                                                _ex.StackTrace, CalculatePage.AppVersion, "ChangePasswordPage ShowPasswordSwitch_Toggled");
                }
            }
        }

        private async void OKButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // If the connection check fails, the handler returns before touching the layout,
                // so the form stays visible and no spinner appears.
                if (await NetworkTools.CheckInternetStrength(5000) == false)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "No Internet connection found! Please connect to the Internet and try again!", "OK");
                    });

                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Hiding the form and showing the spinner also blocks the back button until
                    // one of the paths below restores them.
                    ParentStack.IsVisible = false;
                    MyActivityIndicator.IsVisible = true;
                });

                // The short delay lets the queued main-thread change, hiding the form and showing
                // the spinner, run before the server call below.
                await Task.Delay(100);

                // The pattern matches a whole string of ASCII letters and digits. An empty string
                // also matches, but OK can only be pressed with non-empty fields.
                Regex LettersNumbersRegex = new Regex("^[a-zA-Z0-9]*$");

                // An old password with other characters is rejected locally, with no server call,
                // and shown with the same wording as a server-side mismatch.
                if (!LettersNumbersRegex.IsMatch(OldPasswordEntry.Text))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Old password inputted does not match password stored for " + Settings.EmailSettings + "! Please verify password and try again!", "OK");
                        ParentStack.IsVisible = true;
                        MyActivityIndicator.IsVisible = false;
                    });

                    return;
                }

                // Both new and confirm fields are checked, although OK is only enabled when they
                // are already equal.
                if (!LettersNumbersRegex.IsMatch(NewPasswordEntry.Text) || !LettersNumbersRegex.IsMatch(ConfirmNewPasswordEntry.Text))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "New password can only contain letters and numbers! Please verify password and try again!", "OK");
                        ParentStack.IsVisible = true;
                        MyActivityIndicator.IsVisible = false;
                    });

                    return;
                }

                // Sends the company name, the email field, both passwords and App.UUID. A false
                // result is treated as the old password not matching.
                if (await client.DotNetEmployees.UpdateOldPasswordAsync(Settings.CompanyNameSettings, EmailEntry.Text, OldPasswordEntry.Text, NewPasswordEntry.Text, App.UUID) == false)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Error", "Old password inputted does not match password stored for " + Settings.EmailSettings + "! Please verify the password and try again!", "OK");
                        ParentStack.IsVisible = true;
                        MyActivityIndicator.IsVisible = false;
                    });

                    return;
                }

                // The form is restored before the page is popped, so the busy flag is cleared even
                // though the page is closing.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Success", "Your password has been changed!", "OK");
                    ParentStack.IsVisible = true;
                    MyActivityIndicator.IsVisible = false;
                });

                // Closes this modal page after success; the call is not awaited.
                Navigation.PopModalAsync();
            }
            catch (Exception _ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, _ex.Message,
                                                                _ex.StackTrace, CalculatePage.AppVersion, "ChangePasswordPage OKButton_Clicked");
                }

                // After any exception, the form is shown again and the spinner hidden, so the user
                // is not left on a blocked page.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ParentStack.IsVisible = true;
                    MyActivityIndicator.IsVisible = false;
                });
            }
        }

        /// <summary>
        /// Closes the page without changing anything; exceptions from the navigation call are
        /// reported like the others.
        /// </summary>
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                Navigation.PopModalAsync();
            }
            catch (Exception _ex)
            {
                if (NetworkTools.CheckInternetConnection())
                {
                    client.DotNetErrorMessages.SendErrorMessage(Settings.CompanyNameSettings, Settings.EmailSettings, _ex.Message,
                                                                _ex.StackTrace, CalculatePage.AppVersion, "ChangePasswordPage CancelButton_Clicked");
                }
            }
        }
    }
}
