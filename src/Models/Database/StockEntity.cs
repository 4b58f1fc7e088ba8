/*
 * Maps one row of the SQLite Stocks table through sqlite-net attributes, where each Column
 * attribute fixes the column name used when the table is created and queried. StoKod is the
 * primary key, so a plain insert of a second row with the same code fails; being a nullable
 * string, nothing in this class keeps it from being null. Four numbered groups of unit columns
 * repeat the same shape, and nullable value types let every source column hold NULL. LastSyncTime
 * is the only non-nullable column, so every row stores a value, default(DateTime) if never
 * assigned.
 */
using System;
using SQLite;

namespace Sayim.Models.Database
{
    /// <summary>
    /// SQLite’ta Stocks tablosu için veri satırı
    /// ====================================================================================
    /// TÜM ALANLARIN NULLABLE OLMASI GEREKMEZ; ANCAK MIKRO’DAN NULL GELEBILECEĞİ BİLGİSİ BİZDE VAR.
    /// (DÖKÜMANDA NOT NULL İŞARETLİ DEĞİLSE BURADA NULLABLE KULLANIYORUZ.)
    /// ====================================================================================
    /// </summary>
    [Table("Stocks")]
    public class StockEntity
    {
        // Primary Key (Mikro’daki STOK_KODU)
        [PrimaryKey]
        [Column("StoKod")]
        public string? StoKod { get; set; }

        /// <summary>
        /// The Column attribute pins the stored name, so renaming a property keeps existing data
        /// readable, while changing the attribute string points the property at a different column.
        /// </summary>
        [Column("StoIsim")]
        public string? StoIsim { get; set; }

        [Column("StoKisaIsmi")]
        public string? StoKisaIsmi { get; set; }

        [Column("StoYabanciIsim")]
        public string? StoYabanciIsim { get; set; }

        [Column("StoSatCariKod")]
        public string? StoSatCariKod { get; set; }

        /// <summary>
        /// A byte? property only holds 0 to 255 or null, so any value written through it must fit
        /// that range.
        /// </summary>
        [Column("StoCins")]
        public byte? StoCins { get; set; }

        [Column("StoDovizCinsi")]
        public byte? StoDovizCinsi { get; set; }

        [Column("StoDetayTakip")]
        public byte? StoDetayTakip { get; set; }

        // Bir / İki / Üç / Dört Birim
        [Column("StoBirim1Ad")]
        public string? StoBirim1Ad { get; set; }

        /// <summary>
        /// Null here stays distinct from 0, and a null double? turns the result of + or * into
        /// null, so arithmetic on these unit values needs a HasValue check first.
        /// </summary>
        [Column("StoBirim1Katsayi")]
        public double? StoBirim1Katsayi { get; set; }

        [Column("StoBirim1Agirlik")]
        public double? StoBirim1Agirlik { get; set; }

        [Column("StoBirim1En")]
        public double? StoBirim1En { get; set; }

        [Column("StoBirim1Boy")]
        public double? StoBirim1Boy { get; set; }

        [Column("StoBirim1Yukseklik")]
        public double? StoBirim1Yukseklik { get; set; }

        [Column("StoBirim1Dara")]
        public double? StoBirim1Dara { get; set; }

        /// <summary>
        /// Groups 2 to 4 repeat group 1's seven columns with only the number changed, giving 28
        /// unit columns in total.
        /// </summary>
        [Column("StoBirim2Ad")]
        public string? StoBirim2Ad { get; set; }

        [Column("StoBirim2Katsayi")]
        public double? StoBirim2Katsayi { get; set; }

        [Column("StoBirim2Agirlik")]
        public double? StoBirim2Agirlik { get; set; }

        [Column("StoBirim2En")]
        public double? StoBirim2En { get; set; }

        [Column("StoBirim2Boy")]
        public double? StoBirim2Boy { get; set; }

        [Column("StoBirim2Yukseklik")]
        public double? StoBirim2Yukseklik { get; set; }

        [Column("StoBirim2Dara")]
        public double? StoBirim2Dara { get; set; }

        [Column("StoBirim3Ad")]
        public string? StoBirim3Ad { get; set; }

        [Column("StoBirim3Katsayi")]
        public double? StoBirim3Katsayi { get; set; }

