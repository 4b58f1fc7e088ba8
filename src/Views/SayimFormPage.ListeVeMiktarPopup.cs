using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Animations;
using Sayim.Models;
using Sayim.Models.Database;
using Sayim.Services;
using System;
using System.Net.Http;
using System.Threading;
using System.Windows.Input;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Sayim.Views
{
    public partial class SayimFormPage : ContentPage, INotifyPropertyChanged
    {
        private async void OnEvrakBitirClicked(object? sender, EventArgs e)
        {
            try
            {
                // Evrak bitirme onayı
                bool bitir = await DisplayAlert("Evrak Bitir",
                    $"Evrak No: {_evrakNo}\nToplam Satır: {_toplamSatir}\n\nBu evrakı bitirmek istediğinizden emin misiniz?",
                    "Evet", "Hayır");

                if (bitir)
                {
                    await DisplayAlert("Evrak Kaydedildi",
                        $"Evrak No: {_evrakNo}\nToplam Satır: {_toplamSatir}\n\nEvrak başarıyla kaydedildi. Verileri Gönderin.", "Tamam");

                    // Evrak bitirildi - MenuPage'e dön
                    // The menu gets the app's services, so it keeps the logged-in user
                    var menuPage = IPlatformApplication.Current!.Services.GetRequiredService<MenuPage>();
                    Application.Current.MainPage = new NavigationPage(menuPage);
                }
            }
            catch (Exception ex)
            {
                ShowError($"Evrak bitirilirken hata: {ex.Message}");
            }
        }

        private void ShowError(string message)
        {
            ErrorMessageLabel.Text = message;
            ErrorMessageLabel.IsVisible = true;
            SuccessMessageLabel.IsVisible = false;
        }

        private void ShowSuccess(string message)
        {
            SuccessMessageLabel.Text = message;
            SuccessMessageLabel.IsVisible = true;
            ErrorMessageLabel.IsVisible = false;
        }

        private async Task LoadEvrakSayimVerileriAsync()
        {
            try
            {
                var evrakSayimVerileri = await _sqliteService.GetSayimSonuclariByEvrakNoAsync(_evrakNo);

                // Stok bilgilerini yükle
                var stoklar = await _sqliteService.GetStocksAsync();

                var orderedVeriler = evrakSayimVerileri.OrderByDescending(v => v.SymCreateDate).ToList();

                _allEvrakSayimVerileri.Clear();

                foreach (var veri in orderedVeriler)
                {
                    // Stok adını bul
                    var stok = stoklar.FirstOrDefault(s => s.StoKod == veri.SymStokkodu);
                    if (stok != null)
                    {
                        veri.StokIsmi = stok.StoIsim;
                    }
                    else
                    {
                        veri.StokIsmi = "Bilinmeyen Stok";
                    }

                    _allEvrakSayimVerileri.Add(veri);
                }

                // Sayfa başlatma loading'ini kapat
                await InitializePageAfterLoadAsync();

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    ApplySearchFilter();
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Evrak sayım verileri yüklenirken hata: {ex.Message}");
                // Hata olsa da loading'i kapat
                await InitializePageAfterLoadAsync();
                await MainThread.InvokeOnMainThreadAsync(() => ShowError($"Evrak sayım verileri yüklenirken hata: {ex.Message}"));
            }
        }

        /// <summary>
        /// Veri yüklendikten sonra sayfa başlatmayı tamamlar
        /// </summary>
        private async Task InitializePageAfterLoadAsync()
        {
            try
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // Sadece içerik yüklendikten sonra focus'u ayarla
                    if (!_pageInitialized)
                    {
                        // Handler'lar henüz hazır olmayabilir, kısa beklet
                        await WaitForHandlersReadyAsync();

                        // Overlay'i gizle
                        PageLoadingOverlay.IsVisible = false;

                        // Biraz bekle - klavyenin tamamen açılmasını sağla
                        await Task.Delay(300);

                        // Sayfa tam yüklendikten bir süre sonra klavye engelleme event'ını bağla
                        EnforceNoSoftInputForEntries();

                        // Entry'lerin hazır olmasını bir kez de bekle
                        await Task.Delay(100);

                        // Focus'u ayarla - sadece bir kez
                        await EnsureBarkodFocusSafelyAsync();

                        // Birkaç kez deneyerek focus'un stabil olmasını sağla
                        await Task.Delay(200);
                        await EnsureBarkodFocusSafelyAsync();

                        _pageInitialized = true;
                    }
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"InitializePageAfterLoadAsync hatası: {ex.Message}");
                // Yine de loading'i kapat
                PageLoadingOverlay.IsVisible = false;
                _pageInitialized = true;
            }
        }

        /// <summary>
        /// Handler'ların hazır olmasını bekler (platform spesifik focus işlemleri için)
        /// </summary>
        private async Task WaitForHandlersReadyAsync()
        {
            int retryCount = 0;
            while (retryCount < 20) // Maksimum 2 saniye
            {
                if (BarkodEntry?.Handler != null) // Sadece focus için gerekli entry'yi kontrol et
                {
                    await Task.Delay(150); // Handler'ların tamamen başlatılmasını bekle
                    return;
                }

                await Task.Delay(100);
                retryCount++;
            }

            // Timeout'sa yine de devam et
            await Task.Delay(200);
        }

        /// <summary>
        /// Barkod Entry focus'unu güvenli şekilde ayarlar (diğer Entry'lerden focus almayı önler)
        /// </summary>
        private async Task EnsureBarkodFocusSafelyAsync()
        {
            try
            {
                // Eğer barkod zaten focus'taysa, işlemi yapma
                if (BarkodEntry?.IsFocused == true)
                {
                    return;
                }

                // Platform spesifik focus işlemleri - sadece hem Handler hem de VisualParent varsa focus yap
                if (BarkodEntry?.Handler != null && BarkodEntry.Parent != null)
                {
                    // Android için: Handler'ın native platform view'ını kontrol et
#if ANDROID
                    if (BarkodEntry.Handler.PlatformView is Android.Views.View androidView)
                    {
                        if (androidView.IsAttachedToWindow && androidView.Visibility == Android.Views.ViewStates.Visible)
                        {
                            // Sadece gerekli durumlarda unfocus yap
                            if (SayimVerileriSearchEntry?.IsFocused == true)
                                SayimVerileriSearchEntry.Unfocus();
                            if (MiktarEntry?.IsFocused == true && !MiktarPopupOverlay.IsVisible)
                                MiktarEntry.Unfocus();

                            // Biraz bekle ki unfocus işlemi tamamlansın
                            await Task.Delay(30);

                            // Focus yap
                            var focusResult = BarkodEntry.Focus();
                            System.Diagnostics.Debug.WriteLine($"BarkodEntry focus result: {focusResult}");
                        }
                    }
#else
                    // iOS/diğer platformlar için: Sadece gerekli durumlarda unfocus yap
                    // VisualParent null kontrolü - sayfa henüz render edilmemiş olabilir
                    if (SayimVerileriSearchEntry?.IsFocused == true && SayimVerileriSearchEntry.Parent != null)
                    {
                        SayimVerileriSearchEntry.Unfocus();
                    }
                    if (MiktarEntry?.IsFocused == true && !MiktarPopupOverlay.IsVisible && MiktarEntry.Parent != null)
                    {
                        MiktarEntry.Unfocus();
                    }

                    await Task.Delay(30);

                    // Focus yap
                    var focusResult = BarkodEntry.Focus();
                    System.Diagnostics.Debug.WriteLine($"BarkodEntry focus result (other platform): {focusResult}");
#endif
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"EnsureBarkodFocusSafelyAsync hatası: {ex.Message}");
            }
        }

        private void ApplySearchFilter()
        {
            try
            {
                // Sadece sayfa tam hazır olduğunda çalıştır ve focus/klavye değişikliği yapma
                if (!_pageInitialized)
                {
                    return;
                }

                var rawText = SayimVerileriSearchEntry?.Text?.Trim() ?? string.Empty;
                var barkodWasFocused = BarkodEntry?.IsFocused == true;

                EvrakSayimVerileri.Clear();

                if (string.IsNullOrWhiteSpace(rawText))
                {
                    foreach (var veri in _allEvrakSayimVerileri)
                    {
                        EvrakSayimVerileri.Add(veri);
                    }
                }
                else
                {
                    var searchLower = rawText.ToLowerInvariant();
                    var filtered = _allEvrakSayimVerileri.Where(v =>
                        (!string.IsNullOrEmpty(v.SymStokkodu) && v.SymStokkodu.ToLowerInvariant().Contains(searchLower)) ||
                        (!string.IsNullOrEmpty(v.StokIsmi) && v.StokIsmi.ToLowerInvariant().Contains(searchLower))
                    ).ToList();

                    foreach (var veri in filtered)
                    {
                        EvrakSayimVerileri.Add(veri);
                    }
                }

                EvrakSayimVerileriEmptyLabel.IsVisible = EvrakSayimVerileri.Count == 0;

                // Sadece barkod entry'nin focus'u önceden açıksa ve şu an kaybedilmişse focus'u geri al
                // Focus değişimini sadece gerekli durumda yap
                if (barkodWasFocused)
                {
                    // Arama collection view'ını güncelledikten sonra barkod focus'unu geri ver
                    // Entry focus'unu sadece bir kez geri ver
                    if (BarkodEntry?.IsFocused != true)
                    {
                        MainThread.BeginInvokeOnMainThread(() => BarkodEntry?.Focus());
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Arama filtresi uygulanırken hata: {ex.Message}");
            }
        }

        private void OnSayimVerileriSearchTextChanged(object? sender, TextChangedEventArgs e)
        {
            ApplySearchFilter();

            // X butonunu göster/gizle
            var hasText = !string.IsNullOrWhiteSpace(e.NewTextValue);
            ClearSearchButton.IsVisible = hasText;
        }

        private void OnClearSearchClicked(object? sender, EventArgs e)
        {
            try
            {
                // Arama alanını temizle
                SayimVerileriSearchEntry.Text = "";

                // X butonunu gizle
                ClearSearchButton.IsVisible = false;

                // Tüm liste alanlarının focus'unu kaldır, sadece ana entry'de focus ver
                // Bu, klavyenin ana entry'ye gelmesini sağlar
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    HizliStokEkleCheckBox?.Unfocus();
                    SayimVerileriSearchEntry?.Unfocus();
                    BarkodEntry.Focus();

                    // Klavyeyi gizle
                    if (_keyboardService != null)
                    {
                        _keyboardService.HideFor(BarkodEntry);
                       _keyboardVisible = false;
                    }
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"X butonu temizlenirken hata: {ex.Message}");
            }
        }

        private void OnEvrakSayimVeriSelected(object? sender, SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection.Count > 0)
            {
                var veri = e.CurrentSelection[0] as SayimSonucuEntity;
                if (veri != null)
                {
                    SeciliEvrakSayimVeri = veri;
                }
            }
        }

        private async void OnEvrakSayimVeriDuzenleClicked(object? sender, EventArgs e)
        {
            try
            {
                if (sender is Button button && button.CommandParameter is SayimSonucuEntity veri)
                {
                    // İlk olarak base unit'i kaydetmek için direkt olarak veriyi düzenleme
                    // Önce stok verilerini uygun şekilde düzenleme moduna ayarlamak için gerekli işlemleri yap
                    await LoadDataForEditWithBaseUnit(veri);

                    ShowSuccess($"Stok düzenleme için {veri.StokIsmi} yüklendi.");
                }
            }
            catch (Exception ex)
            {
                ShowError($"Sayım verisi düzenlenirken hata: {ex.Message}");
                // Hata olsa da loading'i gizle
                PageLoadingOverlay.IsVisible = false;
            }
        }

        /// <summary>
        /// Satırın stokunu yükler ve miktar popup'ını açar; girilen miktar bu satıra eklenir.
        /// </summary>
        private async Task LoadDataForEditWithBaseUnit(SayimSonucuEntity veri)
        {
            PageLoadingOverlay.IsVisible = true;
            try
            {
                var stok = await _sqliteService.GetStockByCodeAsync(veri.SymStokkodu);
                if (stok == null)
                {
                    ShowError("Stok bilgileri bulunamadı.");
                    return;
                }

                _seciliStok = stok;
                _mevcutKayitGuid = veri.SymGuid;
                ShowMiktarPopup();
            }
            finally
            {
                PageLoadingOverlay.IsVisible = false;
            }
        }

        private async void OnEvrakSayimVeriSilClicked(object? sender, EventArgs e)
        {
            try
            {
                if (sender is Button button && button.CommandParameter is SayimSonucuEntity veri)
                {
                    bool sil = await DisplayAlert("Kaydı Sil", 
                        $"Stok Kodu: {veri.SymStokkodu}\nStok İsmi: {veri.StokIsmi}\n\nBu sayım sonucunu silmek istediğinizden emin misiniz?", 
                        "Evet", "Hayır");

                    if (sil)
                    {
                        await _sqliteService.DeleteSayimSonucuAsync(veri.SymGuid);
                        await LoadEvrakSayimVerileriAsync();
                        _toplamSatir = await _sqliteService.GetSayimSonucuCountByEvrakNoAsync(_evrakNo);
                        ToplamSatirLabel.Text = _toplamSatir.ToString();
                        
                        ShowSuccess("Kayıt başarıyla silindi.");
                    }
                }
            }
            catch (Exception ex)
            {
                ShowError($"Kayıt silinirken hata: {ex.Message}");
            }
        }

        private void OnHizliStokEkleChanged(object? sender, CheckedChangedEventArgs e)
        {
            _hizliStokEkleAktif = e.Value;
        }

        private void OnKeyboardToggleClicked(object? sender, EventArgs e)
        {
            if (_keyboardService == null) return;
            
            // Toggle edilecek entry'yi belirle (CommandParameter'dan al)
            var targetEntry = (sender as ImageButton)?.CommandParameter as View ?? BarkodEntry;
            if (targetEntry == null) return;
            
            bool isMiktarEntry = targetEntry == MiktarEntry;
            if (isMiktarEntry)
            {
                _suspendMiktarUnfocusHandling = true;
            }
            
            // Eğer farklı bir entry için klavye açıksa, önce onu kapat
            if (_keyboardVisible && _keyboardTargetEntry != null && _keyboardTargetEntry != targetEntry)
            {
                _keyboardService.HideFor(_keyboardTargetEntry);
                _keyboardVisible = false;
                _keyboardTargetEntry = null;
            }
            
            // Klavyeyi toggle et
            if (_keyboardVisible && _keyboardTargetEntry == targetEntry)
            {
                _keyboardService.HideFor(targetEntry);
                _keyboardVisible = false;
                _keyboardTargetEntry = null;
            }
            else
            {
                _keyboardService.ShowFor(targetEntry);
                _keyboardVisible = true;
                _keyboardTargetEntry = targetEntry;
            }

            if (isMiktarEntry)
            {
                // Miktar Entry'ye her zaman focus ver (klavye açılıyorsa açık kalmasını sağla)
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    MiktarEntry.Focus();
                    
                    Device.StartTimer(TimeSpan.FromMilliseconds(150), () =>
                    {
                        _suspendMiktarUnfocusHandling = false;
                        return false;
                    });
                });
            }
        }

        private void OnBarkodTextChanged(object? sender, TextChangedEventArgs e)
        {
            // X butonunu göster/gizle
            var hasText = !string.IsNullOrWhiteSpace(e.NewTextValue);
            ClearBarkodButton.IsVisible = hasText;
        }

        private void OnClearBarkodClicked(object? sender, EventArgs e)
        {
            try
            {
                // Barkod alanını temizle
                BarkodEntry.Text = "";
                
                // Seçili stok ve kayıt bilgilerini temizle
                _seciliStok = null;
                _mevcutKayitGuid = null;

                // X butonunu gizle
                ClearBarkodButton.IsVisible = false;

                // Tüm liste alanlarının focus'unu kaldır, sadece ana entry'de focus ver
                // Bu, klavyenin ana entry'ye gelmesini sağlar
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    HizliStokEkleCheckBox?.Unfocus();
                    SayimVerileriSearchEntry?.Unfocus();
                    BarkodEntry.Focus();

                    // Klavyeyi gizle
                    if (_keyboardService != null)
                    {
                        _keyboardService.HideFor(BarkodEntry);
                        _keyboardVisible = false;
                    }
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"X butonu temizlenirken hata: {ex.Message}");
            }
        }

        private void ShowMiktarPopup()
        {
            try
            {
                // Stok bilgilerini populate et
                if (_seciliStok != null)
                {
                    PopupStokBilgisiLabel.Text = $"Stok: {_seciliStok.StoIsim} ({_seciliStok.StoKod})";
                    
                    // Birimleri populate et
                    PopupBirim1Label.Text = _seciliStok.StoBirim1Ad ?? "ADET";
                    PopupBirim1KatsayiLabel.Text = "1";
                    
                    PopupBirim2Label.Text = _seciliStok.StoBirim2Ad ?? "-";
                    if (_seciliStok.StoBirim2Katsayi.HasValue && _seciliStok.StoBirim2Katsayi.Value != 0)
                        PopupBirim2KatsayiLabel.Text = Math.Abs(_seciliStok.StoBirim2Katsayi.Value).ToString("F0");
                    else
                        PopupBirim2KatsayiLabel.Text = "-";
                    
                    PopupBirim3Label.Text = _seciliStok.StoBirim3Ad ?? "-";
                    if (_seciliStok.StoBirim3Katsayi.HasValue && _seciliStok.StoBirim3Katsayi.Value != 0)
                        PopupBirim3KatsayiLabel.Text = Math.Abs(_seciliStok.StoBirim3Katsayi.Value).ToString("F0");
                    else
                        PopupBirim3KatsayiLabel.Text = "-";
                    
                    PopupBirim4Label.Text = _seciliStok.StoBirim4Ad ?? "-";
                    if (_seciliStok.StoBirim4Katsayi.HasValue && _seciliStok.StoBirim4Katsayi.Value != 0)
                        PopupBirim4KatsayiLabel.Text = Math.Abs(_seciliStok.StoBirim4Katsayi.Value).ToString("F0");
                    else
                        PopupBirim4KatsayiLabel.Text = "-";
                }
                else
                {
                    PopupStokBilgisiLabel.Text = "Stok: Bilinmeyen";
                    PopupBirim1Label.Text = "";
                    PopupBirim1KatsayiLabel.Text = "";
                    PopupBirim2Label.Text = "";
                    PopupBirim2KatsayiLabel.Text = "";
                    PopupBirim3Label.Text = "";
                    PopupBirim3KatsayiLabel.Text = "";
                    PopupBirim4Label.Text = "";
                    PopupBirim4KatsayiLabel.Text = "";
                }

                // Varsayilan miktar 1 olarak atanir ve secili gelir
                SetDefaultMiktarValue();

                // Android platformunda UI tam tamamlandıktan sonra focus ver
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Miktar entry'ye focus ver
                    MiktarEntry.Focus();
                });

                // Popup'u göster
                MiktarPopupOverlay.IsVisible = true;
                
                // Klavyeyi göster
                if (_keyboardService != null)
                {
                    _keyboardService.ShowFor(MiktarEntry);
                    _keyboardVisible = true;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Popup gösterilirken hata: {ex.Message}");
            }
        }

        private void HideMiktarPopup()
        {
            try
            {
                MiktarPopupOverlay.IsVisible = false;
                // Entry'den focus'u kaldır
                MiktarEntry.Unfocus();
                
                // Klavyeyi gizle
                if (_keyboardService != null)
                {
                    _keyboardService.HideFor(MiktarEntry);
                    _keyboardVisible = false;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Popup gizlenirken hata: {ex.Message}");
            }
        }

        private void OnMiktarPopupIptalClicked(object? sender, EventArgs e)
        {
            // İptal edildiğinde popup'u kapat ve focus'u barkod entry'ye geri ver
            try
            {
                HideMiktarPopup();

                // Barkod alanını temizle
                BarkodEntry.Text = "";

                // Butonlardaki focus'u temizle ve barkod entry'ye focus ver
                HizliStokEkleCheckBox?.Unfocus();
                SayimVerileriSearchEntry?.Unfocus();
                BarkodEntry.Focus();

                // Klavyeyi gizle
                if (_keyboardService != null)
                {
                    _keyboardService.HideFor(BarkodEntry);
                    _keyboardVisible = false;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"İptal edildiğinde popup kapatılırken hata: {ex.Message}");
            }
        }

        private void OnMiktarEntryFocused(object? sender, FocusEventArgs e)
        {
        }

        private void SetDefaultMiktarValue()
        {
            _suppressMiktarTextChanged = true;
            MiktarEntry.Text = "1";
            _suppressMiktarTextChanged = false;
            KaydetButton.IsEnabled = true;
            _lastValidMiktarText = "1";
            
            // Focus işleme biraz gecikmeyle olmalı, UI render işlemlerinin tamamlanması için
            Device.BeginInvokeOnMainThread(() =>
            {
                // Focus'u entry'ye ver ve imleci en başa getir
                // Text "1" olduğu için imleci en başta tutuyoruz
                MiktarEntry.CursorPosition = 0;
                MiktarEntry.SelectionLength = "1".Length; // Tüm metni seç
                
                // Focus'u ver
                MiktarEntry.Focus();
            });
        }

        private bool IsLikelyBarcodeInput(string input)
        {
            // Barkod: en az 7 hane, hepsi rakam
            if (input.Length >= 7 && input.All(char.IsDigit))
                return true;
            return false;
        }

        private void RestoreLastValidMiktar()
        {
            // TextChanged içinden verilen Text, MAUI'de dıştaki atama bitince uygulanır; o an
            // bastırma kalkmış olur ve hata mesajı silinirdi. Bu yüzden atama sıraya bırakılır.
            Dispatcher.Dispatch(() =>
            {
                _suppressMiktarTextChanged = true;
                MiktarEntry.Text = _lastValidMiktarText;
                _suppressMiktarTextChanged = false;
            });
            
            // Focus geri verildikten sonra imleci text'in en başına getir ve tümünü seç
            if (!string.IsNullOrEmpty(_lastValidMiktarText))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Focus kaldırılıp geri verildiği için imleci en başa getiriyoruz
                    MiktarEntry.CursorPosition = 0;
                    MiktarEntry.SelectionLength = _lastValidMiktarText.Length; // Tüm metni seç
                    MiktarEntry.Focus();
                });
            }
            
            KaydetButton.IsEnabled = !string.IsNullOrEmpty(_lastValidMiktarText);
        }

        private async Task EnsureBarkodFocusAsync(string context)
        {
            // Mevcut focus işlemini iptal et
            if (_focusCancellationTokenSource != null && !_focusCancellationTokenSource.IsCancellationRequested)
            {
                _focusCancellationTokenSource.Cancel();
                _focusCancellationTokenSource.Dispose();
            }

            _focusCancellationTokenSource = new CancellationTokenSource();
            var ct = _focusCancellationTokenSource.Token;

            try
            {
                // Butonlardaki focus'u kaldır ve barkod Entry'ye focus ver
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (!ct.IsCancellationRequested)
                    {
                        HizliStokEkleCheckBox?.Unfocus();
                        SayimVerileriSearchEntry?.Unfocus();
                        BarkodEntry.Focus();
                        _keyboardService?.HideFor(BarkodEntry);  // Focus geldikten hemen sonra gizle
                        _keyboardVisible = false;
                    }
                });

                // İşlem tamamlandıktan sonra (cancel edilmediyse) ek bir kontrol yap
                if (!ct.IsCancellationRequested)
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        if (!ct.IsCancellationRequested)
                        {
                            HizliStokEkleCheckBox?.Unfocus();
                            SayimVerileriSearchEntry?.Unfocus();
                            BarkodEntry.Focus();
                            _keyboardService?.HideFor(BarkodEntry);  // Focus geldikten hemen sonra gizle
                            _keyboardVisible = false;
                        }
                    });
                }
            }
            catch (OperationCanceledException)
            {
                System.Diagnostics.Debug.WriteLine("Focus işlemi iptal edildi");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Barkod focus hatası ({context}): {ex.Message}");
            }
        }

        private Task<string?> ShowNumericPromptAsync(string title, string message, string initialText)
        {
            var tcs = new TaskCompletionSource<string?>();

            // Entry'yi ContentPage kapsamında tanımla (içeride kullanılacak)
            Entry entry = new Entry
            {
                Keyboard = Keyboard.Numeric,
                Text = initialText,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Android'te numeric entry'nin focus ile sistem klavyesi çıkmasını engelle
            // Bunu sadece bir kez handler hazır olduğunda yap
            var odakYenilendi = false;
            entry.Focused += (s, e) =>
            {
                if (!odakYenilendi && entry.Handler != null && entry.Handler.PlatformView != null)
                {
                    odakYenilendi = true;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        entry.Unfocus();
                        entry.Focus();
                    });
                }
            };

            // Handler'ın ilk defa yüklendiğini kontrol et
            entry.HandlerChanged += (s, e) =>
            {
#if ANDROID
                if (entry.Handler?.PlatformView is Android.Widget.EditText editText)
                {
                    editText.SetShowSoftInputOnFocus(false);
                    editText.ClearFocus();
                }
#endif
            };

            var cancelButton = new Button { Text = "İptal" };
            var okButton = new Button { Text = "Güncelle" };

            var panel = new VerticalStackLayout
            {
                Padding = new Thickness(20),
                Spacing = 12,
                Children =
                {
                    new Label { Text = title, FontAttributes = FontAttributes.Bold, FontSize = 18 },
                    new Label { Text = message },
                    entry,
                    new HorizontalStackLayout
                    {
                        Spacing = 12,
                        Children = { okButton, cancelButton }
                    }
                }
            };

            // Basit modal gösterimi - ortada bir kart
            var page = new ContentPage
            {
                BackgroundColor = new Microsoft.Maui.Graphics.Color(0, 0, 0, 0.35f),
                Content = new Frame
                {
                    CornerRadius = 8,
                    Padding = new Thickness(10),
                    BackgroundColor = Microsoft.Maui.Graphics.Colors.White,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Content = panel,
                    WidthRequest = 320
                }
            };

            okButton.Clicked += async (_, __) =>
            {
                var value = entry.Text?.Trim();
                await Navigation.PopModalAsync();
                tcs.TrySetResult(value);
            };
            cancelButton.Clicked += async (_, __) =>
            {
                await Navigation.PopModalAsync();
                tcs.TrySetResult(null);
            };

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushModalAsync(page);
                await Task.Delay(100);
            });

            return tcs.Task;
        }
    }
}
