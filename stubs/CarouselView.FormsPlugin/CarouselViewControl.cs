// Stands in for CarouselView.FormsPlugin: CarouselViewControl, one view per item from ItemTemplate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CarouselView.FormsPlugin.Abstractions;

public class CarouselViewControl : View, IScreenView
{
    IEnumerable source; DataTemplate template;
    readonly List<View> views = new List<View>();
    public IEnumerable ItemsSource
    {
        get => source;
        set
        {
            if (source is INotifyCollectionChanged o) o.CollectionChanged -= Changed;
            source = value;
            if (value is INotifyCollectionChanged n) n.CollectionChanged += Changed;
            OnPropertyChanged(); Realize();
        }
    }
    public DataTemplate ItemTemplate { get => template; set { template = value; Realize(); } }
    /// <summary>
    /// ShowIndicators and AnimateTransition are only stored in this stub; the plugin uses them to
    /// draw position dots and to animate page changes.
    /// </summary>
    public bool ShowIndicators { get; set; }
    public bool AnimateTransition { get; set; } = true;

    void Changed(object s, NotifyCollectionChangedEventArgs e) => Realize();
    void Realize()
    {
        foreach (var v in views) if (v.Parent == this) v.Parent = null;
        views.Clear();
        if (source == null || template == null) return;
        foreach (var item in source)
        {
            var c = template.CreateContent();
            var v = c as View ?? (c as ViewCell)?.View;
            if (v == null) continue;
            v.BindingContext = item; v.Parent = this; views.Add(v);
        }
    }
    string IScreenView.ScreenText => "carousel: " + views.Count + " item(s)";
    IEnumerable<Element> IScreenView.ScreenChildren => views;
}