        [Column("StoBirim3Agirlik")]
        public double? StoBirim3Agirlik { get; set; }

        [Column("StoBirim3En")]
        public double? StoBirim3En { get; set; }

        [Column("StoBirim3Boy")]
        public double? StoBirim3Boy { get; set; }

        [Column("StoBirim3Yukseklik")]
        public double? StoBirim3Yukseklik { get; set; }

        [Column("StoBirim3Dara")]
        public double? StoBirim3Dara { get; set; }

        [Column("StoBirim4Ad")]
        public string? StoBirim4Ad { get; set; }

        [Column("StoBirim4Katsayi")]
        public double? StoBirim4Katsayi { get; set; }

        [Column("StoBirim4Agirlik")]
        public double? StoBirim4Agirlik { get; set; }

        [Column("StoBirim4En")]
        public double? StoBirim4En { get; set; }

        [Column("StoBirim4Boy")]
        public double? StoBirim4Boy { get; set; }

        [Column("StoBirim4Yukseklik")]
        public double? StoBirim4Yukseklik { get; set; }

        [Column("StoBirim4Dara")]
        public double? StoBirim4Dara { get; set; }

        // Stok & Sipariş Bilgileri
        [Column("StoMinStok")]
        public double? StoMinStok { get; set; }

        /// <summary>
        /// Nothing in this class orders the three stock levels against each other, so any
        /// consistency between them depends on the code that fills the row.
        /// </summary>
        [Column("StoSiparisStok")]
        public double? StoSiparisStok { get; set; }

        [Column("StoMaxStok")]
        public double? StoMaxStok { get; set; }

        [Column("StoVerSipBirim")]
        public byte? StoVerSipBirim { get; set; }

        [Column("StoAlSipBirim")]
        public byte? StoAlSipBirim { get; set; }

        /// <summary>
        /// A short? property holds -32768 to 32767 or null.
        /// </summary>
        [Column("StoSiparisSure")]
        public short? StoSiparisSure { get; set; }

        // Perakende & Toptan
        [Column("StoPerakendeVergi")]
        public byte? StoPerakendeVergi { get; set; }

        [Column("StoToptanVergi")]
        public byte? StoToptanVergi { get; set; }

        // Depo & Kategoriler
        [Column("StoYerKod")]
        public string? StoYerKod { get; set; }

        /// <summary>
        /// None of these code columns carries an Indexed attribute, so sqlite-net creates no index
        /// for them and a filter on one of them scans the table.
        /// </summary>
        [Column("StoKategoriKodu")]
        public string? StoKategoriKodu { get; set; }

        [Column("StoUrunSorkod")]
        public string? StoUrunSorkod { get; set; }

        [Column("StoAltgrupKod")]
        public string? StoAltgrupKod { get; set; }

        [Column("StoAnagrupKod")]
        public string? StoAnagrupKod { get; set; }

        [Column("StoUreticiKodu")]
        public string? StoUreticiKodu { get; set; }

        [Column("StoSektorKodu")]
        public string? StoSektorKodu { get; set; }

        [Column("StoReyonKodu")]
        public string? StoReyonKodu { get; set; }

        [Column("StoMarkaKodu")]
        public string? StoMarkaKodu { get; set; }

        [Column("StoBedenKodu")]
        public string? StoBedenKodu { get; set; }

        [Column("StoRenkKodu")]
        public string? StoRenkKodu { get; set; }

        [Column("StoModelKodu")]
        public string? StoModelKodu { get; set; }

        [Column("StoSezonKodu")]
        public string? StoSezonKodu { get; set; }

        [Column("StoHammaddeKodu")]
        public string? StoHammaddeKodu { get; set; }

        [Column("StoKalkonKodu")]
        public string? StoKalkonKodu { get; set; }

        [Column("StoYerliYabanci")]
        public byte? StoYerliYabanci { get; set; }

        /// <summary>
        /// As with every text column here, an empty string and null are different SQLite values, so
        /// a query for one does not match the other.
        /// </summary>
        [Column("StoMensei")]
        public string? StoMensei { get; set; }

        // Senkronizasyon Tarihi
        [Column("LastSyncTime")]
        public DateTime LastSyncTime { get; set; }
    }
}
