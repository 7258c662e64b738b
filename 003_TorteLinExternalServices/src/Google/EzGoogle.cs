/*
 * Converts place descriptions into latitude and longitude through the Google geocoding library.
 * Both lookup methods create a new GoogleGeocoder with the key held by the class. Each keeps only
 * the first match and copies its coordinates into an EzCoordinates, or returns null when there is
 * no match. A debugging helper sends one fixed sample request to the same endpoint and returns the
 * raw reply text. EzLocation formats its parts as a plus-joined address string.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Geocoding;
using Geocoding.Google;
using Newtonsoft.Json;

namespace TorteLin.External.Services.Google
{
    public class EzGoogle
    {
        private static string _GoogleKey = "<google-api-key>";

        /// <summary>
        /// Geocodes free text such as a full address or a place name. Results after the first are
        /// ignored, so an ambiguous text resolves to whichever match the service lists first.
        /// </summary>
        public EzCoordinates LocationToGeocode(string Location)
        {
            var geocoder = new GoogleGeocoder() { ApiKey = GoogleKey };
            var location = geocoder.Geocode(Location).FirstOrDefault();
            if (location == null)
                return null;

            return new EzCoordinates
            {
                Latitude = location.Coordinates.Latitude,
                Longitude = location.Coordinates.Longitude
            };
        }

        /// <summary>
        /// Same as LocationToGeocode, except that the address parts go to the geocoder separately
        /// instead of as one string.
        /// </summary>
        public EzCoordinates AddressToGeocode(string Street, string City, string State, string PostalCode, string Country)
        {
            var geocoder = new GoogleGeocoder() { ApiKey = GoogleKey };
            var location = geocoder.Geocode(Street, City, State, PostalCode, Country).FirstOrDefault();
            if (location == null)
                return null;

            return new EzCoordinates
            {
                Latitude = location.Coordinates.Latitude,
                Longitude = location.Coordinates.Longitude
            };
        }

        /// <summary>
        /// Returns the raw reply body whatever the HTTP status is, so an error reply comes back as
        /// text rather than as an exception.
        /// </summary>
        public string AddressToGeocodeDebugger()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                // ServicePointManager is process-wide, so this setting applies to every later
                // connection in the application, not just this request.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                var URI = String.Format("{0}?address=1600+Amphitheatre+Parkway,+Mountain+View,+CA&key=<google-api-key>", GoogleGeocoder.Url);
                var response = httpClient.PostAsJsonAsync(URI, "").Result;
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        private static string GoogleKey
        {
            get
            {
                return _GoogleKey;
            }
        }
    }

    public class EzCoordinates
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary>
    /// Address parts that ToString joins into one query-style string.
    /// </summary>
    public class EzLocation
    {
        public string Street { get; set; }
        public string Number { get; set; }
        public string Place { get; set; }
        public string State { get; set; }

        /// <summary>
        /// Each space-separated word gets a "+" prefix, and the three groups are separated by
        /// commas. Example: Number "12", Street "Main St", Place "Old Town", State "North" gives
        /// "12+Main+St,+Old+Town,+North". A null Street, Place or State throws on Split.
        /// Consecutive spaces produce "++".
        /// </summary>
        public override string ToString()
        {
            var str = Number;
            foreach (var item in Street.Split(' '))
            {
                str += String.Format("+{0}", item);
            }

            str += ",";
            foreach (var item in Place.Split(' '))
            {
                str += String.Format("+{0}", item);
            }

            str += ",";
            foreach (var item in State.Split(' '))
            {
                str += String.Format("+{0}", item);
            }

            return str;
        }
    }
}
