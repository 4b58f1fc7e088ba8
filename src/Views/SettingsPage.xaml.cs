/*
 * Backs the settings screen: it fills three entry fields from the stored API settings, validates
 * and saves them, runs a staged connection test, and wipes the local database after two
 * confirmations. The constructor starts loading without waiting for it, so _currentSettings begins
 * as an empty ApiSettings and is replaced once the load finishes. Save edits that shared object,
 * persists it and passes its URL to ApiService, while the connection test saves a separate object
 * built from the fields. Load and save errors appear in an inline error card, the test reports
 * through its own label, and delete uses alerts.
 */
using Sayim.Services;
using Sayim.Models;

namespace Sayim.Views;

public partial class SettingsPage : ContentPage
{
    private readonly SettingsService _settingsService;
    private readonly ApiService _apiService;
    private readonly SQLiteService _sqliteService;
    /// <summary>
    /// Set to a fresh ApiSettings in the constructor so it is never null, even if Save runs before
    /// LoadSettings finishes; after loading it holds the stored object, which Save changes in
    /// place.
    /// </summary>
    private ApiSettings _currentSettings;

    public SettingsPage(SettingsService settingsService, ApiService apiService, SQLiteService sqliteService)
    {
        InitializeComponent();
        _settingsService = settingsService;
        _apiService = apiService;
        _sqliteService = sqliteService;
        _currentSettings = new ApiSettings();
        // Not awaited, so the constructor returns before loading completes and the entries stay
        // empty until the service answers.
        LoadSettings();
    }

    /// <summary>
    /// This is async void because the constructor starts it, so any exception, including one from
    /// the service, is caught here and shown in the error card instead of escaping.
    /// </summary>
    private async void LoadSettings()
    {
        try
        {
            _currentSettings = await _settingsService.LoadSettingsAsync();
            ApiUrlEntry.Text = _currentSettings.ApiUrl;
            FirmaKoduEntry.Text = _currentSettings.FirmaKodu;
            CalismaYiliEntry.Text = _currentSettings.CalismaYili;
        }
        catch (Exception ex)
        {
            ShowErrorMessage($"Ayarlar yüklenirken hata: {ex.Message}");
        }
    }

    private async void OnSaveClicked(object sender, EventArgs e)
    {
        // The three fields are checked in order and the method stops at the first blank one, so
        // only one message shows at a time; a field holding only spaces counts as blank.
        try
        {
            // Basit validation
            if (string.IsNullOrWhiteSpace(ApiUrlEntry.Text))
            {
                ShowErrorMessage("API URL boş olamaz.");
                return;
            }

            if (string.IsNullOrWhiteSpace(FirmaKoduEntry.Text))
            {
                ShowErrorMessage("Firma kodu boş olamaz.");
                return;
            }

            if (string.IsNullOrWhiteSpace(CalismaYiliEntry.Text))
            {
                ShowErrorMessage("Çalışma yılı boş olamaz.");
                return;
            }

            // Ayarları güncelle
            _currentSettings.ApiUrl = ApiUrlEntry.Text.Trim();
            // Each value is trimmed before it is stored, so an entry of " X1 " is kept as "X1".
            _currentSettings.FirmaKodu = FirmaKoduEntry.Text.Trim();
            _currentSettings.CalismaYili = CalismaYiliEntry.Text.Trim();

            // Kaydet
            await _settingsService.SaveSettingsAsync(_currentSettings);
            // Gönderim çağrıları adresi ApiService kurulurken alır: kaydedilen adresi ona da ver
            _apiService.SetBaseUrl(_currentSettings.ApiUrl);
            
            // The method returns to the root page only after the user dismisses this alert; a
            // failure in saving, setting the URL or navigating goes to the catch and shows the
            // error card.
            await DisplayAlert("Başarılı", "Ayarlar başarıyla kaydedildi!", "Tamam");
            
            // Ana sayfaya dön
            await Navigation.PopToRootAsync();
        }
        catch (Exception ex)
        {
            ShowErrorMessage($"Ayarlar kaydedilirken hata: {ex.Message}");
        }
    }

