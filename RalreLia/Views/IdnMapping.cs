/*
 * Declares IdnMapping as an empty internal class with no members.
 */
namespace RalreLia.Views
{
    class IdnMapping
    {
    }
}
