/*
 * Covers the counting screens after login: depot choice, barcodes into the count form, quantity
 * checks, and editing or deleting lines. Menude gives each test an Ortam already logged in on the
 * menu. Results are checked on screen and through a fresh SQLiteService. Satirlar trims every
 * screen line so multi-line asserts do not depend on indentation or carriage returns.
 */
using Sayim.Services;
using Xunit;

namespace Sayim.Tests;

public class SayimTests
{
    private static Ortam Menude()
    {
        var ortam = new Ortam().AyarlarKayitli();
        ortam.Ac();
        ortam.GirisYap();
        return ortam;
    }

    [Fact]
    public void Sayim_baslat_kullanicinin_depolarini_listeler_arar_secer_ve_formu_acar()
    {
        using var ortam = Menude();
        var ekran = ortam.Dokun("Sayım Başlat");
        Assert.Contains("Merkez Depo", ekran);
        Assert.Contains("Şube Depo", ekran);
        Assert.DoesNotContain("Soğuk Hava Deposu", ekran);

        // Lower-case şube finds Şube Depo; as the single match it becomes the selection, and the
        // counter reads 1 of 2.
        ekran = ortam.Yaz("(Depo adı", "şube");
        Assert.DoesNotContain("Depo No: 1", ekran);
        Assert.Contains("1 / 2 depo gösteriliyor", ekran);
        Assert.Contains("Seçilen Depo: Şube Depo (No: 2)", ekran);
        ortam.Yaz("şube", "");
        ekran = Satirlar(ortam.Komut($"tap {ortam.Numara("▶")}"));
        Assert.Contains("Seçilen Depo: Merkez Depo (No: 1)", ekran);
        Assert.Contains("Depo No: 1\n✓", ekran);
        Assert.DoesNotContain("Depo No: 2\n✓", ekran);
        // The first numbered line after the Merkez Depo entry belongs to the next depot row, so
        // tapping it selects Şube Depo.
        ekran = ortam.Komut($"tap {ortam.NumaraSonra("Merkez Depo")}");
        Assert.Contains("Seçilen Depo: Şube Depo (No: 2)", ekran);

        var form = ortam.Dokun("Sayımı Başlat");
        Assert.StartsWith("=== Sayım Formu ===", form);
        Assert.Contains("Şube Depo\nEvrak:\n1\n", form.Replace("\r", ""));

        // Coming back from the form resets the choice to Merkez Depo, the first depot.
        ekran = Satirlar(ortam.Komut("back"));
        Assert.Contains("Seçilen Depo: Merkez Depo (No: 1)", ekran);
        Assert.Contains("Depo No: 1\n✓", ekran);
        Assert.DoesNotContain("Depo No: 2\n✓", ekran);
    }

    /// <summary>
    /// Removes carriage returns and the spaces around each line, so text like "Depo No: 1\n✓"
    /// matches whatever the indentation.
    /// </summary>
    private static string Satirlar(string ekran) => string.Join("\n", ekran.Replace("\r", "").Split('\n').Select(s => s.Trim()));

    [Fact]
    public void Barkod_miktar_penceresini_acar_ekle_satiri_kaydeder_ve_evrak_bitince_menuye_doner()
    {
        using var ortam = Menude();
        ortam.SayimBaslat();
        var popup = ortam.Barkod("8690000000028");
        Assert.Contains("Stok: Toz Şeker 5 Kg (STK002)", popup);
        Assert.Contains("KOLI\n4\nPALET\n80", popup.Replace("\r", ""));
        ortam.Miktar("3");
        var ekran = ortam.Dokun("Ekle");
        Assert.Contains("Kod: STK002\nMiktar: 3", ekran.Replace("\r", ""));

        var satir = Assert.Single(new SQLiteService().GetSayimSonuclariAsync().GetAwaiter().GetResult());
        Assert.Equal((1, 1, 1, "STK002", "8690000000028", 3d, DateTime.Today),
            (satir.SymEvrakno, satir.SymSatirno, satir.SymDepono, satir.SymStokkodu, satir.SymBarkod, satir.SymMiktar1, satir.SymTarihi));

        ortam.Dokun("Kaydet ve Gönder");
        Assert.Contains("Evrak başarıyla kaydedildi", ortam.Komut("Evet"));
        var menu = ortam.Komut("Tamam");
        Assert.Contains("Gönderilecek veri: 1", menu);
    }