    private async void OnTestConnectionClicked(object sender, EventArgs e)
    {
        try
        {
            // The indicator is shown and the button disabled so a second test cannot start while
            // one runs; the finally block restores both on every exit, including the early returns
            // below.
            TestLoadingIndicator.IsVisible = true;
            TestLoadingIndicator.IsRunning = true;
            TestConnectionButton.IsEnabled = false;
            TestResultLabel.IsVisible = false;

            // Form validasyonu
            if (string.IsNullOrWhiteSpace(ApiUrlEntry.Text))
            {
                // Only the URL is required for the test, and a blank company code or year is saved
                // as an empty string below.
                TestResultLabel.IsVisible = true;
                TestResultLabel.Text = "❌ API URL boş olamaz!";
                TestResultLabel.TextColor = Colors.Red;
                return;
            }

            // 1. İnternet bağlantısı testi
            TestResultLabel.IsVisible = true;
            TestResultLabel.Text = "🌐 İnternet bağlantısı kontrol ediliyor...";
            TestResultLabel.TextColor = Colors.Orange;

            if (!await _apiService.TestInternetConnectionAsync())
            {
                TestResultLabel.Text = "❌ İnternet bağlantısı yok! Lütfen internet bağlantınızı kontrol edin.";
                TestResultLabel.TextColor = Colors.Red;
                return;
            }

            TestResultLabel.Text = "✅ İnternet bağlantısı başarılı!";
            TestResultLabel.TextColor = Colors.Green;
            // Waits two seconds so the internet success message stays readable before the label
            // moves to the API stage.
            await Task.Delay(2000);

            // 2. API bağlantısı testi
            TestResultLabel.Text = "🔗 API bağlantısı test ediliyor...";
            TestResultLabel.TextColor = Colors.Orange;

            // Mevcut ayarları kaydet (test edebilmek için)
            var tempSettings = new ApiSettings
            {
                ApiUrl = ApiUrlEntry.Text.Trim(),
                FirmaKodu = FirmaKoduEntry.Text?.Trim() ?? string.Empty,
                CalismaYili = CalismaYiliEntry.Text?.Trim() ?? string.Empty
            };

            // The form values are written to the settings store before the API test, so they
            // remain saved even if Save is never pressed, and _currentSettings is not changed by
            // this.
            await _settingsService.SaveSettingsAsync(tempSettings);

            // API testini çalıştır
            if (await _apiService.TestConnectionAsync())
            {
                TestResultLabel.Text = "✅ Bağlantı başarılı! İnternet ✓ API ✓ Kullanıcılar endpoint'i çalışıyor.";
                TestResultLabel.TextColor = Colors.Green;
            }
            else
            {
                TestResultLabel.Text = "❌ API bağlantısı başarısız! İnternet ✓ API ✗";
                TestResultLabel.TextColor = Colors.Red;
            }
        }
        catch (Exception ex)
        {
            // Visibility is set again so the error shows whichever stage threw.
            TestResultLabel.IsVisible = true;
            TestResultLabel.Text = $"❌ Test hatası: {ex.Message}";
            TestResultLabel.TextColor = Colors.Red;
        }
        finally
        {
            TestLoadingIndicator.IsVisible = false;
            TestLoadingIndicator.IsRunning = false;
            TestConnectionButton.IsEnabled = true;
        }
    }

    /// <summary>
    /// The error and success cards exclude each other: showing one hides the other.
    /// </summary>
    private void ShowErrorMessage(string message)
    {
        ErrorMessageLabel.Text = message;
        ErrorMessageCard.IsVisible = true;
        SuccessMessageCard.IsVisible = false;
    }

    /// <summary>
    /// Works like ShowErrorMessage, but for the success card.
    /// </summary>
    private void ShowSuccessMessage(string message)
    {
        SuccessMessageLabel.Text = message;
        SuccessMessageCard.IsVisible = true;
        ErrorMessageCard.IsVisible = false;
    }

    private async void OnDeleteAllDataClicked(object sender, EventArgs e)
    {
        try
        {
            // İlk onay
            var firstConfirm = await DisplayAlert(
                "⚠️ Uyarı", 
                "Tüm veri tabanı verileri silinecek!\n\nBu işlem geri alınamaz!\n\nDevam etmek istediğinizden emin misiniz?", 
                "Evet, Sil", 
                "İptal");

            // Cancelling either prompt returns before the button is changed; the finally block
            // still runs and only rewrites the button's usual text.
            if (!firstConfirm)
                return;

            // İkinci onay
            var secondConfirm = await DisplayAlert(
                "🚨 Son Uyarı", 
                "TÜM VERİLER SİLİNECEK!\n\nStoklar, sayım verileri, ayarlar - her şey silinecek!\n\nSon kez emin misiniz?", 
                "EVET, SİL", 
                "İptal");

            if (!secondConfirm)
                return;

            // Butonu devre dışı bırak
            DeleteAllDataButton.IsEnabled = false;
            DeleteAllDataButton.Text = "🗑️ Siliniyor...";

            // Veri tabanını sil
            await _sqliteService.DeleteAllTablesAsync();

            // Shown only if DeleteAllTablesAsync completes without throwing; a failure goes to the
            // catch, which reports it in an alert rather than the inline error card.
            await DisplayAlert(
                "✅ Başarılı", 
                "Tüm veri tabanı verileri başarıyla silindi!\n\nUygulama yeniden başlatılacak.", 
                "Tamam");
        }
        catch (Exception ex)
        {
            await DisplayAlert(
                "❌ Hata", 
                $"Veri tabanı silinirken hata oluştu:\n\n{ex.Message}", 
                "Tamam");
        }
        finally
        {
            // Butonu tekrar aktif et
            DeleteAllDataButton.IsEnabled = true;
            // Restored after success, failure and cancel alike, so the button is usable again on
            // every path.
            DeleteAllDataButton.Text = "🗑️ Tüm Veri Tabanını Sil";
        }
    }
}
