/*
 * Extends the map Pin with one settable Url string.
 */
using Xamarin.Forms.Maps;

namespace RalreLia
{
    public class CustomPin : Pin
    {
        public string Url { get; set; }
    }
}
