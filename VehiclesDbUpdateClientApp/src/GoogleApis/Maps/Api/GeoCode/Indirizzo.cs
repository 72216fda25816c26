/*
 * Address record whose Via, Numero, CAP and Localita make up the geocode query. The GPS values are
 * nullable and stay null until assigned.
 */
namespace GoogleApis.Maps.Api.GeoCode {
    public class Indirizzo {
        public int Id { get; set; }
        public string Via { get; set; }
        public string Numero { get; set; }
        public string Interno { get; set; }
        public string CAP { get; set; }
        public string Localita { get; set; }
        public string Provincia { get; set; }
        public double? GPSLatitudine { get; set; }
        public double? GPSLongitudine { get; set; }
    }
}
