/*
 * Loads two lists from a SQLiteService when the page is built and shows them through bindings,
 * since the page is its own BindingContext. Rows from GetGonderilmeyenSayimSonuclariAsync are
 * grouped by SymEvrakno into one EvrakModel per document, and rows from GetGonderilenVerilerAsync
 * are copied unchanged into a second collection. Both loaders return void and are not awaited, so
 * their work interleaves and either may finish first. The buttons refresh both lists, open
 * SayimFormPage for the selected document, or swap the main page for MenuPage. Load errors go to
 * ErrorMessageLabel.
 */
using Microsoft.Maui.Controls;
using Sayim.Services;
using Sayim.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Sayim.Models.Database;

namespace Sayim.Views
{
    public partial class SayimVerilerPage : ContentPage, INotifyPropertyChanged
    {
        private readonly SQLiteService _sqliteService;
        /// <summary>
        /// Both collections are cleared and refilled in place, so the bound instance stays the
        /// same; the setters notify only if a new collection is assigned.
        /// </summary>
        private ObservableCollection<EvrakModel> _evrakListesi = new();
        private ObservableCollection<GonderilenVerilerModel> _gonderilenVerilerListesi = new();

        public ObservableCollection<EvrakModel> EvrakListesi
        {
            get => _evrakListesi;
            set
            {
                _evrakListesi = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<GonderilenVerilerModel> GonderilenVerilerListesi
        {
            get => _gonderilenVerilerListesi;
            set
            {
                _gonderilenVerilerListesi = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Declared with new, so it hides the event ContentPage inherits, and OnPropertyChanged
        /// raises only this one.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public SayimVerilerPage()
        {
            InitializeComponent();
            _sqliteService = new SQLiteService();
            // Set before the loads start, so items added later appear through the existing
            // bindings.
            BindingContext = this;
            
            // The constructor returns before any data arrives.
            LoadEvrakListesi();
            LoadGonderilenVeriler();
        }

        private async void LoadEvrakListesi()
        {
            try
            {
                LoadingIndicator.IsVisible = true;
                LoadingIndicator.IsRunning = true;

                // Sayım sonuçlarını yükle
                var sayimVeriler = await _sqliteService.GetGonderilmeyenSayimSonuclariAsync();
                // Fetched once and searched for each group, instead of once per row.
                var depotlar = await _sqliteService.GetDepotsAsync();

                // Gruplandır: evrakNo bazında
                var grouped = sayimVeriler
                    .GroupBy(s => s.SymEvrakno)
                    .ToList();

                EvrakListesi.Clear();

                foreach (var group in grouped)
                {
                    var evrakNo = group.Key;
                    // The depot number and date come from the first row of the group only; later
                    // rows are not consulted.
                    var ilkVeri = group.First();
                    var stokSayisi = group.Count();
                    // With no matching DepNo, the name falls back to the number, for example "Depo
                    // 3".
                    var depoAdi = depotlar.FirstOrDefault(d => d.DepNo == ilkVeri.SymDepono)?.DepAdi 
                                 ?? $"Depo {ilkVeri.SymDepono}";

                    var evrak = new EvrakModel
                    {
                        EvrakNo = evrakNo,
                        DepoAdi = depoAdi,
                        Tarih = ilkVeri.SymTarihi,
                        StokSayisi = stokSayisi,
                        DepoNo = ilkVeri.SymDepono
                    };

                    EvrakListesi.Add(evrak);
                }

                // Shown only when grouping produced no documents, including when the query returns
                // no rows.
                EmptyLabel.IsVisible = EvrakListesi.Count == 0;
            }
            catch (Exception ex)
            {
                ShowError($"Evrak listesi yüklenirken hata: {ex.Message}");
            }
            finally
            {
                // Runs on success and on failure, so the indicator never stays spinning.
                LoadingIndicator.IsVisible = false;
                LoadingIndicator.IsRunning = false;
            }
        }

        private async void LoadGonderilenVeriler()
        {
            try
            {
                var gonderilenlerEntity = await _sqliteService.GetGonderilenVerilerAsync();

                // Cleared first, so a refresh replaces the list instead of appending duplicates.
                GonderilenVerilerListesi.Clear();

                foreach (var entity in gonderilenlerEntity)
                {
                    GonderilenVerilerListesi.Add(entity);
                }
                
                GonderilenVerilerEmptyLabel.IsVisible = GonderilenVerilerListesi.Count == 0;
            }
            catch (Exception ex)
            {
                ShowError($"Gönderilen veriler yüklenirken hata: {ex.Message}");
            }
        }

        private async void OnSayimaDevamEtClicked(object sender, EventArgs e)
        {
            try
            {
                // Anything other than a selected EvrakModel, including no selection, leads to the
                // warning instead.
                if (EvrakCollectionView.SelectedItem is EvrakModel selectedEvrak)
                {
                    // Seçilen evrakın sayım ekranını aç
                    await Navigation.PushAsync(new SayimFormPage(
                        new DepotModel { DepNo = selectedEvrak.DepoNo, DepAdi = selectedEvrak.DepoAdi },
                        selectedEvrak.EvrakNo,
                        selectedEvrak.Tarih));
                }
                else
                {
                    await DisplayAlert("Uyarı", "Lütfen sayıma devam etmek için bir evrak seçin.", "Tamam");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Sayıma devam edilirken hata: {ex.Message}", "Tamam");
            }
        }

        private async void OnYenileClicked(object sender, EventArgs e)
        {
            // An earlier load error is cleared; a failing load shows it again
            ErrorMessageLabel.IsVisible = false;
            LoadEvrakListesi();
            LoadGonderilenVeriler();
        }

        private async void OnVeriGonderClicked(object sender, EventArgs e)
        {
            try
            {
                // Veri gönderme sayfasına git
                // The menu gets the app's services, so it keeps the logged-in user
                var menuPage = IPlatformApplication.Current!.Services.GetRequiredService<MenuPage>();
                // Replacing MainPage discards the current navigation stack, so there is no back
                // navigation to this page.
                Application.Current.MainPage = new NavigationPage(menuPage);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Hata", $"Veri gönderme sayfasına gidilirken hata: {ex.Message}", "Tamam");
            }
        }

        /// <summary>
        /// Hides the success label, so at most one of the two messages is visible.
        /// </summary>
        private void ShowError(string message)
        {
            ErrorMessageLabel.Text = message;
            ErrorMessageLabel.IsVisible = true;
            SuccessMessageLabel.IsVisible = false;
        }

        /// <summary>
        /// Mirror of ShowError, hiding the error label.
        /// </summary>
        private void ShowSuccess(string message)
        {
            SuccessMessageLabel.Text = message;
            SuccessMessageLabel.IsVisible = true;
            ErrorMessageLabel.IsVisible = false;
        }
    }
}
