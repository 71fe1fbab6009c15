/*
 * Stand-in for Xam.Plugin.Geolocator: the stand-in phone's GPS position (none when the phone has
 * none) and the locality the phone knows for it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;
using StandIn;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position() { }
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class Address
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Locality { get; set; }
    }
}

namespace Plugin.Geolocator
{
    public class Geolocator
    {
        /// <summary>
        /// Timeout, token and heading are ignored here, and the result is ready at once, while the
        /// library waits for a location fix within the timeout.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false) =>
            Task.FromResult(Phone.Position == null ? null : new Position(Phone.Position.Latitude, Phone.Position.Longitude));

        public Task<IEnumerable<Address>> GetAddressesForPositionAsync(Position position, string mapKey = null) =>
            Task.FromResult<IEnumerable<Address>>(Phone.Position == null ? new Address[0] : new[]
            {
                new Address { Latitude = position.Latitude, Longitude = position.Longitude, Locality = Phone.Position.Locality }
            });
    }

    public static class CrossGeolocator
    {
        public static Geolocator Current { get; } = new Geolocator();
    }
}
