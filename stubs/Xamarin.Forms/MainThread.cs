// Stands in for the Android UI thread under Xamarin.Forms: a single-threaded SynchronizationContext, page visibility, alerts and popups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals;

public static class MainThread
{
    sealed class Loop : SynchronizationContext
    {
        public readonly Queue<(SendOrPostCallback d, object s)> Queue = new Queue<(SendOrPostCallback, object)>();
        public readonly object Gate = new object();
        public Thread Thread; public bool Busy, Stopped; public int Ops;
        public override SynchronizationContext CreateCopy() => this;
        public override void Post(SendOrPostCallback d, object state)
        { lock (Gate) { if (Stopped) return; Queue.Enqueue((d, state)); Monitor.PulseAll(Gate); } }
        public override void Send(SendOrPostCallback d, object state)
        { if (Thread.CurrentThread == Thread) d(state); else Invoke(() => d(state)); }
        public override void OperationStarted() => Interlocked.Increment(ref Ops);
        public override void OperationCompleted() => Interlocked.Decrement(ref Ops);
        public void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                (SendOrPostCallback d, object s) item;
                lock (Gate)
                {
                    Busy = false;
                    while (Queue.Count == 0 && !Stopped) Monitor.Wait(Gate);
                    if (Stopped) return;
                    item = Queue.Dequeue(); Busy = true;
                }
                // An exception from a posted callback stops this loop, drops the queue and is kept
                // in Crash for callers to see, whereas on Android an unhandled exception on the UI
                // thread ends the app process.
                try { item.d(item.s); }
                catch (Exception e) { Fail(e); }
                lock (Gate) if (Stopped) { Busy = false; return; }
            }
        }
    }

    static Loop loop;
    static int userWaits;
    static readonly object startGate = new object();
    public static Exception Crash { get; private set; }
    public static bool IsMainThread => loop != null && Thread.CurrentThread == loop.Thread;

    public static void Start()
    {
        lock (startGate)
        {
            if (loop != null && !loop.Stopped) return;
            Crash = null; userWaits = 0;
            var l = new Loop();
            l.Thread = new Thread(l.Run) { IsBackground = true, Name = "main" };
            loop = l; l.Thread.Start();
        }
    }

    internal static void Fail(Exception e)
    {
        var l = loop;
        if (l == null) return;
        lock (l.Gate) { if (l.Stopped) return; l.Stopped = true; l.Queue.Clear(); Monitor.PulseAll(l.Gate); }
        Crash = e;
    }

    public static void Post(Action action)
    {
        if (action == null) return;
        if (loop == null) Start();
        loop.Post(_ => action(), null);
    }

    public static T Invoke<T>(Func<T> func)
    {
        if (loop == null) Start();
        if (IsMainThread) return func();
        var l = loop;
        if (l.Stopped) throw new InvalidOperationException("The app has crashed", Crash);
        T result = default; Exception error = null; bool started = false;
        using var done = new ManualResetEventSlim();
        l.Post(_ => { started = true; try { result = func(); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
        while (!done.Wait(50))
            if (l.Stopped && !Volatile.Read(ref started)) throw new InvalidOperationException("The app has crashed", Crash);
        if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        return result;
    }

    public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

    static bool IdleNow()
    {
        var l = loop;
        if (l == null) return true;
        lock (l.Gate) return l.Queue.Count == 0 && !l.Busy && Volatile.Read(ref l.Ops) <= Volatile.Read(ref userWaits);
    }

    public static bool WaitIdle(TimeSpan timeout)
    {
        var end = DateTime.UtcNow + timeout;
        int stable = 0;
        while (true)
        {
            if (Crash != null) return false;
            stable = IdleNow() ? stable + 1 : 0;
            if (stable >= 3) return true;
            if (DateTime.UtcNow > end) return false;
            Thread.Sleep(10);
        }
    }

    sealed class UserWait : IDisposable
    {
        int done;
        public void Dispose() { if (Interlocked.Exchange(ref done, 1) == 0) Interlocked.Decrement(ref userWaits); }
    }
    public static IDisposable WaitingForUser() { Interlocked.Increment(ref userWaits); return new UserWait(); }
    // a new app on the phone: what the old one still awaited (alerts, camera...) keeps it busy no more
    internal static void Forget() { if (loop != null) Interlocked.Exchange(ref loop.Ops, 0); Interlocked.Exchange(ref userWaits, 0); }
}

// which pages are showing; Appearing/Disappearing when that changes
internal static class Visibility
{
    static List<Page> shown = new List<Page>();
    static bool updating, again;
    public static void Reset() => shown = new List<Page>();
    public static Page Root
    {
        get { var app = Application.Current; return app == null ? null : app.Modals.Count > 0 ? app.Modals[^1] : app.MainPage; }
    }
    static void Collect(Page p, List<Page> l)
    {
        if (p == null) return;
        l.Add(p);
        switch (p)
        {
            case NavigationPage n: Collect(n.CurrentPage, l); break;
            case MasterDetailPage m: Collect(m.Master, l); Collect(m.Detail, l); break;
            case TabbedPage t: Collect(t.CurrentPage, l); break;
        }
    }
    public static void Update()
    {
        if (Application.Current == null) return;
        if (updating) { again = true; return; }
        updating = true;
        try
        {
            do
            {
                again = false;
                var now = new List<Page>(); Collect(Root, now);
                var old = shown; shown = now;
                foreach (var p in Enumerable.Reverse(old)) if (!now.Contains(p)) p.SendDisappearing();
                foreach (var p in now) if (!old.Contains(p)) p.SendAppearing();
            } while (again);
        }
        finally { updating = false; }
    }
}

public sealed class Alert
{
    internal static readonly List<Alert> Pending = new List<Alert>();
    public string Title { get; private set; }
    public string Message { get; private set; }
    public IReadOnlyList<string> Buttons { get; private set; }
    Action<string> resolve; IDisposable wait;

    static Alert Add(string title, string message, IEnumerable<string> buttons, Action<string> resolve)
    {
        var a = new Alert { Title = title, Message = message, Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToList(), resolve = resolve, wait = MainThread.WaitingForUser() };
        lock (Pending) Pending.Add(a);
        return a;
    }
    /// <summary>
    /// Unlike Xamarin.Forms, which shows a native dialog, the alert only waits in Pending and keeps
    /// WaitIdle from reporting idle until Answer or Close picks a button; the task is true only
    /// when that button is accept.
    /// </summary>
    internal static Task<bool> Show(string title, string message, string accept, string cancel)
    {
        var t = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        Add(title, message, new[] { accept, cancel }, b => t.TrySetResult(accept != null && b == accept));
        return t.Task;
    }
    public static Alert Current { get { lock (Pending) return Pending.FirstOrDefault(); } }
    // null on success or an error
    public string Answer(string text)
    {
        var b = Buttons.FirstOrDefault(x => x == text) ?? Buttons.FirstOrDefault(x => string.Equals(x.Trim(), (text ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
        if (b == null) return "no button '" + text + "' (buttons: " + string.Join(", ", Buttons) + ")";
        Close(b); return null;
    }
    internal void Close(string button)
    {
        lock (Pending) Pending.Remove(this);
        wait.Dispose(); resolve(button);
    }
    internal static void ClearAll() { List<Alert> l; lock (Pending) { l = Pending.ToList(); Pending.Clear(); } foreach (var a in l) a.wait.Dispose(); }
}

// the popup layer (Rg.Plugins.Popup keeps its stack here so the screen can show it)
public static class PopupStack
{
    static readonly List<Page> stack = new List<Page>();
    static Page removing;
    public static IReadOnlyList<Page> Pages => stack.ToList();
    public static Task Push(Page page)
    {
        if (page == null) throw new ArgumentNullException(nameof(page));
        stack.Add(page); page.Parent = Application.Current; page.SendAppearing();
        return Task.CompletedTask;
    }
    public static Task Pop()
    {
        if (removing != null) return Task.CompletedTask;
        if (stack.Count == 0) return Task.FromException(new IndexOutOfRangeException("No Page in PopupStack"));
        return Remove(stack[^1]);
    }
    public static Task Remove(Page page)
    {
        if (page == removing) return Task.CompletedTask;
        if (!stack.Remove(page)) return Task.FromException(new InvalidOperationException("The page has not been pushed yet or has been removed already"));
        var before = removing; removing = page;
        try { page.SendDisappearing(); } finally { removing = before; }
        if (page.Parent == Application.Current) page.Parent = null;
        return Task.CompletedTask;
    }
    internal static void Clear() { stack.Clear(); removing = null; }
}

public interface IDrawingSurface
{
    int PixelWidth { get; }
    int PixelHeight { get; }
    int DrawnPixels();
    void Stroke(IReadOnlyList<(float X, float Y)> points);
}

public interface IScreenView
{
    string ScreenText { get; }
    IEnumerable<Element> ScreenChildren { get; }
}
