using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Dispatching;
using Sayim.Models;
using Sayim.Models.Database;
using Sayim.Services;
using Sayim.Views;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;

namespace Sayim.Views;

public partial class SayimFormPage : ContentPage, INotifyPropertyChanged
{
    private readonly SQLiteService _sqliteService;
    private readonly DepotModel _seciliDepo;
    private readonly int _evrakNo;
    private readonly DateTime _seciliTarih;
    private StockModel? _seciliStok;
    private int _toplamSatir;
    private string? _mevcutKayitGuid;
    /// <summary>
    /// This value is restored when the amount field gets a barcode or an over-limit number.
    /// </summary>
    private string _lastValidMiktarText = "1";
    private bool _keyboardVisible = false;
    private View? _keyboardTargetEntry;
    private IKeyboardService? _keyboardService;
    private bool _suspendMiktarUnfocusHandling = false;
    private bool _suppressMiktarTextChanged = false;
    private ObservableCollection<SayimSonucuEntity> _evrakSayimVerileri = new();
    private List<SayimSonucuEntity> _allEvrakSayimVerileri = new(); // Filtreleme için tüm veriler
    private SayimSonucuEntity? _seciliEvrakSayimVeri;
    private bool _hizliStokEkleAktif = false;
    private bool _miktarKayitCalisiyor = false;
    private bool _kaydetIslemde = false;
    private bool _barkodIsleniyor = false;
    /// <summary>
    /// Written in OnBarkodCompleted's finally. MinValue lets the first scan pass the 350 ms check.
    /// </summary>
    private DateTime _lastBarkodCompletedTime = DateTime.MinValue;
    private string _lastProcessedBarkod = string.Empty;
    private readonly SemaphoreSlim _barkodSemaphore = new SemaphoreSlim(1, 1);
    private CancellationTokenSource? _focusCancellationTokenSource;
    private bool _pageInitialized = false;
    // Collection model - Evrak sayım verileri tablosu için
    public ObservableCollection<SayimSonucuEntity> EvrakSayimVerileri
    {
        get => _evrakSayimVerileri;
        // Raises the notification even when the same value is assigned again.
        set { _evrakSayimVerileri = value; OnPropertyChanged(nameof(EvrakSayimVerileri)); }
    }

    // Seçili evrak sayım veri
    public SayimSonucuEntity? SeciliEvrakSayimVeri
    {
        get => _seciliEvrakSayimVeri;
        set { _seciliEvrakSayimVeri = value; OnPropertyChanged(nameof(SeciliEvrakSayimVeri)); }
    }

    // === Miktar parse & barkod algılama yardımcıları ===
    private decimal BarkodMiktarDon(string? barkod)
    {
        // Returns 0 for any input that is not such a barcode. Callers treat 0 as "no amount in the
        // barcode", so a weighed barcode whose five digits are all zero also falls through to the
        // normal flow.
        if (string.IsNullOrWhiteSpace(barkod)) return 0m;
        barkod = barkod.Trim();
        if (!barkod.StartsWith("27") || barkod.Length != 13) return 0m;
        try
        {
            // A weighed barcode must be exactly 13 characters and start with "27". The five
            // characters before the last one are read as an integer and divided by 1000. Example:
            // "2712345012349" gives "01234", so 1234 / 1000 = 1.234.
            var miktarKisimStr = barkod.Substring(barkod.Length - 6, 5);
            // char.IsDigit also accepts non-ASCII digits. The invariant parse below rejects them,
            // so those inputs still end at 0.
            if (!miktarKisimStr.All(char.IsDigit)) return 0m;
            if (!decimal.TryParse(miktarKisimStr, NumberStyles.None, CultureInfo.InvariantCulture, out var ham)) return 0m;
            return ham / 1000m;
        }
        catch (Exception)
        {
            return 0m;
        }
    }

