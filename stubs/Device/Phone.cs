// Device stand-in: the phone. It starts the app the way the device does
// (MauiProgram.CreateMauiApp, the App's window, handlers on the window and its page), shows the
// top screen as text and carries out what the user does on it.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;

namespace Sayim.DeviceStandIn;

public sealed class Phone
{
    private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(500);
    private static readonly TimeSpan Limit = TimeSpan.FromSeconds(120);

    private readonly UiThread _ui;
    private readonly List<Element> _actions = new();
    private MauiContext _context = null!;
    private Window _window = null!;

    /// <summary>Starts the app with <paramref name="dataFolder"/> as its app data folder.</summary>
    public Phone(string dataFolder)
    {
        DataFolder = dataFolder;
        DeviceStorage.Install(dataFolder);
        _ui = new UiThread();
        _ui.Install();
        _ui.AfterWork = AttachPages;
        _ui.Invoke(() =>
        {
            var mauiApp = MauiProgram.CreateMauiApp();
            _context = new MauiContext(new DeviceServices(mauiApp.Services, ShowAlert));
            var platform = new StandInPlatformApplication(_context.Services);
            IPlatformApplication.Current = platform;
            var app = platform.Application = mauiApp.Services.GetRequiredService<IApplication>();
            _window = (Window)app.CreateWindow(new ActivationState(_context));
            _window.FlowDirection = FlowDirection.LeftToRight;
            var handler = new StandInWindowHandler();
            handler.SetMauiContext(_context);
            _window.Handler = handler;
            AttachPages();
        });
        Settle();
    }

    public string DataFolder { get; }

    /// <summary>The alert that waits for an answer, if any.</summary>
    public AlertArguments? Alert { get; private set; }

    /// <summary>The page on top: a modal first, else the current page of the window.</summary>
    public Page TopPage => _ui.Invoke(() => Current(ModalStack.Count > 0 ? ModalStack[^1] : _window.Page!));

    /// <summary>The top screen as text: the page's title, its visible elements (those one can act
    /// on numbered) and a waiting alert with its answers.</summary>
    public string Screen => _ui.Invoke(Render);

    /// <summary>Carries out one command, lets the app run until it is idle or an alert waits, and
    /// returns the screen.</summary>
    public string Do(string command)
    {
        var message = _ui.Invoke(() => Execute(command.Trim()));
        if (message == null && command.Trim().StartsWith("wait ", StringComparison.Ordinal))
            Thread.Sleep(TimeSpan.FromSeconds(double.Parse(command.Trim()[5..], CultureInfo.InvariantCulture)));
        Settle();
        var screen = Screen;
        return message == null ? screen : message + Environment.NewLine + screen;
    }

    private IReadOnlyList<Page> ModalStack => _window.Navigation.ModalStack;

    private void Settle() => _ui.WaitUntilIdle(() => Alert != null, Quiet, Limit);

    private Task<bool> ShowAlert(Page page, AlertArguments arguments)
    {
        Alert = arguments;
        return arguments.Result.Task;
    }

    /// <summary>Gives the window's page a handler (again after Application.MainPage is replaced)
    /// and marks every page on screen as platform-enabled, as the device does when they appear.</summary>
    private void AttachPages()
    {
        var root = _window?.Page;
        if (root == null) return;
        if (root.Handler == null)
        {
            var handler = new StandInPageHandler();
            handler.SetMauiContext(_context);
            root.Handler = handler;
        }
        foreach (var page in ModalStack.Prepend(root).SelectMany(Pages))
            page.IsPlatformEnabled = true;
    }

    private static IEnumerable<Page> Pages(Page page)
    {
        yield return page;
        IEnumerable<Page> inner = page switch
        {
            NavigationPage navigation => navigation.Navigation.NavigationStack,
            Shell shell => shell.CurrentItem?.CurrentItem is ShellSection section
                ? section.Stack.Where(p => p != null).Prepend(shell.CurrentPage).Where(p => p != null)
                : Enumerable.Empty<Page>(),
            _ => Enumerable.Empty<Page>()
        };
        foreach (var p in inner.Distinct().Where(p => p != page))
            foreach (var q in Pages(p)) yield return q;
    }

    private static Page Current(Page page) => page switch
    {
        NavigationPage navigation when navigation.CurrentPage != null => Current(navigation.CurrentPage),
        Shell shell when shell.CurrentPage != null => Current(shell.CurrentPage),
        _ => page
    };

