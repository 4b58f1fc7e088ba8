/*
 * Holds one stock card read from JSON with Newtonsoft.Json, each property bound by its
 * JsonProperty attribute to a snake_case key that begins with sto_. Codes and names are strings
 * that start empty, while every numeric field is nullable, so a missing or null JSON value stays
 * null instead of becoming zero. Most numeric fields form four numbered birim groups of six values
 * each, next to four unit names and further nullable byte, short and double settings.
 */
using Newtonsoft.Json;

namespace Sayim.Models
{
    public class StockModel
    {
        [JsonProperty("sto_kod")]
        public string StoKod { get; set; } = string.Empty;

        [JsonProperty("sto_isim")]
        public string StoIsim { get; set; } = string.Empty;

        [JsonProperty("sto_kisa_ismi")]
        public string StoKisaIsmi { get; set; } = string.Empty;

        [JsonProperty("sto_yabanci_isim")]
        public string StoYabanciIsim { get; set; } = string.Empty;

        /// <summary>
        /// A byte field accepts whole JSON numbers from 0 to 255 only. A value outside that range
        /// makes deserialization of the whole object throw, not just this field.
        /// </summary>
        [JsonProperty("sto_cins")]
        public byte? StoCins { get; set; }

        [JsonProperty("sto_sat_cari_kod")]
        public string StoSatCariKod { get; set; } = string.Empty;

        [JsonProperty("sto_doviz_cinsi")]
        public byte? StoDovizCinsi { get; set; }

        [JsonProperty("sto_detay_takip")]
        public byte? StoDetayTakip { get; set; }

        // Birim katsayıları int → double olarak değiştirildi
        [JsonProperty("sto_birim1_katsayi")]
        public double? StoBirim1Katsayi { get; set; }

        /// <summary>
        /// All four birim groups repeat the same six doubles: katsayi, agirlik, en, boy, yukseklik
        /// and dara. As doubles they take integer and fractional JSON numbers alike, so 12 and 0.25
        /// both bind. Null means the key was absent or null, so code that does arithmetic with them
        /// must handle null first.
        /// </summary>
        [JsonProperty("sto_birim1_agirlik")]
        public double? StoBirim1Agirlik { get; set; }

        [JsonProperty("sto_birim1_en")]
        public double? StoBirim1En { get; set; }

        [JsonProperty("sto_birim1_boy")]
        public double? StoBirim1Boy { get; set; }

        [JsonProperty("sto_birim1_yukseklik")]
        public double? StoBirim1Yukseklik { get; set; }

        [JsonProperty("sto_birim1_dara")]
        public double? StoBirim1Dara { get; set; }

        [JsonProperty("sto_birim2_katsayi")]
        public double? StoBirim2Katsayi { get; set; }

        [JsonProperty("sto_birim2_agirlik")]
        public double? StoBirim2Agirlik { get; set; }

        [JsonProperty("sto_birim2_en")]
        public double? StoBirim2En { get; set; }

        [JsonProperty("sto_birim2_boy")]
        public double? StoBirim2Boy { get; set; }

        [JsonProperty("sto_birim2_yukseklik")]
        public double? StoBirim2Yukseklik { get; set; }

        [JsonProperty("sto_birim2_dara")]
        public double? StoBirim2Dara { get; set; }

        [JsonProperty("sto_birim3_katsayi")]
        public double? StoBirim3Katsayi { get; set; }

        [JsonProperty("sto_birim3_agirlik")]
        public double? StoBirim3Agirlik { get; set; }

        [JsonProperty("sto_birim3_en")]
        public double? StoBirim3En { get; set; }

        [JsonProperty("sto_birim3_boy")]
        public double? StoBirim3Boy { get; set; }

        [JsonProperty("sto_birim3_yukseklik")]
        public double? StoBirim3Yukseklik { get; set; }

        [JsonProperty("sto_birim3_dara")]
        public double? StoBirim3Dara { get; set; }

        [JsonProperty("sto_birim4_katsayi")]
        public double? StoBirim4Katsayi { get; set; }

        [JsonProperty("sto_birim4_agirlik")]
        public double? StoBirim4Agirlik { get; set; }

        [JsonProperty("sto_birim4_en")]
        public double? StoBirim4En { get; set; }

