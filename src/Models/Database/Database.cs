/*
 * Declares the sqlite-net entity types mapped to the local SQLite tables SAYIM_SONUCLARI,
 * Barcodes, Depots, GonderilenVeriler, Inventories and InventoryItems. Table and Column attributes
 * fix the stored names, and properties without a Column attribute use their own names as column
 * names, so renaming such a property changes the schema. The primary keys decide how repeats
 * behave: SayimSonucuEntity and BarcodeEntity are keyed by a string and allow one row per key
 * value, while the other four tables use auto-increment integer ids and accept repeated business
 * values.
 */
using SQLite;
using System;

namespace Sayim.Models.Database
{
    [Table("SAYIM_SONUCLARI")]
    public class SayimSonucuEntity
    {
        /// <summary>
        /// SymGuid is the primary key, so a second row with the same SymGuid conflicts with the
        /// first unless the insert replaces it.
        /// </summary>
        [PrimaryKey]
        public string SymGuid { get; set; } = string.Empty;
        public int SymDBCno { get; set; }
        public int SymSpecRECno { get; set; }
        public bool SymIptal { get; set; }
        public int SymFileid { get; set; }
        public bool SymHidden { get; set; }
        public bool SymKilitli { get; set; }
        public bool SymDegisti { get; set; }
        public int SymChecksum { get; set; }
        public int SymCreateUser { get; set; }
        public DateTime SymCreateDate { get; set; }
        public int SymLastupUser { get; set; }
        public DateTime SymLastupDate { get; set; }
        public string SymSpecial1 { get; set; } = string.Empty;
        public string SymSpecial2 { get; set; } = string.Empty;
        public string SymSpecial3 { get; set; } = string.Empty;
        public DateTime SymTarihi { get; set; }
        public int SymDepono { get; set; }
        public int SymEvrakno { get; set; }
        public int SymSatirno { get; set; }
        public string SymStokkodu { get; set; } = string.Empty;
        public string SymReyonkodu { get; set; } = string.Empty;
        public string SymKoridorkodu { get; set; } = string.Empty;
        public string SymRafkodu { get; set; } = string.Empty;
        public double SymMiktar1 { get; set; }
        public double SymMiktar2 { get; set; }
        public double SymMiktar3 { get; set; }
        public double SymMiktar4 { get; set; }
        public double SymMiktar5 { get; set; }
        public int SymBirimPntr { get; set; }
        
        // Yeni eklenen alanlar
        public string SymBarkod { get; set; } = string.Empty;
        public int SymRenkno { get; set; }
        public int SymBedenno { get; set; }
        public string SymPartiKodu { get; set; } = string.Empty;
        public int SymLotNo { get; set; }
        public string SymSerino { get; set; } = string.Empty;
        /// <summary>
        /// The initializer runs at construction, so a new object gets the current local time; when
        /// sqlite-net loads a row it assigns the stored value over it afterwards.
        /// </summary>
        public DateTime OlusturmaTarihi { get; set; } = DateTime.Now;
        public bool Gonderildi { get; set; }
        
        // Geçici alan - veritabanına kaydedilmez
        [Ignore]
        public string StokIsmi { get; set; } = string.Empty;
    }

    [Table("Barcodes")]
    public class BarcodeEntity
    {
        /// <summary>
        /// The table keeps one row per barcode string. null! only suppresses the nullable warning
        /// without giving a value, so callers must set BarKodu before saving.
        /// </summary>
        [PrimaryKey]
        [Column("BarKodu")]
        public string BarKodu { get; set; } = null!;

        [Column("BarStokkodu")]
        public string? BarStokkodu { get; set; }

        [Column("BarPartikodu")]
        public string? BarPartikodu { get; set; }

        [Column("BarLotno")]
        public int? BarLotno { get; set; }

        [Column("BarSerinoVeyaBagkodu")]
        public string? BarSerinoVeyaBagkodu { get; set; }

        [Column("BarBarkodtipi")]
        public byte? BarBarkodtipi { get; set; }

        [Column("BarIcerigi")]
        public byte? BarIcerigi { get; set; }

        [Column("BarBirimpntr")]
        public byte? BarBirimpntr { get; set; }

        [Column("BarMaster")]
        public bool? BarMaster { get; set; }

        [Column("BarBedenpntr")]
        public byte? BarBedenpntr { get; set; }

