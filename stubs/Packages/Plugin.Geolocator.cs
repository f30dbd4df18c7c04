// Stands in for Plugin.Geolocator: the phone's GPS fix is "position" in phone.json; without one,
// GetPositionAsync waits out its timeout and is cancelled, as on a phone without a fix.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using Stubs;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new PhoneGeolocator();
    }

    class PhoneGeolocator : IGeolocator
    {
        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            if (timeout.HasValue && timeout.Value <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(timeout), "timeout must be greater than 0");
            var end = timeout.HasValue ? DateTime.UtcNow + timeout.Value : DateTime.MaxValue;
            while (true)
            {
                // The fix is read again from phone.json every 100 ms until present; includeHeading
                // is ignored, and only latitude and longitude are set, where the plugin also fills
                // heading, accuracy and timestamp.
                var fix = Phone.State()["position"];
                if (fix != null)
                    return new Position { Latitude = (double)fix["latitude"], Longitude = (double)fix["longitude"] };
                token?.ThrowIfCancellationRequested();
                if (DateTime.UtcNow >= end)
                    throw new TaskCanceledException("No position was found within the timeout.");
                await Task.Delay(100);
            }
        }

        public Task<bool> StopListeningAsync() => Task.FromResult(true);
    }
}
