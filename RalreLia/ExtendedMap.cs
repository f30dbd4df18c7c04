/*
 * Adds a Tapped event to Map. A caller passes a Position to OnTap, which wraps it in
 * MapTapEventArgs and raises the event with this map as sender. The map also carries one optional
 * CustomCircle.
 */
using System;
using Xamarin.Forms.Maps;

namespace RalreLia
{
    public class ExtendedMap : Map
    {
        public ExtendedMap() { }
        public ExtendedMap(MapSpan region) : base(region) { }

        public event EventHandler<MapTapEventArgs> Tapped;
        public void OnTap(Position coordinate)
        {
            OnTap(new MapTapEventArgs { Position = coordinate });
        }

        protected virtual void OnTap(MapTapEventArgs e)
        {
            // Copying the delegate first means a handler removed after the null check cannot cause
            // a null call.
            EventHandler<MapTapEventArgs> handler = Tapped;

            handler?.Invoke(this, e);
        }

        public CustomCircle Circle { get; set; }
    }
}
