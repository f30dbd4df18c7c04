using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using RalreLia.Models;
using Xunit;

namespace RalreLia.Tests
{
    public class AccountTests
    {
        const string Refused = "alert: Error: No available licenses found! Please contact support@helpdesk.example! [OK]";

        static string SignIn(Phone phone, string email, string password)
        {
            phone.Do("type EmailEntry " + email);
            phone.Do("type PasswordEntry " + password);
            return phone.Do("tap SignInButton");
        }

        static JObject Employee(Backend backend, string email) =>
            (JObject)backend.Data["companies"][0]["employees"].First(e => (string)e["email"] == email);

        static JObject SettingsOf(string folder) => JObject.Parse(File.ReadAllText(Path.Combine(folder, "settings.json")));

        // Unknown domain, unknown e-mail and wrong password each get the app's message; the right
        // password reaches the licence check-out, refused, and the app stays on Sign In.
        [Fact]
        public void SignInShowsEachMessageAndTheLicenceRefusal()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            Assert.Contains("alert: Error: The email domain was not found!", SignIn(phone, "lineman@elsewhere.org", "Lineman123"));
            phone.Do("OK");
            Assert.Contains("alert: Error: Email not found! Please register", SignIn(phone, "nobody@example.com", "Lineman123"));
            phone.Do("OK");
            Assert.Contains("alert: Error: Incorrect password for the provided email!", SignIn(phone, "lineman@example.com", "Wrong123"));
            phone.Do("OK");
            Assert.Contains(Refused, SignIn(phone, "lineman@example.com", "Lineman123"));
            Assert.Contains("=== Sign In (SignInPage)", phone.Do("OK"));
            Assert.NotEqual(true, (bool?)SettingsOf(phone.DataFolder)["SignedInSettings"]);
        }

