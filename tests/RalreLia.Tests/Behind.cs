using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RalreLia.Helpers;
using RalreLia.Models;
using Xamarin.Forms;

namespace RalreLia.Tests
{
    /// <summary>
    /// Behind the licence check, which the backend stand-in always refuses: the state that a
    /// successful sign-in and daily check leave (signed in, company, e-mail, today's check-in date),
    /// and the local database filled by the app's own update from the backend stand-in.
    /// </summary>
    static class Behind
    {
        static readonly object gate = new object();

        public const string Company = "Example Power";
        public const string Lineman = "lineman@example.com";
        public const string Manager = "manager@example.com";

        /// <summary>The phone's position in the phone's own state, which the database update waits for.</summary>
        public static readonly JObject Position = new JObject { ["latitude"] = 35.08, ["longitude"] = -106.65 };

        /// <summary>A data folder signed in as <paramref name="email"/>, for a host started on it.</summary>
        public static string SignedIn(Backend backend, string email = Lineman, JObject phoneState = null)
        {
            string folder = Repo.NewFolder();
            phoneState = phoneState ?? new JObject();
            if (phoneState["position"] == null)
                phoneState["position"] = Position;
            File.WriteAllText(Path.Combine(folder, "phone.json"), phoneState.ToString());
            lock (gate)
            {
                Stubs.Host.Program.Setup(folder, backend.Url, "127.0.0.1:" + backend.Port, backend.Url + "/data/2.5/weather");
                Settings.SignedInSettings = true;
                Settings.CompanyNameSettings = Company;
                Settings.EmailSettings = email;
                var client = new DotNetQuickStart();
                var flags = client.DotNetEmployees.GetChangePassword_Manager(Company, email);
                Settings.ManagerSettings = flags.Manager;
                Settings.ChangePasswordSettings = flags.ChangePassword;
                var database = new DatabaseCommands();
                database.CreateLocalDatabase();
                Task.Run(() => database.UpdateLocalDatabase(new ProgressBar())).GetAwaiter().GetResult();
                database.Close();
                Settings.DatabaseUnitsSettings = client.DotNetConfigTable.GetDatabaseUnits(Company, App.UUID);
                Settings.DateOfCheckInSettings = DateTime.Now.Date.ToString("MM/dd/yyyy");
            }
            return folder;
        }
    }
}
