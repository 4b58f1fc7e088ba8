/*
 * A form page that looks up a barcode typed or scanned into BarkodEntry and fills the matching
 * stock code and barcode into its SayimFormViewModel, along with timing logs and handling for
 * leaving the page. The constructor creates the view model, optionally logs resumed timing, and
 * wires the entry's Completed and Unfocused events. Both events wait 50 ms, switch to the main
 * thread and call FetchAndFillStokInfoByBarkod. That method queries BarkodService and then
 * StokService or SayimService, and writes either results or fixed messages into the view model, or
 * straight into controls if BindingContext is not the view model. On leaving, the back button
 * saves timing, and OnDisappearing cancels an empty new form and closes the page if it is still on
 * top.
 */
using Sayim.ViewModels;
using Sayim.Models;
using System.Threading.Tasks;

namespace Sayim.Views
{
    public partial class SayimFormPage : ContentPage
    {
        /// <summary>
        /// Null means a new form. It decides whether the constructor logs resumed timing and
        /// whether OnDisappearing may cancel the form as empty.
        /// </summary>
        private int? _formId;
        private int _stokKartiId;

        /// <summary>
        /// Nothing in this constructor hands formId or stokKartiId to the view model; they are only
        /// kept in the fields.
        /// </summary>
        public SayimFormPage(int? formId, int stokKartiId)
        {
            InitializeComponent();
            _formId = formId;
            _stokKartiId = stokKartiId;
            // Every helper reads the view model back by casting BindingContext. If that cast
            // fails, the lookup falls back to writing the StokAdiLabel and BarkodEntry controls
            // directly.
            BindingContext = new SayimFormViewModel();

            // Initialize timing for existing forms
            if (_formId.HasValue)
            {
                InitializeFormTiming();
            }

            // Add event handlers
            if (BarkodEntry != null)
            {
                // Both events lead to the same lookup, so pressing Enter and then leaving the
                // field with non-empty text runs one lookup per event.
                BarkodEntry.Completed += BarkodEntry_Completed;
                BarkodEntry.Unfocused += BarkodEntry_Unfocused;
            }

            // Log form timing info for existing forms
            LogFormTimingInfo();
        }

