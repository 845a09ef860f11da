// Stands in for Xamarin.Forms core: BindableObject, Element, VisualElement, View, Binding and the value types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms;

public class BindableProperty
{
    public string PropertyName { get; }
    public BindableProperty(string name) { PropertyName = name; }
}

public class BindableObject : INotifyPropertyChanged
{
    object ctx; bool ctxSet;
    internal readonly Dictionary<string, object> Attached = new Dictionary<string, object>();
    readonly Dictionary<string, BindingExpression> bindings = new Dictionary<string, BindingExpression>();
    public event PropertyChangedEventHandler PropertyChanged;

    public object BindingContext
    {
        get => ctxSet ? ctx : InheritedContext;
        set { ctx = value; ctxSet = true; ContextChanged(); }
    }
    internal bool HasOwnContext => ctxSet;
    internal virtual object InheritedContext => null;
    internal virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

    internal void ContextChanged()
    {
        foreach (var b in bindings.Values.ToList()) b.Apply();
        foreach (var c in LogicalChildren.ToList()) if (c != null && !c.HasOwnContext) c.ContextChanged();
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
    protected bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value; OnPropertyChanged(name); return true;
    }

    public void SetBinding(string propertyName, BindingBase binding)
    {
        var p = Xaml.XamlLoader.Prop(GetType(), propertyName) ?? throw new ArgumentException("No property " + propertyName + " on " + GetType().Name);
        if (bindings.TryGetValue(propertyName, out var old)) old.Unwatch();
        var e = new BindingExpression(this, p, (Binding)binding);
        bindings[propertyName] = e; e.Apply();
    }
}

public abstract class BindingBase { }

public sealed class Binding : BindingBase
{
    public Binding(string path) { Path = path; }
    public string Path { get; set; } = ".";
    /// <summary>
    /// Paths are split on dots only, so an indexer part such as Items[0] finds no member and ends
    /// the walk; Xamarin.Forms bindings accept indexers.
    /// </summary>
    internal string[] Parts => string.IsNullOrWhiteSpace(Path) || Path.Trim() == "." ? new string[0] : Path.Trim().Split('.').Select(x => x.Trim()).ToArray();

    // the objects along the path (source first); the last one is the value when the list is complete
    internal List<object> Walk(object source)
    {
        var l = new List<object> { source };
        foreach (var part in Parts)
        {
            var o = l[^1];
            if (o == null) break;
            var p = o.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
            if (p != null && p.GetIndexParameters().Length == 0) l.Add(p.GetValue(o));
            else if (o.GetType().GetField(part) is FieldInfo f) l.Add(f.GetValue(o));
            else break;
        }
        return l;
    }
    internal bool TryRead(object source, out object value)
    {
        var l = Walk(source);
        value = l[^1];
        return l.Count == Parts.Length + 1 && (Parts.Length > 0 || source != null);
    }
}

internal sealed class BindingExpression
{
    readonly BindableObject target; readonly PropertyInfo prop; readonly Binding binding;
    readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();
    bool applying;
    public BindingExpression(BindableObject t, PropertyInfo p, Binding b) { target = t; prop = p; binding = b; }
    object Source => target.BindingContext;

    public void Apply()
    {
        Unwatch();
        var chain = binding.Walk(Source);
        foreach (var n in chain.Take(binding.Parts.Length).OfType<INotifyPropertyChanged>()) { n.PropertyChanged += OnSourceChanged; watched.Add(n); }
        // Values only flow from the source to the target: a change to the target is never written
        // back, while Xamarin.Forms pushes it back for TwoWay bindings such as Entry.Text.
        if (!binding.TryRead(Source, out var v) || !prop.CanWrite) return;
        object c;
        try { c = Xaml.XamlConvert.To(v, prop.PropertyType); } catch { return; }
        applying = true;
        try { prop.SetValue(target, c); } finally { applying = false; }
    }
    public void Unwatch() { foreach (var n in watched) n.PropertyChanged -= OnSourceChanged; watched.Clear(); }
    void OnSourceChanged(object s, PropertyChangedEventArgs e) { if (!applying) Apply(); }
}

public class Element : BindableObject
{
    Element parent;
    public Element Parent
    {
        get => parent;
        set { if (parent == value) return; parent = value; if (!HasOwnContext) ContextChanged(); }
    }
    internal override object InheritedContext => parent?.BindingContext;
    internal static IEnumerable<Element> One(Element e) { if (e != null) yield return e; }
}

public class ResourceDictionary : Dictionary<string, object> { }

public class Setter
{
    public BindableProperty Property { get; set; }
    public object Value { get; set; }
}