    [Fact]
    public void Tartili_barkod_kendi_miktarini_hizli_ekle_biri_kaydeder_bilinmeyen_kod_reddedilir()
    {
        using var ortam = Menude();
        ortam.SayimBaslat();
        // This barcode brings its own quantity: the test expects STK003 added with 1.234 and no
        // quantity popup.
        var ekran = ortam.Barkod("2700001012345");
        Assert.DoesNotContain("Miktar Girişi", ekran);
        Assert.Contains("Kod: STK003\nMiktar: 1.234", ekran.Replace("\r", ""));

        // With the first checkbox ticked, a plain barcode is also added at once, with quantity 1.
        ortam.Dokun("[ ]");
        ekran = ortam.Barkod("8690000000011");
        Assert.DoesNotContain("Miktar Girişi", ekran);
        Assert.Contains("Kod: STK001\nMiktar: 1", ekran.Replace("\r", ""));

        ekran = ortam.Barkod("1234567");
        Assert.Contains("Barkod bulunamadı.", ekran);
        ortam.Komut("Tamam");
        Assert.Equal(2, new SQLiteService().GetSayimSonucuCountByEvrakNoAsync(1).GetAwaiter().GetResult());
    }

    [Fact]
    public void Miktara_okutulan_barkod_ve_sinir_ustu_miktar_reddedilir_son_gecerli_miktar_doner()
    {
        using var ortam = Menude();
        ortam.SayimBaslat();
        ortam.Barkod("8690000000011");
        ortam.Miktar("7");
        // A barcode typed into the quantity field is refused and the field goes back to the last
        // valid 7; 500001 is refused the same way with a message about the 500 limit.
        var ekran = ortam.Miktar("8690000000011");
        Assert.Contains("Miktar alanına barkod okutuldu.", ekran);
        Assert.Contains("✎ 7\n", ekran.Replace("\r", ""));
        ekran = ortam.Miktar("500001");
        Assert.Contains("Miktar 500", ekran);
        Assert.Contains("✎ 7\n", ekran.Replace("\r", ""));
        ortam.Miktar("2,5");
        Assert.Contains("Miktar: 2.5", ortam.Dokun("Ekle"));
    }

    [Fact]
    public void Stok_kodu_ayni_degerli_barkoddan_once_gelir()
    {
        using var ortam = Menude();
        ortam.SayimBaslat();
        // When a value matches both a stock code and a barcode, the lookup resolves it as the
        // stock code.
        Assert.Contains("Stok: Zeytinyağı 1 L (STK005)", ortam.Barkod("STK005"));
    }

    [Fact]
    public void Duzenle_satira_miktar_ekler_sil_onaydan_sonra_siler_arama_daraltir()
    {
        using var ortam = Menude();
        ortam.SayimBaslat();
        ortam.Barkod("8690000000011");
        ortam.Miktar("5");
        ortam.Dokun("Ekle");
        ortam.Barkod("8690000000042");
        ortam.Dokun("Ekle");

        var arama = ortam.Yaz("(🔍 Stok kodu", "çay");
        Assert.Contains("Çay 1 Kg", arama);
        Assert.DoesNotContain("Su 0,5 L", arama);
        ortam.Yaz("çay", "");

        // Tapping the action under the STK001 line reopens it; adding 4 to its 5 gives 9 without
        // creating a row.
        ortam.Komut($"tap {ortam.NumaraSonra("Kod: STK001")}");
        ortam.Miktar("4");
        var ekran = ortam.Dokun("Ekle");
        Assert.Contains("Kod: STK001\nMiktar: 9", ekran.Replace("\r", ""));
        var db = new SQLiteService();
        Assert.Equal(2, db.GetSayimSonucuCountByEvrakNoAsync(1).GetAwaiter().GetResult());

        // The delete action is taken to be the second numbered action after the STK004 line, one
        // past its edit action.
        var silNo = ortam.NumaraSonra("Kod: STK004") + 1;
        ortam.Komut($"tap {silNo}");
        ortam.Komut("Hayır");
        Assert.Equal(2, db.GetSayimSonucuCountByEvrakNoAsync(1).GetAwaiter().GetResult());
        ortam.Komut($"tap {silNo}");
        ekran = ortam.Komut("Evet");
        Assert.DoesNotContain("STK004", ekran);
        Assert.Contains("Satır:\n1\n", ekran.Replace("\r", ""));
        Assert.Equal(1, db.GetSayimSonucuCountByEvrakNoAsync(1).GetAwaiter().GetResult());
    }
}
