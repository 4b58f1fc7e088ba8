/*
 * Handles deleting and saving count results for the current document. A delete goes through a
 * confirmation dialog, then SQLite, then the on-screen collection. A save either inserts a new row
 * or adds the entered quantity to the record whose GUID is held in _mevcutKayitGuid. After a
 * successful save the form is cleared and the list is reloaded from SQLite.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Sayim.Models;
using Sayim.Models.Database;
using Sayim.Services;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Text.Json;

namespace Sayim.Views;

public partial class SayimFormPage : ContentPage, INotifyPropertyChanged
{
    #region Silme İşlemi

    /// <summary>
    /// Click handler for a row's delete icon. The row to delete is the SayimSonucuEntity bound to
    /// the button, so this only works from a templated list item.
    /// </summary>
    private async void OnDeleteIconClicked(object sender, EventArgs e)
    {
        try
        {
            var button = sender as Button;
            var sayimSonucu = button?.BindingContext as SayimSonucuEntity;
            
            // A null here covers both cases: the sender is not a Button, or its BindingContext is
            // not a count result.
            if (sayimSonucu != null)
            {
                // Silme onayı al
                var result = await DisplayAlert("Onay", 
                    $"Stok: {sayimSonucu.SymStokkodu}\nMiktar: {sayimSonucu.SymMiktar1}\n\nBu veriyi silmek istediğinizden emin misiniz?", 
                    "Evet", "Hayır");
                
                if (result)
                {
                    // Veritabanından sil
                    var deleteResult = await _sqliteService.DeleteSayimSonucuAsync(sayimSonucu.SymGuid);
                    
                    // The row leaves the collection only after the database reports success, so
                    // the list never hides a row that is still stored.
                    if (deleteResult)
                    {
                        // Koleksiyondan kaldır
                        EvrakSayimVerileri.Remove(sayimSonucu);
                        
                        // Toplam satır sayısını güncelle
                        UpdateToplamSatirSayisi();
                        
                        ShowSuccess("Veri silindi.");
                    }
                    else
                    {
                        await DisplayAlert("Hata", "Veri silinemedi.", "Tamam");
                    }
                }
            }
            else
            {
                await DisplayAlert("Uyarı", "Silinecek veri bulunamadı.", "Tamam");
            }
        }
        catch (Exception ex)
        {
                            // As an async void event handler, any exception is shown as an alert
                            // here instead of escaping to the caller.
                            await DisplayAlert("Hata", $"Veri silme hatası: {ex.Message}", "Tamam");
        }
    }

    #endregion

    /// <summary>
    /// Validates the selected stock and quantity, then writes either a new row or an increment to
    /// the current record. Success or failure is reported through ShowSuccess or ShowError.
    /// </summary>
    private async Task SaveSayimSonucu()
    {
        
        try
        {
            if (_seciliStok == null)
            {
                ShowError("Stok bilgileri bulunamadı.");
                return;
            }

            // Miktarı decimal'e çevir
            var miktarText = MiktarEntry.Text?.Trim() ?? string.Empty;
            // A missing stock or an unparsable quantity returns before any database call, so
            // nothing is written.
            if (!TryParseMiktar(miktarText, out decimal miktarDecimal))
            {
                ShowError("Lütfen geçerli bir miktar giriniz.");
                return;
            }

            // SQLite'dan artırılmış satır numarasını al
            var satirNo = await _sqliteService.GetNextSatirNoAsync(_evrakNo);
            
            // SayimSonucu nesnesi oluştur ve SQLite'a kaydet
            var sayimSonucu = new SayimSonucuEntity
            {
                SymGuid = Guid.NewGuid().ToString(),
                SymDBCno = 0,
                SymSpecRECno = 0,
                SymIptal = false,
                SymFileid = 0,
                SymHidden = false,
                SymKilitli = false,
                SymDegisti = false,
                SymChecksum = 0,
                SymCreateUser = 1,
                SymCreateDate = DateTime.Now,
                SymLastupUser = 1,
                SymLastupDate = DateTime.Now,
                SymSpecial1 = "",
                SymSpecial2 = "",
                SymSpecial3 = "",
                SymTarihi = _seciliTarih,
                SymDepono = _seciliDepo.DepNo ?? 0,
                SymEvrakno = _evrakNo,
                SymSatirno = satirNo, // SQLite'dan alınan artırılmış satır numarası
                SymStokkodu = _seciliStok.StoKod,
                SymReyonkodu = "",
                SymKoridorkodu = "",
                SymRafkodu = RafKoduEntry.Text?.Trim() ?? "",
                SymMiktar1 = (double)miktarDecimal,
                SymMiktar2 = 0,
                SymMiktar3 = 0,
                SymMiktar4 = 0,
                SymMiktar5 = 0,
                SymBirimPntr = 1,
                SymBarkod = BarkodEntry.Text?.Trim() ?? "",
                SymRenkno = 0,
                SymBedenno = 0,
                SymPartiKodu = "",
                SymLotNo = 0,
                SymSerino = "",
                Gonderildi = false,
                OlusturmaTarihi = DateTime.Now
            };

			// Both branches set res to a value where greater than zero means success, so a single
			// check below covers insert and update alike.
			int res;
			if (!string.IsNullOrWhiteSpace(_mevcutKayitGuid))
			{
				// Sayım Sonucu düzenleme (mevcut kayıt güncelle)
				var existingEntity = await _sqliteService.GetSayimSonucuByGuidAsync(_mevcutKayitGuid);
				// If the stored GUID no longer resolves, the freshly built entity is inserted as a
				// new row, and _mevcutKayitGuid keeps its old value.
				if (existingEntity != null)
				{
					// decimal -> double dönüşümü
					existingEntity.SymMiktar1 = existingEntity.SymMiktar1 + (double)miktarDecimal;
					existingEntity.SymLastupDate = DateTime.Now;
					existingEntity.SymLastupUser = 1;
					var upd = await _sqliteService.UpdateSayimSonucuAsync(existingEntity);
					res = upd ? 1 : 0;
					// The count went into this existing line, so its number is the one reported
					satirNo = existingEntity.SymSatirno;
				}
				else
				{
					res = await _sqliteService.SaveSayimSonucuAsync(sayimSonucu);
				}
			}
			else
			{
				// Yeni kayıt
				res = await _sqliteService.SaveSayimSonucuAsync(sayimSonucu);
				// The new GUID is remembered so later saves take the update path and accumulate
				// into this row.
				if (res > 0) 
					_mevcutKayitGuid = sayimSonucu.SymGuid;
			}

			if (res > 0)
			{
				ShowSuccess($"Sayım sonucu kaydedildi! Satır: {satirNo}");
				await ClearForm(); // Stok bilgilerini koruyarak temizle
				// The list is reloaded from SQLite rather than patched locally, so it reflects
				// both inserts and in-place increments.
				await LoadEvrakSayimVerileriAsync(); // Verileri yenile
				UpdateToplamSatir(); // Toplam satır sayısını güncelle
			}
            else
            {
                ShowError("Sayım sonucu kaydedilemedi.");
            }
        }
        catch (Exception ex)
        {
            ShowError($"Sayım sonucu kaydedilirken hata: {ex.Message}");
        }
    }
}
