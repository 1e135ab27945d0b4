/*
 * Holds a place's title, a uri and its coordinates as one latlong string.
 */
namespace Galtetec.Core.Models
{
    public class Geolocation
    {
        public string title { get; set; }

        public string uri { get; set; }

        public string latlong { get; set; }
    }
}
