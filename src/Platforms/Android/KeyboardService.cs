/*
 * Shows or hides the Android soft keyboard for a MAUI element by reaching the element's native
 * view through its handler.
 */
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Sayim.Services;
using Microsoft.Maui.Controls;

// View sınıfı için takma ad
using AndroidView = Android.Views.View;

namespace Sayim.Platforms.Android
{
    public class KeyboardService : IKeyboardService
    {
        public void ShowFor(Microsoft.Maui.Controls.VisualElement element)
        {
            // Using qualified name to resolve ambiguity
            var view = element?.Handler?.PlatformView as AndroidView;
            // Before the element has a handler or an Android platform view the cast yields null,
            // so both methods then do nothing.
            if (view != null)
            {
                // Focus comes first because the input method shows the keyboard for the view that
                // has focus.
                view.RequestFocus();
                var inputMethodManager = view.Context?.GetSystemService(Context.InputMethodService) as InputMethodManager;
                // Forced asks the system to show the keyboard even where it would not appear by
                // itself.
                inputMethodManager?.ShowSoftInput(view, ShowFlags.Forced);
            }
        }

        public void HideFor(Microsoft.Maui.Controls.VisualElement element)
        {
            // Using qualified name to resolve ambiguity
            var view = element?.Handler?.PlatformView as AndroidView;
            if (view != null)
            {
                var inputMethodManager = view.Context?.GetSystemService(Context.InputMethodService) as InputMethodManager;
                // The window token selects the window whose keyboard is hidden; focus is cleared
                // only after that.
                inputMethodManager?.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
                view.ClearFocus();
            }
        }
    }
}
