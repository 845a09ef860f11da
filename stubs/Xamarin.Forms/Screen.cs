// Stands in for the phone's display and touch under Xamarin.Forms: the showing UI as text, and touches by number.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Xamarin.Forms.Internals;

/// <summary>
/// Renders what is on top as plain text lines, each followed by a line break: first any queued
/// notices, then a pending alert, or else the last popup, or else the page tree from
/// Visibility.Root. Each element that can be acted on is numbered [n], and the numbers are kept as
/// targets. Execute parses tap, type, pick, date, draw, menu, answer and back, and resolves n
/// against the targets of the latest Render, so a number is valid only for the screen that showed
/// it. Failures return one-line messages, and exceptions also go to MainThread.Fail. Reset clears
/// the shared static state.
/// </summary>
public static class Screen
{
    public static readonly List<string> Notices = new List<string>();
    sealed class Target { public string Kind; public object El; public object Extra; }
    static List<Target> targets = new List<Target>();
    static StringBuilder sb; static List<Target> building;

    static readonly Dictionary<int, string> Icons = new Dictionary<int, string>
    {
        [0xf007] = "user", [0xf00d] = "close", [0xf011] = "power-off", [0xf029] = "qrcode", [0xf030] = "camera", [0xf03e] = "image", [0xf044] = "edit",
        [0xf067] = "plus", [0xf06e] = "eye", [0xf073] = "calendar", [0xf086] = "comments", [0xf09c] = "unlock", [0xf0c0] = "users", [0xf0c7] = "save",
        [0xf187] = "archive", [0xf234] = "user-plus", [0xf304] = "pen", [0xf4ad] = "comment-dots", [0xf52a] = "door-closed", [0xf52b] = "door-open",
        [0xf56c] = "file-contract", [0xf570] = "file-invoice", [0xf70c] = "running", [0xf70e] = "file-signature", [0xf658] = "exchange",
    };

    static string Txt(string s)
    {
        if (s == null) return "";
        var o = new StringBuilder();
        foreach (var ch in s)
            if (ch >= '\ue000' && ch <= '\uf8ff') o.Append('[').Append(Icons.TryGetValue(ch, out var n) ? n : "icon-" + ((int)ch).ToString("x")).Append(']');
            else if (ch == '\n') o.Append(" / ");
            else if (ch != '\r') o.Append(ch);
        return o.ToString().Trim();
    }

    static string ColorName(Color c)
    {
        if (c.IsDefault || c.A < 0.05) return null;
        var pal = new (string n, double r, double g, double b)[] { ("white", 1, 1, 1), ("black", 0, 0, 0), ("red", 1, 0, 0), ("green", 0, .5, 0), ("orange", 1, .65, 0),
            ("gray", .5, .5, .5), ("blue", 0, 0, 1), ("light-red", 1, .906, .906), ("light-yellow", 1, 1, .89), ("dark-blue", .15, .45, .72) };
        var best = pal.OrderBy(p => Math.Pow(p.r - c.R, 2) + Math.Pow(p.g - c.G, 2) + Math.Pow(p.b - c.B, 2)).First().n;
        return best == "white" || best == "black" || best.EndsWith("blue") ? null : best;
    }

    static int Add(string kind, object el, object extra = null) { building.Add(new Target { Kind = kind, El = el, Extra = extra }); return building.Count; }
    static void Line(int n, string text) { if (n > 0) sb.Append('[').Append(n).Append("] "); sb.AppendLine(text); }

