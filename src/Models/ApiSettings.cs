namespace Sayim.Models
{
    /// <summary>
    /// api_settings.json içeriği: API adresi, firma kodu, çalışma yılı ve hatırlanan giriş.
    /// </summary>
    public class ApiSettings
    {
        public string ApiUrl { get; set; } = string.Empty;
        public string FirmaKodu { get; set; } = string.Empty;
        public string CalismaYili { get; set; } = string.Empty;
        public string RememberedUserName { get; set; } = string.Empty;
        public string RememberedPassword { get; set; } = string.Empty;
        public bool RememberMe { get; set; }
    }
}
