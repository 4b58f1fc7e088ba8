/*
 * Resolves a service from the running app's container, giving null if the app, handler or context
 * isn't ready or the type isn't registered.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Sayim
{
    public static class ServiceHelper
    {
        public static T GetService<T>() where T : class
        {
            var services = Microsoft.Maui.Controls.Application.Current?.Handler?.MauiContext?.Services;
            return services?.GetService<T>();
        }
    }
}
