// Stands in for the phone itself: its data folder, its own state (phone.json), and the user who
// answers its questions. Shared by the package stand-ins and the host stand-in.
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public static class Phone
    {
        static string dataFolder;

        // The host's data folder. Host sets it at start; default: env RALRELIA_DATA, else the current directory.
        public static string DataFolder
        {
            get => dataFolder ?? Environment.GetEnvironmentVariable("RALRELIA_DATA") ?? Directory.GetCurrentDirectory();
            set => dataFolder = value;
        }

        // phone.json in DataFolder, read anew on every call; an empty JObject when the file is missing.
        public static JObject State()
        {
            var path = Path.Combine(DataFolder, "phone.json");
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        // Asks the user: prints the question and answers with the next input line (null = cancelled).
        public static Func<string, Task<string>> Ask { get; set; } = question =>
        {
            Console.WriteLine(question);
            return Task.FromResult(Console.ReadLine());
        };

        // Writes one line to what the user sees (standard output).
        public static Action<string> Say { get; set; } = Console.WriteLine;
    }
}
