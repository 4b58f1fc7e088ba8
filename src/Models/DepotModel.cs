/*
 * Carries one depot from JSON with Newtonsoft.Json. IsSelected has no JsonProperty, so it binds to
 * a key named after the property itself.
 */
using Newtonsoft.Json;

namespace Sayim.Models
{
    public class DepotModel
    {
        [JsonProperty("dep_no")]
        public int? DepNo { get; set; }

        [JsonProperty("dep_adi")]
        public string DepAdi { get; set; } = string.Empty;

        public bool IsSelected { get; set; }
    }
}
