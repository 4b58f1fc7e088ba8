/*
 * Pulls users, depots, stocks and barcodes from the API service and writes each set into the local
 * SQLite store, while showing progress, record counts and the last sync time. A full sync runs the
 * four steps in a fixed order behind a progress bar. The per-type buttons each run one step behind
 * a loading overlay. Each step wraps any failure in a new exception with a Turkish prefix, and the
 * calling handler turns it into an alert. RunAutoSyncAndGoToMenu runs the full sync and then swaps
 * the app's main page to the menu, staying here if the sync fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Sayim.Models;
using Sayim.Services;
using System.Threading.Tasks;

namespace Sayim.Views
{
    public partial class DataSyncPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and shared by every sync step, the count display and the
        /// last-sync label.
        /// </summary>
        private readonly ApiService _apiService;
        private readonly SettingsService _settingsService;
        private readonly SQLiteService _sqliteService;

        public DataSyncPage(ApiService apiService, SettingsService settingsService, SQLiteService sqliteService)
        {
            // Must run before the two loaders below, since they write to controls named in the
            // XAML that exist only after initialization.
            InitializeComponent();
            _apiService = apiService;
            _settingsService = settingsService;
            _sqliteService = sqliteService;
            
            LoadLastSyncInfo();
            UpdateStatusDisplay();
        }

        // Dışarıdan çağrılacak otomatik güncelleme metodu
        public async Task RunAutoSyncAndGoToMenu(UserService userService)
        {
            // No exception leaves this method, so the caller's task completes normally whether the
            // sync worked or not. Only success changes the main page.
            try
            {
                this.IsEnabled = false; // Sayfa etkileşimini engelle
                ShowProgress(true);
                ProgressBar.Progress = 0;
                ProgressLabel.Text = "Tüm veriler güncelleniyor...";

                await SyncAllData(); // Mevcut metodu kullan

                // Senkronizasyon bitti, şimdi Menu'ye git
                var menuPage = new MenuPage(_apiService, _settingsService, _sqliteService, userService);
                // The new NavigationPage has the menu as its root, so this page is not on any back
                // stack afterwards.
                Application.Current.MainPage = new NavigationPage(menuPage);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Güncelleme sırasında hata: {ex.Message}", "Tamam");
            }
            finally
            {
                // This still runs after a successful navigation, restoring the controls of a page
                // that is no longer shown.
                ShowProgress(false);
                StockCounterContainer.IsVisible = false;
                UpdateStatusDisplay();
                LoadLastSyncInfo();
                 this.IsEnabled = true; // Etkileşimi geri aç
            }
        }

        /// <summary>
        /// Shows the stored time as day.month.year with a 24-hour clock, or a fixed text when no
        /// sync time exists yet.
        /// </summary>
        private void LoadLastSyncInfo()
        {
            try
            {
                var lastSync = _sqliteService.GetLastSyncTime();
                if (lastSync.HasValue)
                {
                    LastSyncLabel.Text = $"Son güncelleme: {lastSync.Value:dd.MM.yyyy HH:mm}";
                }
                else
                {
                    LastSyncLabel.Text = "Henüz güncelleme yapılmadı";
                }
            }
            catch (Exception)
            {
                // Any failure while reading the stored time is swallowed and replaced by this
                // fallback text.
                LastSyncLabel.Text = "Bilgi yüklenemedi";
            }
        }

        /// <summary>
        /// Rebuilds the count rows from scratch each time it is called. Clearing happens first and
        /// all four counts are read before any row is added, so a failing count leaves the panel
        /// empty rather than half-filled.
        /// </summary>
        private void UpdateStatusDisplay()
        {
            try
            {
                StatusContainer.Children.Clear();
                
                var userCount = _sqliteService.GetUserCount();
                var depotCount = _sqliteService.GetDepotCount();
                var stockCount = _sqliteService.GetStockCount();
                var barcodeCount = _sqliteService.GetBarcodeCount();

                AddStatusItem("👥 Kullanıcılar", userCount);
                AddStatusItem("🏢 Depolar", depotCount);
                AddStatusItem("📦 Stoklar", stockCount);
                AddStatusItem("🏷️ Barkodlar", barcodeCount);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// One row is a title label and a bold count label side by side. Both colors are cast from
        /// application resources, so the keys "TextPrimary" and "Primary" must hold Color values.
        /// </summary>
        private void AddStatusItem(string title, int count)
        {
            var itemLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };

            itemLayout.Children.Add(new Label
            {
                Text = title,
                FontSize = 14,
                TextColor = (Color)Application.Current.Resources["TextPrimary"],
                VerticalOptions = LayoutOptions.Center
            });

            itemLayout.Children.Add(new Label
            {
                Text = count.ToString(),
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["Primary"],
                VerticalOptions = LayoutOptions.Center
            });

            StatusContainer.Children.Add(itemLayout);
        }

        /// <summary>
        /// As an async void event handler it must catch everything itself, because an escaped
        /// exception has no awaiting caller. SyncAllData sets its own step labels after the text
        /// set here.
        /// </summary>
        private async void OnSyncAllDataClicked(object sender, EventArgs e)
        {
            try
            {
                ShowProgress(true);
                ProgressBar.Progress = 0;
                ProgressLabel.Text = "Tüm veriler güncelleniyor...";

                await SyncAllData();

                await DisplayAlert("Başarılı", "Tüm veriler başarıyla güncellendi!", "Tamam");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Tüm veriler güncellenirken hata: {ex.Message}", "Tamam");
            }
            finally
            {
                // Turning off the progress view here also re-enables the page that
                // ShowProgress(true) disabled.
                ShowProgress(false);
                StockCounterContainer.IsVisible = false;
                UpdateStatusDisplay();
                LoadLastSyncInfo();
            }
        }

        /// <summary>
        /// Single-type handlers use the loading overlay, not the progress bar. This one and the
        /// depots handler do not refresh the counts or the last-sync label.
        /// </summary>
        private async void OnSyncUsersClicked(object sender, EventArgs e)
        {
            try
            {
                ShowLoading(true, "Kullanıcılar güncelleniyor...");
                await SyncUsers();
                await DisplayAlert("Başarılı", "Kullanıcılar başarıyla güncellendi!", "Tamam");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Kullanıcılar güncellenirken hata: {ex.Message}", "Tamam");
            }
            finally
            {
                // The default text is passed back so the overlay shows neutral text the next time
                // it opens.
                ShowLoading(false, "İşlem yapılıyor...");
            }
        }

        private async void OnSyncDepotsClicked(object sender, EventArgs e)
        {
            try
            {
                ShowLoading(true, "Depolar güncelleniyor...");
                await SyncDepots();
                await DisplayAlert("Başarılı", "Depolar başarıyla güncellendi!", "Tamam");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Depolar güncellenirken hata: {ex.Message}", "Tamam");
            }
            finally
            {
                ShowLoading(false, "İşlem yapılıyor...");
            }
        }

        /// <summary>
        /// SyncStocks shows the counter panel itself, so this handler hides it and refreshes the
        /// counts once it finishes.
        /// </summary>
        private async void OnSyncStocksClicked(object sender, EventArgs e)
        {
            try
            {
                ShowLoading(true, "Stoklar güncelleniyor...");
                await SyncStocks();
                await DisplayAlert("Başarılı", "Stoklar başarıyla güncellendi!", "Tamam");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Stoklar güncellenirken hata: {ex.Message}", "Tamam");
            }
            finally
            {
                ShowLoading(false, "İşlem yapılıyor...");
                StockCounterContainer.IsVisible = false;
                UpdateStatusDisplay();
            }
        }

        /// <summary>
        /// Same flow as the stocks handler. The counter panel is reused for barcodes.
        /// </summary>
        private async void OnSyncBarcodesClicked(object sender, EventArgs e)
        {
            try
            {
                ShowLoading(true, "Barkodlar güncelleniyor...");
                await SyncBarcodes();
                await DisplayAlert("Başarılı", "Barkodlar başarıyla güncellendi!", "Tamam");
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Barkodlar güncellenirken hata: {ex.Message}", "Tamam");
            }
            finally
            {
                ShowLoading(false, "İşlem yapılıyor...");
                StockCounterContainer.IsVisible = false;
                UpdateStatusDisplay();
            }
        }

        /// <summary>
        /// Runs users, depots, stocks, then barcodes, moving the bar to 0.25, 0.5, 0.75 and 1.0
        /// after each step. A failure stops the later steps, but sets saved by earlier steps stay
        /// in the store. The catch rethrows the exception unchanged.
        /// </summary>
        private async Task SyncAllData()
        {
            try
            {
                // Users
                ProgressLabel.Text = "Kullanıcılar güncelleniyor...";
                await SyncUsers();
                ProgressBar.Progress = 0.25;

                // Depots
                ProgressLabel.Text = "Depolar güncelleniyor...";
                await SyncDepots();
                ProgressBar.Progress = 0.5;

                // Stocks
                ProgressLabel.Text = "Stoklar alınıyor... (Bu işlem 5-15 dakika sürebilir)";
                // ShowProgress(true) hid the counter panel, so it is shown again for the two long
                // steps.
                StockCounterContainer.IsVisible = true;
                await SyncStocks();
                ProgressBar.Progress = 0.75;

                // Barcodes
                ProgressLabel.Text = "Barkodlar alınıyor... (Bu işlem 5-15 dakika sürebilir)";
                await SyncBarcodes();
                ProgressBar.Progress = 1.0;

                ProgressLabel.Text = "Güncelleme tamamlandı!";
                StockCounterContainer.IsVisible = false;
                // Keeps the completion text visible for one second before the caller's finally
                // hides the progress view.
                await Task.Delay(1000);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only the message of the caught exception survives the wrap. In a full sync the handler
        /// adds its own prefix on top, so an API message "X" appears as "Tüm veriler güncellenirken
        /// hata: Kullanıcılar güncellenirken hata: X".
        /// </summary>
        private async Task SyncUsers()
        {
            try
            {
                var users = await _apiService.GetUsersAsync();
                await _sqliteService.SaveUsersAsync(users);
            }
            catch (Exception ex)
            {
                throw new Exception($"Kullanıcılar güncellenirken hata: {ex.Message}");
            }
        }

        /// <summary>
        /// Same fetch-then-save pattern and message wrapping as SyncUsers.
        /// </summary>
        private async Task SyncDepots()
        {
            try
            {
                var depots = await _apiService.GetDepotsAsync();
                await _sqliteService.SaveDepotsAsync(depots);
            }
            catch (Exception ex)
            {
                throw new Exception($"Depolar güncellenirken hata: {ex.Message}");
            }
        }

        /// <summary>
        /// Fetches every stock in one call and saves them in one call. Between the two, the loop
        /// only walks the list in groups of 100 to drive the counter label.
        /// </summary>
        private async Task SyncStocks()
        {
            try
            {
                // Sayaç panelini göster
                StockCounterContainer.IsVisible = true;
                StockCounterLabel.Text = "Stoklar alınıyor...";
                
                var stocks = await _apiService.GetStocksAsync();
                
                // Toplam stok sayısını göster
                int totalStocks = stocks.Count;
                // With an empty result there are no chunks, so this "0 / 0" text stays until the
                // final line, and an empty list is passed to the save.
                StockCounterLabel.Text = $"0 / {totalStocks} stok işlendi";
                
                // Stokları 100'lük güncelle ve her güncelleme sonrası sayacı güncelle
                var chunks = stocks.Select((stock, index) => new { stock, index })
                                  .GroupBy(x => x.index / 100)
                                  .Select(g => g.Select(x => x.stock).ToList())
                                  .ToList();
                
                int processedCount = 0;
                var allStocks = new List<StockModel>();
                
                foreach (var chunk in chunks)
                {
                    // This rebuilds the list in its original order; nothing is written to SQLite
                    // inside the loop.
                    allStocks.AddRange(chunk);
                    processedCount += chunk.Count;
                    StockCounterLabel.Text = $"{processedCount} / {totalStocks} stok işlendi";
                    
                    // Kısa bir gecikme ekleyerek kullanıcının değişimi görmesini sağla
                    await Task.Delay(10);
                }
                
                // Tüm stokları kaydet
                await _sqliteService.SaveStocksAsync(allStocks);
                
                // After the save completes, the wait delays the switch to the "saved" text by one
                // second.
                await Task.Delay(1000);
                StockCounterLabel.Text = $"{totalStocks} / {totalStocks} stok kaydedildi";
            }
            catch (Exception ex)
            {
                throw new Exception($"Stoklar güncellenirken hata: {ex.Message}");
            }
        }

        /// <summary>
        /// Mirrors SyncStocks for barcodes, using the same groups of 100 and a single save at the
        /// end.
        /// </summary>
        private async Task SyncBarcodes()
        {
            try
            {
                // Sayaç panelini göster
                StockCounterContainer.IsVisible = true;
                StockCounterLabel.Text = "Barkodlar alınıyor...";
                
                // The counter label is shared with the stocks step, so any stock text is
                // overwritten here.
                var barcodes = await _apiService.GetBarcodesAsync();
                
                // Toplam barkod sayısını göster
                int totalBarcodes = barcodes.Count;
                StockCounterLabel.Text = $"0 / {totalBarcodes} barkod işlendi";
                
                // Barkodları 100'lük güncelle ve her güncelleme sonrası sayacı güncelle
                var chunks = barcodes.Select((barcode, index) => new { barcode, index })
                                    .GroupBy(x => x.index / 100)
                                    .Select(g => g.Select(x => x.barcode).ToList())
                                    .ToList();
                
                int processedCount = 0;
                var allBarcodes = new List<BarcodeModel>();
                
                foreach (var chunk in chunks)
                {
                    allBarcodes.AddRange(chunk);
                    processedCount += chunk.Count;
                    StockCounterLabel.Text = $"{processedCount} / {totalBarcodes} barkod işlendi";
                    
                    // Kısa bir gecikme ekleyerek kullanıcının değişimi görmesini sağla
                    await Task.Delay(10);
                }
                
                // Tüm barkodları kaydet
                await _sqliteService.SaveBarcodesAsync(allBarcodes);
                
                // After the save completes, the wait delays the final counter text by one second.
                await Task.Delay(1000);
                StockCounterLabel.Text = $"{totalBarcodes} / {totalBarcodes} barkod kaydedildi";
            }
            catch (Exception ex)
            {
                throw new Exception($"Barkodlar güncellenirken hata: {ex.Message}");
            }
        }

        /// <summary>
        /// Disabling the whole page blocks every button while a full sync runs. Hiding the counter
        /// on show keeps a stale count from an earlier run off the screen.
        /// </summary>
        private void ShowProgress(bool show)
        {
            ProgressContainer.IsVisible = show;
            if (show)
            {
                // Progress gösterilirken sayaç panelini gizle
                StockCounterContainer.IsVisible = false;
                this.IsEnabled = false;
            }
            else
            {
               this.IsEnabled = true;
            }
        }

        /// <summary>
        /// The message is set even when hiding, so callers pass the default text to reset it. Page
        /// input is enabled exactly when the overlay is hidden.
        /// </summary>
        private void ShowLoading(bool show, string message = "İşlem yapılıyor...")
        {
            LoadingContainer.IsVisible = show;
            LoadingIndicator.IsRunning = show;
            LoadingLabel.Text = message;
            this.IsEnabled = !show;
        }
    }
}
