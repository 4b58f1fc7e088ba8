/*
 * Checks sending end to end: count rows saved on the device go to the server, which writes the
 * rows it accepted to a file that the test reads back. The first test covers the normal path with
 * settings typed in the same run. The second stores a row for an unknown stock, sees it rejected
 * and kept, then adds that stock to the server's seed and sends again.
 */
using System.Text.Json.Nodes;
using Sayim.Models.Database;
using Sayim.Services;
using Xunit;

namespace Sayim.Tests;

public class GonderimTests
{
    [Fact]
    public void Gonderim_ayni_calismada_kaydedilen_adrese_gider_sunucu_satirlari_alir_gecmise_yazilir()
    {
        using var ortam = new Ortam();
        ortam.Ac();
        ortam.Dokun("API Ayarları");
        // Settings are typed and saved in this run instead of preloaded, so the send must use the
        // address saved just now.
        ortam.AyarlariYaz();
        ortam.Dokun("Ayarları Kaydet");
        ortam.Komut("Tamam");
        ortam.GirisYap();

        ortam.Dokun("Verileri Gönder");
        Assert.Contains("Gönderilecek veri bulunamadı.", ortam.Ekran);
        ortam.Komut("Tamam");

        ortam.SayimBaslat();
        ortam.Barkod("8690000000011");
        ortam.Miktar("6");
        ortam.Dokun("Ekle");
        ortam.Barkod("8690000000042");
        ortam.Dokun("Ekle");
        ortam.Komut("back");
        ortam.Komut("back");

        ortam.Dokun("Verileri Gönder");
        Assert.Contains("Toplam 2 adet sayım verisi bulundu.", ortam.Ekran);
        Assert.Contains("Tüm veriler başarıyla gönderildi!", ortam.Komut("Evet, Gönder"));
        Assert.Contains("Gönderilecek veri: 0", ortam.Komut("Tamam"));

        var alinan = JsonNode.Parse(File.ReadAllText(ortam.AlinanSayimlar))!.AsArray();
        Assert.Equal(2, alinan.Count);
        Assert.All(alinan, r => Assert.Equal(1001, (int)r!["SymEvrakno"]!));
        Assert.Equal(new[] { 1, 2 }, alinan.Select(r => (int)r!["SymSatirno"]!).Order());
        Assert.Contains(alinan, r => (string)r!["SymStokkodu"]! == "STK001" && (double)r!["SymMiktar1"]! == 6);
        // Rows that were sent no longer appear among the local count rows.
        Assert.Empty(new SQLiteService().GetSayimSonuclariAsync().GetAwaiter().GetResult());

        var gecmis = ortam.Dokun("Sayım Verilerini Aç").Replace("\r", "");
        Assert.Contains("Evrak No: 1001\nDepo: Merkez Depo\nBaşarılı\n2 stok", gecmis);
    }

    [Fact]
    public void Reddedilen_satir_yerelde_kalir_ve_sonraki_gonderimde_yeniden_gider()
    {
        using var ortam = new Ortam().AyarlarKayitli();
        ortam.Ac();
        ortam.GirisYap();
        var db = new SQLiteService();
        db.SaveSayimSonucuAsync(new SayimSonucuEntity
        {
            SymGuid = Guid.NewGuid().ToString(), SymEvrakno = 1, SymSatirno = 1, SymDepono = 1,
            SymTarihi = DateTime.Today, SymStokkodu = "STK009", SymMiktar1 = 2
        }).GetAwaiter().GetResult();

        ortam.Dokun("Verileri Gönder");
        var sonuc = ortam.Komut("Evet, Gönder");
        Assert.Contains("Stok bulunamadı: STK009", sonuc);
        Assert.Contains("Gönderilecek veri: 1", ortam.Komut("Tamam"));
        Assert.Single(db.GetGonderilmeyenSayimSonuclariAsync().GetAwaiter().GetResult());

        // The server is stopped while its seed file is edited, then started again on the same Url
        // so that it loads STK009 and accepts the row that is still pending.
        ortam.SunucuDurdur();
        var seed = JsonNode.Parse(File.ReadAllText(ortam.SeedYolu))!;
        seed["Stoklar"]!.AsArray().Add(new JsonObject { ["sto_kod"] = "STK009", ["sto_isim"] = "Yeni Stok" });
        File.WriteAllText(ortam.SeedYolu, seed.ToJsonString());
        ortam.SunucuBaslat();

        ortam.Dokun("Verileri Gönder");
        Assert.Contains("Tüm veriler başarıyla gönderildi!", ortam.Komut("Evet, Gönder"));
        Assert.Empty(db.GetGonderilmeyenSayimSonuclariAsync().GetAwaiter().GetResult());
        Assert.Contains("STK009", File.ReadAllText(ortam.AlinanSayimlar));
    }
}
