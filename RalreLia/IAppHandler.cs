/*
 * Contract to launch an app by URI and file path, and to check a URI.
 */
using System.Threading.Tasks;

namespace RalreLia
{
    public interface IAppHandler
    {
        Task<bool> LaunchApp(string uri, string filePath);

        bool CheckUrl(string uri);
    }
}
