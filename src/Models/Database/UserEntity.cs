/*
 * Maps one row of the SQLite Users table; SQLite assigns Id on insert and sqlite-net writes it
 * back, so new objects are inserted with Id left at 0.
 */
using System;
using SQLite;

namespace Sayim.Models.Database
{
    /// <summary>
    /// SQLite'ta Users tablosundaki veri satırı
    /// </summary>
    [Table("Users")]
    public class UserEntity
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Column("KullaniciAdi")]
        public string KullaniciAdi { get; set; }

        [Column("Sifre")]
        public string Sifre { get; set; }

        // Mikro Kullanici Kodu
        [Column("MikroKullaniciNo")]
        public int? MikroKullaniciNo { get; set; }

        [Column("Aktif")]
        public bool Aktif { get; set; }

        [Column("DepolarStr")]
        public string DepolarStr { get; set; }

        [Column("OlusturmaTarihi")]
        public DateTime OlusturmaTarihi { get; set; }

        /// <summary>
        /// Nullable, unlike OlusturmaTarihi and LastSyncTime, which always store a value.
        /// </summary>
        [Column("SonGirisTarihi")]
        public DateTime? SonGirisTarihi { get; set; }

        // Veri güncellik takibi
        [Column("LastSyncTime")]
        public DateTime LastSyncTime { get; set; }
    }
}
