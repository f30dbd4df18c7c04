/*
 * Pairs a map position with a radius, which ExtendedMap holds as Circle.
 */
using Xamarin.Forms.Maps;

namespace RalreLia
{
    public class CustomCircle
    {
        public Position Position { get; set; }

        public double Radius { get; set; }
    }
}
