/*
 * Checks GoogleGeoCode.geocode against the GeoCodeService that is registered once for this class.
 * Known addresses must give fixed coordinates, and unknown or CAP-less addresses must give null.
 * Every response opened during a call must be closed again afterwards.
 */
using GeoCodeStandIn;
using GoogleApis.Maps.Api.GeoCode;
using Xunit;

namespace VehiclesDbUpdateClientApp.Tests
{
    public class GeoCodeTests
    {
        /// <summary>
        /// Both tests share this static instance, so the second test compares Requests with a value
        /// read just before its call rather than with zero.
        /// </summary>
        private static readonly GeoCodeService Service = GeoCodeService.Register();

        [Fact]
        public void KnownAddressesGiveTheirCoordinates()
        {
            Coordinate duomo = GoogleGeoCode.geocode(new Indirizzo { Via = "Piazza del Duomo", Numero = "1", CAP = "20122", Localita = "Milano" });
            Coordinate corso = GoogleGeoCode.geocode(new Indirizzo { Via = "Via del Corso", Numero = "1", CAP = "00186", Localita = "Roma" });

            Assert.Equal(45.4641, duomo.Latitude);
            Assert.Equal(9.1919, duomo.Longitude);
            Assert.Equal(41.9109, corso.Latitude);
            Assert.Equal(12.4768, corso.Longitude);
            // A count of zero means geocode closed each response it opened, including the two
            // above.
            Assert.Equal(0, Service.OpenResponses);
        }

        [Fact]
        public void UnknownOrIncompleteAddressGivesNull()
        {
            Assert.Null(GoogleGeoCode.geocode(new Indirizzo { Via = "Via Inesistente", Numero = "9", CAP = "00000", Localita = "Nessuno" }));
            Assert.Equal(0, Service.OpenResponses);

            int requests = Service.Requests;
            // This address has no CAP. The unchanged Requests count shows that geocode returns
            // null without querying the service at all.
            Assert.Null(GoogleGeoCode.geocode(new Indirizzo { Via = "Via del Corso", Numero = "1", Localita = "Roma" }));
            Assert.Equal(requests, Service.Requests);
        }
    }
}
