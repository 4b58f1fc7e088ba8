/*
 * Follows a count that was saved but not sent. It appears on the count-data screen with its depot,
 * date and number of lines. Devam Et reopens it for more lines, Yenile shows the new total, and
 * Veri Gönder returns to the menu.
 */
using Sayim.Services;
using Xunit;

namespace Sayim.Tests;

public class SayimVerileriTests
{
    [Fact]
    public void Sayim_verileri_gonderilmeyen_evraklari_listeler_devam_et_formu_acar_veri_gonder_menuye_doner()
    {
        using var ortam = new Ortam().AyarlarKayitli();
        ortam.Ac();
        ortam.GirisYap();
        ortam.SayimBaslat();
        ortam.Barkod("8690000000011");
        ortam.Dokun("Ekle");
        // This barcode adds its line without a popup, so the document holds two lines when it is
        // saved.
        ortam.Barkod("2700001012345");
        ortam.Dokun("Kaydet ve Gönder");
        ortam.Komut("Evet");
        Assert.StartsWith("=== Kullanıcı:  AHMET ===", ortam.Komut("Tamam"));

        var liste = ortam.Dokun("Sayım Verilerini Aç").Replace("\r", "");
        Assert.Contains($"Evrak No: 1\nDepo: Merkez Depo\nTarih: {DateTime.Today:dd/MM/yyyy}\nSayılan Stok: 2 adet", liste);
        Assert.Contains("Henüz gönderilmiş veri bulunamadı", liste);

        var form = ortam.Dokun("Devam Et");
        Assert.Contains("Kod: STK001", form);
        Assert.Contains("Kod: STK003", form);
        ortam.Barkod("8690000000059");
        ortam.Dokun("Ekle");
        Assert.Equal(3, new SQLiteService().GetSayimSonucuCountByEvrakNoAsync(1).GetAwaiter().GetResult());

        ortam.Komut("back");
        Assert.Contains("Sayılan Stok: 3 adet", ortam.Dokun("Yenile"));
        Assert.StartsWith("=== Kullanıcı:  AHMET ===", ortam.Dokun("Veri Gönder"));
    }
}
