/*
 * Shows a searchable list of user cards and reports the choice back through public properties once
 * the page pops itself off the navigation stack. LoadUsers clears and rebuilds the card container
 * from FilterUsers' result, and search typing calls it again with the new text. Tapping a card,
 * Cancel or Manual Entry each set SelectedUser and IsManualEntry before popping, so a caller reads
 * those properties after navigation returns.
 */
using Sayim.Models;

namespace Sayim.Views;

public partial class UserSelectionPage : ContentPage
{
    /// <summary>
    /// Never null after construction, because a null list passed to the constructor is replaced
    /// with an empty one.
    /// </summary>
    private readonly List<UserModel> _users;
    public UserModel? SelectedUser { get; private set; }
    public bool IsManualEntry { get; private set; }
    /// <summary>
    /// Holds the last search text so a call to LoadUsers without an argument keeps the current
    /// filter.
    /// </summary>
    private string _currentSearchText = string.Empty;
    
    public UserSelectionPage(List<UserModel> users)
    {
        InitializeComponent();
        
        _users = users ?? new List<UserModel>();
        
        LoadUsers();
    }
    
    private void LoadUsers(string? searchText = null)
    {
        try
        {
            // Clearing first keeps each keystroke from appending a second set of cards to the
            // earlier ones.
            UserListContainer.Children.Clear();
            
            // This check runs before filtering, so having no users at all shows a different
            // message than having users that were all filtered out.
            if (_users.Count == 0)
            {
                // Kullanıcı listesi boşsa mesaj göster
                var noDataLabel = new Label
                {
                    Text = "Henüz kullanıcı verisi yok.\nÖnce veri güncelleme yapın.",
                    FontSize = 16,
                    TextColor = (Color)Application.Current.Resources["TextSecondary"],
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 50)
                };
                UserListContainer.Children.Add(noDataLabel);
                return;
            }

            // The constructor passes null and so gets the stored empty string, while the search
            // handler passes its text, so an empty string from it clears the filter.
            _currentSearchText = searchText ?? _currentSearchText ?? string.Empty;
            var filteredUsers = FilterUsers(_currentSearchText).ToList();

            if (filteredUsers.Count == 0)
            {
                var bosLabel = new Label
                {
                    Text = string.IsNullOrWhiteSpace(_currentSearchText)
                        ? "Aktif kullanıcı bulunamadı."
                        : "Arama kriterlerinize uygun kullanıcı bulunamadı.",
                    FontSize = 16,
                    TextColor = (Color)Application.Current.Resources["TextSecondary"],
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 50)
                };
                UserListContainer.Children.Add(bosLabel);
                return;
            }

            foreach (var user in filteredUsers)
            {
                var userCard = CreateUserCard(user);
                UserListContainer.Children.Add(userCard);
            }
        }
        catch (Exception)
        {
            // Hata durumunda uygulamayı çökertme
        }
    }

    /// <summary>
    /// Inactive users are always dropped. The trimmed text then matches, case-insensitively,
    /// against the name, the digits of MikroKullaniciNo or DepolarStr.
    /// </summary>
    private IEnumerable<UserModel> FilterUsers(string? searchText)
    {
        var normalized = searchText?.Trim();
        var filtered = _users.Where(u => u.Aktif);

        if (!string.IsNullOrWhiteSpace(normalized))
        {
            filtered = filtered.Where(u =>
                (!string.IsNullOrEmpty(u.KullaniciAdi) &&
                 u.KullaniciAdi.Contains(normalized, StringComparison.OrdinalIgnoreCase)) ||
                (u.MikroKullaniciNo?.ToString().Contains(normalized, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (!string.IsNullOrEmpty(u.DepolarStr) &&
                 u.DepolarStr.Contains(normalized, StringComparison.OrdinalIgnoreCase)));
        }

        // Sorting happens lazily and runs when LoadUsers calls ToList.
        return filtered.OrderBy(u => u.KullaniciAdi);
    }

    private Frame CreateUserCard(UserModel user)
    {
        var frame = new Frame
        {
            Style = (Style)Application.Current.Resources["ModernCardStyle"],
            Margin = new Thickness(0, 5)
        };

        var stackLayout = new StackLayout { Spacing = 10 };

        var userNameLabel = new Label
        {
            Text = user.KullaniciAdi,
            FontSize = 18,
            FontAttributes = FontAttributes.Bold,
            TextColor = (Color)Application.Current.Resources["TextPrimary"]
        };

        var mikroNumberLabel = new Label
        {
            Text = user.MikroKullaniciNo.HasValue ? $"Mikro Kullanıcı: {user.MikroKullaniciNo}" : "",
            FontSize = 14,
            TextColor = (Color)Application.Current.Resources["TextSecondary"],
            IsVisible = user.MikroKullaniciNo.HasValue
        };

        var createdDateLabel = new Label
        {
            Text = $"Kayıt: {user.OlusturmaTarihi:dd.MM.yyyy}",
            FontSize = 12,
            TextColor = (Color)Application.Current.Resources["TextTertiary"]
        };

        stackLayout.Children.Add(userNameLabel);
        stackLayout.Children.Add(mikroNumberLabel);
        stackLayout.Children.Add(createdDateLabel);
        frame.Content = stackLayout;

        // Tap gesture ekle
        var tapGesture = new TapGestureRecognizer();
        // The handler captures this card's own user parameter, so each tap selects the user its
        // card shows.
        tapGesture.Tapped += (s, e) => OnUserSelected(user);
        frame.GestureRecognizers.Add(tapGesture);

        return frame;
    }
    
    private async void OnUserSelected(UserModel user)
    {
        try
        {
            // Set before popping so the property already holds the user when the caller resumes.
            // IsManualEntry is left as it is.
            SelectedUser = user;
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Kullanıcı seçilirken hata: " + ex.Message, "Tamam");
        }
    }
    
    private async void OnCancelClicked(object sender, EventArgs e)
    {
        try
        {
            // Cancel clears both results, so the caller sees neither a user nor a manual entry.
            SelectedUser = null;
            IsManualEntry = false;
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "İptal işlemi sırasında hata: " + ex.Message, "Tamam");
        }
    }
    
    private async void OnManualEntryClicked(object sender, EventArgs e)
    {
        try
        {
            SelectedUser = null;
            IsManualEntry = true;
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Hata", "Manuel giriş seçimi sırasında hata: " + ex.Message, "Tamam");
        }
    }

    private void OnSearchTextChanged(object? sender, TextChangedEventArgs e)
    {
        // Each text change rebuilds the whole list from _users, not from the cards shown earlier.
        LoadUsers(e.NewTextValue ?? string.Empty);
    }
}
