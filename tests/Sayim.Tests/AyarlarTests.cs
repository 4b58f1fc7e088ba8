/*
 * Drives the settings screen through Ortam's numbered screen commands and checks the screen, the
 * saved file and the database. The first test rejects an empty year, saves valid settings and sees
 * them refilled after a restart. The second compares the on-screen connection test with ApiService
 * called directly. The third checks that wiping the database needs a further confirmation after
 * Evet, Sil.
 */
using Sayim.Services;
using Xunit;

namespace Sayim.Tests;

public class AyarlarTests
{
    [Fact]
    public void Ayarlar_bos_alani_reddeder_kaydeder_ve_yeniden_baslatinca_geri_gelir()
    {
        using var ortam = new Ortam();
        ortam.Ac();
        ortam.Dokun("API Ayarları");
        // An empty year makes AyarlariYaz skip that field, so saving runs into the empty-year
        // check.
        ortam.AyarlariYaz(calismaYili: "");
        var ekran = ortam.Dokun("Ayarları Kaydet");
        Assert.Contains("Çalışma yılı boş olamaz.", ekran);

        ortam.Komut($"type {ortam.NumaraSonra("Çalışma Yılı")} 2026");
        Assert.Contains("Ayarlar başarıyla kaydedildi!", ortam.Dokun("Ayarları Kaydet"));
        Assert.StartsWith("=== Sayım - Giriş ===", ortam.Komut("Tamam"));

        // The file is read straight from the device folder Ortam gave the app, proving the values
        // reached disk.
        var json = File.ReadAllText(Path.Combine(ortam.CihazKlasoru, "api_settings.json"));
        Assert.Contains($"\"ApiUrl\": \"{ortam.Url}\"", json);
        Assert.Contains("\"CalismaYili\": \"2026\"", json);

        // Ac builds a new Phone on the same folder, which is a restart, so the fields must refill
        // from the saved file: URL, firma kodu 01 and year 2026.
        ortam.Ac();
        var ayarlar = ortam.Dokun("API Ayarları");
        Assert.Contains($"✎ {ortam.Url}", ayarlar);
        Assert.Contains("✎ 01", ayarlar);
        Assert.Contains("✎ 2026", ayarlar);
    }

    [Fact]
    public void Baglanti_testi_internet_adiminda_durur_api_adimi_sunucuyu_bulur()
    {
        using var ortam = new Ortam().AyarlarKayitli();
        ortam.Ac();
        ortam.Dokun("API Ayarları");
        var ekran = ortam.Dokun("Bağlantıyı Test Et");
        // The screen reports no internet, yet ApiService with the same saved URL below returns
        // true, so the on-screen test stops before its API step.
        Assert.Contains("İnternet bağlantısı yok!", ekran);

        var settings = new SettingsService();
        var api = new ApiService(new HttpClient(), settings);
        Assert.True(api.TestConnectionAsync().GetAwaiter().GetResult());

        var ayar = settings.GetSettings();
        ayar.ApiUrl = "http://127.0.0.1:1";
        settings.SaveSettingsAsync(ayar).GetAwaiter().GetResult();
        Assert.False(api.TestConnectionAsync().GetAwaiter().GetResult());
    }

    [Fact]
    public void Tum_veri_tabanini_sil_iki_onaydan_sonra_bosaltir_iptal_korur()
    {
        using var ortam = new Ortam().AyarlarKayitli();
        ortam.Ac();
        ortam.GirisYap();
        ortam.SayimBaslat();
        ortam.Barkod("8690000000011");
        ortam.Dokun("Ekle");
        ortam.Komut("back");
        ortam.Komut("back");
        ortam.Dokun("Verileri Gönder");
        ortam.Komut("Evet, Gönder");
        ortam.Komut("Tamam");
        ortam.SayimBaslat();
        ortam.Barkod("8690000000028");
        ortam.Dokun("Ekle");
        ortam.Komut("back");
        ortam.Komut("back");

        ortam.Dokun("Çıkış");
        ortam.Komut("Evet");
        ortam.Dokun("API Ayarları");
        var db = new SQLiteService();

        ortam.Dokun("Tüm Veri Tabanını Sil");
        ortam.Komut("İptal");
        // Cancelling at the first or second prompt must leave the five seeded stocks in place; the
        // upper-case EVET, SİL answer is what empties every table.
        Assert.Equal(5, db.GetStockCount());
        ortam.Dokun("Tüm Veri Tabanını Sil");
        ortam.Komut("Evet, Sil");
        ortam.Komut("İptal");
        Assert.Equal(5, db.GetStockCount());

        ortam.Dokun("Tüm Veri Tabanını Sil");
        ortam.Komut("Evet, Sil");
        Assert.Contains("başarıyla silindi", ortam.Komut("EVET, SİL"));
        Assert.Equal(0, db.GetStockCount());
        Assert.Equal(0, db.GetBarcodeCount());
        Assert.Equal(0, db.GetDepotCount());
        Assert.Empty(db.GetSayimSonuclariAsync().GetAwaiter().GetResult());
        Assert.Equal(0, db.GetGonderilenVeriSayisiAsync().GetAwaiter().GetResult());
    }
}
