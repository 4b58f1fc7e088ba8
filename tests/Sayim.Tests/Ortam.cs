using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Sayim.DeviceStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sayim.Tests;

/// <summary>
/// One test's world: the API server stand-in on 127.0.0.1 with its own copy of the seed, and the
/// app started on the device stand-in with its own data folder.
/// </summary>
public sealed class Ortam : IDisposable
{
    private WebApplication? _sunucu;

    public Ortam()
    {
        Klasor = Path.Combine(Path.GetTempPath(), "sayim-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(Klasor, "sunucu"));
        SeedYolu = Path.Combine(Klasor, "sunucu", "seed.json");
        File.Copy(Path.Combine(AppContext.BaseDirectory, "seed.json"), SeedYolu);
        var dinleyici = new TcpListener(IPAddress.Loopback, 0);
        dinleyici.Start();
        Port = ((IPEndPoint)dinleyici.LocalEndpoint).Port;
        dinleyici.Stop();
        SunucuBaslat();
    }

    public string Klasor { get; }
    public string CihazKlasoru => Path.Combine(Klasor, "cihaz");
    public string SeedYolu { get; }
    public int Port { get; }
    public string Url => $"http://127.0.0.1:{Port}";
    public string AlinanSayimlar => Path.Combine(Klasor, "sunucu", "alinan-sayimlar.json");
    public Phone Telefon { get; private set; } = null!;
    public string Ekran { get; private set; } = string.Empty;

    public void SunucuBaslat()
    {
        _sunucu = Sayim.ApiServer.SayimApiServer.Create(new[] { "--urls", Url, "--seed", SeedYolu });
        _sunucu.StartAsync().GetAwaiter().GetResult();
    }

    public void SunucuDurdur()
    {
        _sunucu?.StopAsync().GetAwaiter().GetResult();
        _sunucu = null;
    }

    /// <summary>The settings a user saved on an earlier run.</summary>
    public Ortam AyarlarKayitli()
    {
        Directory.CreateDirectory(CihazKlasoru);
        File.WriteAllText(Path.Combine(CihazKlasoru, "api_settings.json"),
            $"{{\"ApiUrl\":\"{Url}\",\"FirmaKodu\":\"01\",\"CalismaYili\":\"2026\",\"RememberedUserName\":\"\",\"RememberedPassword\":\"\",\"RememberMe\":false}}");
        return this;
    }

    /// <summary>Starts (or restarts) the app on the device stand-in.</summary>
    public string Ac()
    {
        Telefon = new Phone(CihazKlasoru);
        return Ekran = Telefon.Screen;
    }

    public string Komut(string komut) => Ekran = Telefon.Do(komut);

    /// <summary>Number of the first actionable line on screen that contains <paramref name="metin"/>.</summary>
    public int Numara(string metin)
    {
        foreach (var satir in Ekran.Split('\n'))
        {
            var m = Regex.Match(satir, @"\[(\d+)\] (.*)");
            if (m.Success && satir.Contains(metin)) return int.Parse(m.Groups[1].Value);
        }
        throw new Xunit.Sdk.XunitException($"Ekranda yok: {metin}\n{Ekran}");
    }

    /// <summary>Number of the first actionable line after the line that contains <paramref name="etiket"/>.</summary>
    public int NumaraSonra(string etiket)
    {
        var satirlar = Ekran.Split('\n');
        var i = Array.FindIndex(satirlar, s => s.Trim() == etiket);
        if (i < 0) i = Array.FindIndex(satirlar, s => s.Contains(etiket));
        for (i++; i > 0 && i < satirlar.Length; i++)
        {
            var m = Regex.Match(satirlar[i], @"\[(\d+)\]");
            if (m.Success) return int.Parse(m.Groups[1].Value);
        }
        throw new Xunit.Sdk.XunitException($"Ekranda yok: {etiket}\n{Ekran}");
    }

    public string Dokun(string metin) => Komut($"tap {Numara(metin)}");
    public string Yaz(string metin, string deger) => Komut($"type {Numara(metin)} {deger}");
    public string Barkod(string barkod) => Komut($"enter {NumaraSonra("📱 Barkod:")} {barkod}");
    public string Miktar(string miktar) => Komut($"type {NumaraSonra("Miktar:")} {miktar}");

    /// <summary>On the settings screen: fills in this server's address, firma kodu and çalışma yılı.</summary>
    public void AyarlariYaz(string calismaYili = "2026")
    {
        Komut($"type {NumaraSonra("API URL")} {Url}");
        Komut($"type {NumaraSonra("Firma Kodu")} 01");
        if (calismaYili.Length > 0) Komut($"type {NumaraSonra("Çalışma Yılı")} {calismaYili}");
    }

    /// <summary>Logs in from the login screen; the login syncs the data and opens the menu.</summary>
    public string GirisYap(string kullanici = "AHMET", string sifre = "1234")
    {
        Yaz("(Kullanıcı seçin", kullanici);
        Yaz("(Şifrenizi girin", sifre);
        return Dokun("GİRİŞ YAP");
    }

    /// <summary>From the menu: start a count on the first listed depot.</summary>
    public string SayimBaslat()
    {
        Dokun("Sayım Başlat");
        return Dokun("Sayımı Başlat");
    }

    public void Dispose()
    {
        SunucuDurdur();
    }
}