    private static bool TryParseMiktar(string? input, out decimal value)
    {
        value = default;
        // Null, empty or blank input returns false with value 0.
        if (string.IsNullOrWhiteSpace(input)) return false;
        // The comma becomes a dot, so "1,5" parses as 1.5. Only a decimal point is allowed: signs,
        // thousands separators and "1,234.5" (which becomes "1.234.5") fail.
        var normalized = input.Trim().Replace(',', '.');
        return decimal.TryParse(normalized, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
    }

    public SayimFormPage(DepotModel seciliDepo, int evrakNo, DateTime tarih)
    {
        InitializeComponent();
        
        _sqliteService = new SQLiteService();
        _seciliDepo = seciliDepo;
        _evrakNo = evrakNo;
        _seciliTarih = tarih;
        
        BindingContext = this;
        
        // Klavye servisini al
        _keyboardService = ServiceHelper.GetService<IKeyboardService>();
        
        // Neither the row count started in InitializePage nor the data load is awaited. The
        // constructor returns before either finishes.
        InitializePage();
        // Sayfa yüklengince Evrak Sayım Verileri'ni getir
        _ = LoadEvrakSayimVerileriAsync();
    }

    // INotifyPropertyChanged implementasyonu
    public new event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// INotifyPropertyChanged is listed again on the class, so interface subscribers get the new
    /// event above. It is raised only here, and this method hides the base OnPropertyChanged.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private void EnforceNoSoftInputForEntries()
    {
        try
        {
            Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
#if ANDROID
                    var handler = BarkodEntry?.Handler;
                    var native = handler?.PlatformView;
                    // Android only. The numeric input type and hiding the soft keyboard are
                    // reapplied on every focus of BarkodEntry. Any failure, including a platform
                    // view not yet created, is swallowed.
                    if (native is Android.Widget.EditText editText)
                    {
                        editText.InputType = Android.Text.InputTypes.ClassNumber;
                        editText.SetRawInputType(Android.Text.InputTypes.ClassNumber);
                        Android.Views.InputMethods.InputMethodManager? imm =
                            (Android.Views.InputMethods.InputMethodManager?)editText.Context
                                ?.GetSystemService(Android.Content.Context.InputMethodService);
                        imm?.HideSoftInputFromWindow(editText.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.None);
                    }
#endif
                }
                catch (Exception) { }
            });
        }
        catch (Exception) { }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

    }

    private void ConfigurePageKeyboardBehavior()
    {
        try
        {
            Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                   
                }
                catch (Exception) { }
            });
        }
        catch (Exception) { }
    }

    private void InitializePage()
    {
        // Form başlangıç ayarları
        DepoLabel.Text = _seciliDepo.DepAdi;
        EvrakNoLabel.Text = _evrakNo.ToString();
        UpdateToplamSatir();
    }
    private void OnBarkodFocused(object sender, FocusEventArgs e)
    {
        EnforceNoSoftInputForEntries();
    }
    private async void OnBarkodCompleted(object sender, EventArgs e)
    {
        // Çift tetikleme koruması: Aynı barkod ve aynı anda geldiyse işlem yapma
        var now = DateTime.UtcNow;
        // The text is captured before any await. Edits to the entry while processing change
        // neither the lookup nor the value stored as the last barcode.
        var barkodCurrent = BarkodEntry?.Text?.Trim() ?? string.Empty;
        
        // The flag is set before WaitAsync, so a second Completed that arrives while this one is
        // awaiting returns here instead of queuing on the semaphore.
        if (_barkodIsleniyor)
        {
            return; // Zaten işleniyor, çift tetiklemeyi engelle
        }
        
        // Aynı barkod ve çok kısa sürede (350ms) geldiyse ignore et
        if (_lastProcessedBarkod == barkodCurrent && (now - _lastBarkodCompletedTime).TotalMilliseconds < 350)
        {
            // Time and text are recorded in finally for every outcome, including empty input and
            // errors. The same text repeated within 350 ms is dropped whatever happened to the
            // first attempt.
            return;
        }
        
        // İşaretleme: Şu an barkod işleniyor
        _barkodIsleniyor = true;

 
        // --- SEMAPHORE LOCK ---
        await _barkodSemaphore.WaitAsync();

        // All returns after WaitAsync are inside this try, so finally always releases the
        // semaphore and clears the flag. The returns above never took the semaphore and never
        // reach finally.
        try
        {
            var barkod = barkodCurrent;
            if (string.IsNullOrEmpty(barkod))
            {
                ShowError("Lütfen barkod giriniz.");
                return;
            }

            BarkodLoadingIndicator.IsVisible = true;
            BarkodLoadingIndicator.IsRunning = true;

            // UI Overlay
            BarkodProcessingOverlay.IsVisible = true;
            BarkodProcessingIndicator.IsRunning = true;

            // Stokları ve barkodları al
            var stoklar = await _sqliteService.GetStocksAsync();
            if (stoklar == null || stoklar.Count == 0)
            {
                await DisplayAlert("Veri Hatası", "Stoklar tablosu boş. Lütfen veri güncelleme yapın.", "Tamam");
                return;
            }

            // The direct stock-code match is tried first. An input equal to a stock code wins even
            // if it is also a barcode.
            StockModel? stok = null;
            
            // Önce direkt stok kodu olarak ara
            stok = stoklar.FirstOrDefault(s => s.StoKod == barkod);
            
            // Eğer bulunamadıysa, barkodlar tablosunda ara
            if (stok == null)
            {
                // The barcode table is only loaded, and its emptiness only reported, when no stock
                // code matched.
                var barkodlar = await _sqliteService.GetBarcodesAsync();
                if (barkodlar == null || barkodlar.Count == 0)
                {
                    await DisplayAlert("Veri Hatası", "Barkodlar tablosu boş. Lütfen veri güncelleme yapın.", "Tamam");
                    return;
                }

                BarcodeModel? barkodKaydi = null;
                
                // 27'li barkod kontrolü - ilk 7 hane ile arama
                if (barkod.StartsWith("27") && barkod.Length >= 13)
                {
                    // The seven-character lookup runs for any "27" input of 13 or more characters.
                    // BarkodMiktarDon only reads an amount at exactly 13, so longer inputs find
                    // the item but go on to quick-add or the popup.
                    var barkodKodu = barkod.Substring(0, 7); // İlk 7 hane
                    barkodKaydi = barkodlar.FirstOrDefault(b => b.BarKodu == barkodKodu);
                }
                else
                {
                    // Normal barkod ile arama
                    barkodKaydi = barkodlar.FirstOrDefault(b => b.BarKodu == barkod);
                }
                
                if (barkodKaydi == null)
                {
                    _seciliStok = null;
                    await DisplayAlert("Barkod Hatası", "Barkod bulunamadı. Lütfen geçerli bir barkod okutun.", "Tamam");
                    return;
                }

                var stokKodu = barkodKaydi.BarStokkodu;

                // Stok kodundan stok bul
                stok = stoklar.FirstOrDefault(s => s.StoKod == stokKodu);
            }

            if (stok == null)
            {
                _seciliStok = null;
                await DisplayAlert("Stok Hatası", "Stok bilgileri bulunamadı. Lütfen veri güncelleme yapın.", "Tamam");
                return;
            }

            _seciliStok = stok;

            // ▼▼▼ 27'li barkod: miktar otomatik doldur ve kaydet ▼▼▼
            if (_seciliStok != null)
            {
                var miktar27 = BarkodMiktarDon(barkod);
                if (miktar27 > 0)
                {
                    // "F3" uses the current culture, so the text may hold a comma, e.g. "1,234".
                    // TryParseMiktar turns that back into 1.234.
                    MiktarEntry.Text = miktar27.ToString("F3");
                    await SaveSayimSonucu();
                    await EnsureBarkodFocusAsync("27'li barkod");
                    return;
                }

                // Hızlı ekle modu
                if (_hizliStokEkleAktif)
                {
                    MiktarEntry.Text = "1";
                    await SaveSayimSonucu();
                    await EnsureBarkodFocusAsync("Hızlı ekle");
                    return;
                }

                // Normal mod: miktar popup'ı aç
                Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(() => ShowMiktarPopup());
            }
            else
            {
                Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(() =>
                {
                    HizliStokEkleCheckBox?.Unfocus();
                    SayimVerileriSearchEntry?.Unfocus();
                    BarkodEntry.Focus();
                });
            }
        }
        catch (Exception ex)
        {
            ShowError($"Barkod işlenirken hata: {ex.Message}");
        }
        finally
        {
            // --- STATE & LOCK TEMİZLE ---
            _lastBarkodCompletedTime = DateTime.UtcNow;
            _lastProcessedBarkod = barkodCurrent;

            BarkodLoadingIndicator.IsVisible = false;
            BarkodLoadingIndicator.IsRunning = false;

            BarkodProcessingOverlay.IsVisible = false;
            BarkodProcessingIndicator.IsRunning = false;

            // Barkod bulunamadıysa klavyeyi kapat
            if (_seciliStok == null)
            {
                // The stock is cleared only on the not-found paths. An empty entry or an empty
                // table leaves the previous stock selected, and then the keyboard is not hidden.
                _keyboardService?.HideFor(BarkodEntry);
            }

            _barkodIsleniyor = false;
            _barkodSemaphore.Release();
        }
    }


    private async Task FindStokByBarkod(string barkod)
    {
        try
        {
            // Önce barkodlar tablosunda ara
            var barkodlar = await _sqliteService.GetBarcodesAsync();
            // Here the barcode table is checked before stock codes are tried, so an empty barcode
            // table ends the search even for a valid stock code.
            if (barkodlar == null || barkodlar.Count == 0)
            {
                await DisplayAlert("Veri Hatası", "Barkodlar tablosu boş. Lütfen veri güncelleme yapın.", "Tamam");
                BarkodEntry.Focus();
                return;
            }

            var stoklar = await _sqliteService.GetStocksAsync();
            if (stoklar == null || stoklar.Count == 0)
            {
                await DisplayAlert("Veri Hatası", "Stoklar tablosu boş. Lütfen veri güncelleme yapın.", "Tamam");
                BarkodEntry.Focus();
                return;
            }

            StockModel? stok = null;
            
            // Önce direkt stok kodu olarak ara
            stok = stoklar.FirstOrDefault(s => s.StoKod == barkod);
            
            // Eğer bulunamadıysa, barkod olarak ara
            if (stok == null)
            {
                BarcodeModel? barkodKaydi = null;
            
            // 27'li barkod kontrolü - ilk 7 hane ile arama
            if (barkod.StartsWith("27") && barkod.Length >= 13)
            {
                var barkodKodu = barkod.Substring(0, 7); // İlk 7 hane
                barkodKaydi = barkodlar.FirstOrDefault(b => b.BarKodu == barkodKodu);
            }
            else
            {
                // Normal barkod ile arama
                barkodKaydi = barkodlar.FirstOrDefault(b => b.BarKodu == barkod);
            }
                
                if (barkodKaydi == null)
                {
                    _seciliStok = null;
                    await DisplayAlert("Arama Hatası", "Barkod veya stok kodu bulunamadı. Lütfen geçerli bir barkod/stok kodu girin.", "Tamam");
                    BarkodEntry.Focus();
                    return;
                }

                var stokKodu = barkodKaydi.BarStokkodu;

                // Stok kodundan stok bul
                stok = stoklar.FirstOrDefault(s => s.StoKod == stokKodu);
            }
            
            if (stok == null)
            {
                _seciliStok = null;
                await DisplayAlert("Stok Hatası", "Stok bilgileri bulunamadı. Lütfen veri güncelleme yapın.", "Tamam");
                BarkodEntry.Focus();
                return;
            }
            
            _seciliStok = stok;
            ShowSuccess($"Stok bulundu: {stok.StoIsim}");
            
            // Hızlı stok ekleme aktifse otomatik kaydet
            if (_hizliStokEkleAktif)
            {
                MiktarEntry.Text = "1";
                // 100ms sonra otomatik kaydet (UI'ın güncellenmesi için)
                Microsoft.Maui.Controls.Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                {
                    // This goes through the _kaydetIslemde guard, so it is dropped if a save is
                    // already in progress. OnKaydetClicked uses neither argument.
                    OnKaydetClicked(null, null);
                    return false; // Timer'ı durdur
                });
                
                // Kaydet işleminden sonra 500ms bekleyip focus'u tekrar ata
                Microsoft.Maui.Controls.Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    // This timer is independent of the save started at 100 ms. Focus returns after
                    // 500 ms even if that save is still running.
                    Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(() =>
                    {
                        BarkodEntry.Focus();
                    });
                    return false; // Timer'ı durdur
                });
            }
        }
        catch (Exception ex)
        {
            _seciliStok = null;
            ShowError($"Stok bulunurken hata: {ex.Message}");
        }
    }

    private void OnMiktarTextChanged(object sender, TextChangedEventArgs e)
    {
        if (_suppressMiktarTextChanged) return;

        var text = (e.NewTextValue ?? string.Empty).Trim();

        // Boşsa: geçersiz ama metin geçmişi silinmesin
        if (string.IsNullOrEmpty(text))
        {
            KaydetButton.IsEnabled = false;
            // After this, a barcode or over-limit entry restores an empty field, not the earlier
            // amount.
            _lastValidMiktarText = string.Empty; // Boş girilebilsin
            return;
        }

        // Barkodsa: engelle + mesaj + son geçerli değere dön
        if (IsLikelyBarcodeInput(text))
        {
            ShowError("Miktar alanına barkod okutuldu. Lütfen sadece miktar giriniz.");
            RestoreLastValidMiktar();
            return;
        }

        // Miktar parse
        if (TryParseMiktar(text, out var miktar))
        {
            // Limit
            if (miktar > MaxAllowedMiktar)
            {
                // The limit is inclusive: 500000 is accepted, 500000.001 is not.
                ShowError($"Miktar {MaxAllowedMiktar:N0} değerini aşamaz.");
                RestoreLastValidMiktar();
                return;
            }

            // Geçerli
            _lastValidMiktarText = text;
            KaydetButton.IsEnabled = true;

            // Önceki hata/success temizle
            SuccessMessageLabel.IsVisible = false;
            ErrorMessageLabel.IsVisible = false;
            return;
        }

        // Sayı değil (ama barkod da değil): kaydet kapat, metin dursun
        KaydetButton.IsEnabled = false;
    }

    private async void OnMiktarCompleted(object sender, EventArgs e)
    {
        if (_miktarKayitCalisiyor) return;
        // The flag is set before anything awaits. OnMiktarUnfocused checks it, so the Unfocus
        // below cannot start a second save.
        _miktarKayitCalisiyor = true;
        
        // This enables the button for any non-empty text, whether or not it parses.
        KaydetButton.IsEnabled = !string.IsNullOrEmpty(MiktarEntry.Text);
        
        // Klavyeyi kapat
        if (_keyboardService != null)
        {
            _keyboardService.HideFor(MiktarEntry);
            _keyboardVisible = false;
        }
        
        try
        {
            // Miktar tamamlandığında
            if (!string.IsNullOrEmpty(MiktarEntry.Text) && !_hizliStokEkleAktif)
            {
                // Normal mod: önce focus'u kaldır, sonra kaydet
                MiktarEntry.Unfocus();
                await SaveSayimSonucu();
                // The popup is closed after saving. OnMiktarUnfocused returns while the overlay is
                // hidden, so later focus changes cannot save again.
                HideMiktarPopup();
                
                // Kayıttan sonra hemen focus ver (yarış durumu önleme)
                await EnsureBarkodFocusAsync("Miktar Completed - Normal mod");
            }
            else if (!string.IsNullOrEmpty(MiktarEntry.Text) && _hizliStokEkleAktif)
            {
                // Hızlı mod: kayıt zaten yapıldı, sadece miktar alanını kapat ve barkoda dön
                MiktarEntry.Unfocus();
                await EnsureBarkodFocusAsync("Miktar Completed - Hızlı mod");
            }
        }
        finally
        {
            _miktarKayitCalisiyor = false;
        }
    }

    private void OnMiktarUnfocused(object sender, FocusEventArgs e)
    {
        try
        {
            // Popup ilk açıldığında focus genelde kısa süreli kayar; bu sırada Unfocus kaydı tetiklemesin
            if (_suspendMiktarUnfocusHandling) return;

            // OnMiktarCompleted zaten çalışıyorsa (aynı akış), ikinci kez tetikleme
            if (_miktarKayitCalisiyor) return;

            // Miktar boşsa bir şey yapma
            if (string.IsNullOrWhiteSpace(MiktarEntry.Text)) return;

            // Popup kapalıysa (zaten kapatıldıysa / kaydedildiyse) tekrar tetikleme
            if (!MiktarPopupOverlay.IsVisible) return;

            // OnMiktarCompleted is async void. This call returns at its first await, and
            // exceptions thrown after that never reach this catch.
            OnMiktarCompleted(sender, EventArgs.Empty);
        }
        catch
        {
            // Hiçbir şey yapma
        }
    }
    private async void OnKaydetClicked(object? sender, EventArgs e)
    {
        // Double taps and the quick-add timer can call in while an earlier save is still awaiting.
        // This guard drops those calls.
        if (_kaydetIslemde) return;

        _kaydetIslemde = true;
        try
        {
            if (KaydetButton is not null)
                KaydetButton.IsEnabled = false; // Tekrar basımı önle

            await SaveSayimSonucu();

            if (MiktarPopupOverlay.IsVisible)
            {
                HideMiktarPopup();
            }

            await EnsureBarkodFocusAsync("Kaydet Button Clicked");
        }
        finally
        {
            if (KaydetButton is not null)
            {
                var raw = MiktarEntry?.Text ?? string.Empty;
                // After saving, the button's state follows whether the current text parses. An
                // empty or non-numeric entry leaves it off.
                KaydetButton.IsEnabled = TryParseMiktar(raw, out _);
            }

            _kaydetIslemde = false;
        }
    }

    private async Task ClearForm()
    {
        try
        {
            BarkodEntry.Text = "";
            MiktarEntry.Text = "";
            RafKoduEntry.Text = "";
            _mevcutKayitGuid = null;

            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
            {
                HizliStokEkleCheckBox?.Unfocus();
                SayimVerileriSearchEntry?.Unfocus();
                BarkodEntry.Focus();
                
                // Klavyeyi gizle
                if (_keyboardService != null)
                {
                    // Focus is given first and the keyboard hidden afterwards, so the entry stays
                    // focused without a soft keyboard.
                    _keyboardService.HideFor(BarkodEntry);
                    _keyboardVisible = false;
                }
            });
        }
        catch (Exception ex)
        {
            // Temizleme hatası sessizce geçilsin
        }
    }

    private void ClearFormAndStok()
    {
        try
        {
            System.Diagnostics.Debug.WriteLine($"ClearFormAndStok - Seçili stok öncesi: {_seciliStok?.StoIsim ?? "null"}");
            
            BarkodEntry.Text = "";
            MiktarEntry.Text = "";
            RafKoduEntry.Text = "";
            _seciliStok = null; // Stok seçimini temizle
            _mevcutKayitGuid = null;
            
            System.Diagnostics.Debug.WriteLine($"ClearFormAndStok - Seçili stok sonrası: {_seciliStok?.StoIsim ?? "null"}");

            BarkodEntry.Focus();

            // Barkod Entry odakta kaldığında klavyeyi gizlenmelerin geç gelen buguna karşı yenile
            Microsoft.Maui.Controls.Device.StartTimer(TimeSpan.FromMilliseconds(60), () =>
            {
                Microsoft.Maui.Controls.Device.BeginInvokeOnMainThread(() =>
                {
                    if (_keyboardService != null)
                    {
                        _keyboardService.HideFor(BarkodEntry);
                        _keyboardVisible = false;
                    }
                });
                return false;
            });
        }
        catch (Exception ex)
        {
            // Temizleme hatası sessizce geçilsin
        }
    }

    private async void UpdateToplamSatir()
    {
        try
        {
            var tumSonuclar = await _sqliteService.GetSayimSonuclariAsync();
            // Counts every result with this document number, whatever its depot. A null table
            // gives 0.
            var evrakSonuclari = tumSonuclar?.Where(s => s.SymEvrakno == _evrakNo).ToList();
            _toplamSatir = evrakSonuclari?.Count ?? 0;
            ToplamSatirLabel.Text = _toplamSatir.ToString();
        }
        catch (Exception ex)
        {
            // Hata durumunda sessizce geç
        }
    }
    
    private void UpdateToplamSatirSayisi()
    {
        try
        {
            // Counts EvrakSayimVerileri, the bound collection, not _allEvrakSayimVerileri.
            _toplamSatir = EvrakSayimVerileri?.Count ?? 0;
            ToplamSatirLabel.Text = _toplamSatir.ToString();
        }
        catch (Exception ex)
        {
            // Hata durumunda sessizce geç
        }
    }

    private async void OnSayimVerilerClicked(object sender, EventArgs e)
    {
        try
        {
            // Sayım verileri pagesine git
            var sayimVerilerPage = new SayimVerilerPage();
            await Navigation.PushAsync(sayimVerilerPage);
        }
        catch (Exception ex)
        {
            ShowError($"Sayım veriler sayfası açılırken hata: {ex.Message}");
        }
    }
}
