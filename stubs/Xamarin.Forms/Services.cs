// Stands in for Xamarin.Forms services: Device, DependencyService, MessagingCenter and Forms.Init.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CalsaVio.Android")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CalsaVio.Tests")]

namespace Xamarin.Forms;

public static class Device
{
    public const string Android = "Android";
    /// <summary>
    /// Always Android in this stub; Xamarin.Forms reports the platform the app actually runs on.
    /// </summary>
    public static string RuntimePlatform => Android;
    public static void BeginInvokeOnMainThread(Action action) => Internals.MainThread.Post(action);
}

// internal: in Xamarin it lives in the platform assembly, which the app's shared code does not see (the app has its own Core.Forms)
internal static class Forms
{
    /// <summary>
    /// The arguments are ignored in this stub; on Android, Xamarin.Forms Init uses the activity and
    /// its saved state to set up the platform.
    /// </summary>
    public static void Init(params object[] args) => Internals.MainThread.Start();
}

public static class DependencyService
{
    static readonly Dictionary<Type, Type> types = new Dictionary<Type, Type>();
    static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
    static readonly object gate = new object();
    public static void Register<TInterface, TImpl>() where TInterface : class where TImpl : class, TInterface
    { lock (gate) { types[typeof(TInterface)] = typeof(TImpl); instances.Remove(typeof(TInterface)); } }
    /// <summary>
    /// Only types given to Register are found here, otherwise null; Xamarin.Forms also finds
    /// implementations declared with the Dependency assembly attribute.
    /// </summary>
    public static T Get<T>() where T : class
    {
        lock (gate)
        {
            if (!types.TryGetValue(typeof(T), out var impl)) return null;
            if (!instances.TryGetValue(typeof(T), out var o)) instances[typeof(T)] = o = Activator.CreateInstance(impl);
            return (T)o;
        }
    }
}

public class MessagingCenter
{
    sealed class Sub { public WeakReference Subscriber; public string Message; public Type Sender, Args; public object Source; public Action<object, object> Callback; }
    static readonly List<Sub> subs = new List<Sub>();
    static void Add(object subscriber, string message, Type sender, Type args, object source, Action<object, object> cb)
    { lock (subs) subs.Add(new Sub { Subscriber = new WeakReference(subscriber), Message = message, Sender = sender, Args = args, Source = source, Callback = cb }); }
    static void Remove(object subscriber, string message, Type sender, Type args)
    { lock (subs) subs.RemoveAll(s => !s.Subscriber.IsAlive || (s.Subscriber.Target == subscriber && s.Message == message && s.Sender == sender && s.Args == args)); }
    static void Deliver(object sender, Type senderType, string message, Type argsType, object args)
    {
        List<Sub> l;
        lock (subs) l = subs.Where(s => s.Subscriber.IsAlive && s.Message == message && s.Args == argsType
            && s.Sender == senderType
            && (s.Source == null || ReferenceEquals(s.Source, sender))).ToList();
        foreach (var s in l) s.Callback(sender, args);
    }
    public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        => Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
    public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        => Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
    public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class => Remove(subscriber, message, typeof(TSender), typeof(TArgs));
    internal static void Clear() { lock (subs) subs.Clear(); }
    public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class => Deliver(sender, typeof(TSender), message, typeof(TArgs), args);
}
