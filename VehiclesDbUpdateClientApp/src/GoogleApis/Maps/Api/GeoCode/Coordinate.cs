namespace GoogleApis.Maps.Api.GeoCode {
    /// <summary>
    /// Latitude and longitude in degrees, as geocode returns them.
    /// </summary>
    public class Coordinate {
        public Coordinate(double latitude, double longitude) {
            Latitude = latitude;
            Longitude = longitude;
        }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
    }
}
