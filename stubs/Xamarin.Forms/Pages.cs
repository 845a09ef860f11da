// Stands in for Xamarin.Forms pages and navigation: Application, Page, ContentPage, NavigationPage, TabbedPage, MasterDetailPage, INavigation, DisplayAlert.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms;

/// <summary>
/// Imitates Xamarin.Forms pages in memory: setting MainPage, Content, Detail, Master, tab children
/// or stack entries reparents the pages, and many setters call Visibility.Update. Pushes and pops
/// change their lists at once and return completed tasks. Modal pages are kept in
/// Application.Modals. A popped page keeps PoppedFrom until a posted main-thread action clears it.
/// </summary>
public class Application : Element
{
    static Application current;
    Page main;
    internal readonly List<Page> Modals = new List<Page>();
    public Application() { current = this; Visibility.Reset(); }
    public static Application Current { get => current; set => current = value; }
    public Page MainPage
    {
        get => main;
        set
        {
            if (main == value) return;
            if (main?.Parent == this) main.Parent = null;
            main = value; if (value != null) value.Parent = this;
            OnPropertyChanged(); Visibility.Update();
        }
    }
    public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
    internal override IEnumerable<Element> LogicalChildren => One(main);
}

public interface INavigation
{
    Task PushAsync(Page page);
    Task<Page> PopAsync();
    Task PushModalAsync(Page page);
    Task<Page> PopModalAsync();
}

sealed class PageNavigation : INavigation
{
    readonly Page page;
    public PageNavigation(Page p) { page = p; }
    NavigationPage Nav
    {
        get
        {
            for (Element e = page; e != null; e = e.Parent) if (e is NavigationPage n) return n;
            if (page is MasterDetailPage m && m.Detail is NavigationPage d) return d;
            if (page.PoppedFrom != null) return page.PoppedFrom;   // still leaving its NavigationPage (the pop animates)
            throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        }
    }
    static List<Page> Modals => Application.Current?.Modals ?? new List<Page>();
    public Task PushAsync(Page p) => Nav.PushAsync(p);
    public Task<Page> PopAsync() => Nav.PopAsync();
    public Task PushModalAsync(Page p)
    {
        var app = Application.Current ?? throw new InvalidOperationException("No Application");
        app.Modals.Add(p); p.Parent = app; Visibility.Update();
        return Task.CompletedTask;
    }
    public Task<Page> PopModalAsync()
    {
        var m = Modals;
        if (m.Count == 0) return Task.FromResult<Page>(null);
        var p = m[^1]; m.RemoveAt(m.Count - 1); Visibility.Update();
        p.Parent = null;
        return Task.FromResult(p);
    }
}

public class Page : VisualElement
{
    string title; INavigation nav;
    public string Title { get => title; set => Set(ref title, value); }
    public ImageSource BackgroundImageSource { get; set; }
    public IList<ToolbarItem> ToolbarItems { get; }
    public INavigation Navigation => nav ??= new PageNavigation(this);
    public Page() { ToolbarItems = new ElementCollection<ToolbarItem>(this); }
    public event EventHandler Disappearing;
    protected virtual void OnAppearing() { }
    protected virtual void OnDisappearing() { }
    protected virtual bool OnBackButtonPressed() => false;
    public bool SendBackButtonPressed() => OnBackButtonPressed();
    internal bool Shown; internal NavigationPage PoppedFrom;
    public void SendAppearing() { if (Shown) return; Shown = true; OnAppearing(); }
    public void SendDisappearing() { if (!Shown) return; Shown = false; OnDisappearing(); Disappearing?.Invoke(this, EventArgs.Empty); }

    public Task DisplayAlert(string title, string message, string cancel) => Alert.Show(title, message, null, cancel);
    public Task<bool> DisplayAlert(string title, string message, string accept, string cancel) => Alert.Show(title, message, accept, cancel);
}

[ContentProperty("Content")]
public class ContentPage : Page
{
    View content;
    public View Content
    {
        get => content;
        set { if (content == value) return; if (content?.Parent == this) content.Parent = null; content = value; if (value != null) value.Parent = this; OnPropertyChanged(); }
    }
    internal override IEnumerable<Element> LogicalChildren => One(content);
}

public class NavigationPage : Page
{
    internal readonly List<Page> Stack = new List<Page>();
    public NavigationPage(Page root) { Push(root); }
    public Page CurrentPage => Stack.LastOrDefault();
    internal override IEnumerable<Element> LogicalChildren => Stack;
    void Push(Page p) { if (p == null) throw new ArgumentNullException(nameof(p)); Stack.Add(p); p.Parent = this; }
    public Task PushAsync(Page page) { Push(page); Visibility.Update(); return Task.CompletedTask; }
    public Task<Page> PopAsync()
    {
        if (Stack.Count <= 1) return Task.FromResult<Page>(null);
        var p = Stack[^1]; Stack.RemoveAt(Stack.Count - 1); Visibility.Update(); p.Parent = null;
        // on a phone the page leaves after the animation: a PopAsync it asks for meanwhile is queued on this NavigationPage
        p.PoppedFrom = this; Internals.MainThread.Post(() => p.PoppedFrom = null);
        return Task.FromResult(p);
    }
    protected override bool OnBackButtonPressed()
    {
        if (CurrentPage?.SendBackButtonPressed() == true) return true;
        if (Stack.Count > 1) { PopAsync(); return true; }
        return false;
    }
}

[ContentProperty("Children")]
public abstract class MultiPage<T> : Page where T : Page
{
    T current;
    public IList<T> Children { get; }
    protected MultiPage()
    {
        var c = new ObservableCollection<T>();
        c.CollectionChanged += (s, e) =>
        {
            if (e.NewItems != null) foreach (T p in e.NewItems) p.Parent = this;
            if (e.OldItems != null) foreach (T p in e.OldItems) if (p.Parent == this) p.Parent = null;
            if (current == null || !c.Contains(current)) CurrentPage = c.FirstOrDefault();
        };
        Children = c;
    }
    public T CurrentPage
    {
        get => current;
        set { if (ReferenceEquals(current, value)) return; current = value; OnPropertyChanged(); Visibility.Update(); }
    }
    internal override IEnumerable<Element> LogicalChildren => Children;
}

public class TabbedPage : MultiPage<Page> { }

public class MasterDetailPage : Page
{
    Page master, detail; bool presented;
    /// <summary>
    /// Any page is accepted as Master here, with or without a Title, unlike Xamarin.Forms, which
    /// throws InvalidOperationException when the master page has no Title.
    /// </summary>
    public Page Master { get => master; set { if (master?.Parent == this) master.Parent = null; master = value; if (value != null) value.Parent = this; Visibility.Update(); } }
    public Page Detail { get => detail; set { if (detail == value) return; if (detail?.Parent == this) detail.Parent = null; detail = value; if (value != null) value.Parent = this; OnPropertyChanged(); Visibility.Update(); } }
    public bool IsPresented { get => presented; set => Set(ref presented, value); }
    internal override IEnumerable<Element> LogicalChildren => new[] { master, detail }.Where(p => p != null);
    protected override bool OnBackButtonPressed()
    {
        if (presented) { IsPresented = false; return true; }
        return detail?.SendBackButtonPressed() ?? false;
    }
}
