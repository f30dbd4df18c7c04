/*
 * Holds one static, settable path string that every caller shares.
 */
namespace RalreLia
{
    public class FilePath
    {
        public static string Path { get; set; }
    }
}
