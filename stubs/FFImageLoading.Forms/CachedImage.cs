// Stands in for FFImageLoading.Forms: CachedImage (an image view) and the CacheType enum.
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : View, IScreenView
    {
        ImageSource source;
        public ImageSource Source { get => source; set => Set(ref source, value); }
        public Aspect Aspect { get; set; }
        public bool IsOpaque { get; set; }
        public FFImageLoading.Cache.CacheType? CacheType { get; set; }
        /// <summary>
        /// Only stored here; FFImageLoading downsamples the decoded image to this width.
        /// </summary>
        public double DownsampleWidth { get; set; }
        string IScreenView.ScreenText => source == null ? null : "image: " + source;
        IEnumerable<Element> IScreenView.ScreenChildren => Array.Empty<Element>();
    }
}
