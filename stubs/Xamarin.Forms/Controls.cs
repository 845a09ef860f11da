// Stands in for Xamarin.Forms controls: Label, Button, Entry, Editor, SearchBar, Picker, DatePicker, CheckBox, RadioButton, Image, WebView...
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms;

[ContentProperty("Text")]
public class Label : View
{
    string text; Color color = Color.Default;
    public string Text { get => text; set => Set(ref text, value); }
    public Color TextColor { get => color; set => Set(ref color, value); }
    public double FontSize { get; set; } = 14;
    public FontAttributes FontAttributes { get; set; }
    public string FontFamily { get; set; }
    public TextAlignment HorizontalTextAlignment { get; set; }
    public TextAlignment VerticalTextAlignment { get; set; }
}

public class Button : View
{
    string text; Color color = Color.Default;
    public string Text { get => text; set => Set(ref text, value); }
    public Color TextColor { get => color; set => Set(ref color, value); }
    public double FontSize { get; set; } = 14;
    public FontAttributes FontAttributes { get; set; }
    public string FontFamily { get; set; }
    public int BorderRadius { get; set; }
    public int CornerRadius { get; set; }
    public Color BorderColor { get; set; }
    public ICommand Command { get; set; }
    public event EventHandler Clicked;
    public void SendClicked()
    {
        if (Command != null && Command.CanExecute(null)) Command.Execute(null);
        Clicked?.Invoke(this, EventArgs.Empty);
    }
}

public class InputView : View
{
    string text, placeholder;
    public string Text
    {
        get => text;
        set { var old = text; if (Set(ref text, value)) TextChanged?.Invoke(this, new TextChangedEventArgs(old, value)); }
    }
    public string Placeholder { get => placeholder; set => Set(ref placeholder, value); }
    public Color PlaceholderColor { get; set; }
    public Color TextColor { get; set; }
    public event EventHandler<TextChangedEventArgs> TextChanged;
}

public class Entry : InputView
{
    public bool IsPassword { get; set; }
}

public class Editor : InputView
{
}

public class SearchBar : InputView
{
}

public class Picker : View
{
    int index = -1; IList source; BindingBase display; object selected; bool rebuilding;
    public Picker() { Items.CollectionChanged += (s, e) => { if (!rebuilding) Clamp(); }; }
    public Color TextColor { get; set; }
    public ObservableCollection<string> Items { get; } = new ObservableCollection<string>();
    public IList ItemsSource
    {
        get => source;
        set
        {
            if (source is INotifyCollectionChanged o) o.CollectionChanged -= SourceChanged;
            source = value;
            if (value is INotifyCollectionChanged n) n.CollectionChanged += SourceChanged;
            OnPropertyChanged(); Rebuild();
        }
    }
    public BindingBase ItemDisplayBinding { get => display; set { display = value; Rebuild(); } }
    void SourceChanged(object s, NotifyCollectionChangedEventArgs e) => Rebuild();
    internal string Display(object item) => display is Binding b && b.TryRead(item, out var v) ? v?.ToString() : item?.ToString();
    void Rebuild()
    {
        if (source == null) return;
        rebuilding = true;
        try { Items.Clear(); foreach (var i in source) Items.Add(Display(i)); } finally { rebuilding = false; }
        Clamp();
    }
    void Clamp()
    {
        var count = Items.Count;
        if (index >= count) SelectedIndex = count - 1; else UpdateSelected();
    }
    void UpdateSelected()
    {
        var it = index < 0 ? null : source != null ? (index < source.Count ? source[index] : null) : (index < Items.Count ? Items[index] : null);
        if (!Equals(it, selected)) { selected = it; OnPropertyChanged(nameof(SelectedItem)); }
    }
    public int SelectedIndex
    {
        get => index;
        set
        {
            var v = Math.Max(-1, Math.Min(value, Items.Count - 1));
            if (v == index) return;
            index = v; OnPropertyChanged(); UpdateSelected();
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }
    }
    public object SelectedItem
    {
        get => selected;
        set
        {
            int i = value == null ? -1 : source != null ? source.IndexOf(value) : Items.IndexOf(value as string);
            if (i < 0 && value != null) { selected = value; OnPropertyChanged(); return; }
            SelectedIndex = i;
        }
    }
    public event EventHandler SelectedIndexChanged;
}

public class DatePicker : View
{
    DateTime date = DateTime.Today;
    /// <summary>
    /// The date is cut to midnight but not held to any range here; Xamarin.Forms also clamps it
    /// between MinimumDate and MaximumDate.
    /// </summary>
    public DateTime Date { get => date; set => Set(ref date, value.Date); }
}

public class CheckBox : View
{
    bool isChecked;
    public bool IsChecked { get => isChecked; set { if (Set(ref isChecked, value)) CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(value)); } }
    public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
}

public class RadioButton : View
{
    bool isChecked; string group;
    public object Content { get; set; }
    public object Value { get; set; }
    public string GroupName { get => group; set => group = value; }
    public bool IsChecked
    {
        get => isChecked;
        set
        {
            if (!Set(ref isChecked, value)) return;
            // Only buttons with the same non-null GroupName under the same layout are unchecked in
            // this stub; in Xamarin.Forms, buttons without a GroupName under one parent also form
            // a group.
            if (value && group != null && Parent is Layout l)
                foreach (var r in l.ChildViews().OfType<RadioButton>()) if (r != this && r.group == group) r.IsChecked = false;
        }
    }
}

public class ActivityIndicator : View
{
    public bool IsRunning { get; set; }
}

public class BoxView : View
{
    public Color Color { get; set; }
}

public abstract class ImageSource : Element
{
    public static ImageSource FromFile(string file) => new FileImageSource { File = file };
    public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
    /// <summary>
    /// Only addresses whose scheme starts with http become a UriImageSource here; Xamarin.Forms
    /// does so for any absolute URI whose scheme is not file.
    /// </summary>
    public static implicit operator ImageSource(string source) =>
        source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out var u) && u.Scheme.StartsWith("http") ? FromUri(u) : FromFile(source);
    internal abstract string Describe();
    public override string ToString() => Describe();
}
public sealed class FileImageSource : ImageSource
{
    public string File { get; set; }
    internal override string Describe() => File;
}
public sealed class UriImageSource : ImageSource
{
    public Uri Uri { get; set; }
    public bool CachingEnabled { get; set; } = true;
    public TimeSpan CacheValidity { get; set; } = TimeSpan.FromDays(1);
    internal override string Describe() => Uri?.ToString();
}

public class Image : View
{
    ImageSource source;
    public ImageSource Source { get => source; set => Set(ref source, value); }
}

public abstract class WebViewSource : BindableObject
{
    public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
}
public class UrlWebViewSource : WebViewSource { public string Url { get; set; } }
public class HtmlWebViewSource : WebViewSource { public string Html { get; set; } }

public class WebView : View
{
    WebViewSource source;
    public WebViewSource Source { get => source; set => Set(ref source, value); }
}
