/*
 * Declares the Android launcher activity that hosts the MAUI app; it adds no code of its own.
 */
using Android.App;
using Android.Content.PM;

namespace Sayim
{
    /// <summary>
    /// The listed configuration changes, such as rotation, don't recreate the activity, and the
    /// keyboard starts hidden and pans the window instead of resizing it.
    /// </summary>
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density, WindowSoftInputMode = Android.Views.SoftInput.AdjustPan | Android.Views.SoftInput.StateHidden)]
    public class MainActivity : MauiAppCompatActivity
    {
    }
} 
