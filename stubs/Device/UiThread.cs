// Device stand-in: the phone's UI thread. One thread runs every piece of the app's UI work in
// order; it is the SynchronizationContext of that thread, the MAUI dispatcher and the Essentials
// main thread, with working timers. It also tells when the app has gone idle.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;

namespace Sayim.DeviceStandIn;

public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;
    private int _busy;
    private int _pendingTimers;
    private int _openOperations;
    private long _lastActivityTicks = DateTime.UtcNow.Ticks;

    public UiThread()
    {
        _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
        _thread.Start();
    }

    /// <summary>Runs after each piece of work on the UI thread.</summary>
    public Action? AfterWork { get; set; }

    public bool IsDispatchRequired => Thread.CurrentThread != _thread;

    /// <summary>Makes this thread the one MAUI and Essentials dispatch to.</summary>
    public void Install()
    {
        DispatcherProvider.SetCurrent(this);
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)!
            .Invoke(null, new object[] { (Func<bool>)(() => !IsDispatchRequired), (Action<Action>)(a => Dispatch(a)) });
    }

    public IDispatcher? GetForCurrentThread() => this;

    public bool Dispatch(Action action)
    {
        Touch();
        _queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Interlocked.Increment(ref _pendingTimers);
        Timer? timer = null;
        timer = new Timer(_ =>
        {
            timer?.Dispose();
            Dispatch(() =>
            {
                Interlocked.Decrement(ref _pendingTimers);
                action();
            });
        }, null, delay, Timeout.InfiniteTimeSpan);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    public override void Post(SendOrPostCallback d, object? state) => Dispatch(() => d(state));

    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => d(state));

    public override SynchronizationContext CreateCopy() => this;

    public override void OperationStarted() => Interlocked.Increment(ref _openOperations);

    public override void OperationCompleted() => Interlocked.Decrement(ref _openOperations);

    /// <summary>Runs the function on the UI thread and waits for its result.</summary>
    public T Invoke<T>(Func<T> func)
    {
        if (!IsDispatchRequired) return func();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Dispatch(() =>
        {
            try { done.SetResult(func()); }
            catch (Exception ex) { done.SetException(ex); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action action) => Invoke(() => { action(); return 0; });

    /// <summary>
    /// Waits until the app has nothing left to do: no queued work, no timer or async handler
    /// still running, and a short quiet time; or until <paramref name="stop"/> says so.
    /// </summary>
    public void WaitUntilIdle(Func<bool> stop, TimeSpan quiet, TimeSpan limit)
    {
        var end = DateTime.UtcNow + limit;
        while (DateTime.UtcNow < end)
        {
            Thread.Sleep(20);
            // Work the app handed to the thread pool and that waits for a thread counts as queued.
            bool empty = _queue.Count == 0 && Volatile.Read(ref _busy) == 0 && ThreadPool.PendingWorkItemCount == 0;
            if (empty && stop()) return;
            var sinceActivity = DateTime.UtcNow - new DateTime(Interlocked.Read(ref _lastActivityTicks), DateTimeKind.Utc);
            if (empty && Volatile.Read(ref _pendingTimers) == 0 && Volatile.Read(ref _openOperations) == 0 && sinceActivity >= quiet)
                return;
        }
    }

    private void Touch() => Interlocked.Exchange(ref _lastActivityTicks, DateTime.UtcNow.Ticks);

    private void Run()
    {
        SetSynchronizationContext(this);
        foreach (var work in _queue.GetConsumingEnumerable())
        {
            Interlocked.Exchange(ref _busy, 1);
            try
            {
                work();
                AfterWork?.Invoke();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[cihaz] UI iş parçacığında hata: {ex}");
            }
            finally
            {
                Touch();
                Interlocked.Exchange(ref _busy, 0);
            }
        }
    }

    private sealed class UiTimer : IDispatcherTimer
    {
        private readonly UiThread _ui;
        private Timer? _timer;

        public UiTimer(UiThread ui) => _ui = ui;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler? Tick;

        public void Start()
        {
            if (_timer != null) return;
            Interlocked.Increment(ref _ui._pendingTimers);
            _timer = new Timer(_ => _ui.Dispatch(OnTick), null, Interval, Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            if (_timer == null) return;
            _timer.Dispose();
            _timer = null;
            Interlocked.Decrement(ref _ui._pendingTimers);
        }

        private void OnTick()
        {
            if (_timer == null) return;
            Tick?.Invoke(this, EventArgs.Empty);
            if (_timer == null) return;
            if (IsRepeating) _timer.Change(Interval, Timeout.InfiniteTimeSpan);
            else Stop();
        }
    }
}