    private string? Execute(string command)
    {
        var parts = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return null;
        if (Alert != null)
        {
            var alert = Alert;
            bool? answer = string.Equals(command, alert.Accept, StringComparison.CurrentCultureIgnoreCase) ? true
                : string.Equals(command, alert.Cancel, StringComparison.CurrentCultureIgnoreCase) ? false
                : null;
            if (answer == null) return $"? Uyarı bekliyor; cevap: {alert.Accept ?? alert.Cancel}{(alert.Accept != null ? " / " + alert.Cancel : "")}";
            Alert = null;
            alert.SetResult(answer.Value);
            return null;
        }

        switch (parts[0])
        {
            case "back":
                var top = TopPage;
                if (ModalStack.Count > 0) _ = _window.Navigation.PopModalAsync();
                else if (!top.SendBackButtonPressed() && top.Navigation.NavigationStack.Count > 1) _ = top.Navigation.PopAsync();
                return null;
            case "wait":
                return null;
        }

        if (parts.Length < 2 || !int.TryParse(parts[1], out var number) || number < 1 || number > _actions.Count)
            return $"? Anlaşılmadı: {command}";
        var element = _actions[number - 1];
        switch (parts[0])
        {
            case "type" when element is Entry entry:
                entry.Text = parts.Length > 2 ? parts[2] : string.Empty;
                return null;
            case "enter" when element is Entry entry:
                if (parts.Length > 2) entry.Text = parts[2];
                entry.SendCompleted();
                return null;
            case "check" or "tap" when element is CheckBox checkBox:
                checkBox.IsChecked = !checkBox.IsChecked;
                return null;
            case "tap" when element is Button button:
                if (!button.IsEnabled) return $"? [{number}] pasif";
                button.SendClicked();
                return null;
            case "tap" when element is View view:
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!
                        .Invoke(tap, new object?[] { view, null });
                return null;
        }
        return $"? [{number}] bunu yapamaz: {parts[0]}";
    }

    private string Render()
    {
        _actions.Clear();
        var page = Current(ModalStack.Count > 0 ? ModalStack[^1] : _window.Page!);
        var text = new StringBuilder();
        text.AppendLine($"=== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} ===");
        if (page is ContentPage content && content.Content != null)
            Walk(content.Content, text, 0);
        if (Alert != null)
        {
            text.AppendLine($"[!] {Alert.Title}");
            if (!string.IsNullOrEmpty(Alert.Message)) text.AppendLine(Alert.Message);
            text.AppendLine(Alert.Accept != null ? $"<{Alert.Accept}> <{Alert.Cancel}>" : $"<{Alert.Cancel}>");
        }
        return text.ToString();
    }

    private string Number(Element element)
    {
        _actions.Add(element);
        return $"[{_actions.Count}]";
    }

    private void Walk(Element element, StringBuilder text, int depth)
    {
        if (element is VisualElement { IsVisible: false }) return;
        var indent = new string(' ', depth * 2);
        if (element is View tappable && tappable.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
        {
            text.AppendLine($"{indent}{Number(tappable)} ▶");
            depth++;
            indent += "  ";
        }

        switch (element)
        {
            case Label label:
                if (!string.IsNullOrWhiteSpace(label.Text)) text.AppendLine(indent + label.Text);
                break;
            case Entry entry:
                var shown = string.IsNullOrEmpty(entry.Text) ? $"({entry.Placeholder})"
                    : entry.IsPassword ? new string('•', entry.Text.Length) : entry.Text;
                text.AppendLine($"{indent}{Number(entry)} ✎ {shown}");
                break;
            case Button button:
                text.AppendLine($"{indent}{Number(button)} ({button.Text}){(button.IsEnabled ? "" : " pasif")}");
                break;
            case CheckBox box:
                text.AppendLine($"{indent}{Number(box)} [{(box.IsChecked ? "x" : " ")}]");
                break;
            case DatePicker picker:
                text.AppendLine($"{indent}📅 {picker.Date:dd.MM.yyyy}");
                break;
            case CollectionView list:
                foreach (var item in list.ItemsSource as IEnumerable ?? Array.Empty<object>())
                {
                    var template = list.ItemTemplate is DataTemplateSelector selector
                        ? selector.SelectTemplate(item, list)
                        : list.ItemTemplate;
                    if (template?.CreateContent() is not View row) continue;
                    row.BindingContext = item;
                    text.AppendLine(indent + "—");
                    Walk(row, text, depth);
                }
                break;
            case ScrollView scroll when scroll.Content != null:
                Walk(scroll.Content, text, depth);
                break;
            case Border border when border.Content != null:
                Walk(border.Content, text, depth);
                break;
            case ContentView view when view.Content != null:
                Walk(view.Content, text, depth);
                break;
            case Layout layout:
                foreach (var child in layout.Children.OfType<Element>())
                    Walk(child, text, depth);
                break;
        }
    }
}
