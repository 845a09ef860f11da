// Stands in for SkiaSharp.Views.Forms: SKCanvasView painting on a real SkiaSharp surface the size of the view, with touch events.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SkiaSharp.Views.Forms;

public enum SKTouchAction { Pressed, Moved, Released, Cancelled }

public class SKPaintSurfaceEventArgs : EventArgs
{
    /// <summary>
    /// These args carry only the surface in this stub; SkiaSharp's also give the image Info.
    /// </summary>
    public SKPaintSurfaceEventArgs(SKSurface surface) { Surface = surface; }
    public SKSurface Surface { get; }
}

public class SKTouchEventArgs : EventArgs
{
    public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location, bool inContact) { Id = id; ActionType = type; Location = location; InContact = inContact; }
    public long Id { get; }
    public SKTouchAction ActionType { get; }
    public SKPoint Location { get; }
    public bool InContact { get; }
    public bool Handled { get; set; }
}

public class SKCanvasView : View, IDrawingSurface
{
    SKSurface surface; SKImageInfo info; bool painted; long nextId = 1;
    public bool EnableTouchEvents { get; set; }
    public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;
    public event EventHandler<SKTouchEventArgs> Touch;
    /// <summary>
    /// Without a size request the surface is 400 by 300 pixels; SkiaSharp sizes it from the view's
    /// laid-out size.
    /// </summary>
    public int PixelWidth => WidthRequest > 0 ? (int)WidthRequest : 400;
    public int PixelHeight => HeightRequest > 0 ? (int)HeightRequest : 300;

    protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);
    protected virtual void OnTouch(SKTouchEventArgs e) => Touch?.Invoke(this, e);

    /// <summary>
    /// Paints at once and raises PaintSurface before returning, unlike SkiaSharp, where this only
    /// asks the platform to redraw later.
    /// </summary>
    public void InvalidateSurface()
    {
        if (surface == null || info.Width != PixelWidth || info.Height != PixelHeight)
        {
            surface?.Dispose();
            info = new SKImageInfo(PixelWidth, PixelHeight, SKColorType.Rgba8888, SKAlphaType.Premul);
            surface = SKSurface.Create(info);
        }
        painted = true;
        OnPaintSurface(new SKPaintSurfaceEventArgs(surface));
        surface.Canvas.Flush();
    }

    void EnsurePainted() { if (!painted || surface == null || info.Width != PixelWidth || info.Height != PixelHeight) InvalidateSurface(); }

    public int DrawnPixels()
    {
        EnsurePainted();
        // read the pixels in place: a Snapshot() here could hand back (and dispose) the app's own cached snapshot
        var bytes = new byte[info.BytesSize];
        var handle = System.Runtime.InteropServices.GCHandle.Alloc(bytes, System.Runtime.InteropServices.GCHandleType.Pinned);
        try { surface.ReadPixels(info, handle.AddrOfPinnedObject(), info.RowBytes, 0, 0); } finally { handle.Free(); }
        var px = System.Runtime.InteropServices.MemoryMarshal.Cast<byte, uint>(bytes).ToArray();
        if (px.Length == 0) return 0;
        var background = px.GroupBy(p => p).OrderByDescending(g => g.Count()).First().Key;
        return px.Count(p => p != background);
    }

    public void Stroke(IReadOnlyList<(float X, float Y)> points)
    {
        EnsurePainted();
        if (!EnableTouchEvents || points.Count == 0) return;
        var id = nextId++;
        SKPoint P(int i) => new SKPoint(points[i].X, points[i].Y);
        var down = new SKTouchEventArgs(id, SKTouchAction.Pressed, P(0), true);
        OnTouch(down);
        if (!down.Handled) return;
        for (int i = 1; i < points.Count; i++) OnTouch(new SKTouchEventArgs(id, SKTouchAction.Moved, P(i), true));
        OnTouch(new SKTouchEventArgs(id, SKTouchAction.Released, P(points.Count - 1), false));
    }
}
