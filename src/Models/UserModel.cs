/*
 * Holds one user record as plain properties. The depot list stays a single string that callers
 * split themselves, MikroKullaniciNo may be null, and SonGirisTarihi stays null until a login time
 * is set.
 */
using Newtonsoft.Json;
using System;

namespace Sayim.Models
{
    public class UserModel
    {
        public int Id { get; set; }
        public string KullaniciAdi { get; set; } = string.Empty;
        public string Sifre { get; set; } = string.Empty;
        public string DepolarStr { get; set; } = string.Empty; // Virgülle ayrılmış depo listesi
        public int? MikroKullaniciNo { get; set; } // Mikro'dan gelen kullanıcı numarası
        public bool Aktif { get; set; }
        public DateTime OlusturmaTarihi { get; set; }
        public DateTime? SonGirisTarihi { get; set; }
    }
}
