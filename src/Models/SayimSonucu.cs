/*
 * Defines a count row as plain properties, along with the response shape returned for it. Unlike
 * SayimSonucuEntity, SymGuid here is a Guid and SymCreateUser and SymLastupUser are strings, so
 * converting between the two means parsing or formatting those fields.
 */
using System;
using Newtonsoft.Json;

namespace Sayim.Models
{
    public class SayimSonucu
    {
        /// <summary>
        /// Stays Guid.Empty unless it is set.
        /// </summary>
        public Guid SymGuid { get; set; }
        public DateTime SymTarihi { get; set; }
        public int SymDepono { get; set; }
        public int SymEvrakno { get; set; }
        public int SymSatirno { get; set; }
        public string SymStokkodu { get; set; } = string.Empty;
        public string SymRafkodu { get; set; } = string.Empty;
        public string SymBarkod { get; set; } = string.Empty;
        public double SymMiktar1 { get; set; }
        public int SymBirimPntr { get; set; }
        public string SymCreateUser { get; set; } = string.Empty;
        public string SymLastupUser { get; set; } = string.Empty;
    }

    public class SayimSonucuResponse
    {
        public bool Basarili { get; set; }
        public string Mesaj { get; set; } = string.Empty;
        public int Result { get; set; }
        public Guid SymGuid { get; set; }
        
        // Geriye dönük uyumluluk için
        public bool IsSuccess => Basarili;
        public string Message => Mesaj;
    }
}
