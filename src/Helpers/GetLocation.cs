/*
 * The phone's position and the address of a position, through the geolocator.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

namespace Zalsatra.Helpers
{
    public class GetLocation
    {
        /// <summary>The phone's position, or null when it has none.</summary>
        public Task<Position> GetCoordenates() => CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));

        public async Task<Address> GetAddressName(Position position) =>
            (await CrossGeolocator.Current.GetAddressesForPositionAsync(position)).FirstOrDefault();
    }
}
