namespace RalreLia.Models
{
    /// <summary>
    /// A record's position, shown as "latitude, longitude" where a label names it.
    /// </summary>
    public class Location
    {
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }

        public Location(decimal latitude, decimal longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public override string ToString()
        {
            return Latitude + ", " + Longitude;
        }
    }
}
