/*
 * Event data that carries the map Position passed to ExtendedMap.OnTap.
 */
using System;
using Xamarin.Forms.Maps;

namespace RalreLia
{
    public class MapTapEventArgs : EventArgs
    {
        public Position Position { get; set; }
    }
}
