// Stands in for the phone members of Xamarin.Essentials (its netstandard build only throws):
// network access from this machine's interfaces, this machine as the device, and the host's
// portrait phone screen.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess =>
            Plugin.Connectivity.CrossConnectivity.AnyInterfaceUp() ? NetworkAccess.Internet : NetworkAccess.None;
    }

    public static class DeviceInfo
    {
        const string ProductName = "/sys/class/dmi/id/product_name";

        public static string Name => Environment.MachineName;

        public static string Model =>
            File.Exists(ProductName) ? File.ReadAllText(ProductName).Trim() : RuntimeInformation.OSArchitecture.ToString();

        public static Version Version => Environment.OSVersion.Version;
    }

    public enum DisplayOrientation { Portrait }

    public struct DisplayInfo
    {
        internal DisplayInfo(DisplayOrientation orientation) => Orientation = orientation;

        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        // The host lays pages out on a fixed phone-sized screen held upright.
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(DisplayOrientation.Portrait);
    }
}
