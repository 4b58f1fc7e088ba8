namespace Sayim;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
        // Shell comes after InitializeComponent so its pages find the app resources.
        MainPage = new AppShell();
    }
    
    protected override void OnSleep()
    {
        // Uygulama arka plana alındığında aktif istekleri iptal et
        try
        {
            // If no HttpClient is registered in services, nothing gets cancelled.
            var httpClient = Application.Current?.Handler?.MauiContext?.Services?.GetService<HttpClient>();
            httpClient?.CancelPendingRequests();
        }
        catch
        {
            // Hata durumunda sessizce devam et
        }
        
        base.OnSleep();
    }
    
    protected override void OnResume()
    {
        base.OnResume();
    }
}
