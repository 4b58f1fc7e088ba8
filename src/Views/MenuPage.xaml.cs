/*
 * Main menu page that routes the user to the app's other screens and uploads locally stored count
 * results. The constructor fills the last-sync and pending-count labels, hides the back button and
 * puts the current user's name in the title. The send handler reads unsent rows from SQLite and
 * groups them by document number. It gets a fresh document number from the API for each group,
 * sends the rows one by one, then deletes the accepted rows locally and saves one history record
 * per document. The same four service instances are handed on to the pages opened from here.
 */
using Sayim.Services;
using Sayim.Models;
using Sayim.Models.Database;
using Microsoft.Maui.Controls;

namespace Sayim.Views;

public partial class MenuPage : ContentPage
{
    /// <summary>
    /// Passed to the data sync and login pages, and used here to get document numbers and send
    /// count rows.
    /// </summary>
    private readonly ApiService _apiService;
    private readonly SettingsService _settingsService;
    /// <summary>
    /// Source of the unsent count rows, the depot names and the last sync time, and the store for
    /// deletions and send history.
    /// </summary>
    private readonly SQLiteService _sqliteService;
    private readonly UserService _userService;

    /// <summary>
    /// InitializeComponent must run first, because LoadLastSyncInfo and LoadPendingDataCount write
    /// to labels that the XAML creates.
    /// </summary>
    public MenuPage(ApiService apiService, SettingsService settingsService, SQLiteService sqliteService, UserService userService)
    {
        InitializeComponent();
        _apiService = apiService;
        _settingsService = settingsService;
        _sqliteService = sqliteService;
        _userService = userService;

        // Son senkronizasyonu% yükle
        LoadLastSyncInfo();
        
        // Pending data count'u% yükle
        LoadPendingDataCount();

        // Hide the navigation bar back button for this page
        NavigationPage.SetHasBackButton(this, false);

        // Header'a% kullanıcı adını% ekle
        try
        {
            // With a null user service, a null user or a blank name, the title is left as the XAML
            // set it.
            var user = _userService?.GetCurrentUser();
            if (user != null && !string.IsNullOrWhiteSpace(user.KullaniciAdi))
            {
                // For a user name "depo1" the title becomes "Kullanıcı:  DEPO1", with two spaces
                // after the colon; ToUpper follows the current culture.
                Title = $"Kullanıcı:  {user.KullaniciAdi.ToUpper()}";
            }
        }
        catch
        {
            // Hata durumunda% varsayılan% title kullan
        }
    }