        [Column("BarRenkpntr")]
        public byte? BarRenkpntr { get; set; }

        [Column("BarBaglantitipi")]
        public byte? BarBaglantitipi { get; set; }

        /// <summary>
        /// Stored as text, unlike the Guid? in BarcodeModel, so copying between the two needs a
        /// conversion such as ToString or Guid.Parse.
        /// </summary>
        [Column("BarHarUid")]
        public string? BarHarUid { get; set; }

        [Column("BarAsortitanimkodu")]
        public string? BarAsortitanimkodu { get; set; }

        /// <summary>
        /// A plain DateTime, so a row saved without setting it stores DateTime.MinValue.
        /// </summary>
        [Column("LastSyncTime")]
        public DateTime LastSyncTime { get; set; }
    }

    [Table("Depots")]
    public class DepotEntity
    {
        /// <summary>
        /// The auto-increment Id is the key, not DepNo, so the same DepNo can appear in several
        /// rows and DepNo itself may be null.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        [Column("DepNo")]
        public int? DepNo { get; set; }

        [Column("DepAdi")]
        public string? DepAdi { get; set; }

        [Column("LastSyncTime")]
        public DateTime LastSyncTime { get; set; }
    }

    [Table("GonderilenVeriler")]
    public class GonderilenVerilerEntity
    {
        /// <summary>
        /// Auto-increment Id, so every saved record becomes a new row even when EvrakNo repeats.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [Column("Id")]
        public int Id { get; set; }
        
        [Column("EvrakNo")]
        public int EvrakNo { get; set; }
        
        [Column("DepoNo")]
        public int DepoNo { get; set; }
        
        [Column("DepoAdi")]
        public string DepoAdi { get; set; } = string.Empty;
        
        [Column("SayimTarihi")]
        public DateTime SayimTarihi { get; set; }
        
        [Column("GonderilmeTarihi")]
        public DateTime GonderilmeTarihi { get; set; }
        
        [Column("StokSayisi")]
        public int StokSayisi { get; set; }
        
        /// <summary>
        /// New rows default to the string Başarılı, and HataMesaji stays empty unless set.
        /// </summary>
        [Column("GonderimDurumu")]
        public string GonderimDurumu { get; set; } = "Başarılı";
        
        [Column("HataMesaji")]
        public string HataMesaji { get; set; } = string.Empty;
    }

    [Table("Inventories")]
    public class InventoryEntity
    {
        /// <summary>
        /// These attributes declare no foreign keys, so DepotId and UserId are not checked against
        /// other tables. EndDate stays null until set.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        [Column("InventoryName")]
        public string? InventoryName { get; set; }
        [Column("DepotId")]
        public int DepotId { get; set; }
        [Column("UserId")]
        public int UserId { get; set; }
        [Column("StartDate")]
        public DateTime StartDate { get; set; }
        [Column("EndDate")]
        public DateTime? EndDate { get; set; }
        [Column("Status")]
        public string? Status { get; set; }
        [Column("CreatedDate")]
        public DateTime CreatedDate { get; set; }
        [Column("LastModified")]
        public DateTime LastModified { get; set; }
    }

    [Table("InventoryItems")]
    public class InventoryItemEntity
    {
        /// <summary>
        /// InventoryId links an item to an Inventories row by value only. ExpectedQuantity is
        /// required while CountedQuantity, Difference, CountedDate and CountedBy are nullable, so
        /// an item can be stored before it is counted with those fields null.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        [Column("InventoryId")]
        public int InventoryId { get; set; }
        [Column("StockCode")]
        public string? StockCode { get; set; }
        [Column("Barcode")]
        public string? Barcode { get; set; }
        [Column("ExpectedQuantity")]
        public double ExpectedQuantity { get; set; }
        [Column("CountedQuantity")]
        public double? CountedQuantity { get; set; }
        [Column("Difference")]
        public double? Difference { get; set; }
        [Column("IsCounted")]
        public bool IsCounted { get; set; }
        [Column("CountedDate")]
        public DateTime? CountedDate { get; set; }
        [Column("CountedBy")]
        public int? CountedBy { get; set; }
        [Column("Notes")]
        public string? Notes { get; set; }
        [Column("CreatedDate")]
        public DateTime CreatedDate { get; set; }
        [Column("LastModified")]
        public DateTime LastModified { get; set; }
    }
}