public class Style
{
    public Style(Type targetType) { TargetType = targetType; }
    public Type TargetType { get; set; }
    public IList<Setter> Setters { get; } = new List<Setter>();
    internal void ApplyTo(BindableObject o)
    {
        foreach (var s in Setters)
        {
            var p = Xaml.XamlLoader.Prop(o.GetType(), s.Property.PropertyName);
            if (p == null || !p.CanWrite) continue;
            if (s.Value is Binding b) o.SetBinding(p.Name, b);
            else p.SetValue(o, Xaml.XamlConvert.To(s.Value, p.PropertyType));
        }
    }
}

public class VisualElement : Element
{
    bool visible = true, enabled = true; double opacity = 1, wreq = -1, hreq = -1; Color bg = Color.Default; Style style;
    public bool IsVisible { get => visible; set => Set(ref visible, value); }
    public bool IsEnabled { get => enabled; set => Set(ref enabled, value); }
    public double Opacity { get => opacity; set => Set(ref opacity, value); }
    public Color BackgroundColor { get => bg; set => Set(ref bg, value); }
    public double WidthRequest { get => wreq; set => Set(ref wreq, value); }
    public double HeightRequest { get => hreq; set => Set(ref hreq, value); }
    public bool InputTransparent { get; set; }
    /// <summary>
    /// Width and Height come from the size request, else from the parent, else 400 by 700;
    /// Xamarin.Forms reports -1 until layout has run and then the laid-out size.
    /// </summary>
    public double Width => wreq >= 0 ? wreq : (Parent as VisualElement)?.Width ?? 400;
    public double Height => hreq >= 0 ? hreq : (Parent as VisualElement)?.Height ?? 700;
    public double X { get; internal set; }
    public double Y { get; internal set; }
    public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
    public Style Style { get => style; set { style = value; value?.ApplyTo(this); } }
    public IList<Behavior> Behaviors { get; }
    public VisualElement() { Behaviors = new BehaviorList(this); }

    public bool IsFocused { get; private set; }
    public event EventHandler<FocusEventArgs> Focused;
    public event EventHandler<FocusEventArgs> Unfocused;
    /// <summary>
    /// Focus always returns true here and leaves any other focused element focused; in
    /// Xamarin.Forms the platform moves focus, so the element that had it gets Unfocused.
    /// </summary>
    public bool Focus() { if (!IsFocused) { IsFocused = true; OnPropertyChanged(nameof(IsFocused)); Focused?.Invoke(this, new FocusEventArgs(this, true)); } return true; }
    public void Unfocus() { if (IsFocused) { IsFocused = false; OnPropertyChanged(nameof(IsFocused)); Unfocused?.Invoke(this, new FocusEventArgs(this, false)); } }

    class BehaviorList : Collection<Behavior>
    {
        readonly VisualElement owner;
        public BehaviorList(VisualElement o) { owner = o; }
        protected override void InsertItem(int i, Behavior b) { base.InsertItem(i, b); b.AttachTo(owner); }
        protected override void RemoveItem(int i) { var b = this[i]; base.RemoveItem(i); b.DetachFrom(owner); }
        protected override void ClearItems() { foreach (var b in this.ToList()) b.DetachFrom(owner); base.ClearItems(); }
    }
}

public abstract class Behavior : BindableObject
{
    internal abstract void AttachTo(BindableObject o);
    internal abstract void DetachFrom(BindableObject o);
}

public abstract class Behavior<T> : Behavior where T : BindableObject
{
    /// <summary>
    /// Attaching to an element that is not a T fails with InvalidCastException in this stub;
    /// Xamarin.Forms throws InvalidOperationException.
    /// </summary>
    internal override void AttachTo(BindableObject o) => OnAttachedTo((T)o);
    internal override void DetachFrom(BindableObject o) => OnDetachingFrom((T)o);
    protected virtual void OnAttachedTo(T bindable) { }
    protected virtual void OnDetachingFrom(T bindable) { }
}

public class View : VisualElement
{
    Thickness margin; LayoutOptions h = LayoutOptions.Fill, v = LayoutOptions.Fill;
    public Thickness Margin { get => margin; set => Set(ref margin, value); }
    public LayoutOptions HorizontalOptions { get => h; set => Set(ref h, value); }
    public LayoutOptions VerticalOptions { get => v; set => Set(ref v, value); }
    public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
}

public interface IGestureRecognizer { }

public class TapGestureRecognizer : Element, IGestureRecognizer
{
    public event EventHandler Tapped;
    /// <summary>
    /// Tapped gets EventArgs.Empty here; Xamarin.Forms passes TappedEventArgs carrying
    /// CommandParameter and also runs the recognizer's Command, which this stub does not have.
    /// </summary>
    internal void SendTapped(View v) => Tapped?.Invoke(v, EventArgs.Empty);
}


