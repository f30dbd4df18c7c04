// Stands in for the Android head (RalreLia.Droid's main activity and its platform services):
// starts Xamarin.Forms' platform and the app, gives the app the phone's services through
// DependencyService, and hands the screen to the user's typed commands.
using System;
using System.IO;
using System.Threading.Tasks;
using RalreLia;
using RalreLia.Helpers;
using Xamarin.Forms;

namespace Stubs.Host
{
    /// <summary>The head's services: files in the data folder, other apps, closing, permissions.</summary>
    sealed class Head : IFileHelper, ISaveAndLoad, IAppHandler, ICloseApplication, IRequestPermissions
    {
        public static string Data;

        static string Downloads => Directory.CreateDirectory(Path.Combine(Data, "Downloads")).FullName;

        public string GetLocalDBFilePath(string filename) => Path.Combine(Data, filename);

        public void SaveText(string fileName, string text) => File.WriteAllText(GetFilePath(fileName), text);

        public void SaveTextInDownloads(string fileName, string text) => File.WriteAllText(Path.Combine(Downloads, Path.GetFileName(fileName)), text);

        public string LoadText(string fileName) => File.ReadAllText(GetFilePath(fileName));

        public string LoadTextFromDownloads(string fileName) => File.ReadAllText(Path.Combine(Downloads, Path.GetFileName(fileName)));

        public string GetFilePath(string fileName) => Path.Combine(Data, fileName);

        /// <summary>
        /// No other app is started here: the request is only printed, and the task reports success
        /// every time, whereas on Android starting an intent that no installed app handles fails.
        /// </summary>
        public Task<bool> LaunchApp(string uri, string filePath)
        {
            Screen.Say($"launch: {uri} {filePath}");
            return Task.FromResult(true);
        }

        public bool CheckUrl(string uri) => true;

        public void CloseApplication() => Screen.Close();

        /// <summary>
        /// Both permission checks report granted on every call, whereas on Android a runtime
        /// permission stays denied until the user grants it.
        /// </summary>
        public bool CheckIfPermissionStorageGranted() => true;

        public bool CheckIfPermissionLocationGranted() => true;

        // Android's PackageManager.PERMISSION_GRANTED.
        public int GetCheckPermissionResultId() => 0;
    }

    static class Program
    {
        const string Usage = "usage: dotnet run --project stubs/Host -- [--data DIR] [--api URL] [--probe HOST:PORT] [--weather URL]";

        /// <summary>
        /// What the head does before it creates the app: the data folder, the platform, the head's
        /// services, the device id, the screen and the settings that point the app at this machine.
        /// </summary>
        internal static bool Setup(string data, string api, string probe, string weather)
        {
            Head.Data = Directory.CreateDirectory(Path.GetFullPath(data)).FullName;
            Phone.DataFolder = Head.Data;
            Phone.Ask = Screen.Prompt;
            Phone.Say = Screen.Say;

            SystemResources.Init();
            DependencyService.Register<IFileHelper, Head>();
            DependencyService.Register<ISaveAndLoad, Head>();
            DependencyService.Register<IAppHandler, Head>();
            DependencyService.Register<ICloseApplication, Head>();
            DependencyService.Register<IRequestPermissions, Head>();

            string uuid = Path.Combine(Head.Data, "uuid.txt");
            if (!File.Exists(uuid))
                File.WriteAllText(uuid, Guid.NewGuid().ToString());
            App.UUID = File.ReadAllText(uuid).Trim();
            App.DisplayScreenHeight = Screen.Height;
            App.DisplayScreenWidth = Screen.Width;
            FilePath.Path = Head.Data;
            if (api != null)
                Settings.API_URLSettings = api;
            if (probe != null)
            {
                int colon = probe.LastIndexOf(':');
                if (colon < 1 || !int.TryParse(probe.Substring(colon + 1), out int port))
                    return false;
                Settings.ReachabilityHostSettings = probe.Substring(0, colon);
                Settings.ReachabilityPortSettings = port;
            }
            if (weather != null)
                Settings.WeatherUrlSettings = weather;

            return true;
        }

        static int Main(string[] args)
        {
            string data = "host-data", api = null, probe = null, weather = null;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (value == null ? null : args[i++])
                {
                    case "--data": data = value; break;
                    case "--api": api = value; break;
                    case "--probe": probe = value; break;
                    case "--weather": weather = value; break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }
            if (!Setup(data, api, probe, weather))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            MainLoop.Main.Attach(Console.In);
            try
            {
                var app = new App();
                Screen.Init(app);
                Screen.Sync();
                app.SendStart();
            }
            catch (Exception e)
            {
                Screen.Crash(e);
            }
            Screen.Loop(Console.IsInputRedirected);
            Environment.Exit(0);
            return 0;
        }
    }
}
