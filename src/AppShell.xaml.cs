using Microsoft.Extensions.DependencyInjection;
using Sayim.Views;

namespace Sayim
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();

            // Login sayfası sınıf oluşturucu enjeksiyonu ile servislerle çözülür
            // The services are the singletons registered in MauiProgram, so login shares their
            // HttpClient (cookies, timeout, redirects) and OnSleep can cancel its requests.
            var loginPage = IPlatformApplication.Current!.Services.GetRequiredService<LoginPage>();
            
            // Shell içine login sayfasını ekle
            var shellContent = new ShellContent
            {
                Title = "Giriş",
                Content = loginPage,
                Route = "LoginPage"
            };

            var shellItem = new ShellItem
            {
                Title = "Sayım Sistemi"
            };

            var shellSection = new ShellSection
            {
                Title = "Giriş"
            };

            // Content goes in a section, the section in an item, the item in the shell; the shell
            // shows nothing until this chain reaches Items.
            shellSection.Items.Add(shellContent);
            shellItem.Items.Add(shellSection);
            this.Items.Add(shellItem);
        }
    }
}
