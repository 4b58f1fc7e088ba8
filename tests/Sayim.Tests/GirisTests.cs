/*
 * Exercises login and what follows it: field checks, the user picker, data refresh, logout and the
 * server's login rules. Each test builds a fresh Ortam, mostly with settings preloaded by
 * AyarlarKayitli, and reaches the menu through GirisYap as AHMET with 1234. Services are created
 * directly in the tests to read what the app stored or what the server answers.
 */
using Sayim.Models;
using Sayim.Services;
using Xunit;

namespace Sayim.Tests;

public class GirisTests
{
    [Fact]
    public void Giris_bos_alanlari_ve_yanlis_sifreyi_reddeder_dogru_giris_esitler_ve_menuyu_acar()
    {
        using var ortam = new Ortam().AyarlarKayitli();
        ortam.Ac();
        // The user name is checked first, the password next, and a wrong password is reported only
        // once both fields are filled.
        Assert.Contains("Kullanıcı adı boş olamaz.", ortam.Dokun("GİRİŞ YAP"));
        ortam.Yaz("(Kullanıcı seçin", "AHMET");
        Assert.Contains("Şifre boş olamaz.", ortam.Dokun("GİRİŞ YAP"));
        ortam.Yaz("(Şifrenizi girin", "0000");
        Assert.Contains("Şifre hatalı.", ortam.Dokun("GİRİŞ YAP"));

        // The password input is found through its label, as its placeholder is gone once 0000 has
        // been typed.
        ortam.Komut($"type {ortam.NumaraSonra("Şifre")} 1234");
        // Ticks the login screen's first empty checkbox; after the restart below, the user and a
        // masked password come back with the box ticked.
        ortam.Dokun("[ ]");
        var menu = ortam.Dokun("GİRİŞ YAP");
        Assert.StartsWith("=== Kullanıcı:  AHMET ===", menu);

        // Login stored the seed data: four users, three depots, five stocks and six barcodes, and
        // no stored user keeps the password as the plain 1234.
        var db = new SQLiteService();
        Assert.Equal(4, db.GetUserCount());
        Assert.DoesNotContain(db.GetUsersAsync().GetAwaiter().GetResult(), u => u.Sifre == "1234");
        Assert.Equal(3, db.GetDepotCount());
        Assert.Equal(5, db.GetStockCount());
        Assert.Equal(6, db.GetBarcodeCount());

        var yeniden = ortam.Ac();
        Assert.Contains("✎ AHMET", yeniden);
        Assert.Contains("✎ ••••", yeniden);
        Assert.Contains("[x]", yeniden);
    }

    [Fact]
    public void Kullanici_secimi_aktifleri_listeler_arar_secer_manuel_ve_iptal_alani_korur()
    {
        using var ortam = new Ortam().AyarlarKayitli();
        ortam.Ac();
        ortam.GirisYap();
        ortam.Dokun("Çıkış");
        ortam.Komut("Evet");

        // The picker leaves out MEHMET, the user the server test below reports as not active.
        var liste = ortam.Dokun("👥");
        Assert.Contains("AHMET", liste);
        Assert.Contains("AYSE", liste);
        Assert.Contains("ZEYNEP", liste);
        Assert.DoesNotContain("MEHMET", liste);

        var arama = ortam.Yaz("(Kullanıcı ara", "3");
        Assert.Contains("ZEYNEP", arama);
        Assert.Contains("AYSE", arama);
        Assert.DoesNotContain("AHMET", arama);

        // Tapping the first ▶ in the narrowed list puts AYSE into the user field.
        ortam.Komut($"tap {ortam.Numara("▶")}");
        Assert.Contains("✎ AYSE", ortam.Ekran);

        // Closing the picker with Manuel Giriş or İptal must keep the name chosen before.
        ortam.Dokun("👥");
        Assert.Contains("✎ AYSE", ortam.Dokun("Manuel Giriş"));
        ortam.Dokun("👥");
        Assert.Contains("✎ AYSE", ortam.Dokun("İptal"));
    }

