/*
 * Starts the app with no saved settings and checks that it opens on the login form with empty user
 * and password fields.
 */
using Xunit;

namespace Sayim.Tests;

public class BaslangicTests
{
    [Fact]
    public void Uygulama_giris_ekraninda_acilir()
    {
        using var ortam = new Ortam();
        var ekran = ortam.Ac();

        Assert.StartsWith("=== Sayım - Giriş ===", ekran);
        Assert.Contains("✎ (Kullanıcı seçin veya yazın)", ekran);
        Assert.Contains("✎ (Şifrenizi girin)", ekran);
        Assert.Contains("(GİRİŞ YAP)", ekran);
    }
}
