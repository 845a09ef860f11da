// Stands in for Xamarin.Forms layouts and lists: StackLayout, Grid, RelativeLayout, ContentView, Frame, ScrollView, ListView, cells, DataTemplate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms;

[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class ContentPropertyAttribute : Attribute
{
    public ContentPropertyAttribute(string name) { Name = name; }
    public string Name { get; }
}

public class ElementCollection<T> : Collection<T> where T : Element
{
    readonly Element owner;
    public ElementCollection(Element owner) { this.owner = owner; }
    protected override void InsertItem(int index, T item)
    {
        if (item.Parent is Layout old && old != owner) old.RemoveChild(item);
        else if (Contains(item)) { var at = IndexOf(item); base.RemoveItem(at); if (at < index) index--; }
        base.InsertItem(Math.Min(index, Count), item); item.Parent = owner;
    }
    protected override void RemoveItem(int index) { var it = this[index]; base.RemoveItem(index); if (it.Parent == owner) it.Parent = null; }
    protected override void ClearItems() { var all = this.ToList(); base.ClearItems(); foreach (var it in all) if (it.Parent == owner) it.Parent = null; }
    protected override void SetItem(int index, T item) { RemoveItem(index); InsertItem(index, item); }
}

public abstract class Layout : View
{
    public Thickness Padding { get; set; }
    internal abstract IEnumerable<View> ChildViews();
    internal virtual void RemoveChild(Element e) { }
    internal override IEnumerable<Element> LogicalChildren => ChildViews();
}

[ContentProperty("Children")]
public abstract class Layout<T> : Layout where T : View
{
    IList<T> children;
    public IList<T> Children => children ??= CreateChildren();
    internal virtual IList<T> CreateChildren() => new ElementCollection<T>(this);
    internal override IEnumerable<View> ChildViews() => Children;
    internal override void RemoveChild(Element e) { if (e is T t) Children.Remove(t); }
}

public class StackLayout : Layout<View>
{
    public StackOrientation Orientation { get; set; }
    public double Spacing { get; set; } = 6;
}

public sealed class RowDefinition : BindableObject
{
    GridLength h = GridLength.Star;
    public RowDefinition() { }
    public RowDefinition(GridLength height) { h = height; }
    public GridLength Height { get => h; set => Set(ref h, value); }
}
public sealed class ColumnDefinition : BindableObject
{
    GridLength w = GridLength.Star;
    public ColumnDefinition() { }
    public ColumnDefinition(GridLength width) { w = width; }
    public GridLength Width { get => w; set => Set(ref w, value); }
}
public sealed class RowDefinitionCollection : List<RowDefinition> { }
public sealed class ColumnDefinitionCollection : List<ColumnDefinition> { }

public class Grid : Layout<View>
{
    public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
    public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
    public new IGridList<View> Children => (IGridList<View>)base.Children;
    internal override IList<View> CreateChildren() => new GridList(this);
    // tree order for the screen: by row, then column, then insertion
    internal override IEnumerable<View> ChildViews() => base.Children.Select((v, i) => (v, i)).OrderBy(t => GetRow(t.v)).ThenBy(t => GetColumn(t.v)).ThenBy(t => t.i).Select(t => t.v);

    static int Get(BindableObject b, string k, int d) => b.Attached.TryGetValue(k, out var v) ? (int)v : d;
    public static int GetRow(BindableObject b) => Get(b, "Grid.Row", 0);
    public static int GetColumn(BindableObject b) => Get(b, "Grid.Column", 0);
    public static void SetRow(BindableObject b, int v) => b.Attached["Grid.Row"] = v;
    public static void SetColumn(BindableObject b, int v) => b.Attached["Grid.Column"] = v;

    public interface IGridList<T> : IList<T> where T : View
    {
        void Add(View view, int left, int top);
    }
    sealed class GridList : ElementCollection<View>, IGridList<View>
    {
        public GridList(Grid g) : base(g) { }
        public void Add(View view, int left, int top) { SetColumn(view, left); SetRow(view, top); base.Add(view); }
    }
}

public sealed class Constraint
{
    internal Func<RelativeLayout, double> Compute;
    public static Constraint Constant(double size) => new Constraint { Compute = _ => size };
    public static Constraint RelativeToParent(Func<RelativeLayout, double> measure) => new Constraint { Compute = measure };
}

public class RelativeLayout : Layout<View>
{
    public new IRelativeList<View> Children => (IRelativeList<View>)base.Children;
    internal override IList<View> CreateChildren() => new RelativeList(this);
    public static void SetXConstraint(BindableObject b, Constraint c) => b.Attached["RelativeLayout.X"] = c;
    public static void SetYConstraint(BindableObject b, Constraint c) => b.Attached["RelativeLayout.Y"] = c;
    public static void SetWidthConstraint(BindableObject b, Constraint c) => b.Attached["RelativeLayout.Width"] = c;
    public static void SetHeightConstraint(BindableObject b, Constraint c) => b.Attached["RelativeLayout.Height"] = c;

    public interface IRelativeList<T> : IList<T> where T : View
    {
        void Add(T view, Constraint xConstraint = null, Constraint yConstraint = null, Constraint widthConstraint = null, Constraint heightConstraint = null);
    }
    sealed class RelativeList : ElementCollection<View>, IRelativeList<View>
    {
        public RelativeList(RelativeLayout r) : base(r) { }
        public void Add(View view, Constraint x = null, Constraint y = null, Constraint w = null, Constraint h = null)
        {
            if (x != null) SetXConstraint(view, x); if (y != null) SetYConstraint(view, y);
            if (w != null) SetWidthConstraint(view, w); if (h != null) SetHeightConstraint(view, h);
            base.Add(view);
        }
    }
}

[ContentProperty("Content")]
public class ContentView : Layout
{
    View content;
    public View Content
    {
        get => content;
        set { if (content == value) return; if (content?.Parent == this) content.Parent = null; content = value; if (value != null) value.Parent = this; OnPropertyChanged(); }
    }
    internal override IEnumerable<View> ChildViews() { if (content != null) yield return content; }
    internal override void RemoveChild(Element e) { if (e == content) Content = null; }
}

public class Frame : ContentView
{
    public Frame() { Padding = 20; }
    public bool HasShadow { get; set; } = true;
    public float CornerRadius { get; set; } = -1;
    public Color BorderColor { get; set; }
}

[ContentProperty("Content")]
public class ScrollView : Layout
{
    View content;
    public View Content
    {
        get => content;
        set { if (content == value) return; if (content?.Parent == this) content.Parent = null; content = value; if (value != null) value.Parent = this; OnPropertyChanged(); }
    }
    /// <summary>
    /// Returns an already completed task and moves nothing, whereas Xamarin.Forms scrolls the view
    /// to the element and completes the task when the scroll ends.
    /// </summary>
    public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) => Task.CompletedTask;
    internal override IEnumerable<View> ChildViews() { if (content != null) yield return content; }
    internal override void RemoveChild(Element e) { if (e == content) Content = null; }
}

