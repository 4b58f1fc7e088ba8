using CommunityToolkit.Maui;
using Microsoft.Maui.Handlers;
#if ANDROID
using Sayim.Platforms.Android;
#endif
using Sayim.Services;
using Sayim.Views;
using Syncfusion.Maui.Core.Hosting;

namespace Sayim
{
    /// <summary>
    /// .NET MAUI uygulamasının Program sınıfı.
    /// Bu sınıf uygulamanın giriş noktası olarak hizmet verir ve uygulama yapılandırmasını,
    /// servislerin kaydını ve diğer başlangıç işlemlerini gerçekleştirir.
    /// </summary>
    public static class MauiProgram
    {
        /// <summary>
        /// MAUI uygulamasını oluşturan ve yapılandıran metod.
        /// Bu metod uygulamanın ana bileşenlerini ve servislerini ayarlar.
        /// </summary>
        /// <returns>Yapılandırılmış MAUI uygulaması</returns>
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();

            builder
                .UseMauiApp<App>()
                .UseMauiCommunityToolkit()
                .ConfigureSyncfusionCore()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });

            // HttpClient'ı oluştur ve yapılandır
            builder.Services.AddSingleton(provider =>
            {
                // Redirects are not followed automatically, so callers see 3xx responses
                // themselves; cookies persist across requests on this shared client.
                var handler = new HttpClientHandler
                {
                    UseCookies = true,
                    AllowAutoRedirect = false
                };

                var client = new HttpClient(handler);
                // Replaces the default 100-second timeout so long requests are not cut off.
                client.Timeout = TimeSpan.FromMinutes(5); // Uzun timeout
                
                return client;
            });
            
            // Servisleri kaydet
            builder.Services.AddSingleton<Services.SettingsService>();
            builder.Services.AddSingleton<Services.SQLiteService>();
            // Holds the logged-in user for every page that returns to the menu.
            builder.Services.AddSingleton<Services.UserService>();
            // ApiService is resolved with the HttpClient singleton above, so every request shares
            // one handler and cookie store.
            builder.Services.AddSingleton<Services.ApiService>();
            // Other code depends on the interface; only the Android implementation is registered.
#if ANDROID
            builder.Services.AddSingleton<Services.IKeyboardService, Platforms.Android.KeyboardService>();
#endif
            
            // Sayfaları kaydet
            builder.Services.AddTransient<LoginPage>();
            // Pages are transient, so each resolve creates a fresh page with fresh state.
            builder.Services.AddTransient<MenuPage>();
            builder.Services.AddTransient<DataSyncPage>();
            builder.Services.AddTransient<UserSelectionPage>();
            builder.Services.AddTransient<SettingsPage>();
            
#if ANDROID
            // Sayısal Entry'lerde ondalık ayırıcı olarak hem nokta hem virgül kabul et
            Microsoft.Maui.Handlers.EntryHandler.Mapper.AppendToMapping("AllowDotCommaForNumeric", (handler, view) =>
            {
                try
                {
                    var native = handler?.PlatformView as Android.Widget.EditText;
                    if (native != null)
                    {
                        var inputType = native.InputType;
                        // Only fields already set to the number class are changed; text and phone
                        // fields keep their keyboard (their class and flag bits overlap these).
                        if ((inputType & Android.Text.InputTypes.MaskClass) == Android.Text.InputTypes.ClassNumber)
                        {
                            // Decimal klavye + nokta|virgül kabul et
                            native.SetRawInputType(Android.Text.InputTypes.ClassNumber |
                                                   Android.Text.InputTypes.NumberFlagDecimal);
                            // The listener accepts just digits, dot and comma. Both separators can
                            // be typed whatever the device culture, so parsing code must handle
                            // either one.
                            native.KeyListener = Android.Text.Method.DigitsKeyListener.GetInstance("0123456789.,");
                        }
                    }
                }
                catch { }
            });
#endif
            
            return builder.Build();
        }
    }
}