    public static string Render()
    {
        sb = new StringBuilder(); building = new List<Target>();
        lock (Notices) { foreach (var n in Notices) sb.Append("* ").AppendLine(n); Notices.Clear(); }
        var alert = Alert.Current;
        var popups = PopupStack.Pages;
        if (alert != null)
        {
            sb.AppendLine("== alert: " + Txt(alert.Title) + " ==");
            if (!string.IsNullOrEmpty(alert.Message)) sb.AppendLine(Txt(alert.Message));
            sb.AppendLine("buttons: " + string.Join("  ", alert.Buttons.Select(b => "[" + b + "]")) + "   (answer TEXT)");
        }
        else if (popups.Count > 0) { sb.AppendLine("== popup =="); Walk((popups[^1] as ContentPage)?.Content, false); }
        else
        {
            var app = Application.Current;
            if (app != null && app.Modals.Count > 0) sb.Append("(modal) ");
            RenderPage(Visibility.Root, false);
        }
        targets = building;
        var s = sb.ToString(); sb = null; building = null;
        return s;
    }

    static void RenderPage(Page page, bool canGoBack)
    {
        switch (page)
        {
            case null: sb.AppendLine("(nothing showing)"); return;
            case NavigationPage n: RenderPage(n.CurrentPage, n.Stack.Count > 1); return;
            case MasterDetailPage m:
                if (m.IsPresented) { sb.AppendLine("== side menu == (back closes it)"); Body(m.Master); }
                else { RenderPage(m.Detail, false); sb.AppendLine("(menu: side menu)"); }
                return;
        }
        sb.AppendLine((canGoBack ? "< " : "") + "== " + (string.IsNullOrEmpty(page.Title) ? "(no title)" : Txt(page.Title)) + " ==");
        if (page is TabbedPage t)
        {
            foreach (var c in t.Children) Line(Add("tab", t, c), "tab: " + Txt(c.Title) + (c == t.CurrentPage ? " *" : ""));
            Toolbar(page);
            if (t.CurrentPage != null) { sb.AppendLine("-- " + Txt(t.CurrentPage.Title) + " --"); Body(t.CurrentPage); }
            return;
        }
        Body(page);
    }

    static void Toolbar(Page p) { foreach (var ti in p.ToolbarItems) Line(Add("toolbar", ti), "toolbar: " + Txt(ti.Text)); }
    static void Body(Page p)
    {
        if (!(p is TabbedPage)) Toolbar(p);
        switch (p)
        {
            case ContentPage c: Walk(c.Content, false); break;
            case NavigationPage n: Body(n.CurrentPage); break;
            case TabbedPage t: if (t.CurrentPage != null) Body(t.CurrentPage); break;
        }
    }

    static string Input(InputView v) => string.IsNullOrEmpty(v.Text) ? "" : v is Entry e && e.IsPassword ? new string('*', v.Text.Length) : Txt(v.Text);

