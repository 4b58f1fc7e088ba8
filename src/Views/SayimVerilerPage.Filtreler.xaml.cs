/*
 * Shows stored count records on a page and narrows them by search text and an optional date range,
 * and lets the user resume or delete a count. The constructor loads every record from the database
 * into one collection, and ApplyFilters builds the visible list from it. The SearchText, StartDate
 * and EndDate setters rerun ApplyFilters each time a value actually changes, so every filter
 * control updates the list immediately. Resuming a count switches to the main page and copies the
 * record's document number, depot and operation into that page's controls before loading its
 * details.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Sayim.Models;
using Sayim.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;



namespace Sayim.Views
{
    public partial class SayimVerilerPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Full, unfiltered set of records from the database; ApplyFilters only reads it and never
        /// changes it.
        /// </summary>
        private ObservableCollection<Sayim_Verileri> _sayimlar;
        /// <summary>
        /// Result of the last ApplyFilters run; each run replaces this list rather than editing it
        /// in place.
        /// </summary>
        private List<Sayim_Verileri> _filteredSayimlar;
        private string _searchText;
        private DateTime? _startDate;
        private DateTime? _endDate;

        private DateTime? _masterStartDate;
        private DateTime? _masterEndDate;

        private bool _isDateShortcutsVisible;
        public bool IsDateShortcutsVisible
        {
            get => _isDateShortcutsVisible;
            set => SetProperty(ref _isDateShortcutsVisible, value);
        }

        /// <summary>
        /// True only when there is no search text (blank or whitespace counts as none) and neither
        /// date bound is set.
        /// </summary>
        public bool IsFilterHintVisible =>
             string.IsNullOrWhiteSpace(_searchText) &&
            _startDate == null &&
            _endDate == null;


        public SayimVerilerPage()
        {
            InitializeComponent();
            // The page is its own binding source, so XAML bindings resolve against the properties
            // declared here.
            BindingContext = this;

            // Both collections must exist before the first load and filter, because ApplyFilters
            // treats the source collection as its input.
            _sayimlar = new ObservableCollection<Sayim_Verileri>();
            _filteredSayimlar = new List<Sayim_Verileri>();

            LoadSayimlar();
            ApplyFilters();
        }

        private void LoadSayimlar()
        {
            if (_sayimlar == null)
                _sayimlar = new ObservableCollection<Sayim_Verileri>();

            // The collection is cleared before the database call, so a failed load leaves it empty
            // or partly filled instead of holding stale records.
            _sayimlar.Clear();

            try
            {
                // The exception is only logged, and the page then shows whatever was added before
                // the failure.
                var db = new Database();
                var sayimlar = db.SayimVerileriGetir();

                Console.WriteLine(
                    $"[DB LOAD] Sayim kayıt sayısı = {sayimlar.Count}");

                foreach (var sayim in sayimlar)
                {
                    _sayimlar.Add(sayim);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(
                    $"[DB LOAD ERROR] {ex.GetType().Name} : {ex.Message}");
            }
        }

        private void ApplyFilters()
        {
            System.Diagnostics.Debug.WriteLine("[Filter] ApplyFilters calisti");

            try
            {
                // Liste degilse / bozuksa korumali yeniden olustur
                if (_filteredSayimlar == null)
                {
                    _filteredSayimlar = new List<Sayim_Verileri>();
                }

                // With no source records there is nothing to filter, but the list is still
                // refreshed so the view shows the empty result.
                if (_sayimlar == null || _sayimlar.Count == 0)
                {
                    _filteredSayimlar.Clear();
                    SetProperty(ref _filteredSayimlar, _filteredSayimlar);
                    RefreshSayimlarList();

                    System.Diagnostics.Debug.WriteLine(
                        $"[Filter] İşlem Görme ApplyFilters bitti -> Count={_filteredSayimlar?.Count ?? 0}");

                    return;
                }

                var query = _sayimlar.AsEnumerable();

                // 🔍 Metin filtresi
                if (!string.IsNullOrEmpty(_searchText))
                {
                    // Each side is lower-cased, so the search ignores case; a record matches if
                    // any one of the four fields contains the text, and null fields are skipped.
                    var searchLower = _searchText.ToLower();

                    query = query.Where(s =>
                        (s.EvrakNo != null && s.EvrakNo.ToLower().Contains(searchLower)) ||
                        (s.DepoAdi != null && s.DepoAdi.ToLower().Contains(searchLower)) ||
                        (s.MalAdi != null && s.MalAdi.ToLower().Contains(searchLower)) ||
                        (s.Lokasyon != null && s.Lokasyon.ToLower().Contains(searchLower)));
                }

                // 📅 Tarih filtresi
                if (_startDate.HasValue)
                {
                    // Tarih is stored as text, so it is parsed with a fixed format and
                    // MainPage.TrCulture; a record whose Tarih does not parse is dropped whenever
                    // either bound is set. Only the date part is compared, so a record stamped
                    // late in the evening of the start day still passes.
                    query = query.Where(s =>
                        DateTime.TryParseExact(
                            s.Tarih,
                            "dd.MM.yyyy HH:mm:ss",
                            MainPage.TrCulture,
                            DateTimeStyles.None,
                            out var parsed)
                        && parsed.Date >= _startDate.Value.Date);
                }

                // The end bound is inclusive by calendar day: a record from any time on the end
                // day is kept.
                if (_endDate.HasValue)
                {
                    query = query.Where(s =>
                        DateTime.TryParseExact(
                            s.Tarih,
                            "dd.MM.yyyy HH:mm:ss",
                            MainPage.TrCulture,
                            DateTimeStyles.None,
                            out var parsed)
                        && parsed.Date <= _endDate.Value.Date);
                }

                // Filtreleme islemini liste uzerinde yap
                _filteredSayimlar = query.ToList();

                // CollectionView'i her zaman yenile
                SetProperty(ref _filteredSayimlar, _filteredSayimlar);
                RefreshSayimlarList();
            }
            catch (Exception ex)
            {
                // Any failure while filtering leaves an empty list that is still refreshed, so the
                // view never keeps a half-built result.
                System.Diagnostics.Debug.WriteLine("[Filter] HATA: " + ex);

                // Her halukarda liste bozulmasin
                _filteredSayimlar = new List<Sayim_Verileri>();
                SetProperty(ref _filteredSayimlar, _filteredSayimlar);
                RefreshSayimlarList();
            }
        }

        private void OnSayimaDevamEtClicked(object? sender, EventArgs e)
        {
            // The record comes from the button's CommandParameter, or from its BindingContext when
            // no parameter is set; any other sender or type ends the handler.
            if (sender is not Button btn || (btn.CommandParameter ?? btn.BindingContext) is not Sayim_Verileri item)
                return;

            // Selects the first shell item whose route contains "MainPage", compared without
            // regard to case.
            Shell.Current.CurrentItem =
                Shell.Current.Items.FirstOrDefault(i =>
                    i.Route.Contains("MainPage", StringComparison.OrdinalIgnoreCase));

            var mp = Services.MainPageRegistry.Current;
            mp?.DevamEtVeRestoreColors(0);



            // Without a registered main page, none of the fields below can be filled.
            if (mp == null) return;

            mp.E1Entry.Text = item.EvrakNo ?? "";

            // A depot matches on its code (medno) or on its upper-cased name (meddurum). If
            // nothing matches, the record's name is still written into the box as plain text.
            if (!string.IsNullOrWhiteSpace(item.DepoKodu) || !string.IsNullOrWhiteSpace(item.DepoAdi))
            {
                var code = (item.DepoKodu ?? "").Trim();
                var name = (item.DepoAdi ?? "").Trim().ToUpperInvariant();

                var found = mp.Depolar?.FirstOrDefault(d =>
                    string.Equals((d.medno ?? "").Trim(), code, StringComparison.OrdinalIgnoreCase)
                    || string.Equals((d.meddurum ?? "").Trim().ToUpperInvariant(), name, StringComparison.OrdinalIgnoreCase)
                );

                if (found != null)
                {
                    mp.COMPBOX.SelectedItem = found;
                    mp.COMPBOX.Text = (found.meddurum ?? "").Trim().ToUpperInvariant();
                }
                else
                {
                    mp.COMPBOX.Text = name;
                }
            }

            if (mp.Islemler != null)
            {
                // The operation is matched by sinno against OkutulanIslem, falling back to
                // IslemTuru when that is null; if there is no match, the current selection is
                // kept.
                var isl = mp.Islemler.FirstOrDefault(i =>
                    string.Equals((i.sinno ?? "").Trim(),
                                  (item.OkutulanIslem ?? item.IslemTuru ?? "").Trim(),
                                  StringComparison.OrdinalIgnoreCase));

                if (isl != null) mp.COMPBOX1.SelectedItem = isl;
            }

            // The returned task is discarded, so this handler returns before the details finish
            // loading and never sees errors from that load.
            _ = mp.DetailsLoad(item.EvrakNo);
        }
 



        // Property tanimlari
        private ObservableCollection<Sayim_Verileri> filteredSayimlar;
        /// <summary>
        /// Its setter raises change notification through SetProperty; ApplyFilters writes to the
        /// separate list field above rather than to this property.
        /// </summary>
        public ObservableCollection<Sayim_Verileri> FilteredSayimlar
        {
            get => filteredSayimlar;
            set => SetProperty(ref filteredSayimlar, value);
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                // ApplyFilters and the hint update run only when SetProperty reports a change, so
                // setting the same text again does not filter again.
                if (SetProperty(ref _searchText, value))
                {
                    ApplyFilters();
                    OnPropertyChanged(nameof(IsFilterHintVisible));
                }
            }
        }

        public DateTime? StartDate
        {
            get => _startDate;
            set
            {
                if (SetProperty(ref _startDate, value))
                {
                    ApplyFilters();
                    OnPropertyChanged(nameof(IsFilterHintVisible));
                }
            }
        }

        public DateTime? EndDate
        {
            get => _endDate;
            set
            {
                if (SetProperty(ref _endDate, value))
                {
                    ApplyFilters();
                    OnPropertyChanged(nameof(IsFilterHintVisible));
                }
            }
        }

        // Date filter event handlers
        private void OnStartDateSelected(object? sender, DateChangedEventArgs e)
        {
            // Each assignment goes through its setter, so picking a start date with no end date
            // set filters twice: once with the start only, and once with both bounds.
            StartDate = e.NewDate;

            // Başlangıç tarihi seçilince bitiş tarihini de otomatik ayarla
            if (EndDate == null && StartDate != null)
                EndDate = StartDate.Value.AddDays(1);
        }

        private void OnEndDateSelected(object? sender, DateChangedEventArgs e)
        {
            // Bitiş tarihi filtrede dahil olarak karşılaştırılır, bu yüzden gün eklenmez
            EndDate = e.NewDate;
        }
        private void QuantityStepper_ValueChanged(object? sender, ValueChangedEventArgs e)
        {
            var stepper = sender as Stepper;
            if (stepper == null) return;

            // Görsel 0 olsa bile altta Value 1 bırak (Entry doğru tersine çevirir)
            if (Math.Abs(e.NewValue - 0.0) <= 0.0001)
            {
                if (stepper.BindingContext is SayimManuelEksikliklerPage depoPage)
                    depoPage.QuantityValue = 1;
            }
        }
        private void OnClearStartDate(object? sender, EventArgs e)
        {
            StartDate = null;
        }
        private void ExportPaths_RemoveClicked(object sender, EventArgs e)
        {
            if (sender is ImageButton b && b.CommandParameter is string p)
            {
                // The Contains check skips the removal when the path is not in the list.
                if (ExportPaths.Contains(p)) ExportPaths.Remove(p);

                // Üzerindeki wizard ikonunu da flip state'inden sil
                _exportFlipFaceFDictByPath.Remove(p);
            }
        }


        private void OnClearEndDate(object? sender, EventArgs e)
        {
            EndDate = null;
        }

        private void OnClearFilters(object? sender, EventArgs e)
        {
            // The clear helpers and the SearchText setter each rerun ApplyFilters only if their
            // value was not already empty. The explicit call after them makes sure the full list
            // comes back even when nothing changed.
            OnClearStartDate(null, EventArgs.Empty);
            OnClearEndDate(null, EventArgs.Empty);
            SearchText = "";
            ApplyFilters(); // tüm datayı geri getirmek için
            RefreshSayimlarList();
        }

        private async Task ConfirmDeleteSayimAsync(Sayim_Verileri target)
        {
            // The user must confirm before anything is deleted; declining returns without
            // reloading.
            var confirm = await App.Current!.MainPage!
                .DisplayAlert("Onay", "Bu sayımı silmek istiyor musunuz?", "Evet", "Hayır");

            if (!confirm) return;

            // The record is deleted by its document number, and a null number is passed as an
            // empty string.
            if (SayimVerileri.Silsayimev(target.EvrakNo ?? ""))
                await App.Current!.MainPage!.DisplayAlert("Başarılı", "Kayıt silindi!", "Tamam");
            else
                await App.Current!.MainPage!.DisplayAlert("Hata", "Kayıt silinirken bir hata oluştu!", "Tamam");

            // The list is reloaded from the database and filtered again after both success and
            // failure, so the view matches what is actually stored.
            LoadSayimlar();
            ApplyFilters();
        }
    }
}
