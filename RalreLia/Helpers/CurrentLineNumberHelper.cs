using System.Runtime.CompilerServices;

namespace RalreLia.Helpers
{
    /// <summary>
    /// The line number of the caller, for error reports.
    /// </summary>
    public static class CurrentLineNumberHelper
    {
        public static int LineNumber([CallerLineNumber] int lineNumber = 0)
        {
            return lineNumber;
        }
    }
}