    static void Walk(Element e, bool inRow)
    {
        if (e == null || e is VisualElement ve && !ve.IsVisible) return;
        bool tap = e is View vw && vw.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        string Col(View v, Color text)
        {
            if (!inRow) return "";
            var parts = new[] { ColorName(text), ColorName(v.BackgroundColor) is string b ? "bg " + b : null }.Where(x => x != null).ToList();
            return parts.Count == 0 ? "" : " (" + string.Join(", ", parts) + ")";
        }
        switch (e)
        {
            case Label l:
                var lt = Txt(l.Text);
                if (tap) Line(Add("tap", l), "(tap) " + lt); else if (lt != "") Line(0, lt + Col(l, l.TextColor));
                return;
            case Button b: Line(Add("button", b), "button: " + Txt(b.Text) + (b.IsEnabled ? "" : " (disabled)")); return;
            case SearchBar s: Line(Add("input", s), $"search{(string.IsNullOrEmpty(s.Placeholder) ? "" : " \"" + Txt(s.Placeholder) + "\"")}: {Input(s)}"); return;
            case Entry en: Line(Add("input", en), $"entry{(string.IsNullOrEmpty(en.Placeholder) ? "" : " \"" + Txt(en.Placeholder) + "\"")}: {Input(en)}" + (en.IsEnabled ? "" : " (disabled)")); return;
            case Editor ed: Line(Add("input", ed), $"editor{(string.IsNullOrEmpty(ed.Placeholder) ? "" : " \"" + Txt(ed.Placeholder) + "\"")}: {Input(ed)}"); return;
            case Picker p:
                var opts = p.Items.Take(40).Select((x, i) => i + "=" + Txt(x)).ToList();
                Line(Add("picker", p), $"picker: {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? Txt(p.Items[p.SelectedIndex]) : "(none)")}"
                    + " {" + string.Join(", ", opts) + (p.Items.Count > 40 ? ", ..." : "") + "}" + (p.IsEnabled ? "" : " (disabled)"));
                return;
            case DatePicker d: Line(Add("date", d), "date: " + d.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)); return;
            case CheckBox c: Line(Add("check", c), "checkbox " + (c.IsChecked ? "[x]" : "[ ]")); return;
            case RadioButton r: Line(Add("radio", r), "radio " + (r.IsChecked ? "(o) " : "( ) ") + Txt(r.Content?.ToString())); return;
            case ActivityIndicator a: if (a.IsRunning) Line(0, "(loading...)"); return;
            case Image i: if (i.Source != null) Line(tap ? Add("tap", i) : 0, "image: " + i.Source); return;
            case WebView w:
                if (w.Source is UrlWebViewSource u) { Line(0, "web: " + u.Url); foreach (var x in HtmlLines(Load(w, u.Url)).Take(40)) Line(0, "  " + x); }
                else if (w.Source is HtmlWebViewSource h) { Line(0, "web page:"); foreach (var x in HtmlLines(h.Html).Take(40)) Line(0, "  " + x); }
                return;
            case ListView lv: List(lv); return;
            case IDrawingSurface ds: Line(Add("draw", ds), $"drawing {ds.PixelWidth}x{ds.PixelHeight}: {ds.DrawnPixels()} pixels drawn"); return;
            case ViewCell vc: Walk(vc.View, inRow); return;
        }
        if (e is IScreenView sv)
        {
            if (sv.ScreenText != null || tap) Line(tap ? Add("tap", e) : 0, (tap ? "(tap) " : "") + Txt(sv.ScreenText));
            foreach (var c in sv.ScreenChildren) Walk(c, inRow);
            return;
        }
        if (e is Layout lay)
        {
            if (tap) Line(Add("tap", lay), "(tap) " + string.Join(" | ", Texts(lay)));
            var kids = lay.ChildViews().ToList();
            for (int i = 0; i < kids.Count; i++)
            {
                // a grid cell holding a label and its check box reads as one line
                if (lay is Grid && kids[i] is Label l2 && l2.IsVisible && !l2.GestureRecognizers.Any() && i + 1 < kids.Count && kids[i + 1] is CheckBox cb && cb.IsVisible
                    && Grid.GetRow(l2) == Grid.GetRow(cb) && Grid.GetColumn(l2) == Grid.GetColumn(cb))
                { Line(Add("check", cb), "checkbox " + (cb.IsChecked ? "[x] " : "[ ] ") + Txt(l2.Text)); i++; continue; }
                if (lay is Grid && kids[i] is CheckBox cb2 && cb2.IsVisible && i + 1 < kids.Count && kids[i + 1] is Label l3 && l3.IsVisible && !l3.GestureRecognizers.Any()
                    && Grid.GetRow(l3) == Grid.GetRow(cb2) && Grid.GetColumn(l3) == Grid.GetColumn(cb2))
                { Line(Add("check", cb2), "checkbox " + (cb2.IsChecked ? "[x] " : "[ ] ") + Txt(l3.Text)); i++; continue; }
                Walk(kids[i], inRow);
            }
        }
    }

    static IEnumerable<string> Texts(Element e)
    {
        if (e == null || e is VisualElement v && !v.IsVisible) yield break;
        if (e is Label l) { var t = Txt(l.Text); if (t != "") yield return t; yield break; }
        if (e is ViewCell vc) { foreach (var t in Texts(vc.View)) yield return t; yield break; }
        if (e is Layout lay) foreach (var c in lay.ChildViews()) foreach (var t in Texts(c)) yield return t;
    }

    static void List(ListView lv)
    {
        if (lv.Header is Element h) Walk(h, false); else if (lv.Header != null) Line(0, Txt(lv.Header.ToString()));
        foreach (var row in lv.Rows)
        {
            if (row.IsHeader) { Line(0, "-- " + string.Join(" | ", Texts(row.Cell)) + " --"); continue; }
            var saved = sb; sb = new StringBuilder();
            int n = Add("row", lv, row);
            Walk(row.Cell, true);
            var inner = sb.ToString(); sb = saved;
            var plain = inner.Split('\n').Select(x => x.TrimEnd('\r')).Where(x => x != "").ToList();
            bool Touch(string x) => Regex.IsMatch(x, @"^\[\d+\] ");
            Line(n, "row: " + string.Join(" | ", plain.Where(x => !Touch(x))));
            foreach (var x in plain.Where(Touch)) sb.Append("   ").AppendLine(x);
        }
        if (lv.Rows.Count == 0) Line(0, "(empty list)");
    }

    // a web view loads its page once, through the phone's network (the API stand-in answers printable pages by path, whatever the host)
    static readonly System.Runtime.CompilerServices.ConditionalWeakTable<WebView, Tuple<string, string>> Pages = new();
    static string Load(WebView w, string url)
    {
        if (Pages.TryGetValue(w, out var p) && p.Item1 == url) return p.Item2;
        string html;
        try
        {
            var uri = new Uri(url);
            var via = System.Net.Http.HttpClient.DefaultProxy.GetProxy(uri);
            using var c = new System.Net.Http.HttpClient();
            html = c.GetStringAsync(via == null || via == uri ? uri : new Uri(via, uri.PathAndQuery)).GetAwaiter().GetResult();
        }
        catch (Exception e) { html = "(page not loaded: " + e.Message + ")"; }
        Pages.AddOrUpdate(w, Tuple.Create(url, html));
        return html;
    }

    static IEnumerable<string> HtmlLines(string html)
    {
        var s = Regex.Replace(html ?? "", @"<(script|style|title)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        s = Regex.Replace(s, @"<(br|/p|/div|/tr|/h\d|/li|/table)[^>]*>", "\n", RegexOptions.IgnoreCase);
        s = Regex.Replace(s, @"</t[dh]>", " ", RegexOptions.IgnoreCase);
        s = System.Net.WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]+>", ""));
        return s.Split('\n').Select(x => Regex.Replace(x, @"\s+", " ").Trim()).Where(x => x != "");
    }

    static MasterDetailPage VisibleMasterDetail()
    {
        for (Page p = Visibility.Root; p != null;)
            switch (p)
            {
                case MasterDetailPage m: return m;
                case NavigationPage n: p = n.CurrentPage; break;
                case TabbedPage t: p = t.CurrentPage; break;
                default: return null;
            }
        return null;
    }

    // null on success or a one-line error
    public static string Execute(string verb, string args)
    {
        args = (args ?? "").Trim();
        verb = (verb ?? "").Trim().ToLowerInvariant();
        try
        {
            if (verb == "answer")
            {
                var a = Alert.Current;
                return a == null ? "no alert is showing" : a.Answer(args);
            }
            if (verb == "back") return Back();
            if (Alert.Current != null) return "an alert is showing: answer it first";
            if (verb == "menu")
            {
                var m = VisibleMasterDetail();
                if (m == null) return "this page has no side menu";
                m.IsPresented = true; return null;
            }
            if (!new[] { "tap", "type", "pick", "date", "draw" }.Contains(verb)) return "unknown command " + verb;
            string rest = "";
            var sp = args.IndexOf(' ');
            var first = sp < 0 ? args : args.Substring(0, sp);
            if (sp >= 0) rest = args.Substring(sp + 1);
            if (verb == "draw" && first.Contains(','))
            {
                var idx = targets.FindIndex(x => x.Kind == "draw");
                if (idx < 0) return "no drawing surface on the screen";
                first = (idx + 1).ToString(); rest = args;
            }
            if (!int.TryParse(first, out var n)) return "expected a number: " + verb + " n ...";
            if (n < 1 || n > targets.Count) return "no element [" + n + "] on the screen";
            var t = targets[n - 1];
            switch (verb)
            {
                case "tap": return Tap(t);
                case "type":
                    if (!(t.El is InputView iv)) return "[" + n + "] is not a text field";
                    iv.Focus(); iv.Text = rest; iv.Unfocus();
                    return null;
                case "pick":
                    if (!(t.El is Picker p)) return "[" + n + "] is not a picker";
                    if (!p.IsEnabled) return "the picker is disabled";
                    if (!int.TryParse(rest.Trim(), out var k) || k < 0 || k >= p.Items.Count) return "pick " + n + " K: K from 0 to " + (p.Items.Count - 1);
                    p.Focus(); p.SelectedIndex = k; p.Unfocus(); return null;
                case "date":
                    if (!(t.El is DatePicker d)) return "[" + n + "] is not a date picker";
                    if (!DateTime.TryParseExact(rest.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt)) return "date " + n + " YYYY-MM-DD";
                    d.Focus(); d.Date = dt; d.Unfocus(); return null;
                case "draw":
                    if (!(t.El is IDrawingSurface s)) return "[" + n + "] is not a drawing surface";
                    var pts = new List<(float, float)>();
                    foreach (var pt in rest.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    {
                        var xy = pt.Split(',');
                        if (xy.Length != 2 || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x) || !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                            return "draw " + n + " X,Y X,Y ...";
                        pts.Add((x, y));
                    }
                    if (pts.Count == 0) return "draw " + n + " X,Y X,Y ...";
                    s.Stroke(pts); return null;
            }
            return null;
        }
        catch (Exception e)
        {
            MainThread.Fail(e);
            return "crash: " + e.GetType().Name + ": " + e.Message;
        }
    }

    static string Tap(Target t)
    {
        switch (t.Kind)
        {
            case "button": var b = (Button)t.El; if (!b.IsEnabled) return "the button is disabled"; b.SendClicked(); return null;
            case "toolbar": ((ToolbarItem)t.El).Activate(); return null;
            case "tap": var v = (View)t.El; foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(v); return null;
            case "row": ((ListView)t.El).Tap((ListView.Row)t.Extra); return null;
            case "tab": ((TabbedPage)t.El).CurrentPage = (Page)t.Extra; return null;
            case "check": var c = (CheckBox)t.El; c.IsChecked = !c.IsChecked; return null;
            case "radio": ((RadioButton)t.El).IsChecked = true; return null;
            case "input": var i = (InputView)t.El; i.Focus(); i.Unfocus(); return null;
            case "picker": return "use: pick n K";
            case "date": return "use: date n YYYY-MM-DD";
            case "draw": return "use: draw n X,Y X,Y ...";
        }
        return "cannot tap that";
    }

    static string Back()
    {
        var a = Alert.Current;
        if (a != null) { a.Close(a.Buttons.LastOrDefault()); return null; }
        var m = VisibleMasterDetail();
        if (m != null && m.IsPresented) { m.IsPresented = false; return null; }
        if (PopupStack.Pages.Count > 0)
        {
            var top = PopupStack.Pages[^1];
            if (!top.SendBackButtonPressed()) PopupStack.Remove(top);
            return null;
        }
        var app = Application.Current;
        if (app == null) return "no app";
        if (app.Modals.Count > 0)
        {
            var top = app.Modals[^1];
            if (!top.SendBackButtonPressed()) top.Navigation.PopModalAsync();
            return null;
        }
        return app.MainPage != null && app.MainPage.SendBackButtonPressed() ? null : "nothing to go back to (back would close the app)";
    }

    public static void Reset()
    {
        PopupStack.Clear(); Alert.ClearAll(); MainThread.Forget(); targets = new List<Target>();
        lock (Notices) Notices.Clear();
        Visibility.Reset(); MessagingCenter.Clear();
    }
}