        // OK waits for a matching confirmation; the backend makes the employee and mails its
        // password; the same e-mail again gets the app's message.
        [Fact]
        public void RegisterMailsThePasswordAndRefusesARegisteredEmail()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            phone.Do("tap NewUserButton");
            phone.Do("type EmailEntry newbie@example.com");
            Assert.Contains("Button OKButton \"OK\" disabled", phone.Do("type ConfirmEmailEntry newbie@example.org"));
            phone.Do("type ConfirmEmailEntry newbie@example.com");
            Assert.Contains("alert: Success: Your email has been registered!", phone.Do("tap OKButton"));
            Assert.Contains("=== Sign In", phone.Do("OK"));
            Assert.Contains("To: newbie@example.com", backend.Outbox);
            Assert.Contains("Your password is: " + (string)Employee(backend, "newbie@example.com")["password"], backend.Outbox);
            phone.Do("tap NewUserButton");
            phone.Do("type EmailEntry lineman@example.com");
            phone.Do("type ConfirmEmailEntry lineman@example.com");
            Assert.Contains("alert: Error: Your email is already registered!", phone.Do("tap OKButton"));
        }

        // An unknown e-mail gets the app's message; a known one gets a new password by mail.
        [Fact]
        public void ForgotPasswordMailsANewPasswordAndRefusesAnUnknownEmail()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            phone.Do("tap ForgotPasswordButton");
            phone.Do("type EmailEntry ghost@example.com");
            phone.Do("type ConfirmEmailEntry ghost@example.com");
            Assert.Contains("alert: Error: Email not found!", phone.Do("tap OKButton"));
            phone.Do("OK");
            phone.Do("type EmailEntry lineman@example.com");
            phone.Do("type ConfirmEmailEntry lineman@example.com");
            Assert.Contains("alert: Success: Your new password was sent to your email!", phone.Do("tap OKButton"));
            string password = (string)Employee(backend, "lineman@example.com")["password"];
            Assert.NotEqual("Lineman123", password);
            Assert.Contains("Your new password is: " + password, backend.Outbox);
        }

        // Behind the licence: a wrong old password is refused, the right one changes it, and signing in
        // with the new one reaches the licence refusal.
        [Fact]
        public void ChangePasswordChecksTheOldOneAndTheNewOneSignsIn()
        {
            using var backend = new Backend();
            using (var phone = new Phone(backend, Behind.SignedIn(backend)))
            {
                phone.Do("menu Settings");
                phone.Do("tap ChangePasswordButton");
                phone.Do("type OldPasswordEntry Wrong123");
                phone.Do("type NewPasswordEntry Fresh456");
                phone.Do("type ConfirmNewPasswordEntry Fresh456");
                Assert.Contains("alert: Error: Old password inputted does not match", phone.Do("tap OKButton"));
                phone.Do("OK");
                phone.Do("type OldPasswordEntry Lineman123");
                Assert.Contains("alert: Success: Your password has been changed!", phone.Do("tap OKButton"));
            }
            using var again = new Phone(backend);
            Assert.Contains(Refused, SignIn(again, "lineman@example.com", "Fresh456"));
        }

        // Behind the licence: the licence check is refused, so no confirmation is asked; the stored record
        // is uploaded, the settings are reset and the Sign In page shows. Settings is opened from
        // the toolbar, on top of the main page.
        [Fact]
        public void SignOutUploadsStoredRecordsAndResetsTheSettings()
        {
            using var backend = new Backend();
            string folder = Behind.SignedIn(backend);
            Stubs.Host.Program.Setup(folder, backend.Url, "127.0.0.1:" + backend.Port, backend.Url + "/data/2.5/weather");
            var database = new DatabaseCommands();
            database.SaveSagTensionRecord(new SagTensionRecord { ID = "stored-1", IDNumber = 1, Conductor = "1/0 ACSR Raven", WorkPoint = "Pole 7", TargetTension = 745, InstalledTension = 760 });
            database.Close();
            using var phone = new Phone(backend, folder);
            phone.Do("tap Settings");
            var screen = phone.Do("tap SignOutButton");
            Assert.DoesNotContain("alert:", screen);
            Assert.Contains("=== Sign In (SignInPage)", screen);
            var stored = backend.Data["companies"][0]["records"].Single(r => (string)r["Id"] == "stored-1");
            Assert.Equal("Pole 7", (string)stored["WorkPoint"]);
            var settings = SettingsOf(folder);
            Assert.False((bool)settings["SignedInSettings"]);
            Assert.Equal("", (string)settings["CompanyNameSettings"]);
        }

        // Opening the record search map without a GPS fix makes MapPage catch the timeout of
        // its own location look-up; the report lands in the backend's log.
        [Fact]
        public void AnExceptionCaughtOnAPageIsLoggedByTheBackend()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend, Behind.SignedIn(backend, Behind.Manager), new { });
            phone.Do("menu Record Search");
            Assert.Contains("=== Map (MapPage)", phone.Do("tap MapButton"));
            for (int i = 0; i < 50 && backend.ErrorLog == ""; i++)
                Thread.Sleep(100);
            Assert.Contains("email=manager@example.com", backend.ErrorLog);
            Assert.Contains("at MapPage MyLocationButton_Clicked:277\nNo position was found within the timeout.", backend.ErrorLog);
        }

        // The refusal messages LicenseRequest makes of the service's answer, in their order: the
        // service's own message first, then licence id, device id and employee id.
        [Theory]
        [InlineData("{'success':false,'licenseId':-1,'employeeId':2,'deviceId':0,'errorMessage':'Licence expired.'}", "Licence expired.")]
        [InlineData("{'success':false,'licenseId':-2,'employeeId':-1,'deviceId':-1}", "An error occurred! Please contact support@helpdesk.example!")]
        [InlineData("{'success':false,'licenseId':-1,'employeeId':-1,'deviceId':-1}", "No available licenses found! Please contact support@helpdesk.example!")]
        [InlineData("{'success':false,'licenseId':0,'employeeId':-1,'deviceId':-1}", "Device could not be registered! Please try again! If problem persists, please contact support@helpdesk.example!")]
        [InlineData("{'success':false,'licenseId':0,'employeeId':-1,'deviceId':4}", "This device has already been registered to another user!")]
        [InlineData("{'success':false,'licenseId':0,'employeeId':-1,'deviceId':0}", "This email has not been registered yet! Please register the email as a new user in order to continue!")]
        [InlineData("{'success':false,'licenseId':0,'employeeId':2,'deviceId':0}", "An error has occurred! Please contact support@helpdesk.example!")]
        public void LicenceRefusalMessages(string answer, string message)
        {
            var request = new LicenseRequest();
            request.DeserializeJson(JToken.Parse(answer));
            Assert.False(request.Success);
            Assert.Equal(message, request.ProcessLicenseRequestError());
        }

        // Sign In's password rules: a typed character other than a letter or digit is taken back,
        // a 16th character too; one that slips in before the last is refused before the password check.
        [Fact]
        public void SignInPasswordTakesOnlyLettersAndDigitsUpTo15()
        {
            using var backend = new Backend();
            using var phone = new Phone(backend);
            phone.Do("type PasswordEntry abc");
            Assert.Contains("Entry PasswordEntry \"abc\"", phone.Do("type PasswordEntry abc!"));
            Assert.Contains("Entry PasswordEntry \"abc\"", phone.Do("type PasswordEntry abcdefghij123456"));
            Assert.Contains("Entry PasswordEntry \"abcdefghij12345\"", phone.Do("type PasswordEntry abcdefghij12345"));
            Assert.Contains("alert: Error: Incorrect password for the provided email!", SignIn(phone, "lineman@example.com", "Line!man1"));
        }

        // New User's e-mail check: OK only for one well-formed address equal, case included, to
        // its confirmation.
        [Fact]
        public void NewUserOkWaitsForAWellFormedMatchingEmail()
        {
            using var phone = new Phone(null);
            phone.Do("tap NewUserButton");
            foreach (var (email, confirm, enabled) in new[] {
                ("a.b@example.com", "a.b@example.com", true), ("a@example", "a@example", false), ("a@b@example.com", "a@b@example.com", false),
                ("o'neil@example.com", "o'neil@example.com", false), ("a/b@example.com", "a/b@example.com", false),
                ("a..b@example.com", "a..b@example.com", false), ("A@example.com", "a@example.com", false) })
            {
                phone.Do("type EmailEntry " + email);
                var screen = phone.Do("type ConfirmEmailEntry " + confirm);
                Assert.True(screen.Contains("Button OKButton \"OK\" disabled") != enabled, email + " / " + confirm);
            }
        }

        // The pages' other refusals: an unknown domain on New User, a password the company keeps
        // fixed on Forgot Password, and a new password with other than letters and digits.
        [Fact]
        public void RegisterForgotAndChangeRefuseWhatTheRulesForbid()
        {
            using var backend = new Backend(data => data["companies"][0]["employees"][1]["changePassword"] = false);
            using (var phone = new Phone(backend))
            {
                phone.Do("tap NewUserButton");
                phone.Do("type EmailEntry someone@elsewhere.org");
                phone.Do("type ConfirmEmailEntry someone@elsewhere.org");
                Assert.Contains("alert: Error: Invalid email! Please try again!", phone.Do("tap OKButton"));
                phone.Do("OK");
                phone.Do("tap CancelButton");
                phone.Do("tap ForgotPasswordButton");
                phone.Do("type EmailEntry lineman@example.com");
                phone.Do("type ConfirmEmailEntry lineman@example.com");
                Assert.Contains("alert: Error: The password for 'lineman@example.com' cannot be changed! Please contact the program administrator for Example Power",
                    phone.Do("tap OKButton"));
            }
            using (var phone = new Phone(backend, Behind.SignedIn(backend, Behind.Manager)))
            {
                phone.Do("menu Settings");
                phone.Do("tap ChangePasswordButton");
                phone.Do("type OldPasswordEntry Manager123");
                phone.Do("type NewPasswordEntry Fresh-456");
                phone.Do("type ConfirmNewPasswordEntry Fresh-456");
                Assert.Contains("alert: Error: New password can only contain letters and numbers!", phone.Do("tap OKButton"));
            }
            Assert.Equal("Manager123", (string)Employee(backend, "manager@example.com")["password"]);
        }
    }
}
