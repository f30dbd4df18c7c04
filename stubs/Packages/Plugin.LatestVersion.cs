// Stands in for Plugin.LatestVersion: the app store's latest version is "latestVersion" in
// phone.json; without it the store lists no version (an empty string, which names nothing newer).
using System.Threading.Tasks;
using Stubs;

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        Task<string> GetLatestVersionNumber(string appName);
    }

    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new StoreVersion();
    }

    class StoreVersion : ILatestVersion
    {
        public Task<string> GetLatestVersionNumber(string appName) =>
            Task.FromResult((string)Phone.State()["latestVersion"] ?? "");
    }
}