    [Fact]
    public void Veri_guncelleme_tumunu_ve_tek_tek_tablolari_doldurur()
    {
        using var ortam = new Ortam().AyarlarKayitli();
        ortam.Ac();
        ortam.GirisYap();
        var db = new SQLiteService();
        // Emptying the tables first makes each count below prove that its own update button
        // refilled that table.
        db.ClearAllDataAsync().GetAwaiter().GetResult();

        ortam.Dokun("Verileri Güncelle");
        Assert.Contains("Kullanıcılar başarıyla güncellendi!", ortam.Dokun("Kullanıcıları Güncelle"));
        ortam.Komut("Tamam");
        Assert.Equal(4, db.GetUserCount());
        Assert.Contains("Depolar başarıyla güncellendi!", ortam.Dokun("Depoları Güncelle"));
        ortam.Komut("Tamam");
        Assert.Equal(3, db.GetDepotCount());
        Assert.Contains("Stoklar başarıyla güncellendi!", ortam.Dokun("Stokları Güncelle"));
        ortam.Komut("Tamam");
        Assert.Equal(5, db.GetStockCount());
        Assert.Contains("Barkodlar başarıyla güncellendi!", ortam.Dokun("Barkodları Güncelle"));
        ortam.Komut("Tamam");
        Assert.Equal(6, db.GetBarcodeCount());

        db.ClearAllDataAsync().GetAwaiter().GetResult();
        // The all-in-one update shows its summary after Tamam: per-table counts and today's date
        // as the last update.
        ortam.Dokun("(Tüm Verileri Güncelle)");
        var ekran = ortam.Komut("Tamam");
        Assert.Contains("👥 Kullanıcılar\n4", ekran.Replace("\r", ""));
        Assert.Contains("📦 Stoklar\n5", ekran.Replace("\r", ""));
        Assert.Contains("🏷️ Barkodlar\n6", ekran.Replace("\r", ""));
        Assert.Contains($"Son güncelleme: {DateTime.Now:dd.MM.yyyy}", ekran);
    }

    [Fact]
    public void Cikis_onaydan_sonra_yeni_giris_ekranini_acar()
    {
        using var ortam = new Ortam().AyarlarKayitli();
        ortam.Ac();
        ortam.GirisYap();
        // Hayır keeps the menu open; Evet opens a new login screen.
        ortam.Dokun("Çıkış");
        Assert.StartsWith("=== Kullanıcı:  AHMET ===", ortam.Komut("Hayır"));
        ortam.Dokun("Çıkış");
        var giris = ortam.Komut("Evet");
        Assert.StartsWith("=== Sayım - Giriş ===", giris);
        Assert.Contains("(GİRİŞ YAP)", giris);
    }

    [Fact]
    public void Sunucu_girisi_sadece_aktif_kullaniciya_dogru_sifre_firma_ve_yilla_verir()
    {
        using var ortam = new Ortam().AyarlarKayitli();
        ortam.Ac();
        var settings = new SettingsService();
        var api = new ApiService(new HttpClient(), settings);
        LoginResponse Giris(string kullanici, string sifre) => api.LoginAsync(kullanici, sifre).GetAwaiter().GetResult();

        // Against the seed, AYSE with 4321 succeeds, while an unknown name and the inactive MEHMET
        // each fail with their own message.
        Assert.True(Giris("AYSE", "4321").IsSuccess);
        Assert.Equal("Kullanıcı bulunamadı.", Giris("YOK", "1").Message);
        Assert.Equal("Kullanıcı aktif değil.", Giris("MEHMET", "1111").Message);

        // Firma kodu and çalışma yılı are checked as well: firma 99, then firma 01 with year 2020,
        // each make the valid AYSE login fail with a message naming that field.
        var ayar = settings.GetSettings();
        ayar.FirmaKodu = "99";
        settings.SaveSettingsAsync(ayar).GetAwaiter().GetResult();
        var firma = Giris("AYSE", "4321");
        Assert.False(firma.IsSuccess);
        Assert.Contains("Firma kodu", firma.Message);

        ayar.FirmaKodu = "01";
        ayar.CalismaYili = "2020";
        settings.SaveSettingsAsync(ayar).GetAwaiter().GetResult();
        var yil = Giris("AYSE", "4321");
        Assert.False(yil.IsSuccess);
        Assert.Contains("Çalışma yılı", yil.Message);
    }
}
