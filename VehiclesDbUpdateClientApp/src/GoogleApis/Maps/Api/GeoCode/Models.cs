/*
 * Plain classes shaped like the geocoding JSON, filled by JavaScriptSerializer by matching
 * property names to JSON keys. Keys with no matching property are skipped. Result declares only
 * geometry and Geometry only location, so Bounds, Viewport, their corner classes and
 * AddressComponent are never reached from GoogleGeoCodeResponse.
 */
using System.Collections.Generic;

namespace GoogleApis.Maps.Api.GeoCode {

    public class AddressComponent {
        public string long_name { get; set; }
        public string short_name { get; set; }
        public List<string> types { get; set; }
    }

    public class Northeast {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class Southwest {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class Bounds {
        public Northeast northeast { get; set; }
        public Southwest southwest { get; set; }
    }

    public class Location {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class Northeast2 {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class Southwest2 {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class Viewport {
        public Northeast2 northeast { get; set; }
        public Southwest2 southwest { get; set; }
    }

    public class Geometry {
        public Location location { get; set; }
    }

    /// <summary>
    /// One match of the query; geocode reads its geometry.
    /// </summary>
    public class Result {
        public Geometry geometry { get; set; }
    }

    public class GoogleGeoCodeResponse {
        /// <summary>
        /// An empty list here makes geocode return null.
        /// </summary>
        public List<Result> results { get; set; }
        /// <summary>
        /// Holds the service's status string. geocode does not read it.
        /// </summary>
        public string status { get; set; }
    }

}