        [JsonProperty("sto_birim4_boy")]
        public double? StoBirim4Boy { get; set; }

        [JsonProperty("sto_birim4_yukseklik")]
        public double? StoBirim4Yukseklik { get; set; }

        [JsonProperty("sto_birim4_dara")]
        public double? StoBirim4Dara { get; set; }

        /// <summary>
        /// The unit names are separate from the numeric groups. An absent key leaves a name empty,
        /// so an empty string marks a missing name unless the JSON sends an explicit null.
        /// </summary>
        [JsonProperty("sto_birim1_ad")]
        public string StoBirim1Ad { get; set; } = string.Empty;

        [JsonProperty("sto_birim2_ad")]
        public string StoBirim2Ad { get; set; } = string.Empty;

        [JsonProperty("sto_birim3_ad")]
        public string StoBirim3Ad { get; set; } = string.Empty;

        [JsonProperty("sto_birim4_ad")]
        public string StoBirim4Ad { get; set; } = string.Empty;

        /// <summary>
        /// These three stok values stay nullable doubles, so a zero sent by the source can be told
        /// apart from a value that was never sent.
        /// </summary>
        [JsonProperty("sto_min_stok")]
        public double? StoMinStok { get; set; }

        [JsonProperty("sto_siparis_stok")]
        public double? StoSiparisStok { get; set; }

        [JsonProperty("sto_max_stok")]
        public double? StoMaxStok { get; set; }

        [JsonProperty("sto_ver_sip_birim")]
        public byte? StoVerSipBirim { get; set; }

        [JsonProperty("sto_al_sip_birim")]
        public byte? StoAlSipBirim { get; set; }

        /// <summary>
        /// The only short field: it binds whole numbers from -32768 to 32767, and deserialization
        /// throws for anything outside that range.
        /// </summary>
        [JsonProperty("sto_siparis_sure")]
        public short? StoSiparisSure { get; set; }

        [JsonProperty("sto_perakende_vergi")]
        public byte? StoPerakendeVergi { get; set; }

        [JsonProperty("sto_toptan_vergi")]
        public byte? StoToptanVergi { get; set; }

        [JsonProperty("sto_yerli_yabanci")]
        public byte? StoYerliYabanci { get; set; }

        /// <summary>
        /// Every code string from here to the end defaults to empty, so a check for an unset code
        /// should test for empty as well as null.
        /// </summary>
        [JsonProperty("sto_yer_kod")]
        public string StoYerKod { get; set; } = string.Empty;

        [JsonProperty("sto_kategori_kodu")]
        public string StoKategoriKodu { get; set; } = string.Empty;

        [JsonProperty("sto_urun_sorkod")]
        public string StoUrunSorkod { get; set; } = string.Empty;

        [JsonProperty("sto_altgrup_kod")]
        public string StoAltgrupKod { get; set; } = string.Empty;

        [JsonProperty("sto_anagrup_kod")]
        public string StoAnagrupKod { get; set; } = string.Empty;

        [JsonProperty("sto_uretici_kodu")]
        public string StoUreticiKodu { get; set; } = string.Empty;

        [JsonProperty("sto_sektor_kodu")]
        public string StoSektorKodu { get; set; } = string.Empty;

        [JsonProperty("sto_reyon_kodu")]
        public string StoReyonKodu { get; set; } = string.Empty;

        [JsonProperty("sto_marka_kodu")]
        public string StoMarkaKodu { get; set; } = string.Empty;

        [JsonProperty("sto_beden_kodu")]
        public string StoBedenKodu { get; set; } = string.Empty;

        [JsonProperty("sto_renk_kodu")]
        public string StoRenkKodu { get; set; } = string.Empty;

        [JsonProperty("sto_model_kodu")]
        public string StoModelKodu { get; set; } = string.Empty;

        [JsonProperty("sto_sezon_kodu")]
        public string StoSezonKodu { get; set; } = string.Empty;

        [JsonProperty("sto_hammadde_kodu")]
        public string StoHammaddeKodu { get; set; } = string.Empty;

        [JsonProperty("sto_kalkon_kodu")]
        public string StoKalkonKodu { get; set; } = string.Empty;

        [JsonProperty("sto_mensei")]
        public string StoMensei { get; set; } = string.Empty;
    }
}