    /// <summary>
    /// Returning true consumes the hardware back press. Together with the hidden navigation back
    /// button, this leaves logout as the way off this page.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // Ignore system back button
        return true;
    }

    /// <summary>
    /// Event handlers are async void, so every exception is caught here and shown as an alert
    /// instead of escaping.
    /// </summary>
    private async void OnDataSyncClicked(object sender, EventArgs e)
    {
        try
        {
            await Navigation.PushAsync(new DataSyncPage(_apiService, _settingsService, _sqliteService));
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Veri güncelleme sayfası açılırken hata: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// The outer catch covers failures before the overlay is pushed, when there is no modal to pop.
    /// The inner catch removes the overlay before it reports the error.
    /// </summary>
    private async void OnInventoryClicked(object sender, EventArgs e)
    {
        try
        {
            // 🎨 Modern bir loading overlay göster
            var loadingPage = new ContentPage
            {
                BackgroundColor = Color.FromArgb("#80000000") // Yarı saydam siyah
            };
            
            var loadingStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 16,
                Children =
                {
                    new ActivityIndicator 
                    { 
                        IsRunning = true, 
                        Color = Color.FromArgb("#2563EB"),
                        WidthRequest = 50,
                        HeightRequest = 50
                    },
                    new Label 
                    { 
                        Text = "Depolar yükleniyor...", 
                        FontSize = 14,
                        TextColor = Colors.White,
                        HorizontalOptions = LayoutOptions.Center
                    }
                }
            };
            
            loadingPage.Content = loadingStack;
            // The overlay is modal, so the menu buttons cannot be pressed again while the depots
            // load.
            await Navigation.PushModalAsync(loadingPage);

            try
            {
                // 🚀 Sayfa örneğini oluştur (constructor parametresiz)
                var startTime = DateTime.Now;
                var sayimBaslatPage = new SayimBaslatPage();
                var creationTime = (DateTime.Now - startTime).TotalMilliseconds;
                // Each step is timed with DateTime.Now differences and written to debug output,
                // rounded to whole milliseconds by the F0 format.
                System.Diagnostics.Debug.WriteLine($"⏱️ SayimBaslatPage oluşturuldu: {creationTime:F0}ms");
                
                // 🚀 Depolar listesini arka planda yükle
                startTime = DateTime.Now;
                // The depot load is awaited before the page is pushed, so the page is shown only
                // after this call completes.
                await sayimBaslatPage.SetUserServiceAsync(_userService);
                var depotLoadTime = (DateTime.Now - startTime).TotalMilliseconds;
                System.Diagnostics.Debug.WriteLine($"⏱️ Depo listesi yüklendi: {depotLoadTime:F0}ms");
                
                // 🚀 Loading'i kapat ve SayimBaslatPage'e geç
                startTime = DateTime.Now;
                // The overlay is removed first, and the count page is then pushed onto the regular
                // navigation stack beneath it.
                await Navigation.PopModalAsync();
                var loadingCloseTime = (DateTime.Now - startTime).TotalMilliseconds;
                System.Diagnostics.Debug.WriteLine($"⏱️ Loading kapatıldı: {loadingCloseTime:F0}ms");
                
                // 🚀 Sayfayı aç
                startTime = DateTime.Now;
                await Navigation.PushAsync(sayimBaslatPage);
                var pageOpenTime = (DateTime.Now - startTime).TotalMilliseconds;
                System.Diagnostics.Debug.WriteLine($"⏱️ SayimBaslatPage açıldı: {pageOpenTime:F0}ms");
            }
            catch (Exception ex)
            {
                await Navigation.PopModalAsync();
                await DisplayAlert("Hata", "Sayım işlemi başlatılırken hata: " + ex.Message, "Tamam");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Sayım işlemi başlatılırken hata: " + ex.Message, "Tamam");
        }
    }

    private async void OnSayimVerilerClicked(object sender, EventArgs e)
    {
        try
        {
            var sayimVerilerPage = new SayimVerilerPage();
            await Navigation.PushAsync(sayimVerilerPage);
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Sayım veriler sayfası açılırken hata: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Sends run in sequence: one API call per document group for a number, then one call per row.
    /// Local deletion waits until every group has been tried.
    /// </summary>
    private async void OnSendDataClicked(object sender, EventArgs e)
    {
        try
        {
            // SQLite'dan gönderilmeyen sayım verilerini al
            var sayimSonuclari = await _sqliteService.GetGonderilmeyenSayimSonuclariAsync();
            
            // With nothing to send, an info alert is shown and the method returns before any
            // overlay is pushed.
            if (sayimSonuclari == null || sayimSonuclari.Count == 0)
            {
                await DisplayAlert("Bilgi", "Gönderilecek veri bulunamadı.", "Tamam");
                return;
            }

            // Evrak numarasına göre grupla
            var evrakGruplari = sayimSonuclari.GroupBy(v => v.SymEvrakno).ToList();
            
            // For example, 7 unsent rows carrying 2 distinct local document numbers produce
            // "Toplam 7 ... 2 farklı evrak".
            var confirm = await DisplayAlert("Veri Gönderme", 
                $"Toplam {sayimSonuclari.Count} adet sayım verisi bulundu.\n{evrakGruplari.Count} farklı evrak.\n\nBu verileri sunucuya göndermek istediğinizden emin misiniz?",
                "Evet, Gönder", "İptal");

            if (!confirm)
                return;

            // Loading göster
            var loadingPage = new ContentPage
            {
                Content = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Children = { 
                        new ActivityIndicator { IsRunning = true, Color = Colors.Blue },
                        new Label { Text = "Veriler gönderiliyor...", Margin = new Thickness(0,10,0,0) }
                    }
                }
            };
            await Navigation.PushModalAsync(loadingPage);

            try
            {
                int toplamBasarili = 0;
                int toplamHatali = 0;
                // Holds the GUIDs of rows the server accepted. Only these rows are deleted locally
                // later.
                var silinecekGuidler = new List<string>();
                var hataMesajlari = new List<string>();

                foreach (var evrakGrubu in evrakGruplari)
                {
                    try
                    {
                        // Her evrak için API'den yeni evrak numarası al
                        var evrakNoResponse = await _apiService.GetEvrakNoAsync(evrakGrubu.First().SymDepono);
                        
                        // A failed number request counts every row in the group as failed and
                        // skips the group. Those rows stay in the local database.
                        if (!evrakNoResponse.IsSuccess)
                        {
                            var errorMsg = $"Evrak {evrakGrubu.Key} için evrak numarası alınamadı: {evrakNoResponse.Message}";
                            hataMesajlari.Add(errorMsg);
                            toplamHatali += evrakGrubu.Count();
                            continue;
                        }

                        // Her satıra yeni evrak numarası ver
                        int satirNo = evrakNoResponse.SatirNo;
                        // Rows get the server's document number and consecutive line numbers
                        // starting at the returned SatirNo. With SatirNo 4 and three rows, they
                        // get 4, 5 and 6. The counter advances even when a row's send fails.
                        foreach (var veri in evrakGrubu)
                        {
                            try
                            {
                                veri.SymEvrakno = evrakNoResponse.EvrakNo;
                                veri.SymSatirno = satirNo++;

                                var response = await _apiService.SendSayimSonucuAsync(veri);
                                
                                // A success is only recorded here; the delete happens after all
                                // groups are processed.
                                if (response.IsSuccess)
                                {
                                    silinecekGuidler.Add(veri.SymGuid);
                                    toplamBasarili++;
                                }
                                else
                                {
                                    var hataMesaji = $"❌ Veri gönderilemedi: {veri.SymGuid} - Stok: {veri.SymStokkodu} - Hata: {response.Message}";
                                    hataMesajlari.Add(hataMesaji);
                                    toplamHatali++;
                                }
                            }
                            catch (Exception ex)
                            {
                                var hataMesaji = $"❌ Veri gönderme hatası: {veri.SymGuid} - Stok: {veri.SymStokkodu} - Hata: {ex.Message}";
                                hataMesajlari.Add(hataMesaji);
                                toplamHatali++;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catch sees exceptions from outside the per-row try, such as the
                        // document number request. It counts the whole group as failed but adds a
                        // single message, so toplamHatali can exceed the message count.
                        var hataMesaji = $"❌ Evrak {evrakGrubu.Key} gönderme hatası: {ex.Message}";
                        hataMesajlari.Add(hataMesaji);
                        toplamHatali += evrakGrubu.Count();
                    }
                }

                // Gönderilen verileri local DB'den silmeden önce evrak bilgilerini al
                var gonderilenEvrakGruplari = new Dictionary<int, (int depoNo, string depoAdi, DateTime sayimTarihi, int stokSayisi)>();
                
                // Başarılı gönderilen verileri local DB'den sil
                foreach (var guid in silinecekGuidler)
                {
                    try
                    {
                        // Önce veriyi al: bellekteki kayıt sunucunun verdiği evrak numarasını taşır
                        var veri = sayimSonuclari.FirstOrDefault(v => v.SymGuid == guid);
                        // The tally below is keyed by the server-assigned document number. Each
                        // successfully sent row adds one to its document's stock count.
                        if (veri != null)
                        {
                            // Evrak grubunu takip et
                            if (!gonderilenEvrakGruplari.ContainsKey(veri.SymEvrakno))
                            {
                                // The depot is looked up only for the first row of each document.
                                // A missing depot, say number 3, yields the name "Depo 3". The
                                // count date also comes from that first row.
                                var depoAdi = (await _sqliteService.GetDepotByNoAsync(veri.SymDepono))?.DepAdi ?? $"Depo {veri.SymDepono}";
                                gonderilenEvrakGruplari[veri.SymEvrakno] = (
                                    depoNo: veri.SymDepono,
                                    depoAdi: depoAdi,
                                    sayimTarihi: veri.SymTarihi,
                                    stokSayisi: 1
                                );
                            }
                            else
                            {
                                // The tuple is a value, so it is rebuilt with the count
                                // incremented and written back under the same key.
                                var mevcut = gonderilenEvrakGruplari[veri.SymEvrakno];
                                gonderilenEvrakGruplari[veri.SymEvrakno] = (
                                    depoNo: mevcut.depoNo,
                                    depoAdi: mevcut.depoAdi,
                                    sayimTarihi: mevcut.sayimTarihi,
                                    stokSayisi: mevcut.stokSayisi + 1
                                );
                            }
                        }
                        
                        // Sonra sil
                        var deleted = await _sqliteService.DeleteSayimSonucuAsync(guid);
                        // A failed delete is only logged. The row still counts as sent and is
                        // still included in the history record.
                        if (!deleted)
                        {
                            System.Diagnostics.Debug.WriteLine($"❌ Veri silinemedi: {guid}");
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine($"❌ Veri silme hatası: {guid} - {ex.Message}");
                    }
                }

                // Gönderilen verileri geçmişe kaydet
                foreach (var evrakBilgi in gonderilenEvrakGruplari)
                {
                    try
                    {
                        // One history row is written per document that had at least one accepted
                        // row, marked "Başarılı" with an empty error text. Documents in which no
                        // row was accepted get no history entry.
                        var gonderilenVeri = new GonderilenVerilerModel
                        {
                            EvrakNo = evrakBilgi.Key,
                            DepoNo = evrakBilgi.Value.depoNo,
                            DepoAdi = evrakBilgi.Value.depoAdi,
                            SayimTarihi = evrakBilgi.Value.sayimTarihi,
                            GonderilmeTarihi = DateTime.Now,
                            StokSayisi = evrakBilgi.Value.stokSayisi,
                            GonderimDurumu = "Başarılı",
                            HataMesaji = ""
                        };
                        
                        await _sqliteService.SaveGonderilenVeriAsync(gonderilenVeri);
                        System.Diagnostics.Debug.WriteLine($"✅ Gönderilen veri geçmişe kaydedildi: Evrak {evrakBilgi.Key}");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine($"❌ Gönderilen veri geçmişe kaydedilemedi: Evrak {evrakBilgi.Key} - {ex.Message}");
                    }
                }

                // The overlay is closed before the count refresh and the summary alert.
                await Navigation.PopModalAsync();
                
                // Pending data count'u güncelle
                LoadPendingDataCount();

                if (toplamHatali == 0)
                {
                    await DisplayAlert("Başarılı", 
                        $"Tüm veriler başarıyla gönderildi!\n\nGönderilen veri sayısı: {toplamBasarili}\nSilinen veri sayısı: {silinecekGuidler.Count}",
                        "Tamam");
                }
                else
                {
                    // Only the first 10 messages are listed. With 13 messages the text ends with
                    // "... ve 3 hata daha".
                    var hataMetni = string.Join("\n", hataMesajlari.Take(10)); // İlk 10 hatayı göster
                    if (hataMesajlari.Count > 10)
                    {
                        hataMetni += $"\n\n... ve {hataMesajlari.Count - 10} hata daha";
                    }
                    
                    await DisplayAlert("Kısmen Başarılı", 
                        $"Veri gönderme tamamlandı.\n\n✅ Başarılı: {toplamBasarili} (Local DB'den silindi)\n❌ Hatalı: {toplamHatali} (Local DB'de kaldı - tekrar gönderebilirsiniz)\n\nHata Detayları:\n{hataMetni}",
                        "Tamam");
                }
            }
            catch (Exception ex)
            {
                // Handles failures after the overlay was pushed, so it closes the overlay before
                // reporting.
                await Navigation.PopModalAsync();
                await DisplayAlert("Hata", "Veri gönderme sırasında hata oluştu: " + ex.Message, "Tamam");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Veri gönderme işlemi başlatılırken hata: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// Confirming logout replaces the application's main page with a new navigation page holding a
    /// fresh login page. This drops the whole current stack, this menu included.
    /// </summary>
    private async void OnLogoutClicked(object sender, EventArgs e)
    {
        try
        {
            var answer = await DisplayAlert("Çıkış", "Çıkış yapmak istediğinizden emin misiniz?", "Evet", "Hayır");
            if (answer)
            {
                var loginPage = new LoginPage(_apiService, _settingsService, _sqliteService, _userService);
                Application.Current.MainPage = new NavigationPage(loginPage);
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Çıkış yapılırken hata: " + ex.Message, "Tamam");
        }
    }

    /// <summary>
    /// The stored sync time is shown as day.month.year and 24-hour hours:minutes. When none is
    /// stored, a "not yet updated" message is shown, and a read failure gives "Bilgi yüklenemedi".
    /// </summary>
    private void LoadLastSyncInfo()
    {
        try
        {
            var lastSync = _sqliteService.GetLastSyncTime();
            if (lastSync.HasValue)
            {
                // Modern ve sade format - sadece tarih ve saat
                LastSyncLabel.Text = lastSync.Value.ToString("dd.MM.yyyy HH:mm");
            }
            else
            {
                LastSyncLabel.Text = "Henüz güncelleme yapılmadı";
            }
        }
        catch (Exception)
        {
            LastSyncLabel.Text = "Bilgi yüklenemedi";
        }
    }
    
    /// <summary>
    /// Being async void, callers such as the constructor do not await it, and the label changes
    /// once the query finishes. A null result counts as 0. A count above 0 turns the text green, 0
    /// turns it gray, and an exception shows "?" in red.
    /// </summary>
    private async void LoadPendingDataCount()
    {
        try
        {
            var pendingData = await _sqliteService.GetGonderilmeyenSayimSonuclariAsync();
            int count = pendingData?.Count ?? 0;
            
            PendingDataCountLabel.Text = $"Gönderilecek veri: {count}";
            
            // Veri varsa yeşil, yoksa gri renk
            if (count > 0)
            {
                PendingDataCountLabel.TextColor = Color.FromArgb("#059669"); // Yeşil
            }
            else
            {
                PendingDataCountLabel.TextColor = Color.FromArgb("#6B7280"); // Gri
            }
        }
        catch (Exception)
        {
            PendingDataCountLabel.Text = "Gönderilecek veri: ?";
            PendingDataCountLabel.TextColor = Color.FromArgb("#DC2626"); // Kırmızı - bir şeyler yanlış
        }
    }
}