// ---- value types ----
public struct Color : IEquatable<Color>
{
    readonly bool set;
    public double R { get; } public double G { get; } public double B { get; } public double A { get; }
    static double C(double v) => v < 0 ? 0 : v > 1 ? 1 : v;
    public Color(double r, double g, double b, double a) { R = C(r); G = C(g); B = C(b); A = C(a); set = true; }
    public Color(double r, double g, double b) : this(r, g, b, 1) { }
    public bool IsDefault => !set;
    /// <summary>
    /// Default reads as 0 for every component in this stub; Xamarin.Forms gives -1 for R, G, B and
    /// A.
    /// </summary>
    public static Color Default => default;
    public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
    public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
    public static Color FromHex(string hex)
    {
        var h = (hex ?? "").Trim().TrimStart('#');
        if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
        int P(int i) => int.Parse(h.Substring(i, 2), NumberStyles.HexNumber);
        if (h.Length == 6) return FromRgba(P(0), P(2), P(4), 255);
        if (h.Length == 8) return FromRgba(P(2), P(4), P(6), P(0));
        return Default;
    }
    public string ToHex() => set ? $"#{(int)Math.Round(A * 255):X2}{(int)Math.Round(R * 255):X2}{(int)Math.Round(G * 255):X2}{(int)Math.Round(B * 255):X2}" : "Default";
    public override string ToString() => ToHex();
    public bool Equals(Color o) => set == o.set && R == o.R && G == o.G && B == o.B && A == o.A;
    public override bool Equals(object o) => o is Color c && Equals(c);
    public override int GetHashCode() => HashCode.Combine(R, G, B, A, set);
    public static bool operator ==(Color a, Color b) => a.Equals(b);
    public static bool operator !=(Color a, Color b) => !a.Equals(b);
    public static implicit operator Color(System.Drawing.Color c) => c.IsEmpty ? Default : FromRgba(c.R, c.G, c.B, c.A);
    public static Color Transparent => new Color(1, 1, 1, 0);
    public static Color White => new Color(1, 1, 1);
    public static Color Black => new Color(0, 0, 0);
    internal static bool TryNamed(string name, out Color c)
    {
        var p = typeof(Color).GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
        if (p != null && p.PropertyType == typeof(Color)) { c = (Color)p.GetValue(null); return true; }
        var d = System.Drawing.Color.FromName(name);
        c = d.IsKnownColor ? (Color)d : Default; return d.IsKnownColor;
    }
}

public struct Thickness
{
    public double Left { get; set; } public double Top { get; set; } public double Right { get; set; } public double Bottom { get; set; }
    public Thickness(double u) : this(u, u, u, u) { }
    public Thickness(double h, double v) : this(h, v, h, v) { }
    public Thickness(double l, double t, double r, double b) { Left = l; Top = t; Right = r; Bottom = b; }
    public static implicit operator Thickness(double u) => new Thickness(u);
    public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
}

public enum GridUnitType { Absolute, Star, Auto }
public struct GridLength
{
    public double Value { get; } public GridUnitType GridUnitType { get; }
    public GridLength(double v) : this(v, GridUnitType.Absolute) { }
    public GridLength(double v, GridUnitType t) { Value = v; GridUnitType = t; }
    public bool IsAuto => GridUnitType == GridUnitType.Auto;
    public bool IsStar => GridUnitType == GridUnitType.Star;
    public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
    public static GridLength Star => new GridLength(1, GridUnitType.Star);
    public static implicit operator GridLength(double v) => new GridLength(v);
    public override string ToString() => IsAuto ? "Auto" : IsStar ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture);
}

public enum LayoutAlignment { Start, Center, End, Fill }
public struct LayoutOptions
{
    public LayoutAlignment Alignment { get; set; } public bool Expands { get; set; }
    public LayoutOptions(LayoutAlignment a, bool e) { Alignment = a; Expands = e; }
    public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false),
        End = new LayoutOptions(LayoutAlignment.End, false), Fill = new LayoutOptions(LayoutAlignment.Fill, false),
        FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
}

[Flags] public enum FontAttributes { None = 0, Bold = 1 }
public enum TextAlignment { Start, Center, End }
public enum NamedSize { Default, Micro, Small, Medium, Large }
public enum ScrollToPosition { MakeVisible, Start, Center, End }
public enum StackOrientation { Vertical, Horizontal }
public enum SeparatorVisibility { Default, None }
public enum Aspect { AspectFit, AspectFill, Fill }

// ---- event args ----
public class TextChangedEventArgs : EventArgs
{
    public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
    public string OldTextValue { get; } public string NewTextValue { get; }
}
public class CheckedChangedEventArgs : EventArgs { public CheckedChangedEventArgs(bool value) { Value = value; } public bool Value { get; } }
public class FocusEventArgs : EventArgs
{
    public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
    public VisualElement VisualElement { get; } public bool IsFocused { get; }
}
public class SelectedItemChangedEventArgs : EventArgs
{
    public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
    public object SelectedItem { get; } public int SelectedItemIndex { get; }
}
public class ItemVisibilityEventArgs : EventArgs
{
    public ItemVisibilityEventArgs(object item, int itemIndex) { Item = item; ItemIndex = itemIndex; }
    public object Item { get; } public int ItemIndex { get; }
}
