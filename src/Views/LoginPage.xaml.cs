/*
 * Runs the login screen. The constructor starts loading the local user list and the saved login
 * details without waiting for either. The login handler checks the entries and calls the API. It
 * then finds the matching user, first in SQLite and then in the API's user list, and records that
 * user as current. After saving the login details it opens DataSyncPage and waits for its
 * automatic sync. The sync helpers at the end fetch users and depots together, then stocks, then
 * barcodes, and each one swallows its own errors.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Sayim.Models;
using Sayim.Models.Database;
using Sayim.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Sayim.Views;

public partial class LoginPage : ContentPage
{
    private readonly ApiService _apiService;
    private readonly SettingsService _settingsService;
    private readonly SQLiteService _sqliteService;
    private readonly UserService _userService;
    /// <summary>
    /// Replaced as a whole by LoadSavedLoginInfo, and its fields are overwritten from the entries
    /// on every login attempt.
    /// </summary>
    private LoginModel _loginModel;
    /// <summary>
    /// The field is reassigned rather than filled, so a selection page opened before the SQLite
    /// load finishes receives the earlier empty list.
    /// </summary>
    private List<UserModel> _availableUsers;

    /// <summary>
    /// Both loads are async void, so the constructor returns before their results reach the fields
    /// and entries.
    /// </summary>
    public LoginPage(
        ApiService apiService,
        SettingsService settingsService,
        SQLiteService sqliteService,
        UserService userService)
    {
        InitializeComponent();

        _apiService = apiService;
        _settingsService = settingsService;
        _sqliteService = sqliteService;
        _userService = userService;
        _loginModel = new LoginModel();
        _availableUsers = new List<UserModel>();

        // Kullanıcı listesini yükle
        LoadUsersAsync();

        // Kayıtlı giriş bilgilerini yükle
        LoadSavedLoginInfo();
    }

    /// <summary>
    /// The login button is disabled while the API call, the user lookup and the whole sync page
    /// run. It is re-enabled only after RunAutoSyncAndGoToMenu returns or something throws.
    /// </summary>
    private async void OnLoginClicked(object sender, EventArgs e)
    {
        try
        {
            // Validation
            if (string.IsNullOrWhiteSpace(UserNameEntry.Text))
            {
                // Validation returns still pass through finally, which only puts the button back
                // into its idle state.
                ShowErrorMessage("Kullanıcı adı boş olamaz.");
                return;
            }

            if (string.IsNullOrWhiteSpace(PasswordEntry.Text))
            {
                ShowErrorMessage("Şifre boş olamaz.");
                return;
            }

            ShowLoading(true);

            // Login model'ini güncelle
            _loginModel.UserName = UserNameEntry.Text.Trim();
            _loginModel.Password = PasswordEntry.Text;
            _loginModel.RememberMe = RememberMeCheckBox.IsChecked;

            // API'ye login isteği gönder
            var loginResponse = await _apiService.LoginAsync(_loginModel.UserName, _loginModel.Password);

            if (loginResponse.IsSuccess)
            {
                // Kullanıcı bilgilerini global nesneye kaydet
                var users = await _sqliteService.GetUsersAsync();
                // The string == comparison is ordinal and case-sensitive, so "Ali" does not match
                // "ali".
                var matchedUser = users.FirstOrDefault(u => u.KullaniciAdi == _loginModel.UserName);
                // İlk girişte yerel kullanıcı tablosu henüz boş: kullanıcıyı API'nin listesinden al
                matchedUser ??= (await _apiService.GetUsersAsync()).FirstOrDefault(u => u.KullaniciAdi == _loginModel.UserName);

                // If neither source knows the name, no current user is set, but the login details
                // are still saved and navigation continues.
                if (matchedUser != null)
                {
                    // Copies the account fields and stamps the creation, last-login and last-sync
                    // times with the same local time.
                    var userEntity = new UserEntity
                    {
                        KullaniciAdi = matchedUser.KullaniciAdi,
                        Sifre = matchedUser.Sifre,
                        DepolarStr = matchedUser.DepolarStr,
                        MikroKullaniciNo = matchedUser.MikroKullaniciNo,
                        Aktif = matchedUser.Aktif,
                        OlusturmaTarihi = DateTime.Now,
                        SonGirisTarihi = DateTime.Now,
                        LastSyncTime = DateTime.Now
                    };
                    _userService.SetCurrentUser(userEntity);
                }

                // Başarılı giriş - Login bilgilerini kaydet
                await _settingsService.SaveLoginInfoAsync(_loginModel.UserName, _loginModel.Password, _loginModel.RememberMe);

                // DataSyncPage'e yönlendir ve veri senkronizasyonu başlat
                ShowSuccessMessage("Giriş başarılı! Veri güncelleme ekranına yönlendiriliyor...");
                
                // The sync page shares this page's service instances, so data it writes to SQLite
                // is what GetUsersAsync reads on the next login.
                var dataSyncPage = new DataSyncPage(_apiService, _settingsService, _sqliteService);
                await Navigation.PushAsync(dataSyncPage);
                
                // DataSyncPage'i otomatik başlat ve tamamlanınca menüye yönlendir
                await dataSyncPage.RunAutoSyncAndGoToMenu(_userService);
            }
            else
            {
                // Shows the API's own message, and the card stays visible because nothing in this
                // page hides it again.
                ShowErrorMessage(loginResponse.Message);
            }
        }
        catch (Exception ex)
        {
            // Also catches failures from navigation and from the sync run, and shows them in the
            // same error card.
            ShowErrorMessage($"Giriş yapılırken bir hata oluştu: {ex.Message}");
        }
        finally
        {
            ShowLoading(false);
        }
    }

    private async void OnSettingsClicked(object sender, EventArgs e)
    {
        try
        {
            await Navigation.PushAsync(new SettingsPage(_settingsService, _apiService, _sqliteService));
        }
        catch (Exception ex)
        {
            ShowErrorMessage($"Ayarlar sayfası açılırken hata: {ex.Message}");
        }
    }

    private void ShowLoading(bool isLoading)
    {
        LoadingIndicator.IsVisible = isLoading;
        LoadingIndicator.IsRunning = isLoading;
        // The caption and the enabled state switch together, so the button can never show the busy
        // text while it is still clickable.
        LoginButton.IsEnabled = !isLoading;

        if (isLoading)
        {
            LoginButton.Text = "Giriş yapılıyor...";
        }
        else
        {
            LoginButton.Text = "GİRİŞ YAP";
        }
    }

    private void ShowErrorMessage(string message)
    {
        ErrorMessageLabel.Text = message;
        ErrorMessageCard.IsVisible = true;
    }

    /// <summary>
    /// The message appears only when the page content is a ScrollView that wraps a StackLayout.
    /// With any other layout the call does nothing.
    /// </summary>
    private void ShowSuccessMessage(string message)
    {
        // Geçici success label ekle
        var successLabel = new Label
        {
            Text = message,
            TextColor = Colors.Green,
            FontSize = 14,
            HorizontalOptions = LayoutOptions.Center
        };

        // Ana stack layout'a success mesajını ekle
        if (Content is ScrollView scrollView &&
            scrollView.Content is StackLayout mainLayout)
        {
            mainLayout.Children.Add(successLabel);

            // 3 saniye sonra kaldır
            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
            {
                mainLayout.Children.Remove(successLabel);
                // Returning false makes the timer fire only once, so the label is removed about
                // three seconds after it was added.
                return false;
            });
        }
    }

    /// <summary>
    /// Any failure leaves an empty list, so the selection page always receives a non-null
    /// collection.
    /// </summary>
    private async void LoadUsersAsync()
    {
        try
        {
            _availableUsers = await _sqliteService.GetUsersAsync();
        }
        catch (Exception)
        {
            _availableUsers = new List<UserModel>();
        }
    }

    /// <summary>
    /// The Disappearing handler is attached after the push and runs whenever the picker closes. A
    /// chosen user fills both the entry and the model, and manual entry only moves focus to the
    /// field.
    /// </summary>
    private async void OnUserSelectClicked(object sender, EventArgs e)
    {
        try
        {
            // Kullanıcı seçim sayfasına git
            var userSelectionPage = new UserSelectionPage(_availableUsers);

            // Sayfa popup olarak açılacak
            await Navigation.PushAsync(userSelectionPage);

            // Sayfa kapandığında seçilen değeri al
            userSelectionPage.Disappearing += async (s, args) =>
            {
                if (userSelectionPage.SelectedUser != null)
                {
                    // Liste seçimi yapıldı
                    UserNameEntry.Text = userSelectionPage.SelectedUser.KullaniciAdi;
                    _loginModel.UserName = userSelectionPage.SelectedUser.KullaniciAdi;
                }
                else if (userSelectionPage.IsManualEntry)
                {
                    // Manuel giriş yapılacak, entry'ye focus ver
                    UserNameEntry.Focus();
                }
            };
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Kullanıcı seçimi sırasında hata: {ex.Message}", "Tamam");
        }
    }

    private void OnUserNameFocused(object sender, FocusEventArgs e)
    {
    }



    /// <summary>
    /// The loaded model replaces _loginModel. If loading throws, the entries and the old model keep
    /// their current values.
    /// </summary>
    private async void LoadSavedLoginInfo()
    {
        try
        {
            _loginModel = await _settingsService.LoadLoginInfoAsync();

            UserNameEntry.Text = _loginModel.UserName;
            PasswordEntry.Text = _loginModel.Password;
            RememberMeCheckBox.IsChecked = _loginModel.RememberMe;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Giriş sonrası otomatik veri senkronizasyonu yapar
    /// </summary>
    private async Task PerformAutoDataSync()
    {
        // Users and depots have no dependency on each other, so they run together. Stocks wait for
        // depots and barcodes wait for stocks. Because every Sync method catches its own
        // exceptions, WhenAll never faults, later steps still run after an earlier failure, and
        // the last sync time is written either way.
        try
        {
            var stopwatch = Stopwatch.StartNew();

            // Paralel olarak tüm verileri çek ve kaydet
            var syncTasks = new List<Task>();

            // Kullanıcıları senkronize et
            syncTasks.Add(SyncUsers());

            // Depoları senkronize et
            syncTasks.Add(SyncDepots());

            // Tüm görevleri paralel olarak çalıştır
            await Task.WhenAll(syncTasks);

            // Stokları senkronize et (Depolardan sonra çalışmalı)
            await SyncStocks();

            // Barkodları senkronize et (Stoklardan sonra çalışmalı)
            await SyncBarcodes();

            // Son senkronizasyon zamanını kaydet
            await _sqliteService.SetLastSyncTimeAsync(DateTime.Now);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Kullanıcıları senkronize eder
    /// </summary>
    private async Task SyncUsers()
    {
        // Whatever the API returns is handed straight to SQLite. Errors are swallowed so the
        // surrounding sequence continues.
        try
        {
            var users = await _apiService.GetUsersAsync();
            await _sqliteService.SaveUsersAsync(users);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Depoları senkronize eder
    /// </summary>
    private async Task SyncDepots()
    {
        try
        {
            // The depot list is stored before stocks are requested, which is why
            // PerformAutoDataSync awaits this first.
            var depots = await _apiService.GetDepotsAsync();
            await _sqliteService.SaveDepotsAsync(depots);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Stokları senkronize eder
    /// </summary>
    private async Task SyncStocks()
    {
        try
        {
            // Runs only after the depot step has finished or failed.
            var stocks = await _apiService.GetStocksAsync();
            await _sqliteService.SaveStocksAsync(stocks);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Barkodları senkronize eder
    /// </summary>
    private async Task SyncBarcodes()
    {
        try
        {
            // The last step of the chain. A failure here still leaves the sync time written by the
            // caller.
            var barcodes = await _apiService.GetBarcodesAsync();
            await _sqliteService.SaveBarcodesAsync(barcodes);
        }
        catch (Exception)
        {
        }
    }

}
