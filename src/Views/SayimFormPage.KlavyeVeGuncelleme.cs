using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Sayim.Models.Database;
#if ANDROID
using Android.Content;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Text;
using AndroidInputType = Android.Text.InputTypes;
using Android.Text.Method;
using Android.Views;
using Android.InputMethodServices;
using Microsoft.Maui.Platform;
#endif

namespace Sayim.Views;

#nullable enable

public partial class SayimFormPage : ContentPage, INotifyPropertyChanged
{
    private const decimal MaxAllowedMiktar = 500000m;

    /// <summary>
    /// Android: Barkod, arama ve miktar Entry'lerinin giriş ayarlarını yapar.
    /// </summary>
    private void ApplyNoSoftInputForEntries()
    {
    #if ANDROID
        // Barkod Entry - software keyboard'u devre dışı bırak
        if (BarkodEntry?.Handler?.PlatformView is Android.Views.View bv && bv is EditText ev)
        {
            ev.ShowSoftInputOnFocus = false;
            ev.InputType = Android.Text.InputTypes.ClassNumber;
            ev.SetTextIsSelectable(false);
        }

        if (SayimVerileriSearchEntry?.Handler?.PlatformView is Android.Views.View sv && sv is EditText svi)
        {
            svi.InputType = AndroidInputType.ClassText | AndroidInputType.TextFlagNoSuggestions;
            svi.ImeOptions = ImeAction.Search;
        }

        // Miktar Entry: software keyboard kapalı ve numerik input
        if (MiktarEntry?.Handler?.PlatformView is Android.Views.View mv && mv is EditText mve)
        {
            mve.ShowSoftInputOnFocus = false;
            mve.InputType = AndroidInputType.ClassNumber | AndroidInputType.NumberFlagDecimal | AndroidInputType.NumberFlagSigned;
            mve.SetTextIsSelectable(false);
            mve.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance("0123456789.,");
            mve.ImeOptions = ImeAction.Done;
        }
    #endif
    }

    #region Yardımcı metodları
    
    /// <summary>
    /// Android: Barkod, arama ve miktar Entry'lerini donanım tarayıcı kullanımı için ayarlar
    /// </summary>
    private void SetupBarkodEntryForScanner()
    {
    #if ANDROID
        if (BarkodEntry?.Handler?.PlatformView is Android.Views.View view && view is EditText ev)
        {
            ev.ShowSoftInputOnFocus = false; // Software keyboard'u devre dışı bırak
            ev.InputType = Android.Text.InputTypes.ClassNumber;
            ev.SetTextIsSelectable(false);
            ev.SetCursorVisible(true); // İmleç görünür olmalı
            ev.Focusable = true;
            ev.FocusableInTouchMode = true;
            ev.ImeOptions = ImeAction.Done;
            ev.SetSingleLine(true);
            ev.EditorAction += (s, e) =>
            {
                try
                {
                    if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Send || e.ActionId == ImeAction.ImeNull)
                    {
                        OnBarkodCompleted(BarkodEntry, EventArgs.Empty);
                        e.Handled = true;
                    }
                }
                catch {}
            };
        }

        if (SayimVerileriSearchEntry?.Handler?.PlatformView is Android.Views.View sv && sv is EditText svi)
        {
            svi.InputType = AndroidInputType.ClassText | AndroidInputType.TextFlagNoSuggestions;
            svi.ImeOptions = ImeAction.Search;
            svi.SetSingleLine(true);
        }

        if (MiktarEntry?.Handler?.PlatformView is Android.Views.View mv && mv is EditText mve)
        {
            mve.ShowSoftInputOnFocus = false; // Software keyboard'u devre dışı bırak
            mve.InputType = AndroidInputType.ClassNumber | AndroidInputType.NumberFlagDecimal;
            mve.SetTextIsSelectable(false);
            mve.ImeOptions = ImeAction.Done;
            mve.SetSingleLine(true);
        }
    #endif
    }

