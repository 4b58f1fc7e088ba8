/*
 * Hides the Android soft keyboard for the current activity: it clears focus from the focused view,
 * then asks the input method manager to hide the keyboard for a window token.
 */
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using Sayim.Services;

namespace Sayim
{
    public static class KeyboardUtil
    {
        // Klavyeyi platforma özel (Android) API ile gizler ve odağı kaldırır
            public static void Hide()
            {
                var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
                // With no current activity there is nothing to hide, so the call does nothing.
                if (activity == null) return;

                var imm = (InputMethodManager?)activity.GetSystemService(Context.InputMethodService);
                activity.CurrentFocus?.ClearFocus();

                // CurrentFocus veya DecorView token kullan.
                var windowToken = activity.CurrentFocus?.WindowToken ?? activity.Window?.DecorView?.WindowToken;
                // The decor view's token is the fallback when no view holds focus; with neither
                // token, the keyboard is left as it is.
                if (windowToken != null)
                {
                    imm?.HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);
                }
            }
    }
}
