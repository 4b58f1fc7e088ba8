/*
 * A MAUI page where the user picks one of their permitted depots and a date, then starts a count
 * for that depot. Depots load from SQLite once a caller hands in a UserService. The user's
 * comma-separated depot numbers decide which stored depots appear, and placeholder depots are made
 * when none of them match. The shown list is a search-filtered copy, and its tappable frames are
 * built in code inside DepoStackLayout. Selection lives both in SeciliDepo and in each
 * DepotModel.IsSelected flag, and the Update methods redraw the frames, label and start button
 * from those two. Starting a count fetches the next document number and pushes SayimFormPage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Sayim.Services;
using Sayim.Models;
using Sayim.Models.Database;

namespace Sayim.Views
{
    public partial class SayimBaslatPage : ContentPage, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Created in the constructor; _userService is built on this same SQLiteService, so the
        /// fallback user found in LoadDepolarAsync comes from the same store.
        /// </summary>
        private readonly SQLiteService _sqliteService;
        private readonly SettingsService _settingsService;
        private readonly UserService _userService;
        /// <summary>
        /// Full list of depots the current user may count; _filtrelenmisDepolar holds the subset
        /// matching the search box, in the same order.
        /// </summary>
        private ObservableCollection<DepotModel> _depolar = new();
        private ObservableCollection<DepotModel> _filtrelenmisDepolar = new();
        private DepotModel? _seciliDepo;
        private DateTime _seciliTarih = DateTime.Today;
        private bool _isLoading = false;
        /// <summary>
        /// Set only after LoadDepolarAsync fills Depolar, so OnAppearing does nothing before the
        /// first load has run.
        /// </summary>
        private bool _depolarYuklendi = false;
        /// <summary>
        /// Counter bumped by every FiltreleDepolarAsync run; a run keeps its own number and
        /// compares it after each yield to learn whether a newer run has started.
        /// </summary>
        private int _filtreCalismasi = 0;

        /// <summary>
        /// Assigning a new collection re-runs the filter so the frames and selection follow the new
        /// list.
        /// </summary>
        public ObservableCollection<DepotModel> Depolar 
        { 
            get => _depolar;
            set
            {
                _depolar = value;
                OnPropertyChanged(nameof(Depolar));
                FiltreleDepolar();
            }
        }
        public ObservableCollection<DepotModel> FiltrelenmisDepolar 
        { 
            get => _filtrelenmisDepolar;
            set
            {
                _filtrelenmisDepolar = value;
                OnPropertyChanged(nameof(FiltrelenmisDepolar));
            }
        }
        /// <summary>
        /// Raises IsDepoSelected too, because that property is derived from this one; the setter
        /// does not touch any DepotModel.IsSelected flag, so callers set those themselves.
        /// </summary>
        public DepotModel? SeciliDepo 
        { 
            get => _seciliDepo;
            set
            {
                _seciliDepo = value;
                OnPropertyChanged(nameof(SeciliDepo));
                OnPropertyChanged(nameof(IsDepoSelected));
            }
        }
        public bool IsDepoSelected => SeciliDepo != null;
        public DateTime SeciliTarih 
        { 
            get => _seciliTarih;
            set
            {
                _seciliTarih = value;
                OnPropertyChanged(nameof(SeciliTarih));
            }
        }
        public bool IsLoading 
        { 
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event declared above; with no argument CallerMemberName
        /// supplies the calling property's name.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// No depots are loaded here; loading starts when SetUserService or SetUserServiceAsync is
        /// called.
        /// </summary>
        public SayimBaslatPage()
        {
            InitializeComponent();
            _sqliteService = new SQLiteService();
            _settingsService = new SettingsService();
            _userService = new UserService(_sqliteService);
            
            // Bindings in the XAML resolve against this page's own properties.
            BindingContext = this;
        }

        /// <summary>
        /// On a return to the page, rebuilds the filtered list and then forces the first filtered
        /// depot to be selected, overriding whatever FiltreleDepolarAsync kept. Before the first
        /// load, or with an empty Depolar, it does nothing.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            
            if (_depolarYuklendi && Depolar.Count > 0)
            {
                await FiltreleDepolarAsync();
                
                if (FiltrelenmisDepolar.Count > 0)
                {
                    foreach (var depo in FiltrelenmisDepolar)
                    {
                        depo.IsSelected = false;
                    }
                    
                    SeciliDepo = FiltrelenmisDepolar[0];
                    SeciliDepo.IsSelected = true;
                    
                    UpdateDepoUI();
                    UpdateSelectedDepoLabel();
                    UpdateSayimBaslatButton();
                }
                else
                {
                    // Reached when depots were loaded but the current search text matches none of
                    // them.
                    ShowError("Hiç depo bulunamadı. Lütfen veri güncelleme yapın.");
                }
            }
        }

        /// <summary>
        /// Starts the load without awaiting it; LoadDepolarAsync catches its own exceptions. A null
        /// service is ignored and nothing loads.
        /// </summary>
        public void SetUserService(UserService userService)
        {
            if (userService != null)
            {
                _ = LoadDepolarAsync(userService);
            }
        }

        /// <summary>
        /// Awaitable form of SetUserService, for callers that need the depots ready before
        /// continuing.
        /// </summary>
        public async Task SetUserServiceAsync(UserService userService)
        {
            if (userService != null)
            {
                await LoadDepolarAsync(userService);
            }
        }

        /// <summary>
        /// Resolves a user, turns its depot string into permitted numbers and fills Depolar with
        /// matching stored depots, then filters. Example: DepolarStr "1, 3,x" gives [1, 3]. If
        /// stored depots 1 and 2 exist, only depot 1 is added. If neither 1 nor 3 is stored,
        /// placeholders "Depo 1" and "Depo 3" are added.
        /// </summary>
        private async Task LoadDepolarAsync(UserService? userService = null)
        {
            try
            {
                LoadingIndicator.IsVisible = true;
                LoadingIndicator.IsRunning = true;

                // Prefers the passed service and falls back to the page's own one.
                var currentUser = (userService ?? _userService)?.GetCurrentUser();
                // With no current user, the first user stored in SQLite is copied into a
                // UserEntity and used instead.
                if (currentUser == null)
                {
                    try
                    {
                        var kullanicilar = await _sqliteService.GetUsersAsync();
                        if (kullanicilar != null && kullanicilar.Count > 0)
                        {
                            var userModel = kullanicilar[0];
                            var userEntity = new UserEntity
                            {
                                KullaniciAdi = userModel.KullaniciAdi,
                                Sifre = userModel.Sifre,
                                DepolarStr = userModel.DepolarStr,
                                MikroKullaniciNo = userModel.MikroKullaniciNo,
                                Aktif = userModel.Aktif,
                                OlusturmaTarihi = userModel.OlusturmaTarihi,
                                SonGirisTarihi = userModel.SonGirisTarihi,
                                LastSyncTime = DateTime.Now
                            };
                            
                            // The fallback user is set on the page's own _userService, not on the
                            // service passed in.
                            _userService.SetCurrentUser(userEntity);
                            currentUser = userEntity;
                        }
                        else
                        {
                            await DisplayAlert("Oturum Hatası", "Kullanıcı bilgileri bulunamadı. Lütfen tekrar giriş yapın.", "Tamam");
                            await Navigation.PopToRootAsync();
                            // The return still runs the finally block, so the loading indicator is
                            // hidden before the page is left.
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("Oturum Hatası", "Kullanıcı bilgileri yüklenirken hata oluştu. Lütfen tekrar giriş yapın.", "Tamam");
                        await Navigation.PopToRootAsync();
                        return;
                    }
                }

                // Depots without a DepNo never match, because the filter below needs HasValue.
                var tumDepolar = await _sqliteService.GetDepotsAsync();
                
                var izinliDepoNoListesi = ParseDepoString(currentUser.DepolarStr);
                
                var depolar = tumDepolar.Where(d => 
                    d.DepNo.HasValue && izinliDepoNoListesi.Contains(d.DepNo.Value)
                ).ToList();
                
                
                // Clear and Add do not go through the Depolar setter, so the filter is run below once
                // the list is filled, in case the page has already appeared.
                Depolar.Clear();
                if (depolar.Count > 0)
                {
                    foreach (var depo in depolar)
                    {
                        Depolar.Add(depo);
                    }
                }
                else
                {
                    // No stored depot matched, so one placeholder per permitted number keeps the
                    // page usable; a duplicated number gives duplicate placeholders.
                    foreach (var depoNo in izinliDepoNoListesi)
                    {
                        var depo = new DepotModel
                        {
                            DepNo = depoNo,
                            DepAdi = $"Depo {depoNo}",
                            IsSelected = false
                        };
                        Depolar.Add(depo);
                    }
                }
                
                // The flag is set before filtering so a later OnAppearing can refresh the list
                // even if this filter run is superseded.
                _depolarYuklendi = true;
                await FiltreleDepolarAsync();
            }
            catch (Exception ex)
            {
                ShowError($"Depolar yüklenirken hata: {ex.Message}");
            }
            finally
            {
                // Runs on success, on caught errors and on the early returns after a session
                // alert.
                LoadingIndicator.IsVisible = false;
                LoadingIndicator.IsRunning = false;
            }
        }

        /// <summary>
        /// Splits on commas, trims each piece and keeps only pieces that parse as int, in their
        /// original order. Duplicates are kept. Null or empty input gives an empty list. Example: "
        /// 5,,12,ab" gives [5, 12].
        /// </summary>
        private List<int> ParseDepoString(string? depolarStr)
        {
            var liste = new List<int>();
            if (string.IsNullOrEmpty(depolarStr)) return liste;

            try
            {
                var parcalar = depolarStr.Split(',', StringSplitOptions.RemoveEmptyEntries);
                foreach (var p in parcalar)
                {
                    if (int.TryParse(p.Trim(), out int n)) liste.Add(n);
                }
            }
            catch (Exception)
            {
            }
            return liste;
        }

        /// <summary>
        /// Tap handler attached to each depot frame by CreateDepoFrame; the tapped depot comes from
        /// the frame's BindingContext.
        /// </summary>
        private void OnDepoTapped(object sender, EventArgs e)
        {
            try
            {
                var frame = sender as Frame;
                if (frame != null)
                {
                    var depo = frame.BindingContext as DepotModel;
                    if (depo != null)
                    {
                        // Clearing the old flag first keeps at most one depot marked as selected.
                        if (SeciliDepo != null)
                        {
                            SeciliDepo.IsSelected = false;
                        }
                        
                        SeciliDepo = depo;
                        SeciliDepo.IsSelected = true;
                        
                        // Recolours each frame, its labels and its checkmark.
                        UpdateDepoUI();
                        UpdateSelectedDepoLabel();
                        UpdateSayimBaslatButton();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the chosen depot's name and number, or hides the label when nothing is selected.
        /// </summary>
        private void UpdateSelectedDepoLabel()
        {
            if (SeciliDepo != null)
            {
                SelectedDepoLabel.Text = $"Seçilen Depo: {SeciliDepo.DepAdi} (No: {SeciliDepo.DepNo})";
                SelectedDepoLabel.IsVisible = true;
            }
            else
            {
                SelectedDepoLabel.IsVisible = false;
            }
        }

        /// <summary>
        /// The start button is enabled exactly when a depot is selected.
        /// </summary>
        private void UpdateSayimBaslatButton()
        {
            SayimBaslatButton.IsEnabled = SeciliDepo != null;
        }

        /// <summary>
        /// Walks the frames in DepoStackLayout and recolours each one from its own depot's
        /// IsSelected flag. Children that are not frames, or frames without a DepotModel, are
        /// skipped.
        /// </summary>
        private void UpdateDepoUI()
        {
            try
            {
                foreach (var child in DepoStackLayout.Children)
                {
                    if (child is Frame frame)
                    {
                        var depo = frame.BindingContext as DepotModel;
                        if (depo != null)
                        {
                            if (depo.IsSelected)
                            {
                                frame.BackgroundColor = Color.FromArgb("#E0F2FE");
                                frame.BorderColor = Color.FromArgb("#2563EB");
                            }
                            else
                            {
                                frame.BackgroundColor = Color.FromArgb("#F8FAFC");
                                frame.BorderColor = Colors.Transparent;
                            }

                            // Same colours and checkmark as CreateDepoFrame gives the frame's content
                            if (frame.Content is Grid grid && grid.Children[1] is StackLayout yazilar && grid.Children[2] is Label checkmark)
                            {
                                ((Label)yazilar.Children[0]).TextColor = depo.IsSelected ? Color.FromArgb("#2563EB") : Color.FromArgb("#1E293B");
                                ((Label)yazilar.Children[1]).TextColor = depo.IsSelected ? Color.FromArgb("#1E40AF") : Color.FromArgb("#64748B");
                                checkmark.IsVisible = depo.IsSelected;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Needs a selected depot. It gets the next document number from SQLite and opens
        /// SayimFormPage with the depot, that number and the chosen date. The success message is
        /// set after the push completes, on this page, which stays underneath the form.
        /// </summary>
        private async void OnSayimBaslatClicked(object sender, EventArgs e)
        {
            try
            {
                if (SeciliDepo == null)
                {
                    ShowError("Lütfen bir depo seçiniz.");
                    return;
                }

                // While the number is fetched and the page pushed, IsLoading is true and the
                // button shows a waiting text; finally restores both, even when an error occurs.
                IsLoading = true;
                SayimBaslatButton.Text = "Yükleniyor...";

                var evrakNo = await _sqliteService.GetNextEvrakNoAsync();
                
                var sayimFormPage = new SayimFormPage(
                    SeciliDepo,
                    evrakNo,
                    SeciliTarih);

                await Navigation.PushAsync(sayimFormPage);
                ShowSuccess($"Sayım başlatıldı! Evrak No: {evrakNo}");
            }
            catch (Exception ex)
            {
                ShowError($"Sayım başlatılırken hata: {ex.Message}");
            }
            finally
            {
                IsLoading = false;
                SayimBaslatButton.Text = "🚀 Sayımı Başlat";
            }
        }

        /// <summary>
        /// Opens SayimVerilerPage; a failure to build or push it is shown in the error label.
        /// </summary>
        private async void OnSayimVerilerClicked(object sender, EventArgs e)
        {
            try
            {
                var sayimVerilerPage = new SayimVerilerPage();
                await Navigation.PushAsync(sayimVerilerPage);
            }
            catch (Exception ex)
            {
                ShowError($"Sayım veriler sayfası açılırken hata: {ex.Message}");
            }
        }

        /// <summary>
        /// Error and success labels are mutually exclusive; showing one hides the other.
        /// </summary>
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

        /// <summary>
        /// Every keystroke in the search box starts a new filter run; older runs stop at their next
        /// yield.
        /// </summary>
        private void OnDepoAramaChanged(object sender, TextChangedEventArgs e)
        {
            FiltreleDepolar();
        }

        /// <summary>
        /// Fire-and-forget wrapper for event handlers and the Depolar setter; FiltreleDepolarAsync
        /// catches its own exceptions.
        /// </summary>
        private void FiltreleDepolar()
        {
            _ = FiltreleDepolarAsync();
        }

        /// <summary>
        /// Rebuilds FiltrelenmisDepolar and the depot frames from Depolar and the search text, then
        /// settles the selection and refreshes the UI. A depot matches when its lower-cased name or
        /// its number as text contains the lower-cased, trimmed search. Example: "1" matches DepNo
        /// 12 and a name like "Depo 1".
        /// </summary>
        private async Task FiltreleDepolarAsync()
        {
            try
            {
                string aramaMetni = DepoAramaEntry?.Text?.Trim().ToLower() ?? string.Empty;
                // Captured before the lists are cleared, so the selection can be restored if that
                // depot still matches.
                var oncekiSeciliDepo = SeciliDepo;
                // A later run supersedes this one; it stops at its next yield.
                var calisma = ++_filtreCalismasi;
                
                // Both the bound collection and the hand-built frames are emptied so neither keeps
                // entries from an earlier search.
                FiltrelenmisDepolar.Clear();
                DepoStackLayout.Children.Clear();
                
                List<DepotModel> filtrelenmis;
                if (string.IsNullOrEmpty(aramaMetni))
                {
                    filtrelenmis = Depolar.ToList();
                }
                else
                {
                    filtrelenmis = Depolar.Where(d => 
                        (d.DepAdi?.ToLower().Contains(aramaMetni) == true) ||
                        (d.DepNo?.ToString().Contains(aramaMetni) == true)
                    ).ToList();
                }
                
                foreach (var depo in filtrelenmis)
                {
                    FiltrelenmisDepolar.Add(depo);
                }
                
                int olusturulanSayisi = 0;
                
                foreach (var depo in filtrelenmis)
                {
                    var depoFrame = CreateDepoFrame(depo);
                    DepoStackLayout.Children.Add(depoFrame);
                    olusturulanSayisi++;
                    
                    // Yields to the UI thread after every tenth frame; with 25 matches it yields
                    // after the 10th and the 20th.
                    if (olusturulanSayisi % 10 == 0)
                    {
                        await Task.Yield();
                        // A newer run has started and has already cleared the lists, so this run
                        // stops without touching the selection.
                        if (calisma != _filtreCalismasi) return;
                    }
                }

                // Keeps the previous selection when the filtered list still contains it; otherwise
                // every shown flag is cleared and the first match is chosen, and with no matches
                // nothing is selected.
                if (oncekiSeciliDepo != null && FiltrelenmisDepolar.Contains(oncekiSeciliDepo))
                {
                    SeciliDepo = oncekiSeciliDepo;
                }
                else if (FiltrelenmisDepolar.Count > 0)
                {
                    foreach (var depo in FiltrelenmisDepolar)
                    {
                        depo.IsSelected = false;
                    }
                    
                    SeciliDepo = FiltrelenmisDepolar[0];
                    SeciliDepo.IsSelected = true;
                }
                else
                {
                    SeciliDepo = null;
                }
                
                // Frames were built before the selection above was settled, so their colours, the
                // selected-depot label and the start button are refreshed here.
                UpdateDepoUI();
                UpdateSelectedDepoLabel();
                UpdateSayimBaslatButton();
                
                // Updates the result-count label shown under the search box.
                UpdateAramaSonucuBilgisi();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The colours and the checkmark follow IsSelected here; later changes reach them through
        /// UpdateDepoUI.
        /// </summary>
        private Frame CreateDepoFrame(DepotModel depo)
        {
            // Builds a tappable card for one depot: an icon, a stack with name and number, and a
            // checkmark in three grid columns. BindingContext carries the depot, which
            // OnDepoTapped and UpdateDepoUI read back.
            var frame = new Frame
            {
                Padding = new Thickness(12),
                CornerRadius = 8,
                HasShadow = false,
                BindingContext = depo
            };

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };

            var icon = new Label
            {
                Text = "🏢",
                FontSize = 18,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(icon, 0);

            var stackLayout = new StackLayout
            {
                Spacing = 4
            };

            var depotNameLabel = new Label
            {
                Text = depo.DepAdi,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                TextColor = depo.IsSelected ? Color.FromArgb("#2563EB") : Color.FromArgb("#1E293B")
            };

            var depotDetailsLabel = new Label
            {
                Text = $"Depo No: {depo.DepNo}",
                FontSize = 12,
                TextColor = depo.IsSelected ? Color.FromArgb("#1E40AF") : Color.FromArgb("#64748B")
            };

            // The name label must be the stack's first child and the number label its second,
            // because UpdateDepoUI recolours them by those positions.
            stackLayout.Children.Add(depotNameLabel);
            stackLayout.Children.Add(depotDetailsLabel);
            Grid.SetColumn(stackLayout, 1);

            var checkmark = new Label
            {
                Text = "✓",
                FontSize = 20,
                TextColor = Color.FromArgb("#2563EB"),
                IsVisible = depo.IsSelected,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(checkmark, 2);

            // Adding in this order makes the text stack child 1 and the checkmark child 2, the
            // positions UpdateDepoUI looks up.
            grid.Children.Add(icon);
            grid.Children.Add(stackLayout);
            grid.Children.Add(checkmark);

            frame.Content = grid;

            // Every frame gets its own recogniser, all wired to OnDepoTapped.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += OnDepoTapped;
            frame.GestureRecognizers.Add(tapGestureRecognizer);

            if (depo.IsSelected)
            {
                frame.BackgroundColor = Color.FromArgb("#E0F2FE");
                frame.BorderColor = Color.FromArgb("#2563EB");
            }
            else
            {
                frame.BackgroundColor = Color.FromArgb("#F8FAFC");
                frame.BorderColor = Colors.Transparent;
            }

            return frame;
        }

        /// <summary>
        /// Hidden while the search box is empty. Otherwise it reports no match in red, all depots
        /// in green, or a partial count in gray. Example: 3 matches out of 12 gives "3 / 12 depo
        /// gösteriliyor".
        /// </summary>
        private void UpdateAramaSonucuBilgisi()
        {
            // The untrimmed case is kept here so the label echoes the search as typed, apart from
            // surrounding spaces.
            string aramaMetni = DepoAramaEntry?.Text?.Trim() ?? string.Empty;
            
            if (string.IsNullOrEmpty(aramaMetni))
            {
                AramaSonucuLabel.IsVisible = false;
                return;
            }

            // Compared against the full list, so a search that happens to match every depot
            // reports the all-depots message.
            int toplamDepo = Depolar.Count;
            int aramaSonucu = FiltrelenmisDepolar.Count;

            if (aramaSonucu == 0)
            {
                AramaSonucuLabel.Text = $"'{aramaMetni}' için sonuç bulunamadı";
                AramaSonucuLabel.TextColor = Colors.Red;
            }
            else if (aramaSonucu == toplamDepo)
            {
                AramaSonucuLabel.Text = $"Tüm {toplamDepo} depo gösteriliyor";
                AramaSonucuLabel.TextColor = Colors.Green;
            }
            else
            {
                AramaSonucuLabel.Text = $"{aramaSonucu} / {toplamDepo} depo gösteriliyor";
                AramaSonucuLabel.TextColor = Colors.Gray;
            }
            
            AramaSonucuLabel.IsVisible = true;
        }
    }
}
