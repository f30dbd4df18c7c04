/*
 * Reports device connectivity three ways: a yes/no from Xamarin.Essentials network access, a
 * warning message when access is limited, and an asynchronous reachability probe against a host
 * and port read from settings. Each method catches exceptions and returns its negative result
 * (false or an empty string), so callers never see a throw.
 */
using System;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Xamarin.Essentials;

namespace RalreLia.Models
{
    public class NetworkTools
    {
        public static bool CheckInternetConnection()
        {
            try
            {
                // Only full Internet access counts; ConstrainedInternet or Local access still
                // gives false.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet) //check for internet connectivity
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string CheckInternetMessage()
        {
            try
            {
                string message = "";
                var accessType = Connectivity.NetworkAccess;

                // Internet and Unknown match no case and keep the empty string, so an empty result
                // means no warning.
                switch (accessType)
                {
                    case NetworkAccess.None:
                    case NetworkAccess.ConstrainedInternet:
                    case NetworkAccess.Local:
                        message = "A stable Internet connection could not be established!";
                        break;

                }
                return message;
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static async Task<bool> CheckInternetStrength(int timeoutMilliseconds)
        {
            try
            {
                // The timeout bounds the probe's wait, and an exception in the probe also ends in
                // false.
                if (await CrossConnectivity.Current.IsRemoteReachable(RalreLia.Helpers.Settings.ReachabilityHostSettings, RalreLia.Helpers.Settings.ReachabilityPortSettings, timeoutMilliseconds))
                {

                    return true;
                }
                else
                {

                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
