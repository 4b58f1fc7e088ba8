/*
 * Loads and shows two lists on the count data page: documents still waiting to be sent and count
 * records already sent. The page also lets the user refresh or send. LoadVerilerAsync first runs
 * LoadYonlendirmeFisleri, which asks YonlendirmeFisiService and falls back to unsent documents
 * from SayimDatabaseService when that fails. It then fills in local unsent documents if the list
 * is still empty and finishes with the sent records. Both lists are replaced whole through
 * properties that raise PropertyChanged, and the page is its own BindingContext. The send handler
 * runs a duplicate check, asks for confirmation when needed, sends through SayimService and
 * reloads before showing the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Sayim.Services;
using Sayim.Models;
using Newtonsoft.Json;
using Syncfusion.Maui.Core;
using System.Threading.Tasks;

namespace Sayim.Views
{
    public partial class SayimVerilerPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Created once in the constructor and used by every load and send path on this page, both
        /// for unsent documents and for sent records.
        /// </summary>
        private readonly SayimDatabaseService _databaseService;

        // Bölüm 1: Gönderilmeyen Evraklar
        private ObservableCollection<YonlendirmeFisi> _evrakListesi;
        /// <summary>
        /// Unsent documents bound to the first list. Loaders assign a new collection instead of
        /// editing the current one, so the setter's change notification is what makes bindings pick
        /// up each reload.
        /// </summary>
        public ObservableCollection<YonlendirmeFisi> EvrakListesi
        {
            get => _evrakListesi;
            set 
            { 
                _evrakListesi = value; 
                OnPropertyChanged(); 
            }
        }

        // Bölüm 2: Gönderilen Veriler
        private ObservableCollection<GonderilmisSayimVerisi> _gonderilenVerilerListesi;
        /// <summary>
        /// Sent count records bound to the second list, flattened across all sent documents and
        /// replaced whole on each load, like EvrakListesi.
        /// </summary>
        public ObservableCollection<GonderilmisSayimVerisi> GonderilenVerilerListesi
        {
            get => _gonderilenVerilerListesi;
            set 
            { 
                _gonderilenVerilerListesi = value; 
                OnPropertyChanged(); 
            }
        }

        /// <summary>
        /// Creates empty collections before setting BindingContext so bindings never see null
        /// lists, then starts loading without awaiting it. LoadVerilerAsync touches the named
        /// controls before its first await, so InitializeComponent has to run first.
        /// </summary>
        public SayimVerilerPage()
        {
            InitializeComponent();
            
            _databaseService = new SayimDatabaseService();
            
            // Koleksiyonları başlat
            _evrakListesi = new ObservableCollection<YonlendirmeFisi>();
            _gonderilenVerilerListesi = new ObservableCollection<GonderilmisSayimVerisi>();
            
            BindingContext = this;
            
            // The task is discarded; LoadVerilerAsync catches its own exceptions and reports them
            // through ErrorMessageLabel.
            _ = LoadVerilerAsync();
        }

        /// <summary>
        /// Runs the reload in a fixed order: hide the message labels, load the document list, fall
        /// back to local unsent documents, then load the sent records. An exception stops the
        /// remaining steps and shows its message in ErrorMessageLabel, and the finally block hides
        /// the spinner either way.
        /// </summary>
        private async Task LoadVerilerAsync()
        {
            try
            {
                // The success and error labels are hidden here, so any caller that wants to show a
                // message after a reload has to set it after this method returns.
                LoadingIndicator.IsVisible = true;
                LoadingIndicator.IsRunning = true;
                EmptyLabel.IsVisible = false;
                GonderilenVerilerEmptyLabel.IsVisible = false;
                ErrorMessageLabel.IsVisible = false;
                SuccessMessageLabel.IsVisible = false;

                // Yönlendirme fişlerini sayım sayfasında çalışan LoadYonlendirmeFisleri metoduyla yükleyelim
                await LoadYonlendirmeFisleri();
                
                // Gönderilmemiş evrakları yükle
                var gonderilmemisler = await _databaseService.GetGonderilmemisEvraklarAsync();
                
                // The locally stored unsent documents fill EvrakListesi only when LoadYonlendirmeFisleri
                // left it empty, so an API-loaded, status-labelled list is kept. A null result is
                // handled the same as an empty one.
                if (EvrakListesi.Count == 0 && (gonderilmemisler == null || gonderilmemisler.Count == 0))
                {
                    EmptyLabel.IsVisible = true;
                    EvrakListesi = new ObservableCollection<YonlendirmeFisi>();
                }
                else if (EvrakListesi.Count == 0)
                {
                    EmptyLabel.IsVisible = false;
                    // Rows taken on this path get no SAYIM_DURUM from this method. For example,
                    // when the API answered with no documents and three local unsent documents
                    // exist, those three become the whole list as they came from the database.
                    EvrakListesi = new ObservableCollection<YonlendirmeFisi>(gonderilmemisler);
                }

                // Gönderilen verileri yükle
                await LoadGonderilenVerileriAsync();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error loading sayim verileri: {ex}");
                ErrorMessageLabel.Text = $"Veriler yüklenirken hata oluştu: {ex.Message}";
                ErrorMessageLabel.IsVisible = true;
            }
            finally
            {
                LoadingIndicator.IsVisible = false;
                LoadingIndicator.IsRunning = false;
            }
        }

        // Yönlendirme fişlerini sayım sayfasında çalıştığı şekilde yükler
        private async Task LoadYonlendirmeFisleri()
        {
            // Tries the API first and uses the local database only when the call throws, returns
            // null or reports Success false. When the API succeeds but Data is null, EvrakListesi
            // is left as it was and no fallback runs. Every failure is caught here, so
            // LoadVerilerAsync always goes on to its next step.
            try
            {
                // YonlendirmeFisiService'i kullanarak fişleri getir
                bool hasConnection = false;
                try
                {
                    var response = await YonlendirmeFisiService.GetYonlendirmeFisleriAsync();
                    // A null response leaves hasConnection false, which is what sends control into
                    // the local fallback below.
                    hasConnection = response != null && response.Success;
                    
                    // The sort below puts every dated row before the undated ones, then orders
                    // dates ascending; for example, rows dated the fifth, none and the first of a
                    // month come out as the first, the fifth, then the undated row.
                    if (hasConnection && response.Data != null)
                    {
                        // API'den gelen verileri UI'a aktar
                        List<YonlendirmeFisi> fisListesi = response.Data.ToList();
                        
                        // SAYIM_TARIHI'ne göre sırala, NULL olanlar en sonda
                        fisListesi = fisListesi.OrderBy(f => f.SAYIM_TARIHI.HasValue ? 0 : 1)
                                              .ThenBy(f => f.SAYIM_TARIHI ?? DateTime.MaxValue)
                                              .ToList();

                        // Bugünün tarihini al
                        var bugun = DateTime.Today;

                        // Tarih aralığını germe (geniş tutuyoruz)
                        var dunden = bugun.AddDays(-1);    // Dün
                        // bitisTarihi is midnight at the start of tomorrow. The comparisons use
                        // the full time of SAYIM_TARIHI, so any moment today counts as before it.
                        var bitisTarihi = bugun.AddDays(1); // Bugünden bir gün sonrası (aralık için)

                        // Sayım durumlarını kontrol et ve etikette göster
                        foreach (var fis in fisListesi)
                        {
                            // Sayım tarihi durum etiketini ayarla
                            if (fis.SAYIM_TARIHI == null)
                            {
                                // Undated rows get NORMAL; their place at the end of the list
                                // comes from the sort above, not from this label.
                                fis.SAYIM_DURUM = "NORMAL"; // NULL değerleri en sonda göstermek için NORMAL durumunu atayalım
                            }
                            else
                            {
                                // Tarih aralığını genişlet: 2020 ile bugün arası
                                var baslangicTarihi = new DateTime(2020, 1, 1);
                                // The checks run in this order and the first match wins. A count
                                // from earlier today or from yesterday lies between the 2020 start
                                // and tomorrow's midnight and gets AKTIF. A count before 2020
                                // fails this test and ends as GECMIS, and one from tomorrow onward
                                // ends as ERISILEMEZ.
                                if (fis.SAYIM_TARIHI >= baslangicTarihi && fis.SAYIM_TARIHI < bitisTarihi)
                                {
                                    fis.SAYIM_DURUM = "AKTIF";
                                }
                                else if (DateTime.Compare(fis.SAYIM_TARIHI.Value.Date, bugun) == 0)
                                {
                                    fis.SAYIM_DURUM = "BUGUN";
                                }
                                else if (DateTime.Compare(fis.SAYIM_TARIHI.Value.Date, dunden) == 0)
                                {
                                    fis.SAYIM_DURUM = "DUN";
                                }
                                else if (fis.SAYIM_TARIHI < bitisTarihi)
                                {
                                    fis.SAYIM_DURUM = "GECMIS";
                                }
                                else
                                {
                                    // Reached only for a date at or after tomorrow's midnight,
                                    // since every earlier date already matched the test just
                                    // above.
                                    fis.SAYIM_DURUM = "ERISILEMEZ";
                                }
                            }
                        }

                        // UI güncellemesi için ObservableCollection oluştur
                        EvrakListesi = new ObservableCollection<YonlendirmeFisi>(fisListesi);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the API call is treated like a failed response, so the
                    // local fallback runs next.
                    System.Diagnostics.Debug.WriteLine($"API'den veri çekerken hata: {ex.Message}");
                    hasConnection = false;
                }

                // İnternet yoksa veya API başarısız olduysa, yerel veritabanından çek
                if (!hasConnection)
                {
                    System.Diagnostics.Debug.WriteLine("Erişilemiyor: İnternet bağlantısı olmadığından yerel veritabanı kullanılıyor.");
                    
                    // The fallback repeats the same sort and status rules as the API branch, so
                    // rows look the same whichever source supplied them.
                    try
                    {
                        // YerelDatabaseService'i kullanarak fişleri getir 
                        var fisListesi = await _databaseService.GetGonderilmemisEvraklarAsync();
                        
                        // A null or empty local result gives an empty list rather than keeping the
                        // previous one.
                        if (fisListesi != null && fisListesi.Any())
                        {
                            System.Diagnostics.Debug.WriteLine($"Yerel veritabanından {fisListesi.Count} sayım verisi yüklendi.");
                            
                            // SAYIM_TARIHI'ne göre sırala, NULL olanlar en sonda
                            fisListesi = fisListesi.OrderBy(f => f.SAYIM_TARIHI.HasValue ? 0 : 1)
                                                  .ThenBy(f => f.SAYIM_TARIHI ?? DateTime.MaxValue)
                                                  .ToList();
                            
                            // Bugünün tarihini al
                            var bugun = DateTime.Today;
                            
                            // Tarih aralığını germe (geniş tutuyoruz)
                            var dunden = bugun.AddDays(-1);    // Dün
                            var bitisTarihi = bugun.AddDays(1); // Bugünden bir gün sonrası (aralık için)
                            
                            // Sayım durumlarını kontrol et ve etikette göster
                            foreach (var fis in fisListesi)
                            {
                                // Sayım tarihi durum etiketini ayarla
                                if (fis.SAYIM_TARIHI == null)
                                {
                                    fis.SAYIM_DURUM = "NORMAL"; // NULL değerleri en sonda göstermek için NORMAL durumunu atayalım
                                }
                                else
                                {
                                    // Tarih aralığını genişlet: 2020 ile bugün arası
                                    var baslangicTarihi = new DateTime(2020, 1, 1);
                                    if (fis.SAYIM_TARIHI >= baslangicTarihi && fis.SAYIM_TARIHI < bitisTarihi)
                                    {
                                        fis.SAYIM_DURUM = "AKTIF";
                                    }
                                    else if (DateTime.Compare(fis.SAYIM_TARIHI.Value.Date, bugun) == 0)
                                    {
                                        fis.SAYIM_DURUM = "BUGUN";
                                    }
                                    else if (DateTime.Compare(fis.SAYIM_TARIHI.Value.Date, dunden) == 0)
                                    {
                                        fis.SAYIM_DURUM = "DUN";
                                    }
                                    else if (fis.SAYIM_TARIHI < bitisTarihi)
                                    {
                                        fis.SAYIM_DURUM = "GECMIS";
                                    }
                                    else
                                    {
                                        fis.SAYIM_DURUM = "ERISILEMEZ";
                                    }
                                }
                            }
                            
                            EvrakListesi = new ObservableCollection<YonlendirmeFisi>(fisListesi);
                        }
                        else
                        {
                            System.Diagnostics.Debug.WriteLine("Yerel veritabanında gösterilecek sayım verisi bulunamadı.");
                            EvrakListesi = new ObservableCollection<YonlendirmeFisi>();
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine($"LoadYonlendirmeFisleri - Yerel veritabanı hatası: {ex.Message}");
                        // A database error also leaves an empty list, which LoadVerilerAsync then
                        // tries to fill by reading the same local source again; if that read
                        // throws too, its own catch reports it.
                        EvrakListesi = new ObservableCollection<YonlendirmeFisi>();
                    }
                }

                // Boş durumları kontrol et
                if (EvrakListesi == null || EvrakListesi.Count == 0)
                {
                    // LoadVerilerAsync may change this label again when it checks the local unsent
                    // documents while the list is empty.
                    EmptyLabel.IsVisible = true;
                }
                else
                {
                    EmptyLabel.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"LoadYonlendirmeFisleri Hatası: {ex.Message}");
                // On an unexpected error the current list is kept, but the empty label is shown.
                EmptyLabel.IsVisible = true;
            }
        }

        /// <summary>
        /// Builds the sent list in two steps: fetch the sent documents, then fetch each document's
        /// records one after another and append them in document order. Documents with no records
        /// add nothing, so three sent documents with zero, two and one records give a list of three
        /// rows.
        /// </summary>
        private async Task LoadGonderilenVerileriAsync()
        {
            try
            {
                var gonderilmis = await _databaseService.GetGonderilmisEvraklarAsync();
                
                if (gonderilmis == null || gonderilmis.Count == 0)
                {
                    GonderilenVerilerEmptyLabel.IsVisible = true;
                    GonderilenVerilerListesi = new ObservableCollection<GonderilmisSayimVerisi>();
                    // The early return still clears any previous rows, because a new empty
                    // collection is assigned first.
                    return;
                }

                // Veritabanından gelen listeyi GonderilmisSayimVerisi'ya dönüştür
                var gonderilenVeriler = new List<GonderilmisSayimVerisi>();
                
                // Her evrak için gönderilmiş veri verilerini al
                foreach (var evrak in gonderilmis)
                {
                    // Bu evrak için gönderilmiş veri kayıtlarını getir
                    var gonderilmisVeriler = await _databaseService.GetGonderilmisSayimVerileriByEvrakAsync(evrak);
                    
                    if (gonderilmisVeriler != null && gonderilmisVeriler.Any())
                    {
                        gonderilenVeriler.AddRange(gonderilmisVeriler);
                    }
                }

                if (gonderilenVeriler.Count == 0)
                {
                    GonderilenVerilerEmptyLabel.IsVisible = true;
                }
                else
                {
                    GonderilenVerilerEmptyLabel.IsVisible = false;
                }
                
                GonderilenVerilerListesi = new ObservableCollection<GonderilmisSayimVerisi>(gonderilenVeriler);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error loading gonderilen veriler: {ex}");
                // On failure the empty label is shown, but GonderilenVerilerListesi keeps whatever
                // the previous load put in it.
                GonderilenVerilerEmptyLabel.IsVisible = true;
            }
        }

        /// <summary>
        /// Event handlers must be async void; LoadVerilerAsync handles its own exceptions, so
        /// nothing escapes from here.
        /// </summary>
        private async void OnYenileClicked(object? sender, EventArgs e)
        {
            await LoadVerilerAsync();
        }

        /// <summary>
        /// Sends local data in steps: check already-marked documents, ask the user when the check
        /// returns false, send through SayimService, then reload and show the returned message.
        /// Leaving on "Hayır" still runs the finally block, so the spinner is hidden.
        /// </summary>
        private async void OnVeriGonderClicked(object? sender, EventArgs e)
        {
            try
            {
                LoadingIndicator.IsVisible = true;
                LoadingIndicator.IsRunning = true;
                ErrorMessageLabel.IsVisible = false;
                SuccessMessageLabel.IsVisible = false;

                // Kontrol et: Sadece gönderilmemiş verileri göndererek tekrar önleme
                bool basariliMi = await _databaseService.GonderilmisEvraklariKontrolEt();
                if (!basariliMi)
                {
                    bool onayMesaji = await DisplayAlert("Uyarı", "Bu evraklar zaten işaretlenmiş. Tekrar göndermek istiyor musunuz?", "Evet", "Hayır");
                    if (!onayMesaji) return;
                }

                // SayimService kullanarak merkezi gönderim metodunu çağır
                var (success, message, basarili) = await SayimService.SendLocalDataWithResult();

                // Arayüzü güncelle
                if (basarili)
                {
                    // Verileri yenile. LoadVerilerAsync hides SuccessMessageLabel at its start, so
                    // the success label is set after the reload.
                    await LoadVerilerAsync();
                    
                    SuccessMessageLabel.Text = message;
                    SuccessMessageLabel.IsVisible = true;
                }
                else
                {
                    // A failed send does not reload, so both lists still show what they had before
                    // the send.
                    ErrorMessageLabel.Text = message;
                    ErrorMessageLabel.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                // Genel hata durumu
                System.Diagnostics.Debug.WriteLine($"Sync error: {ex}");
                // The exception detail goes only to the debug output; the user sees a fixed
                // message.
                ErrorMessageLabel.Text = $"Sunucu hatası: Bilinmeyen bir hata oluştu.";
                ErrorMessageLabel.IsVisible = true;
            }
            finally
            {
                LoadingIndicator.IsVisible = false;
                LoadingIndicator.IsRunning = false;
            }
        }

        /// <summary>
        /// Declared with new, so it hides the event inherited from the page base class; the
        /// collection setters above raise this one.
        /// </summary>
        public new event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member, so EvrakListesi's setter reports
        /// "EvrakListesi" without passing a name.
        /// </summary>
        protected new virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
