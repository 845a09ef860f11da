// Stands in for Xamarin.Essentials (Map, Location, MapLaunchOptions): the maps app opens as a notice on the phone's screen.
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public enum NavigationMode { None, Driving }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        /// <summary>
        /// Null options are accepted here, whereas Xamarin.Essentials throws ArgumentNullException
        /// for them; its NavigationMode also has Default, Walking, Transit and Bicycling.
        /// </summary>
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            string place = string.Format(CultureInfo.InvariantCulture, "{0},{1}", location.Latitude, location.Longitude);
            var about = new System.Collections.Generic.List<string>();
            if (!string.IsNullOrEmpty(options?.Name)) about.Add(options.Name);
            if (options != null && options.NavigationMode != NavigationMode.None)
                about.Add(options.NavigationMode.ToString().ToLowerInvariant() + " directions");
            Xamarin.Forms.Internals.Screen.Notices.Add("Maps: opened at " + place + (about.Count > 0 ? " (" + string.Join(", ", about) + ")" : ""));
            return Task.CompletedTask;
        }
    }
}