#if ANDROID
    private void OnBarkodEditorAction(object s, TextView.EditorActionEventArgs e)
    {
        try
        {
            if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Send || e.ActionId == ImeAction.ImeNull)
            {
                OnBarkodCompleted(BarkodEntry, EventArgs.Empty);
                e.Handled = true;
            }
        }
        catch {}
    }
#endif
    
#endregion
    

    private bool IsMevcutKayit(SayimSonucuEntity s)
    {
        return s.SymGuid == _mevcutKayitGuid;
    }
    
    /// <summary>
    /// Öncesinde odaklanmış olan Entry'leri temizler
    /// </summary>
    private void ClearAllEntryFocus()
    {
        HizliStokEkleCheckBox?.Unfocus();
        SayimVerileriSearchEntry?.Unfocus();
        BarkodEntry?.Focus();
    }

    private void FocusMiktarEntry()
    {
        MiktarEntry.Focus(); // Force focus
        Device.StartTimer(TimeSpan.FromMilliseconds(150), () =>
        {
            _suspendMiktarUnfocusHandling = false;
            return false; // one-shot
        });
    }

    /// <summary>
    /// Miktar Entry'sinin numerik input ayarlarını uygular
    /// </summary>
    private void EnsureMiktarEntryNumericInput()
    {
#if ANDROID
        var view = MiktarEntry?.Handler?.PlatformView as Android.Views.View;
        if (view is EditText ev)
        {
            ev.InputType = AndroidInputType.ClassNumber | AndroidInputType.NumberFlagDecimal | AndroidInputType.NumberFlagSigned;
            ev.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance("0123456789.,");
            ev.ImeOptions = ImeAction.Done;
        }
#endif
    }
    
    private async Task EnsureBarkodFocusAsync()
    {
        try
        {
            if (BarkodEntry?.Handler == null)
            {
                await Task.Delay(200);
                if (BarkodEntry?.Handler == null)
                {
                    return;
                }
            }

            BarkodEntry?.Focus();
            await Task.Delay(150);
            if (!BarkodEntry.IsFocused)
            {
                BarkodEntry?.Focus();
                await Task.Delay(100);
            }

            EnforceNoSoftInputForEntries();

            if (_keyboardService != null)
            {
                _keyboardService.HideFor(BarkodEntry);
                _keyboardVisible = false;
                await Task.Delay(50);
                BarkodEntry?.Focus();
            }

            await Task.Delay(100);
            if (!BarkodEntry.IsFocused)
            {
                BarkodEntry?.Focus();
            }
        }
        catch (Exception)
        {
        }
    }

    public async void OnSayimVerileriUpdateClicked(object? sender, EventArgs e)
    {
        try
        {
            if ((sender as Microsoft.Maui.Controls.Button)?.BindingContext is SayimSonucuEntity veri)
            {
                var yeniMiktarText = await ShowNumericPromptAsync(
                    "Miktar Düzenle",
                    $"Stok: {veri.SymStokkodu}\n" +
                        $"Mevcut Miktar: {veri.SymMiktar1}\n\n" +
                        $"Yeni miktarı girin:",
                    veri.SymMiktar1.ToString());

                if (!string.IsNullOrEmpty(yeniMiktarText) && yeniMiktarText != "İptal")
                {
                    if (TryParseMiktar(yeniMiktarText, out var miktar))
                    {
                        veri.SymMiktar1 = (double)miktar;
                        veri.SymLastupDate = DateTime.Now;
                        veri.SymLastupUser = 1;

                        if (await _sqliteService.UpdateSayimSonucuAsync(veri))
                        {
                            ShowSuccess($"Miktar güncellendi: {miktar}");
                            await LoadEvrakSayimVerileriAsync();
                        }
                        else
                        {
                            // Listeyi veritabanındaki miktarlarla yenile
                            await LoadEvrakSayimVerileriAsync();
                            await DisplayAlert("Hata", "Miktar güncellenemedi.", "Tamam");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Hata", "Geçerli bir miktar giriniz.", "Tamam");
                    }
                }
            }
            else
            {
                await DisplayAlert("Uyarı", "Düzenlenecek veri bulunamadı.", "Tamam");
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", $"Veri düzenleme hatası: {ex.Message}", "Tamam");
        }
    }
}
