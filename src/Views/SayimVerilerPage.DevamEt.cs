/*
 * Opens the counting form page for the record bound to the tapped continue button, passing that
 * record's depot, number and date, and shows an alert instead when no record is bound or when
 * navigation throws.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using Sayim.Models;

namespace Sayim.Views;

public partial class SayimVerilerPage : ContentPage, INotifyPropertyChanged
{
    private async void DevamEtButton_Clicked(object sender, EventArgs e)
    {
        try
        {
            // The record comes from the button's BindingContext, so the handler only works when
            // the button sits in an item bound to an EvrakModel.
            if (sender is Button button && button.BindingContext is EvrakModel evrak)
            {
                // The depot is rebuilt from the record's own depot number and name, not looked up.
                await Navigation.PushAsync(new SayimFormPage(
                    new DepotModel { DepNo = evrak.DepoNo, DepAdi = evrak.DepoAdi },
                    evrak.EvrakNo,
                    evrak.Tarih));
            }
            else
            {
                await DisplayAlert("Uyarı", "Devam edilecek evrak bulunamadı.", "Tamam");
            }
        }
        catch (Exception ex)
        {
            // Because the handler is async void, failures are caught here and shown to the user
            // rather than escaping the event.
            await DisplayAlert("Hata", $"Sayıma devam et hatası: {ex.Message}", "Tamam");
        }
    }
}
