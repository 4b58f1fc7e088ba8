// Stand-in for Syncfusion.Maui.Core, which no registry here serves. The app only calls
// ConfigureSyncfusionCore() while it builds itself; this registers nothing.
namespace Syncfusion.Maui.Core.Hosting;

public static class AppHostBuilderExtensions
{
    public static MauiAppBuilder ConfigureSyncfusionCore(this MauiAppBuilder builder) => builder;
}
