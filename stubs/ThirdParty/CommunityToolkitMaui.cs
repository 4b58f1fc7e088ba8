// Stand-in for CommunityToolkit.Maui, which no registry here serves. The app only calls
// UseMauiCommunityToolkit() while it builds itself; this registers nothing.
namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
