/*
 * An Entry subclass that differs from Entry only by its type.
 */
using Xamarin.Forms;

namespace RalreLia
{
    public class DoneEntryCellRenderer : Entry
    {
    }
}
