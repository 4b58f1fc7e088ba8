/*
 * Builds the counting form page in code: an info card for depot, document and row count, a barcode
 * card with a quick-add checkbox, a searchable list of the document's count rows, two bottom
 * buttons and three full-screen overlays. Controls read or changed after setup are kept in fields,
 * and their event handlers are attached by name during construction. The list's ItemsSource is
 * bound to "EvrakSayimVerileri" on the binding context, and LoadDataTemplate builds each row.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Sayim.Views
{
    public partial class SayimFormPage : ContentPage, INotifyPropertyChanged
    {
        private Label DepoLabel;
        private Label EvrakNoLabel;
        private Label ToplamSatirLabel;
        /// <summary>
        /// Uses the numeric keyboard; its Completed, Focused and TextChanged handlers are attached
        /// in InitializeComponent.
        /// </summary>
        private Entry BarkodEntry;
        private ImageButton KeyboardToggleButton;
        private Button ClearBarkodButton;
        private ActivityIndicator BarkodLoadingIndicator;
        private CheckBox HizliStokEkleCheckBox;
        private Entry SayimVerileriSearchEntry;
        private Button ClearSearchButton;
        private CollectionView EvrakSayimVerileriCollectionView;
        private Label EvrakSayimVerileriEmptyLabel;
        private Label ErrorMessageLabel;
        private Label SuccessMessageLabel;
        /// <summary>
        /// Starts visible and covers the whole form until something sets IsVisible to false.
        /// </summary>
        private Grid PageLoadingOverlay;
        private ActivityIndicator PageLoadingIndicator;
        private Grid BarkodProcessingOverlay;
        private ActivityIndicator BarkodProcessingIndicator;
        /// <summary>
        /// Starts hidden; it is a half-transparent black layer with MiktarPopupFrame centred on it.
        /// </summary>
        private Grid MiktarPopupOverlay;
        private Frame MiktarPopupFrame;
        private Label PopupStokBilgisiLabel;
        private Label PopupBirim1Label;
        private Label PopupBirim1KatsayiLabel;
        private Label PopupBirim2Label;
        private Label PopupBirim2KatsayiLabel;
        private Label PopupBirim3Label;
        private Label PopupBirim3KatsayiLabel;
        private Label PopupBirim4Label;
        private Label PopupBirim4KatsayiLabel;
        private Entry MiktarEntry;
        private ImageButton PopupKeyboardToggleButton;
        private Entry RafKoduEntry;
        /// <summary>
        /// Starts disabled when the page is built.
        /// </summary>
        private Button KaydetButton;

        /// <summary>
        /// Evrakın bir sayım satırı: stok adı, kodu, miktarı; ✏️ ile satıra miktar eklenir, 🗑️ ile
        /// silinir. Her iki buton da satırı CommandParameter olarak taşır.
        /// </summary>
        private object LoadDataTemplate()
        {
            // The labels bind by property name, so a row object without StokIsmi, SymStokkodu or
            // SymMiktar1 shows those labels empty.
            var stokIsmiLabel = new Label { FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#1E293B") };
            stokIsmiLabel.SetBinding(Label.TextProperty, "StokIsmi");
            var stokKoduLabel = new Label { FontSize = 12, TextColor = Color.FromArgb("#64748B") };
            stokKoduLabel.SetBinding(Label.TextProperty, "SymStokkodu", stringFormat: "Kod: {0}");
            var miktarLabel = new Label { FontSize = 13, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#2563EB") };
            miktarLabel.SetBinding(Label.TextProperty, "SymMiktar1", stringFormat: "Miktar: {0}");

            var duzenleButton = new Button { Text = "✏️", FontSize = 14, BackgroundColor = Color.FromArgb("#2563EB"), TextColor = Colors.White, WidthRequest = 40, HeightRequest = 40, CornerRadius = 20 };
            duzenleButton.SetBinding(Button.CommandParameterProperty, ".");
            duzenleButton.Clicked += OnEvrakSayimVeriDuzenleClicked;
            var silButton = new Button { Text = "🗑️", FontSize = 14, BackgroundColor = Color.FromArgb("#DC2626"), TextColor = Colors.White, WidthRequest = 40, HeightRequest = 40, CornerRadius = 20 };
            silButton.SetBinding(Button.CommandParameterProperty, ".");
            silButton.Clicked += OnEvrakSayimVeriSilClicked;

            // The Star column gives the text all the width that is left, and the Auto column fits
            // the two 40-wide buttons stacked one above the other.
            var satirGrid = new Grid
            {
                Padding = new Thickness(12),
                ColumnSpacing = 8,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            satirGrid.Add(new StackLayout { Spacing = 2, Children = { stokIsmiLabel, stokKoduLabel, miktarLabel } }, 0);
            satirGrid.Add(new StackLayout { Spacing = 4, Children = { duzenleButton, silButton } }, 1);
            return satirGrid;
        }

        /// <summary>
        /// The styles must be put into Resources before any control reads Resources["..."], or the
        /// lookup fails. In the root Content grid, later children draw over earlier ones, so every
        /// overlay sits above the scroll view. The rack-code block is added with IsVisible false,
        /// so RafKoduEntry stays hidden.
        /// </summary>
        private void InitializeComponent()
        {
            // Sayfa stilleri
            var modernCardStyle = new Style(typeof(Frame));
            modernCardStyle.Setters.Add(new Setter { Property = Microsoft.Maui.Controls.Frame.CornerRadiusProperty, Value = 16f });
            modernCardStyle.Setters.Add(new Setter { Property = Microsoft.Maui.Controls.Frame.PaddingProperty, Value = new Thickness(20) });
            modernCardStyle.Setters.Add(new Setter { Property = Microsoft.Maui.Controls.Frame.HasShadowProperty, Value = true });
            modernCardStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#FFFFFF") });
            modernCardStyle.Setters.Add(new Setter { Property = Microsoft.Maui.Controls.Frame.BorderColorProperty, Value = Color.FromArgb("#E2E8F0") });

            var modernPrimaryButton = new Style(typeof(Button));
            modernPrimaryButton.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Colors.White });
            modernPrimaryButton.Setters.Add(new Setter { Property = Button.FontAttributesProperty, Value = FontAttributes.Bold });
            modernPrimaryButton.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 14 });
            modernPrimaryButton.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 50d });
            modernPrimaryButton.Setters.Add(new Setter { Property = Button.PaddingProperty, Value = new Thickness(20, 12) });
            modernPrimaryButton.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#2563EB") });

            var modernSecondaryButton = new Style(typeof(Button));
            modernSecondaryButton.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = Colors.White });
            modernSecondaryButton.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.IndianRed });
            modernSecondaryButton.Setters.Add(new Setter { Property = Button.BorderColorProperty, Value = Color.FromArgb("#E2E8F0") });
            modernSecondaryButton.Setters.Add(new Setter { Property = Button.BorderWidthProperty, Value = 1d });
            modernSecondaryButton.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 14 });
            modernSecondaryButton.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 50d });
            modernSecondaryButton.Setters.Add(new Setter { Property = Button.PaddingProperty, Value = new Thickness(20, 12) });

            var modernEntryStyle = new Style(typeof(Entry));
            modernEntryStyle.Setters.Add(new Setter { Property = Entry.FontSizeProperty, Value = 16d });
            modernEntryStyle.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Color.FromArgb("#1E293B") });
            modernEntryStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromArgb("#FFFFFF") });
            modernEntryStyle.Setters.Add(new Setter { Property = Entry.PlaceholderColorProperty, Value = Color.FromArgb("#94A3B8") });
            modernEntryStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 50d });

            Resources = new ResourceDictionary
            {
                { "ModernCardStyle", modernCardStyle },
                { "ModernPrimaryButton", modernPrimaryButton },
                { "ModernSecondaryButton", modernSecondaryButton },
                { "ModernEntryStyle", modernEntryStyle }
            };

            Title = "Sayım Formu";
            BackgroundColor = Color.FromArgb("#F1F5F9");
            Shell.SetNavBarIsVisible(this, false);

            // Üst bilgi kartı: depo, evrak ve satır sayısı
            DepoLabel = new Label { Text = "Depo Adı", FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#1E293B") };
            EvrakNoLabel = new Label { Text = "123", FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#2563EB") };
            ToplamSatirLabel = new Label { Text = "0", FontSize = 15, FontAttributes = FontAttributes.Bold, TextColor = Colors.Red };

            var bilgiGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                },
                ColumnSpacing = 8
            };
            bilgiGrid.Add(new StackLayout
            {
                Spacing = 2,
                Children =
                {
                    new Label { Text = "Depo:", FontSize = 12, TextColor = Color.FromArgb("#64748B") },
                    DepoLabel
                }
            }, 0);
            bilgiGrid.Add(new StackLayout
            {
                Spacing = 2,
                Children =
                {
                    new Label { Text = "Evrak:", FontSize = 12, TextColor = Color.FromArgb("#64748B") },
                    EvrakNoLabel
                }
            }, 1);
            bilgiGrid.Add(new StackLayout
            {
                Spacing = 2,
                Children =
                {
                    new Label { Text = "Satır:", FontSize = 15, TextColor = Colors.Red },
                    ToplamSatirLabel
                }
            }, 2);

            var bilgiFrame = new Frame
            {
                Style = (Style)Resources["ModernCardStyle"],
                Padding = new Thickness(12),
                Content = bilgiGrid
            };

            // Barkod kartı
            BarkodEntry = new Entry
            {
                Placeholder = "Barkod okutun...",
                Style = (Style)Resources["ModernEntryStyle"],
                Keyboard = Keyboard.Numeric,
                ReturnType = ReturnType.Done
            };
            BarkodEntry.Completed += OnBarkodCompleted;
            BarkodEntry.Focused += OnBarkodFocused;
            BarkodEntry.TextChanged += OnBarkodTextChanged;

            KeyboardToggleButton = new ImageButton
            {
                BackgroundColor = Colors.Transparent,
                WidthRequest = 50,
                HeightRequest = 50,
                CommandParameter = BarkodEntry,
                Source = ImageSource.FromFile("klavye.png")
            };
            KeyboardToggleButton.Clicked += OnKeyboardToggleClicked;

            ClearBarkodButton = new Button
            {
                Text = "❌",
                BackgroundColor = Colors.Transparent,
                TextColor = Color.FromArgb("#64748B"),
                FontSize = 18,
                WidthRequest = 50,
                HeightRequest = 50,
                Padding = new Thickness(0),
                IsVisible = false
            };
            ClearBarkodButton.Clicked += OnClearBarkodClicked;

            var barkodGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 8
            };
            barkodGrid.Add(BarkodEntry, 0);
            barkodGrid.Add(KeyboardToggleButton, 1);
            barkodGrid.Add(ClearBarkodButton, 2);

            BarkodLoadingIndicator = new ActivityIndicator
            {
                IsVisible = false,
                IsRunning = false,
                Color = Color.FromArgb("#2563EB")
            };

            HizliStokEkleCheckBox = new CheckBox { IsChecked = false };
            HizliStokEkleCheckBox.CheckedChanged += OnHizliStokEkleChanged;
            HizliStokEkleCheckBox.IsEnabled = true;

            var hizliStokStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 12,
                Margin = new Thickness(0, 8, 0, 0),
                Children =
                {
                    HizliStokEkleCheckBox,
                    new Label
                    {
                        Text = "⚡ Hızlı Stok Ekle",
                        FontSize = 14,
                        TextColor = Color.FromArgb("#1E293B"),
                        VerticalOptions = LayoutOptions.Center
                    }
                }
            };

            var barkodFrame = new Frame
            {
                Style = (Style)Resources["ModernCardStyle"],
                Padding = new Thickness(12),
                Content = new StackLayout
                {
                    Spacing = 8,
                    Children =
                    {
                        new Label { Text = "📱 Barkod:", FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#1E293B") },
                        barkodGrid,
                        BarkodLoadingIndicator,
                        hizliStokStack
                    }
                }
            };

            // Evrakın sayım verileri kartı
            SayimVerileriSearchEntry = new Entry
            {
                Placeholder = "🔍 Stok kodu veya adı ile ara...",
                FontSize = 14,
                TextColor = Color.FromArgb("#1E293B"),
                BackgroundColor = Color.FromArgb("#F8FAFC"),
                HeightRequest = 44,
                Keyboard = Keyboard.Default
            };
            SayimVerileriSearchEntry.TextChanged += OnSayimVerileriSearchTextChanged;

            ClearSearchButton = new Button
            {
                Text = "❌",
                BackgroundColor = Colors.Transparent,
                TextColor = Color.FromArgb("#64748B"),
                FontSize = 18,
                WidthRequest = 44,
                HeightRequest = 44,
                Padding = new Thickness(0),
                IsVisible = false
            };
            ClearSearchButton.Clicked += OnClearSearchClicked;

            var aramaGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 8
            };
            aramaGrid.Add(SayimVerileriSearchEntry, 0);
            aramaGrid.Add(ClearSearchButton, 1);

            EvrakSayimVerileriCollectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                MaximumHeightRequest = 400,
                ItemTemplate = new DataTemplate(LoadDataTemplate)
            };
            EvrakSayimVerileriCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "EvrakSayimVerileri");
            EvrakSayimVerileriCollectionView.SelectionChanged += OnEvrakSayimVeriSelected;

            EvrakSayimVerileriEmptyLabel = new Label
            {
                Text = "Henüz sayım verisi yok",
                FontSize = 14,
                TextColor = Color.FromArgb("#94A3B8"),
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };

            var sayimVerileriFrame = new Frame
            {
                Style = (Style)Resources["ModernCardStyle"],
                Padding = new Thickness(12),
                Content = new StackLayout
                {
                    Spacing = 12,
                    Children =
                    {
                        new Label { Text = "📊 Bu Evrakın Sayım Verileri", FontSize = 16, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#1E293B") },
                        aramaGrid,
                        EvrakSayimVerileriCollectionView,
                        EvrakSayimVerileriEmptyLabel
                    }
                }
            };

            // Alt butonlar
            var gonderilmemisButton = new Button
            {
                Text = "📋 Gönderilmemiş",
                Style = (Style)Resources["ModernSecondaryButton"]
            };
            gonderilmemisButton.Clicked += OnSayimVerilerClicked;

            var evrakBitirButton = new Button
            {
                Text = "🏁 Kaydet ve Gönder",
                Style = (Style)Resources["ModernPrimaryButton"]
            };
            evrakBitirButton.Clicked += OnEvrakBitirClicked;

            var butonGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                },
                ColumnSpacing = 8
            };
            butonGrid.Add(gonderilmemisButton, 0);
            butonGrid.Add(evrakBitirButton, 1);

            ErrorMessageLabel = new Label
            {
                Text = "",
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromArgb("#DC2626"),
                IsVisible = false
            };

            SuccessMessageLabel = new Label
            {
                Text = "",
                FontSize = 12,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromArgb("#10B981"),
                IsVisible = false
            };

            var anaScroll = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(8),
                    Spacing = 12,
                    Children =
                    {
                        bilgiFrame,
                        barkodFrame,
                        sayimVerileriFrame,
                        butonGrid,
                        ErrorMessageLabel,
                        SuccessMessageLabel
                    }
                }
            };

            // Sayfa yükleniyor katmanı
            PageLoadingIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = true,
                Color = Color.FromArgb("#2563EB"),
                WidthRequest = 50,
                HeightRequest = 50
            };

            PageLoadingOverlay = new Grid
            {
                BackgroundColor = Color.FromArgb("#F0F0F0"),
                IsVisible = true,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Children =
                {
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Spacing = 16,
                        Children =
                        {
                            PageLoadingIndicator,
                            new Label
                            {
                                Text = "Sayım formu yükleniyor...",
                                FontSize = 14,
                                TextColor = Color.FromArgb("#64748B"),
                                HorizontalOptions = LayoutOptions.Center
                            }
                        }
                    }
                }
            };

            // Barkod işleniyor katmanı
            BarkodProcessingIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = true,
                Color = Color.FromArgb("#2563EB"),
                WidthRequest = 50,
                HeightRequest = 50
            };

            BarkodProcessingOverlay = new Grid
            {
                BackgroundColor = Color.FromArgb("#80000000"),
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Children =
                {
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Spacing = 16,
                        Children =
                        {
                            BarkodProcessingIndicator,
                            new Label
                            {
                                Text = "Barkod işleniyor...",
                                FontSize = 14,
                                TextColor = Colors.White,
                                HorizontalOptions = LayoutOptions.Center
                            }
                        }
                    }
                }
            };

            // Miktar giriş penceresi
            PopupStokBilgisiLabel = new Label
            {
                Text = "Stok: Örnek Ürün (STOK001)",
                FontSize = 14,
                TextColor = Color.FromArgb("#64748B"),
                HorizontalOptions = LayoutOptions.Center
            };

            PopupBirim1Label = new Label { Text = "ADET", FontSize = 12, TextColor = Color.FromArgb("#1E293B"), HorizontalOptions = LayoutOptions.Center };
            PopupBirim1KatsayiLabel = new Label { Text = "1", FontSize = 10, TextColor = Color.FromArgb("#64748B"), HorizontalOptions = LayoutOptions.Center };
            PopupBirim2Label = new Label { Text = "KOLI", FontSize = 12, TextColor = Color.FromArgb("#1E293B"), HorizontalOptions = LayoutOptions.Center };
            PopupBirim2KatsayiLabel = new Label { Text = "-", FontSize = 10, TextColor = Color.FromArgb("#64748B"), HorizontalOptions = LayoutOptions.Center };
            PopupBirim3Label = new Label { Text = "PAKET", FontSize = 12, TextColor = Color.FromArgb("#1E293B"), HorizontalOptions = LayoutOptions.Center };
            PopupBirim3KatsayiLabel = new Label { Text = "-", FontSize = 10, TextColor = Color.FromArgb("#64748B"), HorizontalOptions = LayoutOptions.Center };
            PopupBirim4Label = new Label { Text = "KUTU", FontSize = 12, TextColor = Color.FromArgb("#1E293B"), HorizontalOptions = LayoutOptions.Center };
            PopupBirim4KatsayiLabel = new Label { Text = "-", FontSize = 10, TextColor = Color.FromArgb("#64748B"), HorizontalOptions = LayoutOptions.Center };

            var birimGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                },
                ColumnSpacing = 8
            };
            birimGrid.Add(new StackLayout { Spacing = 2, Children = { PopupBirim1Label, PopupBirim1KatsayiLabel } }, 0);
            birimGrid.Add(new StackLayout { Spacing = 2, Children = { PopupBirim2Label, PopupBirim2KatsayiLabel } }, 1);
            birimGrid.Add(new StackLayout { Spacing = 2, Children = { PopupBirim3Label, PopupBirim3KatsayiLabel } }, 2);
            birimGrid.Add(new StackLayout { Spacing = 2, Children = { PopupBirim4Label, PopupBirim4KatsayiLabel } }, 3);

            MiktarEntry = new Entry
            {
                Placeholder = "0",
                Keyboard = Keyboard.Numeric,
                MaxLength = 9,
                FontSize = 18,
                TextColor = Color.FromArgb("#1E293B"),
                BackgroundColor = Color.FromArgb("#F8FAFC"),
                HeightRequest = 50,
                ReturnType = ReturnType.Done
            };
            MiktarEntry.TextChanged += OnMiktarTextChanged;
            MiktarEntry.Completed += OnMiktarCompleted;
            MiktarEntry.Unfocused += OnMiktarUnfocused;
            MiktarEntry.Focused += OnMiktarEntryFocused;

            PopupKeyboardToggleButton = new ImageButton
            {
                BackgroundColor = Colors.Transparent,
                WidthRequest = 50,
                HeightRequest = 50,
                CommandParameter = MiktarEntry,
                Source = ImageSource.FromFile("klavye.png")
            };
            PopupKeyboardToggleButton.Clicked += OnKeyboardToggleClicked;

            var miktarGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                },
                ColumnSpacing = 8
            };
            miktarGrid.Add(MiktarEntry, 0);
            miktarGrid.Add(PopupKeyboardToggleButton, 1);

            RafKoduEntry = new Entry
            {
                Placeholder = "RAF1",
                MaxLength = 4,
                FontSize = 16,
                TextColor = Color.FromArgb("#1E293B"),
                BackgroundColor = Color.FromArgb("#F8FAFC"),
                HeightRequest = 45
            };

            var iptalButton = new Button
            {
                Text = "❌ İptal",
                BackgroundColor = Color.FromArgb("#6B7280"),
                TextColor = Colors.White,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = 12,
                HeightRequest = 50
            };
            iptalButton.Clicked += OnMiktarPopupIptalClicked;

            KaydetButton = new Button
            {
                Text = "💾 Ekle",
                BackgroundColor = Color.FromArgb("#2563EB"),
                TextColor = Colors.White,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = 12,
                HeightRequest = 50
            };
            KaydetButton.Clicked += OnKaydetClicked;
            KaydetButton.IsEnabled = false;

            var popupButonGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star)
                },
                ColumnSpacing = 12,
                Margin = new Thickness(0, 15, 0, 0)
            };
            popupButonGrid.Add(iptalButton, 0);
            popupButonGrid.Add(KaydetButton, 1);

            MiktarPopupFrame = new Frame
            {
                BackgroundColor = Colors.White,
                CornerRadius = 20,
                Padding = new Thickness(20),
                HasShadow = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 380,
                HeightRequest = 500,
                Content = new StackLayout
                {
                    Spacing = 15,
                    Children =
                    {
                        new StackLayout
                        {
                            Spacing = 8,
                            Children =
                            {
                                new Label
                                {
                                    Text = "📏 Miktar Girişi",
                                    FontSize = 20,
                                    FontAttributes = FontAttributes.Bold,
                                    TextColor = Color.FromArgb("#1E293B"),
                                    HorizontalOptions = LayoutOptions.Center
                                },
                                PopupStokBilgisiLabel
                            }
                        },
                        new StackLayout
                        {
                            Spacing = 8,
                            Children =
                            {
                                new Label { Text = "📦 Birimler:", FontSize = 14, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#1E293B") },
                                birimGrid
                            }
                        },
                        new StackLayout
                        {
                            Spacing = 8,
                            Children =
                            {
                                new Label { Text = "Miktar:", FontSize = 16, FontAttributes = FontAttributes.Bold, TextColor = Color.FromArgb("#1E293B") },
                                miktarGrid
                            }
                        },
                        new StackLayout
                        {
                            Spacing = 8,
                            IsVisible = false,
                            Children =
                            {
                                new Label { Text = "Raf Kodu (4 karakter):", FontSize = 14, TextColor = Color.FromArgb("#64748B") },
                                RafKoduEntry
                            }
                        },
                        popupButonGrid
                    }
                }
            };

            MiktarPopupOverlay = new Grid
            {
                BackgroundColor = Color.FromArgb("#80000000"),
                IsVisible = false,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Children = { MiktarPopupFrame }
            };

            Content = new Grid
            {
                Children =
                {
                    anaScroll,
                    PageLoadingOverlay,
                    BarkodProcessingOverlay,
                    MiktarPopupOverlay
                }
            };
        }
    }
}