        /// <summary>
        /// Only logs whether GetFormElapsedTime returned a value, and swallows any exception so
        /// that building the page is never aborted by timing code.
        /// </summary>
        private void InitializeFormTiming()
        {
            try
            {
                var viewModel = BindingContext as SayimFormViewModel;
                if (viewModel != null)
                {
                    // A value of 120, for example, is logged as "elapsed: 120s". Null is logged as
                    // a new timing start.
                    var elapsedTime = viewModel.GetFormElapsedTime();
                    if (elapsedTime.HasValue)
                    {
                        System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Form timing resumed - elapsed: {elapsedTime.Value}s");
                    }
                    else
                    {
                        System.Diagnostics.Debug.WriteLine($"[SayimFormPage] New form timing started");
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Error initializing form timing: {ex.Message}");
            }
        }

        /// <summary>
        /// Called from the constructor for new and existing forms alike. It only writes
        /// ToplamFormSuresi and BarkodBasinaOrtalamaSure to the debug log.
        /// </summary>
        private void LogFormTimingInfo()
        {
            try
            {
                var viewModel = BindingContext as SayimFormViewModel;
                if (viewModel != null)
                {
                    System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Form timing info - Total: {viewModel.ToplamFormSuresi}, Per Barcode: {viewModel.BarkodBasinaOrtalamaSure}");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Error logging timing info: {ex.Message}");
            }
        }

        /// <summary>
        /// This is async void, so callers cannot await it or see its errors. Every exception is
        /// caught at the bottom and turned into a message on the form. The result is always written
        /// to Stkkodu and Barkod, either as real values or as one of the fixed message strings.
        /// </summary>
        private async void FetchAndFillStokInfoByBarkod(string barkod)
        {
            try
            {
                // Barkod uzunluk kontrolleri
                if (string.IsNullOrWhiteSpace(barkod))
                {
                    System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Empty barkod, skipping search");
                    return;
                }

                // A 60-character input keeps its first 50 characters. That shortened value is what
                // is searched, and it is also what is written back in the not-found and error
                // branches.
                if (barkod.Length > 50)
                {
                    System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Barkod too long ({barkod.Length} chars), truncating to 50: {barkod.Substring(0, 50)}...");
                    barkod = barkod.Substring(0, 50);
                }

                if (barkod.Length < 1)
                {
                    System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Barkod too short, skipping search");
                    return;
                }

                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Searching for barkod: {barkod}");

                // UnitOfWork'ten BarkodService'e eriş
                var unitOfWork = new Sayim.Services.Operations.UnitOfWork();
                // A new UnitOfWork is created for each lookup, and all queries of one lookup take
                // their services from this same instance.
                var barkodService = unitOfWork.BarkodService;
                // Single quotes are doubled so the value stays inside the quoted literal of the
                // filter; for example, AB'C is sent as 'AB''C'.
                var escapedBarkod = barkod.Replace("'", "''");
                // Filters on StokBarkodTanim.Barkod and expands StokKart so the stock card comes
                // back with the barcode in one request. Top = 1 keeps only the first match.
                var response = await barkodService.GetSingleEntityAsync(request =>
                {
                    request.Query = $"StokBarkodTanim.Barkod eq '{escapedBarkod}'";
                    request.Expand = new[] { "StokKart" };
                    request.Top = 1; // İlk sonucu al
                });

                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Barkod response: {response.IsSuccess}");

                // A successful response with data splits three ways: the StokKart navigation is
                // loaded, only a positive StokKartId is present, or neither is present.
                if (response.IsSuccess && response.Data != null)
                {
                    var barkodObj = response.Data;
                    System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Found barkod: {barkodObj.Barkod}");
                    System.Diagnostics.Debug.WriteLine($"[SayimFormPage] StokKart navigation: {barkodObj.StokKart != null}");
                    
                    if (barkodObj.StokKart != null)
                    {
                        var stokKart = barkodObj.StokKart;
                        System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Found StokKart via navigation: {stokKart.StokKodu}");
                        
                        // Stok adını bul - Stok name'i almak için StokService kullanabiliriz
                        var stokService = unitOfWork.StokService;
                        System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Searching for StokKart ID: {stokKart.Id} with Stok relationship");
                        
                        // This second query by StokKartId is used only to log StokAdi. The found
                        // and not-found branches below write the same Stkkodu and Barkod values.
                        var stokResponse = await stokService.GetSingleEntityAsync(request =>
                        {
                            request.Query = $"StokKartId eq {stokKart.Id}";
                            request.Top = 1; // İlk sonucu al
                        });
                        
                        System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Stok response: {stokResponse.IsSuccess}, Data: {stokResponse.Data != null}");
                        
                        if (stokResponse.IsSuccess && stokResponse.Data != null)
                        {
                            var stok = stokResponse.Data;
                            System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Found Stok: {stok.StokAdi}");
                            
                            // ViewModel'deki değerleri manuel olarak güncelle
                            if (BindingContext is SayimFormViewModel viewModel)
                            {
                                // The stock code from the expanded StokKart is written into
                                // Stkkodu, not the StokAdi that was just fetched.
                                viewModel.Stkkodu = stokKart.StokKodu;
                                viewModel.Barkod = barkodObj.Barkod;
                                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] ViewModel updated - StokKodu: {viewModel.Stkkodu}, Barkod: {viewModel.Barkod}");
                            }
                            else
                            {
                                // Fallback: direct control update
                                var stokLabel = this.FindByName<Label>("StokAdiLabel");
                                // FindByName returns null when no element is named StokAdiLabel,
                                // and the update is then skipped.
                                if (stokLabel != null) 
                                {
                                    stokLabel.Text = stokKart.StokKodu;
                                    System.Diagnostics.Debug.WriteLine($"[SayimFormPage] StokKodu label updated to: {stokKart.StokKodu}");
                                }
                                if (BarkodEntry != null) 
                                {
                                    BarkodEntry.Text = barkodObj.Barkod;
                                    System.Diagnostics.Debug.WriteLine($"[SayimFormPage] BarkodEntry updated to: {barkodObj.Barkod}");
                                }
                            }
                        }
                        else
                        {
                            // Unlike the found branch, this branch has no direct-control fallback
                            // when BindingContext is not the view model.
                            System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Stok not found for StokKart ID: {stokKart.Id}");
                            
                            // Still set the barkod info
                            if (BindingContext is SayimFormViewModel viewModel)
                            {
                                viewModel.Stkkodu = stokKart.StokKodu;
                                viewModel.Barkod = barkodObj.Barkod;
                                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] ViewModel updated with stock info only");
                            }
                        }
                    }
                    else if (barkodObj.StokKartId > 0)
                    {
                        // A StokKartId above zero is taken as a usable key when the navigation was
                        // not expanded. Zero or a negative value falls through to the "Stok kartı
                        // bulunamadı" branch.
                        System.Diagnostics.Debug.WriteLine($"[SayimFormPage] No navigation data, trying direct StokKart lookup with ID: {barkodObj.StokKartId}");
                        
                        // SayimService ile navigation property dahil deneme
                        var sayimService = unitOfWork.SayimService;
                        // Queries SayimService by the same StokKartId with StokKart expanded, and
                        // reads StokKodu straight from the returned entity.
                        var stokKartResponse = await sayimService.GetSingleEntityAsync(request =>
                        {
                            request.Query = $"StokKartId eq {barkodObj.StokKartId}";
                            request.Expand = new[] { "StokKart" };
                            request.Top = 1;
                        });
                        
                        System.Diagnostics.Debug.WriteLine($"[SayimFormPage] SayimService StokKart response: {stokKartResponse.IsSuccess}");
                        
                        // ViewModel'deki değerleri manuel olarak güncelle
                        if (BindingContext is SayimFormViewModel viewModel)
                        {
                            if (stokKartResponse.IsSuccess && stokKartResponse.Data != null)
                            {
                                var stokKart = stokKartResponse.Data;
                                viewModel.Stkkodu = stokKart.StokKodu;
                                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] ViewModel updated with fallback: {viewModel.Stkkodu}");
                            }
                            else
                            {
                                // When the second lookup fails, this fixed text is stored in
                                // Stkkodu in place of a code.
                                viewModel.Stkkodu = "StokKart ID mevcut ama data yok";
                                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] ViewModel updated with fallback message");
                            }
                            // The barcode from the first response is set whatever the outcome of
                            // the second lookup.
                            viewModel.Barkod = barkodObj.Barkod;
                        }
                        else
                        {
                            // Direct control update for fallback case
                            var stokLabel = this.FindByName<Label>("StokAdiLabel");
                            if (stokLabel != null)
                            {
                                if (stokKartResponse.IsSuccess && stokKartResponse.Data != null)
                                {
                                    var stokKart = stokKartResponse.Data;
                                    stokLabel.Text = stokKart.StokKodu;
                                    System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Fallback StokKodu label updated to: {stokKart.StokKodu}");
                                }
                                else
                                {
                                    stokLabel.Text = "StokKart ID mevcut ama data yok";
                                    System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Fallback message displayed");
                                }
                            }
                            if (BarkodEntry != null) 
                            {
                                BarkodEntry.Text = barkodObj.Barkod;
                                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Fallback BarkodEntry updated to: {barkodObj.Barkod}");
                            }
                        }
                    }
                    else
                    {
                        // Reached when the barcode record has neither a loaded StokKart nor a
                        // positive StokKartId.
                        System.Diagnostics.Debug.WriteLine($"[SayimFormPage] No StokKart data in barkod response");
                        
                        // Still set the barkod info
                        if (BindingContext is SayimFormViewModel viewModel)
                        {
                            viewModel.Stkkodu = "Stok kartı bulunamadı";
                            viewModel.Barkod = barkodObj.Barkod;
                            System.Diagnostics.Debug.WriteLine($"[SayimFormPage] ViewModel updated with default message");
                        }
                        else
                        {
                            // Direct control update for default case
                            var stokLabel = this.FindByName<Label>("StokAdiLabel");
                            if (stokLabel != null)
                            {
                                stokLabel.Text = "Stok kartı bulunamadı";
                                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Default message displayed");
                            }
                            if (BarkodEntry != null) 
                            {
                                BarkodEntry.Text = barkodObj.Barkod;
                                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Default BarkodEntry updated to: {barkodObj.Barkod}");
                            }
                        }
                    }
                }
                else
                {
                    // Error can be null here, so ?? supplies placeholder text for the log. This
                    // branch also covers a successful response whose Data is null.
                    System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Barkod not found: {response.Error?.Message ?? "No error message"}");
                    
                    // Barkod bulunamadıysa mesaj göster
                    if (BindingContext is SayimFormViewModel viewModel)
                    {
                        viewModel.Stkkodu = "Barkod bulunamadı";
                        // The searched value is written back rather than a server value, because
                        // no barcode record exists.
                        viewModel.Barkod = barkod;
                        System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Not found message displayed via ViewModel");
                    }
                    else
                    {
                        // Direct control update for not found case
                        var stokLabel = this.FindByName<Label>("StokAdiLabel");
                        if (stokLabel != null)
                        {
                            stokLabel.Text = "Barkod bulunamadı";
                            System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Not found message displayed directly");
                        }
                        if (BarkodEntry != null) 
                        {
                            BarkodEntry.Text = barkod;
                            System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Not found BarkodEntry updated to: {barkod}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers a failure in any of the three queries or in the property setters. The
                // barkod variable holds the truncated value if truncation already happened.
                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Error fetching barkod info: {ex.Message}");
                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Exception details: {ex}");
                
                // Hata durumunda mesaj göster
                if (BindingContext is SayimFormViewModel viewModel)
                {
                    viewModel.Stkkodu = "Barkod arama hatası";
                    viewModel.Barkod = barkod;
                    System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Exception message displayed via ViewModel");
                }
                else
                {
                    // Direct control update for exception case
                    var stokLabel = this.FindByName<Label>("StokAdiLabel");
                    if (stokLabel != null)
                    {
                        stokLabel.Text = "Barkod arama hatası";
                        System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Exception message displayed directly");
                    }
                    if (BarkodEntry != null) 
                    {
                        BarkodEntry.Text = barkod;
                        System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Exception BarkodEntry updated to: {barkod}");
                    }
                }
            }
        }

        /// <summary>
        /// Entry derives from InputView, so this cast matches the barcode entry. Empty or
        /// whitespace text triggers no lookup.
        /// </summary>
        private void BarkodEntry_Unfocused(object? sender, FocusEventArgs e)
        {
            // Outside click/focus loss - immediately consume barkod
            if (sender is InputView entry && !string.IsNullOrWhiteSpace(entry.Text))
            {
                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Outside focus loss - barkod: {entry.Text}");
                
                // Immediate stock lookup
                _ = Task.Delay(50).ContinueWith(t => // Very short delay for UI stability
                {
                    // ContinueWith runs on a pool thread, so the lookup is sent back to the main
                    // thread before it touches the view model or controls. entry.Text is read when
                    // this lambda runs, about 50 ms after the event, so any edit made in that gap
                    // is what gets searched.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        FetchAndFillStokInfoByBarkod(entry.Text);
                    });
                });
            }
        }

