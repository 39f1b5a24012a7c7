// Stand-in for Xamarin.Essentials: the phone's device APIs that Mint calls, same namespace, called
// members only. Geocoding works over places.csv (US postal code, city, state, latitude,
// longitude) shipped beside this file; Geolocation reads its fix from setting MINT_GPS ("lat,lon");
// Browser, Clipboard and AppInfo print what the phone would do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum DistanceUnits { Kilometers, Miles }
    public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }
    public enum BrowserLaunchMode { SystemPreferred, External }
    public enum DeviceType { Unknown, Physical, Virtual }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException(string message) : base(message) { }
    }

    public class PermissionException : UnauthorizedAccessException
    {
        public PermissionException(string message) : base(message) { }
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }

        public override string ToString() =>
            $"Latitude: {Latitude}, Longitude: {Longitude}, Altitude: {Altitude?.ToString() ?? "null"}";
    }

    public class Placemark
    {
        public Location Location { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public string FeatureName { get; set; }
        public string PostalCode { get; set; }
        public string SubLocality { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public string Locality { get; set; }
        public string AdminArea { get; set; }
        public string SubAdminArea { get; set; }
    }

    public static class LocationExtensions
    {
        /// <summary>Great-circle (haversine) distance from a location to a latitude and longitude.</summary>
        public static double CalculateDistance(this Location locationStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double radius = units == DistanceUnits.Miles ? 3958.8 : 6371.0;
            double ToRadians(double degrees) => degrees * Math.PI / 180;
            var dLat = ToRadians(latitudeEnd - locationStart.Latitude);
            var dLon = ToRadians(longitudeEnd - locationStart.Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(ToRadians(locationStart.Latitude)) * Math.Cos(ToRadians(latitudeEnd)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return radius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }

    public static class Geocoding
    {
        static List<Placemark> places;

        static List<Placemark> Places
        {
            get
            {
                if (places != null)
                    return places;
                using (var reader = new StreamReader(typeof(Geocoding).Assembly.GetManifestResourceStream("places.csv")))
                {
                    places = reader.ReadToEnd().Split('\n').Skip(1).Where(l => l.Trim().Length > 0).Select(line =>
                    {
                        var f = line.Trim().Split(',');
                        return new Placemark
                        {
                            PostalCode = f[0],
                            Locality = f[1],
                            AdminArea = f[2],
                            FeatureName = f[0],
                            CountryCode = "US",
                            CountryName = "United States",
                            Location = new Location(double.Parse(f[3], CultureInfo.InvariantCulture), double.Parse(f[4], CultureInfo.InvariantCulture))
                        };
                    }).ToList();
                }
                return places;
            }
        }

        /// <summary>The places whose postal code stands in the address text.</summary>
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            // Only five-digit postal codes in the text count, so an address without one gives an
            // empty list, unlike the platform geocoder, which resolves street addresses.
            var codes = Regex.Matches(address ?? string.Empty, @"\b\d{5}\b").Cast<Match>().Select(m => m.Value).ToList();
            return Task.FromResult(Places.Where(p => codes.Contains(p.PostalCode)).Select(p => new Location(p.Location.Latitude, p.Location.Longitude)));
        }

        /// <summary>The place nearest to the position.</summary>
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            var here = new Location(latitude, longitude);
            // At most one placemark, the nearest listed place however far away, with its street
            // fields left null; the platform geocoder returns the addresses it finds at the
            // position.
            return Task.FromResult<IEnumerable<Placemark>>(Places.OrderBy(p => here.CalculateDistance(p.Location.Latitude, p.Location.Longitude, DistanceUnits.Kilometers)).Take(1).ToList());
        }
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>The phone's fix, from setting MINT_GPS; unset, location is off.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            // The request's accuracy and timeout are ignored, and the exception is thrown before
            // any task exists, whereas Xamarin.Essentials faults the awaited task.
            var gps = Environment.GetEnvironmentVariable("MINT_GPS");
            if (string.IsNullOrEmpty(gps))
                throw new FeatureNotEnabledException("Location services are not enabled on device.");
            var parts = gps.Split(',');
            return Task.FromResult(new Location(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)));
        }
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        /// <summary>
        /// Always Granted without asking, unlike Xamarin.Essentials, which checks or prompts for
        /// the permission.
        /// </summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed values and DeviceType Virtual, not read from the device as in Xamarin.Essentials.
        /// </summary>
        public static string Manufacturer => "Mint";
        public static string Model => "Phone stand-in";
        public static string Name => Environment.MachineName;
        public static string VersionString => Environment.OSVersion.VersionString;
        public static DeviceType DeviceType => DeviceType.Virtual;
    }

    public static class Browser
    {
        /// <summary>
        /// Only printed, reporting true, where Xamarin.Essentials opens the browser.
        /// </summary>
        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Console.WriteLine($"[browser] opens {uri}");
            return Task.FromResult(true);
        }
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Console.WriteLine($"[clipboard] {text}");
            return Task.CompletedTask;
        }
    }

    public static class AppInfo
    {
        public static void ShowSettingsUI()
        {
            Console.WriteLine("[settings] opens the app's settings");
        }
    }

    /// <summary>
    /// The phone's keystore: each key's value in its own file in the folder the phone names.
    /// </summary>
    public static class SecureStorage
    {
        /// <summary>
        /// Values are stored as plain text files, unlike Xamarin.Essentials, which encrypts them
        /// with the Android keystore.
        /// </summary>
        public static string Folder { get; set; }

        public static Task<string> GetAsync(string key)
        {
            var path = Path.Combine(Folder, key);
            return Task.FromResult(File.Exists(path) ? File.ReadAllText(path) : null);
        }

        public static Task SetAsync(string key, string value)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, key), value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var path = Path.Combine(Folder, key);
            if (!File.Exists(path))
                return false;
            File.Delete(path);
            return true;
        }
    }
}
