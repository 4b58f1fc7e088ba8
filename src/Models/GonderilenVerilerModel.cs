/*
 * Mirrors GonderilenVerilerEntity field for field without storage attributes and with the same
 * defaults: GonderimDurumu starts as Başarılı and HataMesaji starts empty.
 */
using System;

namespace Sayim.Models
{
    public class GonderilenVerilerModel
    {
        public int Id { get; set; }
        public int EvrakNo { get; set; }
        public string DepoAdi { get; set; } = string.Empty;
        public int DepoNo { get; set; }
        public DateTime SayimTarihi { get; set; }
        public DateTime GonderilmeTarihi { get; set; }
        public int StokSayisi { get; set; }
        public string GonderimDurumu { get; set; } = "Başarılı";
        public string HataMesaji { get; set; } = string.Empty;
    }
}