// ---- templates and cells ----
public class DataTemplate
{
    public DataTemplate(Func<object> loadTemplate) { LoadTemplate = loadTemplate; }
    public Func<object> LoadTemplate { get; set; }
    public object CreateContent() => LoadTemplate?.Invoke();
}

public abstract class Cell : Element { }

[ContentProperty("View")]
public class ViewCell : Cell
{
    View view;
    public View View { get => view; set { if (view?.Parent == this) view.Parent = null; view = value; if (value != null) value.Parent = this; } }
    internal override IEnumerable<Element> LogicalChildren => One(view);
}

public class ListView : View
{
    internal sealed class Row { public object Item, Group; public Cell Cell; public bool IsHeader; public int Index; }
    IEnumerable source; DataTemplate itemTemplate, headerTemplate; bool grouping; object selected, header;
    internal List<Row> Rows = new List<Row>();
    readonly List<INotifyCollectionChanged> watched = new List<INotifyCollectionChanged>();

    public IEnumerable ItemsSource { get => source; set { source = value; OnPropertyChanged(); Realize(); } }
    public DataTemplate ItemTemplate { get => itemTemplate; set { itemTemplate = value; Realize(); } }
    public DataTemplate GroupHeaderTemplate { get => headerTemplate; set { headerTemplate = value; Realize(); } }
    public bool IsGroupingEnabled { get => grouping; set { grouping = value; Realize(); } }
    public object Header { get => header; set { if (header is Element o && o.Parent == this) o.Parent = null; header = value; if (value is Element e) e.Parent = this; } }
    public bool HasUnevenRows { get; set; }
    public SeparatorVisibility SeparatorVisibility { get; set; }
    public Color SeparatorColor { get; set; }
    public object SelectedItem
    {
        get => selected;
        set
        {
            if (Equals(selected, value)) return;
            selected = value; OnPropertyChanged();
            var row = Rows.FirstOrDefault(r => !r.IsHeader && Equals(r.Item, value));
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value, row?.Index ?? -1));
        }
    }
    public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
    public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;

    internal override IEnumerable<Element> LogicalChildren => (header is Element h ? new[] { h } : new Element[0]).Concat(Rows.Select(r => (Element)r.Cell).Where(c => c != null));

    internal void Tap(Row row)
    {
        SelectedItem = row.Item;
    }

    void Watch(object o) { if (o is INotifyCollectionChanged n) { n.CollectionChanged += OnCollectionChanged; watched.Add(n); } }
    void OnCollectionChanged(object s, NotifyCollectionChangedEventArgs e) => Realize();

    Cell Make(DataTemplate t, object item)
    {
        object c = t?.CreateContent();
        // With no ItemTemplate, or a template whose content is neither a Cell nor a View, this
        // stub gives a ViewCell whose View is null, unlike Xamarin.Forms, which shows such an item
        // in a TextCell holding its ToString text.
        Cell cell = c as Cell ?? new ViewCell { View = c as View };
        cell.BindingContext = item;
        cell.Parent = this;
        return cell;
    }

    /// <summary>
    /// Every item gets a cell up front each time the source, a template or grouping changes, or a
    /// watched collection changes, and rows are reused only when they hold the same item reference;
    /// Xamarin.Forms instead creates cells only as they are needed for display.
    /// </summary>
    void Realize()
    {
        foreach (var w in watched) w.CollectionChanged -= OnCollectionChanged;
        watched.Clear();
        var old = Rows; Rows = new List<Row>();
        var fresh = new List<Row>();
        Row Reuse(object item, bool isHeader)
        {
            var r = old.FirstOrDefault(o => o.IsHeader == isHeader && ReferenceEquals(o.Item, item));
            if (r != null) old.Remove(r);
            return r;
        }
        if (source != null)
        {
            Watch(source);
            int index = 0;
            foreach (var entry in source)
            {
                if (grouping && entry is IEnumerable group && !(entry is string))
                {
                    Watch(group);
                    var h = Reuse(entry, true) ?? new Row { Item = entry, IsHeader = true, Cell = Make(headerTemplate, entry) };
                    Rows.Add(h);
                    foreach (var item in group) Add(item, entry);
                }
                else Add(entry, null);
            }
            void Add(object item, object group)
            {
                var r = Reuse(item, false);
                if (r == null) { r = new Row { Item = item, Cell = Make(itemTemplate, item) }; fresh.Add(r); }
                r.Group = group; r.Index = index++;
                Rows.Add(r);
            }
        }
        foreach (var r in old) if (r.Cell?.Parent == this) r.Cell.Parent = null;
        foreach (var r in fresh)
        {
            // ItemAppearing fires here once for each newly created row, all at once and whether or
            // not the row would be on screen; reused rows do not fire again. Xamarin.Forms raises
            // it as each cell actually comes into view.
            ItemAppearing?.Invoke(this, new ItemVisibilityEventArgs(r.Item, r.Index));
        }
    }
}

public class ToolbarItem : Element
{
    public string Text { get; set; }
    public event EventHandler Clicked;
    public void Activate() => Clicked?.Invoke(this, EventArgs.Empty);
}

public enum ConstraintType { RelativeToParent }
public sealed class ConstraintExpression
{
    public ConstraintType Type { get; set; }
    public string Property { get; set; }
    public double Factor { get; set; } = 1;
    public double Constant { get; set; }
    public Constraint ProvideValue(IServiceProvider sp)
    {
        var p = Property; double f = Factor, c = Constant;
        // Only parent-relative constraints are built here: the parent's Width, Height, X or Y is
        // read, and any other property name reads as 0, leaving just the Constant. Xamarin.Forms
        // also offers view-relative and constant expressions.
        return Constraint.RelativeToParent(r => (p == "Width" ? r.Width : p == "Height" ? r.Height : p == "X" ? r.X : p == "Y" ? r.Y : 0) * f + c);
    }
    
}
