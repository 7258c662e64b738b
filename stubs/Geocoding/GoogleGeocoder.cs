// Stand-in for the Google geocoding package (Geocoding.Google), which NuGet does not serve here.
// Only the members that 003 Google/EzGoogle.cs calls: GoogleGeocoder.ApiKey, Geocode(address) and
// Geocode(street, city, state, postalCode, country), each doing the real GET to the geocode JSON API.
// The address is read from the setting "Google.GeocodeUrl" (default: Google's own), so tests point it
// at loopback.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Geocoding
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
    }

    public class Address
    {
        public Address(string formattedAddress, Location coordinates)
        {
            FormattedAddress = formattedAddress;
            Coordinates = coordinates;
        }

        public string FormattedAddress { get; private set; }
        public Location Coordinates { get; private set; }
    }
}

namespace Geocoding.Google
{
    public class GoogleGeocoder
    {
        public string ApiKey { get; set; }

        public static string Url
        {
            get { return ConfigurationManager.AppSettings["Google.GeocodeUrl"] ?? "https://maps.googleapis.com/maps/api/geocode/json"; }
        }

        public IEnumerable<Address> Geocode(string address)
        {
            var uri = String.Format("{0}?address={1}&key={2}", Url, Uri.EscapeDataString(address ?? ""), Uri.EscapeDataString(ApiKey ?? ""));
            using (var client = new HttpClient())
            {
                var json = JObject.Parse(client.GetStringAsync(uri).Result);
                var status = (string)json["status"];
                if (status != "OK" && status != "ZERO_RESULTS")
                    throw new InvalidOperationException(String.Format("Geocoding failed: {0} {1}", status, (string)json["error_message"]));

                return (json["results"] as JArray ?? new JArray()).Select(r => new Address(
                    (string)r["formatted_address"],
                    new Location((double)r["geometry"]["location"]["lat"], (double)r["geometry"]["location"]["lng"]))).ToList();
            }
        }

        public IEnumerable<Address> Geocode(string street, string city, string state, string postalCode, string country)
        {
            var parts = new[] { street, city, state, postalCode, country }.Where(p => !String.IsNullOrWhiteSpace(p));
            return Geocode(String.Join(", ", parts));
        }
    }
}
