/*
 * Geocodes a client address and opens a map at the first location found, in default navigation
 * mode. The address parts are joined with spaces into one query. Any exception during geocoding is
 * logged and rethrown as GeoCodingLocationFailed. An empty result throws LocationNotFound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using SharedCore.Device;
using SharedCore.Helpers;
using SharedCore.Logging;
using SharedCore.Request;
using SharedCore.Response;
using DalviDex.AssistedLiving.Model;
using TellaRen.Exceptions;

namespace TellaRen.Request
{
    public class StartGpsNavigationRequest : AbstractNativeResourcesRequest
    {
		private const string DEBUG_TAG = "StartGPSNavigation";
        public ClientAddress Address { get; set; } = new ClientAddress();

		protected override async Task<NativeResourcesResponse> ProcessRequest()
        {
            var locations = new List<Location>();
            try
            {
                // Only non-blank parts are logged, and they are masked. Blank parts still go into
                // the query, so an empty ZipCode gives the main address and city separated by two
                // spaces.
                if (!string.IsNullOrWhiteSpace(Address.MainAddress)) 
				{
					Logger.Info(DEBUG_TAG, $"Using Main Address {Address.MainAddress.MaskWithStars()}");
				}
				if (!string.IsNullOrWhiteSpace(Address.ZipCode))
				{
					Logger.Info(DEBUG_TAG, $"Using ZipCode {Address.ZipCode.MaskWithStars()}");
				}
				if (!string.IsNullOrWhiteSpace(Address.City))
				{
					Logger.Info(DEBUG_TAG, $"Using City {Address.City.MaskWithStars()}");
				}

                locations.AddRange(await SharedEssentials.GetGeocoding.GetLocationsAsync(
                    $"{Address.MainAddress} {Address.ZipCode} {Address.City}"));
            }
			catch (Exception ex) 
			{
				Logger.Error(DEBUG_TAG, $"Exception during fetching Geocoding location. Ex: {ex}", ex);
				throw new TellaRenException(TellaRenErrorCode.GeoCodingLocationFailed);
			}

			if (locations.Count() > 0)
			{
				// Only the first location is used even when geocoding returns several, and the map
				// label is the main address alone.
				await SharedEssentials.GetMap.OpenAsync(locations.First(), new MapLaunchOptions
				{
					Name = Address.MainAddress,
					NavigationMode = NavigationMode.Default
				});
            } else {
				throw new TellaRenException(TellaRenErrorCode.LocationNotFound);
            }
            return new NativeResourcesResponse();
        }
    }
}
