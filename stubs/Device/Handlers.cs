// Device stand-in: the least a window and a page need from the platform. There is no native
// view; the handlers only give MAUI a MauiContext (and with it the device's alert dialog) and
// finish each stack navigation at once.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;

namespace Sayim.DeviceStandIn;

public sealed class StandInWindowHandler : ElementHandler<IWindow, object>
{
    public StandInWindowHandler() : base(new PropertyMapper<IWindow, StandInWindowHandler>())
    {
    }

    protected override object CreatePlatformElement() => new object();
}

public sealed class StandInPageHandler : ViewHandler<IView, object>
{
    private static readonly CommandMapper<IView, StandInPageHandler> Commands = new()
    {
        ["RequestNavigation"] = (handler, view, request) =>
            ((IStackNavigation)view).NavigationFinished(((NavigationRequest)request!).NavigationStack)
    };

    public StandInPageHandler() : base(new PropertyMapper<IView, StandInPageHandler>(), Commands)
    {
    }

    protected override object CreatePlatformView() => new object();
}

/// <summary>The platform application, set as IPlatformApplication.Current before the app is made,
/// as the device does at start.</summary>
public sealed class StandInPlatformApplication : IPlatformApplication
{
    public StandInPlatformApplication(IServiceProvider services) => Services = services;

    public IServiceProvider Services { get; }

    public IApplication Application { get; set; } = null!;
}

/// <summary>
/// The app's services, plus the device's alert dialog under the key MAUI looks it up by.
/// </summary>
public sealed class DeviceServices : IServiceProvider, IKeyedServiceProvider
{
    private const string DisplayAlertKey = "Microsoft.Maui.Controls.DisplayAlert";
    private readonly IServiceProvider _app;
    private readonly Func<Page, AlertArguments, Task<bool>> _alert;

    public DeviceServices(IServiceProvider app, Func<Page, AlertArguments, Task<bool>> alert)
    {
        _app = app;
        _alert = alert;
    }

    public object? GetService(Type serviceType) => _app.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey) =>
        DisplayAlertKey.Equals(serviceKey) && serviceType == typeof(Func<Page, AlertArguments, Task<bool>>)
            ? _alert
            : (_app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey)
        ?? throw new InvalidOperationException($"{serviceType} ({serviceKey}) kayıtlı değil.");
}
