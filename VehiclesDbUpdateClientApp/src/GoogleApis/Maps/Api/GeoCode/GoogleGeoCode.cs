/*
 * Builds a geocoding query from four fields of an Indirizzo and fetches the JSON reply from the
 * Google Maps geocoding endpoint synchronously. It deserializes the reply into
 * GoogleGeoCodeResponse and returns the location of the first result as a Coordinate. Any failure
 * along the way gives null instead of an exception.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace GoogleApis.Maps.Api.GeoCode {
    public class GoogleGeoCode {
        public static Coordinate geocode(Indirizzo indirizzo) {
            StringBuilder queryUrl = new StringBuilder(1000);
            string json = null;
            var webResponse = default(GoogleGeoCodeResponse);
            Coordinate coordinate = null;
            try {
                // URL per chiamata al webservice GoogleMapsGeocode
                queryUrl.Append("https://maps.googleapis.com/maps/api/geocode/json?address=");
                // Spaces become '+' so each field joins the query as plus-separated words; other
                // characters are escaped, so '&', '#' and '+' stay part of the address.
                queryUrl.Append(Uri.EscapeDataString(indirizzo.Via).Replace("%20", "+"));
                queryUrl.Append('+');
                // A null field makes Uri.EscapeDataString throw ArgumentNullException, which ends
                // in a null result. Interno and Provincia are never sent.
                queryUrl.Append(Uri.EscapeDataString(indirizzo.Numero).Replace("%20", "+"));
                queryUrl.Append('+');
                queryUrl.Append(Uri.EscapeDataString(indirizzo.CAP).Replace("%20", "+"));
                queryUrl.Append('+');
                queryUrl.Append(Uri.EscapeDataString(indirizzo.Localita).Replace("%20", "+"));

                // GetResponse blocks the calling thread and throws WebException on a non-success
                // HTTP status.
                WebRequest request = WebRequest.Create(new Uri(queryUrl.ToString()));
                using (WebResponse response = request.GetResponse())
                using (Stream data = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(data))
                {
                    // json-formatted string from maps api
                    json = reader.ReadToEnd();
                }

                // usa il parser di Microsoft
                var serializer = new JavaScriptSerializer();
                webResponse = serializer.Deserialize<GoogleGeoCodeResponse>(json);

                // Only the first match is used, and status is not checked. An empty results list
                // throws here, which the catch turns into null.
                coordinate = new Coordinate(webResponse.results[0].geometry.location.lat, webResponse.results[0].geometry.location.lng);

            }
            catch (Exception) {
            }
            return coordinate;
        }
    }
}
