/*
 * Declares a keyboard service contract whose two calls each take a MAUI VisualElement.
 */
using Microsoft.Maui.Controls;

namespace Sayim.Services
{
    public interface IKeyboardService
    {
        void ShowFor(VisualElement element);
        void HideFor(VisualElement element);
    }
}
