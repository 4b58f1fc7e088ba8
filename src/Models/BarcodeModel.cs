/*
 * Holds one barcode record read from or written to JSON with Newtonsoft.Json, each property bound
 * to a snake_case key by its JsonProperty attribute. String fields start empty and the numeric,
 * flag and identifier fields are nullable, so a key missing from the JSON leaves a string empty
 * and a nullable value null.
 */
using System;
using Newtonsoft.Json;

namespace Sayim.Models
{
    public class BarcodeModel
    {
        [JsonProperty("bar_kodu")]
        public string BarKodu { get; set; } = string.Empty;

        [JsonProperty("bar_stokkodu")]
        public string BarStokkodu { get; set; } = string.Empty;

        [JsonProperty("bar_partikodu")]
        public string BarPartikodu { get; set; } = string.Empty;

        [JsonProperty("bar_lotno")]
        public int? BarLotno { get; set; }

        [JsonProperty("bar_serino_veya_bagkodu")]
        public string BarSerinoVeyaBagkodu { get; set; } = string.Empty;

        [JsonProperty("bar_barkodtipi")]
        public byte? BarBarkodtipi { get; set; }

        [JsonProperty("bar_icerigi")]
        public byte? BarIcerigi { get; set; }

        [JsonProperty("bar_birimpntr")]
        public byte? BarBirimpntr { get; set; }

        [JsonProperty("bar_master")]
        public bool? BarMaster { get; set; }

        [JsonProperty("bar_bedenpntr")]
        public byte? BarBedenpntr { get; set; }

        [JsonProperty("bar_renkpntr")]
        public byte? BarRenkpntr { get; set; }

        [JsonProperty("bar_baglantitipi")]
        public byte? BarBaglantitipi { get; set; }

        /// <summary>
        /// Newtonsoft parses this key as a Guid, so a JSON string in any other format makes
        /// deserialization throw, while null or a missing key leaves it null.
        /// </summary>
        [JsonProperty("bar_har_uid")]
        public Guid? BarHarUid { get; set; }

        [JsonProperty("bar_asortitanimkodu")]
        public string BarAsortitanimkodu { get; set; } = string.Empty;
    }
}
