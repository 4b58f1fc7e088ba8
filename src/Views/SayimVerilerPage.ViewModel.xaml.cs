/*
 * Builds the page from its XAML, then binds it to the view model passed to its constructor.
 */
using Sayim.ViewModels;

namespace Sayim.Views;

public partial class SayimVerilerPage : ContentPage
{
    public SayimVerilerPage(SayimVerilerViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
