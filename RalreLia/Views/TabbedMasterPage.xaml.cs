/*
 * Hosts the app's tabs and, when the settings item is activated, opens the settings page modally
 * inside its own NavigationPage.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalreLia.Views
{
    public partial class TabbedMasterPage : TabbedPage
    {
        public TabbedMasterPage()
        {
            InitializeComponent();
        }
        private void SettingsButton_Activated(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new NavigationPage(new SettingsPage()));
        }
    }
}
