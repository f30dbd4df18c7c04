using System.Collections.Generic;
using RalreLia.Helpers;
using RalreLia.Models;
using RalreLia.Views;
using Xamarin.Forms;

namespace RalreLia
{
    /// <summary>
    /// The shared app. The platform head sets UUID and the screen size before it creates the app.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// The device id sent on every call to the web service.
        /// </summary>
        public static string UUID { get; set; }

        public static double DisplayScreenHeight { get; set; }

        public static double DisplayScreenWidth { get; set; }

        /// <summary>
        /// The dynamometers connected on the Devices page, kept across pages.
        /// </summary>
        public static List<Dynamometer> SavedDynos { get; set; } = new List<Dynamometer>();

        public App()
        {
            // Sign-in and sign-out replace the main page the same way.
            if (Settings.SignedInSettings)
                MainPage = new MainPage();
            else
                MainPage = new SignInPage();
        }
    }
}