        /// <summary>
        /// Same delay and main-thread hand-off as the Unfocused handler, triggered when the entry's
        /// input is completed.
        /// </summary>
        private void BarkodEntry_Completed(object? sender, EventArgs e)
        {
            // Enter key or tab - immediate barkod consumption
            if (sender is InputView entry && !string.IsNullOrWhiteSpace(entry.Text))
            {
                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Enter barkod completed: {entry.Text}");
                
                // Immediate stock lookup with very short delay for UI smoothness
                _ = Task.Delay(50).ContinueWith(t => // Reduced to 50 for faster response
                {
                    // The returned task is discarded. The lookup handles its own exceptions, so
                    // nothing surfaces here.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        FetchAndFillStokInfoByBarkod(entry.Text);
                    });
                });
            }
        }

        /// <summary>
        /// Sayfa çıkarken toplam form süresini kaydet
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // The base result, meaning whether the back press counts as handled, is returned
            // unchanged after timing is saved. In this code SaveFormTimingOnExit is called from
            // here alone, so leaving the page any other way does not reach it.
            var result = base.OnBackButtonPressed();
            SaveFormTimingOnExit();
            return result;
        }

        /// <summary>
        /// This is async void, and it drives navigation itself while the page is still on top: it
        /// pops when the stack has more than one page, else navigates "..", and every failure is
        /// only logged.
        /// </summary>
        protected override async void OnDisappearing()
        {
            base.OnDisappearing();
            // Records whether the first PopAsync completed, so that neither ".." nor the
            // catch-block fallback navigates a second time.
            var didPop = false;
            try
            {
                // Boş formu iptal et (yeni form + kayıt yok)
                if (BindingContext is SayimFormViewModel vm && !_formId.HasValue && !vm.IsSaving)
                {
                    // Null quantities count as 0. With empty Barkod, null StokKartId, Miktar1 = 0
                    // and the others null, hasContent is false and the form is cancelled. A form
                    // that is saving or already existed is never cancelled here.
                    var hasContent = !string.IsNullOrWhiteSpace(vm.Barkod)
                                     || vm.StokKartId.HasValue
                                     || (vm.Miktar1 ?? 0) > 0
                                     || (vm.Miktar2 ?? 0) > 0
                                     || (vm.Miktar3 ?? 0) > 0;

                    if (!hasContent)
                    {
                        // CancelCommand is started without awaiting, so the navigation below can
                        // run before cancellation finishes.
                        _ = vm.CancelCommand.ExecuteAsync(null);
                    }
                }

                // A back or a push has already moved away from this page; navigating again would
                // remove other pages. Only while the page is still on top is it closed here.
                if (Shell.Current?.CurrentPage == this && Shell.Current.Navigation.NavigationStack.Count > 1)
                {
                    // Needs this page on top and at least one page under it in the stack, so a pop
                    // cannot empty the stack.
                    await Shell.Current.Navigation.PopAsync();
                    didPop = true;
                }

                // After a pop the page is gone, so ".." is used only when no pop was made.
                if (!didPop && Shell.Current?.CurrentPage == this)
                    await Shell.Current.GoToAsync("..");
                // Logged whether or not any navigation was actually made.
                System.Diagnostics.Debug.WriteLine("[SayimFormPage] Back navigation executed");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Back navigation error: {ex.Message}");

                try
                {
                    // Used only when nothing was popped and the page is still on top, for example
                    // when GoToAsync("..") threw. It retries with a plain pop under the same
                    // stack-size rule.
                    if (!didPop && Shell.Current?.CurrentPage == this && Shell.Current.Navigation.NavigationStack.Count > 1)
                        await Shell.Current.Navigation.PopAsync();
                }
                catch (Exception ex2)
                {
                    // A second failure is only logged, because an exception escaping an async void
                    // override would not reach any caller.
                    System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Fallback pop failed: {ex2.Message}");
                }
            }
        }
        /// <summary>
        /// Form timing bilgilerini exit anında kaydet
        /// </summary>
        private void SaveFormTimingOnExit()
        {
            // Errors are logged and swallowed so that the back-button handling still returns its
            // result.
            try
            {
                var viewModel = BindingContext as SayimFormViewModel;
                // CompleteForm runs only when HasFormData reports data, so an empty form records
                // no total duration. The value it returns is logged in seconds.
                if (viewModel != null && viewModel.HasFormData())
                {
                    var totalDuration = viewModel.CompleteForm();
                    System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Form exit timing saved - Total: {totalDuration}s, Avg per barcode: {viewModel.BarkodBasinaOrtalamaSure}s");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"[SayimFormPage] Error saving form timing on exit: {ex.Message}");
            }
        }
    }
}
