// Stands in for Plugin.ExternalMaps: opening the maps app is written to what the user sees.
using System.Globalization;
using System.Threading.Tasks;
using Plugin.ExternalMaps.Abstractions;
using Stubs;

namespace Plugin.ExternalMaps.Abstractions
{
    public enum NavigationType { Default }

    public interface IExternalMaps
    {
        Task<bool> NavigateTo(string name, double latitude, double longitude, NavigationType navigationType = NavigationType.Default);
    }
}

namespace Plugin.ExternalMaps
{
    public static class CrossExternalMaps
    {
        public static IExternalMaps Current { get; } = new PhoneMaps();
    }

    class PhoneMaps : IExternalMaps
    {
        public Task<bool> NavigateTo(string name, double latitude, double longitude, NavigationType navigationType = NavigationType.Default)
        {
            // Nothing is launched here: the request only becomes a line for the user, and the
            // result is always true, unlike the plugin, which opens the device's maps app.
            Phone.Say(string.Format(CultureInfo.InvariantCulture, "maps app opens: {0} at {1}, {2}", name, latitude, longitude));
            return Task.FromResult(true);
        }
    }
}
