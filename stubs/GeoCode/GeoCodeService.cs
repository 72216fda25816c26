// Stand-in for the public geocoding service that GoogleGeoCode.geocode calls (not reachable from
// these machines). Register() hands the service's address to it in this process, through
// WebRequest.RegisterPrefix; it answers the request's address in the service's JSON shape from the
// small table of addresses it holds, with no results for an address it does not know.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace GeoCodeStandIn
{
    public class GeoCodeService : IWebRequestCreate
    {
        public const string Address = "https://maps.googleapis.com/maps/api/geocode/";

        private static readonly Dictionary<string, double[]> Places = new Dictionary<string, double[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Piazza del Duomo 1 20122 Milano", new[] { 45.4641, 9.1919 } },
            { "Via del Corso 1 00186 Roma", new[] { 41.9109, 12.4768 } },
            { "Piazza San Marco 1 30124 Venezia", new[] { 45.4341, 12.3388 } }
        };

        /// <summary>How many requests the service has answered.</summary>
        public int Requests { get; private set; }

        /// <summary>How many of its responses are not closed yet.</summary>
        public int OpenResponses { get; private set; }

        public static GeoCodeService Register()
        {
            var service = new GeoCodeService();
            WebRequest.RegisterPrefix(Address, service);
            return service;
        }

        public WebRequest Create(Uri uri)
        {
            return new Request(this, uri);
        }

        private string Answer(Uri uri)
        {
            Requests++;
            // The query is read by hand: under Mono, System.Web's HttpUtility swaps the process's
            // configuration for a web one.
            string address = uri.Query.TrimStart('?').Split('&')
                .Where(pair => pair.StartsWith("address="))
                .Select(pair => Uri.UnescapeDataString(pair.Substring(8).Replace('+', ' ')))
                .FirstOrDefault() ?? "";
            double[] place;
            var results = new List<object>();
            if (Places.TryGetValue(address.Trim(), out place))
                results.Add(new { formatted_address = address, geometry = new { location = new { lat = place[0], lng = place[1] } } });
            return new JavaScriptSerializer().Serialize(new { results, status = results.Any() ? "OK" : "ZERO_RESULTS" });
        }

        private class Request : WebRequest
        {
            private readonly GeoCodeService service;
            private readonly Uri uri;

            public Request(GeoCodeService service, Uri uri)
            {
                this.service = service;
                this.uri = uri;
            }

            public override Uri RequestUri { get { return uri; } }

            public override WebResponse GetResponse()
            {
                service.OpenResponses++;
                return new Response(service, uri, service.Answer(uri));
            }
        }

        private class Response : WebResponse
        {
            private readonly GeoCodeService service;
            private readonly Uri uri;
            private readonly byte[] body;

            public Response(GeoCodeService service, Uri uri, string json)
            {
                this.service = service;
                this.uri = uri;
                body = Encoding.UTF8.GetBytes(json);
            }

            public override void Close()
            {
                service.OpenResponses--;
            }

            public override Uri ResponseUri { get { return uri; } }
            public override string ContentType { get { return "application/json; charset=UTF-8"; } }
            public override long ContentLength { get { return body.Length; } }

            public override Stream GetResponseStream()
            {
                return new MemoryStream(body);
            }
        }
    }
}
