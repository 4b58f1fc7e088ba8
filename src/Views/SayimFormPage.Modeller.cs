using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Sayim.Models.Database;
using Sayim.Services;
using Sayim.Models;
using System.ComponentModel;

#if ANDROID
using Android.Media;
#endif

namespace Sayim.Views;

public partial class SayimFormPage : ContentPage, INotifyPropertyChanged
{
}

// --- Modeller ---

public class SayimVeriModel : SayimSonucuEntity
{
  public string StokIsmi { get; set; } = string.Empty;
}

public class EvrakModel
{
  public int EvrakNo { get; set; }
  public DateTime Tarih { get; set; }
  public int StokSayisi { get; set; }
  public int DepoNo { get; set; }
  public string DepoAdi { get; set; } = string.Empty;
}
