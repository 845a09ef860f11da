// Stands in for the Xamarin.Forms XAML loader: builds pages from their embedded .xaml at run time, by reflection; plus XamlCompilation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using NS = Xamarin.Forms.NamedSize;

namespace Xamarin.Forms.Xaml;

/// <summary>
/// Only Compile is defined here; Xamarin.Forms also has Skip, with value 1.
/// </summary>
public enum XamlCompilationOptions { Compile = 2 }

/// <summary>
/// Pages here are parsed from their embedded .xaml at run time by XamlLoader.Load, whatever this
/// attribute says; in Xamarin.Forms, Compile makes the build turn the XAML into IL.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
public sealed class XamlCompilationAttribute : Attribute
{
    public XamlCompilationAttribute(XamlCompilationOptions options) { XamlCompilationOptions = options; }
    public XamlCompilationOptions XamlCompilationOptions { get; set; }
}

public static class XamlConvert
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static double NamedSize(NamedSize s) => s switch { NS.Micro => 10, NS.Medium => 17, NS.Large => 22, _ => 14 };

    public static object To(object value, Type t)
    {
        if (t == null || t == typeof(object)) return value;
        var u = Nullable.GetUnderlyingType(t);
        if (value == null) return u != null || !t.IsValueType ? null : Activator.CreateInstance(t);
        if (u != null) t = u;
        if (t.IsInstanceOfType(value)) return value;
        if (value is string s) return FromString(s, t);
        var op = Implicit(t, value.GetType());
        if (op != null) return op.Invoke(null, new[] { value });
        if (t == typeof(string)) return Convert.ToString(value, CultureInfo.CurrentCulture);
        if (t.IsEnum) return Enum.ToObject(t, value);
        if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t)) return Convert.ChangeType(value, t, Inv);
        throw new InvalidCastException($"Cannot convert {value.GetType().Name} to {t.Name}");
    }

    static MethodInfo Implicit(Type to, Type from) =>
        to.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static))
          .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));

    static double D(string s) => double.Parse(s.Trim(), NumberStyles.Float, Inv);
    static GridLength Grid(string s)
    {
        s = s.Trim();
        if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
        if (s.EndsWith("*")) return new GridLength(s.Length == 1 ? 1 : D(s.TrimEnd('*')), GridUnitType.Star);
        return new GridLength(D(s));
    }

    public static object FromString(string s, Type t)
    {
        if (t == typeof(string) || t == typeof(object)) return s;
        if (t == typeof(bool)) return bool.Parse(s.Trim());
        if (t == typeof(double) || t == typeof(float) || t == typeof(decimal))
        {
            // Named sizes such as Large are accepted for every double, float or decimal property
            // here; Xamarin.Forms converts them only for properties whose type converter is
            // FontSizeConverter, such as FontSize.
            if (Enum.TryParse<NamedSize>(s.Trim(), true, out var ns) && !char.IsDigit(s.Trim()[0]) && s.Trim()[0] != '-') return Convert.ChangeType(NamedSize(ns), t, Inv);
            return Convert.ChangeType(D(s), t, Inv);
        }
        if (t.IsPrimitive) return Convert.ChangeType(s.Trim(), t, Inv);
        if (t.IsEnum) return Enum.Parse(t, s.Replace('|', ',').Trim(), true);
        if (t == typeof(Color))
        {
            s = s.Trim();
            if (s.StartsWith("#")) return Color.FromHex(s);
            if (Color.TryNamed(s, out var c)) return c;
            throw new FormatException("Color " + s);
        }
        if (t == typeof(Thickness))
        {
            var p = s.Split(',').Select(D).ToArray();
            return p.Length == 1 ? new Thickness(p[0]) : p.Length == 2 ? new Thickness(p[0], p[1]) : new Thickness(p[0], p[1], p[2], p[3]);
        }
        if (t == typeof(LayoutOptions)) return typeof(LayoutOptions).GetField(s.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase).GetValue(null);
        if (t == typeof(GridLength)) return Grid(s);
        if (t == typeof(RowDefinitionCollection)) { var r = new RowDefinitionCollection(); r.AddRange(s.Split(',').Select(x => new RowDefinition(Grid(x)))); return r; }
        if (t == typeof(ColumnDefinitionCollection)) { var r = new ColumnDefinitionCollection(); r.AddRange(s.Split(',').Select(x => new ColumnDefinition(Grid(x)))); return r; }
        if (t == typeof(Uri)) return new Uri(s.Trim(), UriKind.RelativeOrAbsolute);
        if (t == typeof(TimeSpan)) return TimeSpan.Parse(s.Trim(), Inv);
        if (t == typeof(BindableProperty)) return new BindableProperty(s.Trim());
        if (t == typeof(Constraint)) return Constraint.Constant(D(s));
        var op = Implicit(t, typeof(string));
        if (op != null) return op.Invoke(null, new object[] { s });
        throw new FormatException($"Cannot convert '{s}' to {t.Name}");
    }
}

public static class XamlLoader
{
    public const string FormsNs = "http://xamarin.com/schemas/2014/forms", XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
    static readonly Dictionary<string, XDocument> byClass = new Dictionary<string, XDocument>();
    static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
    static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

    // the embedded .xaml whose x:Class is the type
    static XDocument FindXaml(Type type)
    {
        lock (byClass)
        {
            if (scanned.Add(type.Assembly))
                foreach (var res in type.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                {
                    var doc = XDocument.Load(type.Assembly.GetManifestResourceStream(res));
                    if (doc.Root.Attribute(XName.Get("Class", XNs)) is XAttribute cls) byClass[cls.Value] = doc;
                }
            return byClass.TryGetValue(type.FullName, out var x) ? x : throw new FileNotFoundException("No embedded XAML for " + type.FullName);
        }
    }

    // builds the root's tree from its XAML; returns the x:Name objects
    public static Dictionary<string, object> Load(object root, Type type)
    {
        var doc = FindXaml(type);
        var names = new Dictionary<string, object>();
        var b = new Builder { Root = root, Names = names };
        b.Fill(root, doc.Root, null);
        return names;
    }

    public static Type FindType(string fullName, string hint = null)
    {
        lock (types)
        {
            if (types.TryGetValue(fullName, out var t)) return t;
            t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(x => x != null);
            if (t == null && hint != null) try { t = Assembly.Load(hint).GetType(fullName); } catch { }
            if (t == null)
                foreach (var r in AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetReferencedAssemblies()).Select(r => r.FullName).Distinct().ToList())
                {
                    try { t = Assembly.Load(r).GetType(fullName); } catch { }
                    if (t != null) break;
                }
            if (t == null)
                foreach (var f in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                {
                    var an = Path.GetFileNameWithoutExtension(f);
                    if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == an)) continue;
                    try { t = Assembly.Load(AssemblyName.GetAssemblyName(f)).GetType(fullName); } catch { }
                    if (t != null) break;
                }
            if (t != null) types[fullName] = t;
            return t;
        }
    }

    internal static Type Resolve(XNamespace ns, string name)
    {
        var n = ns.NamespaceName;
        // Only x:String and x:Double are known in the x namespace here; Xamarin.Forms also accepts
        // other x: types such as x:Int32, x:Boolean and x:Object.
        if (n == XNs)
            return name switch
            {
                "String" => typeof(string), "Double" => typeof(double),
                _ => throw new XamlParseException("Unknown x:" + name)
            };
        string full = n == FormsNs || n == "" ? "Xamarin.Forms." + name
            : n.StartsWith("clr-namespace:") ? n.Substring(14).Split(';')[0] + "." + name : null;
        if (full == null) throw new XamlParseException("Unknown xmlns " + n);
        var asm = n.Split(';').Select(x => x.Trim()).FirstOrDefault(x => x.StartsWith("assembly="))?.Substring(9);
        return FindType(full, asm) ?? (n == FormsNs ? FindType("Xamarin.Forms." + name + "`1") : null) ?? throw new XamlParseException("Type not found: " + full);
    }

    internal static Type ResolvePrefixed(XElement scope, string qname)
    {
        var i = qname.IndexOf(':');
        var ns = i < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(qname.Substring(0, i));
        return Resolve(ns ?? XNamespace.None, i < 0 ? qname : qname.Substring(i + 1));
    }

    internal static PropertyInfo Prop(Type t, string name)
    {
        for (var x = t; x != null; x = x.BaseType)
        {
            var p = x.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (p != null) return p;
        }
        return null;
    }
}

public class XamlParseException : Exception { public XamlParseException(string m, Exception inner = null) : base(m, inner) { } }

sealed class Scope
{
    public readonly Func<ResourceDictionary> Dict; public readonly Scope Parent;
    public Scope(Func<ResourceDictionary> d, Scope p) { Dict = d; Parent = p; }
    public bool TryFind(string key, out object v)
    {
        for (var s = this; s != null; s = s.Parent) { var d = s.Dict(); if (d != null && d.TryGetValue(key, out v)) return true; }
        var app = Application.Current?.Resources;
        if (app != null && app.TryGetValue(key, out v)) return true;
        v = null; return false;
    }
}

sealed class Builder
{
    public object Root; public Dictionary<string, object> Names;
    static readonly XNamespace X = XamlLoader.XNs;

    /// <summary>
    /// Attributes and elements in any other namespace are skipped silently in this stub;
    /// Xamarin.Forms skips a namespace only when its prefix is listed in mc:Ignorable.
    /// </summary>
    static bool Ignorable(XElement e, XNamespace ns)
    {
        if (ns == XNamespace.None || ns == XamlLoader.FormsNs || ns == X || ns.NamespaceName.StartsWith("clr-namespace:")) return false;
        return true;
    }

    public object Create(XElement el, Scope scope)
    {
        var ln = el.Name.LocalName;
        if (ln == "OnPlatform") return OnPlatformElement(el, scope);
        var type = XamlLoader.Resolve(el.Name.Namespace, ln);
        if (type == typeof(DataTemplate))
        {
            var content = el.Elements().FirstOrDefault(c => c.Name.LocalName != "DataTemplate.Resources");
            var b = new Builder { Root = Root };
            return new DataTemplate(() => { b.Names = new Dictionary<string, object>(); return b.Create(content, scope); });
        }
        if (type == typeof(Style)) return MakeStyle(el, scope);
        object obj;
        var args = el.Element(X + "Arguments");
        if (args != null)
        {
            var a = args.Elements().Select(c => Create(c, scope)).ToArray();
            var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == a.Length
                && c.GetParameters().Zip(a, (p, v) => v == null || p.ParameterType.IsInstanceOfType(v)).All(ok => ok))
                ?? throw new XamlParseException("No constructor for " + type.Name);
            obj = ctor.Invoke(a);
        }
        else obj = Activator.CreateInstance(type);
        Fill(obj, el, scope);
        return obj;
    }

    /// <summary>
    /// Only the Android attribute is read; On child elements and Default are ignored, whereas
    /// Xamarin.Forms picks the On entry matching the running platform and falls back to Default.
    /// </summary>
    object OnPlatformElement(XElement el, Scope scope)
    {
        var targ = (string)el.Attribute(X + "TypeArguments");
        var t = targ == null ? typeof(string) : XamlLoader.ResolvePrefixed(el, targ);
        var raw = (string)el.Attribute("Android");
        return XamlConvert.To(Value(raw, el, scope, t), t);
    }

    Style MakeStyle(XElement el, Scope scope)
    {
        // Only TargetType and Setter elements are read, and every Setter below the Style is added,
        // including those inside triggers; BasedOn, ApplyToDerivedTypes and Triggers, which
        // Xamarin.Forms honors, have no effect here.
        var st = new Style(XamlLoader.ResolvePrefixed(el, (string)el.Attribute("TargetType")));
        foreach (var s in el.Descendants().Where(d => d.Name.LocalName == "Setter"))
        {
            var pname = (string)s.Attribute("Property");
            var p = XamlLoader.Prop(st.TargetType, pname);
            object v = s.Attribute("Value") is XAttribute va ? Value(va.Value, s, scope, p?.PropertyType ?? typeof(object))
                : s.Elements().Select(c => c.Name.LocalName == "Setter.Value" ? c.Elements().First() : c).Select(c => Create(c, scope)).FirstOrDefault();
            if (v is string str && p != null) v = XamlConvert.FromString(str, p.PropertyType);
            // The Setter gets a new BindableProperty carrying only the name, where Xamarin.Forms
            // resolves the static field named with the Property suffix on the target type.
            st.Setters.Add(new Setter { Property = new BindableProperty(pname), Value = v });
        }
        return st;
    }

    // evaluates an attribute value: markup extension or plain string (converted later)
    object Value(string raw, XElement el, Scope scope, Type target)
    {
        if (!raw.StartsWith("{")) return raw;
        var m = Markup.Parse(raw);
        var name = m.Name.Contains(':') ? m.Name.Substring(m.Name.IndexOf(':') + 1) : m.Name;
        if (name.EndsWith("Extension")) name = name.Substring(0, name.Length - 9);
        string Arg(string k, string pos = null) => m.Named.TryGetValue(k, out var v) ? v : pos;
        // Only these four extensions are handled; others that Xamarin.Forms supports, such as
        // DynamicResource, x:Static, x:Reference and x:Null, throw XamlParseException here.
        switch (name)
        {
            case "Binding":
                // Only the path is kept; Mode, Converter, StringFormat and Source, which the
                // Xamarin.Forms Binding extension honors, are dropped in this stub.
                return new Binding(Arg("Path", m.Positional.FirstOrDefault() ?? "."));
            case "StaticResource":
                var key = Arg("Key", m.Positional.FirstOrDefault());
                return scope != null && scope.TryFind(key, out var r) ? r : throw new XamlParseException("StaticResource not found for key " + key);
            case "ConstraintExpression":
                double Num(string k, double d) => Arg(k) is string n ? double.Parse(n, CultureInfo.InvariantCulture) : d;
                return new ConstraintExpression { Type = Enum.Parse<ConstraintType>(Arg("Type", "RelativeToParent"), true), Property = Arg("Property"), Factor = Num("Factor", 1), Constant = Num("Constant", 0) }.ProvideValue(null);
            case "OnPlatform":
                var pv = Arg("Android") ?? Arg("Default");
                return pv == null ? null : XamlConvert.To(Value(pv, el, scope, target), target);
            default: throw new XamlParseException("Unsupported markup extension " + m.Name);
        }
    }

    Delegate Handler(Type handlerType, string method)
    {
        for (var t = Root.GetType(); t != null; t = t.BaseType)
        {
            var mi = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (mi != null) return mi.IsStatic ? Delegate.CreateDelegate(handlerType, mi) : Delegate.CreateDelegate(handlerType, Root, mi);
        }
        throw new XamlParseException($"No method {method} on {Root.GetType().Name}");
    }

    void SetMember(object obj, string name, object value, XElement el)
    {
        var type = obj.GetType();
        var ev = type.GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
        if (ev != null && value is string hname) { ev.AddEventHandler(obj, Handler(ev.EventHandlerType, hname)); return; }
        var p = XamlLoader.Prop(type, name) ?? throw new XamlParseException($"No property {name} on {type.Name}");
        if (value is Binding b && p.PropertyType != typeof(BindingBase) && p.PropertyType != typeof(Binding)) { ((BindableObject)obj).SetBinding(p.Name, b); return; }
        if (!p.CanWrite)
        {
            var cur = p.GetValue(obj);
            if (cur is IList l && value is IEnumerable items && !(value is string)) { foreach (var i in items) l.Add(i); return; }
            throw new XamlParseException($"Property {name} on {type.Name} is read-only");
        }
        p.SetValue(obj, XamlConvert.To(value, p.PropertyType));
    }

    void SetAttached(object obj, string owner, string prop, object value, XElement el)
    {
        var ot = XamlLoader.ResolvePrefixed(el, owner);
        var m = ot.GetMethod("Set" + prop, BindingFlags.Public | BindingFlags.Static) ?? throw new XamlParseException($"No attached {owner}.{prop}");
        var pt = m.GetParameters()[1].ParameterType;
        m.Invoke(null, new[] { obj, XamlConvert.To(value, pt) });
    }

    public void Fill(object obj, XElement el, Scope scope)
    {
        var inner = obj is VisualElement ve ? new Scope(() => ve.Resources, scope) : obj is Application app ? new Scope(() => app.Resources, scope) : obj is ResourceDictionary rdo ? new Scope(() => rdo, scope) : scope;
        var name = (string)el.Attribute(X + "Name");
        if (name != null) Names[name] = obj;
        // Style first, so explicit attributes win
        foreach (var a in el.Attributes().OrderBy(a => a.Name.LocalName == "Style" ? 0 : 1))
        {
            if (a.IsNamespaceDeclaration || a.Name.Namespace == X || Ignorable(el, a.Name.Namespace)) continue;
            var ln = a.Name.LocalName;
            var dot = ln.IndexOf('.');
            var target = dot < 0 ? XamlLoader.Prop(obj.GetType(), ln)?.PropertyType ?? typeof(string) : typeof(object);
            try
            {
                var val = Value(a.Value, el, inner, target);
                if (dot > 0) SetAttached(obj, ln.Substring(0, dot), ln.Substring(dot + 1), val, el);
                else SetMember(obj, ln, val, el);
            }
            catch (Exception e) when (!(e is XamlParseException)) { throw new XamlParseException($"{el.Name.LocalName}.{ln}=\"{a.Value}\": {e.GetBaseException().Message}", e); }
        }
        foreach (var c in el.Elements())
        {
            if (c.Name.Namespace == X && (c.Name.LocalName == "Arguments" || c.Name.LocalName == "TypeArguments")) continue;
            if (Ignorable(c, c.Name.Namespace)) continue;
            var ln = c.Name.LocalName;
            var dot = ln.IndexOf('.');
            if (dot > 0 && c.Name.Namespace != X)
            {
                var pname = ln.Substring(dot + 1);
                var p = XamlLoader.Prop(obj.GetType(), pname);
                if (p == null) { SetAttached(obj, ln.Substring(0, dot), pname, Create(c.Elements().First(), inner), el); continue; }
                var values = c.Elements().Select(x => Create(x, inner)).ToList();
                var cur = p.GetValue(obj);
                if (cur is ResourceDictionary rd && values.Count == 1 && values[0] is ResourceDictionary nd) { foreach (var kv in nd) rd[kv.Key] = kv.Value; }
                else if (cur is ResourceDictionary rd2) AddAll(rd2, c.Elements(), inner);
                else if (cur is IList l && !(values.Count == 1 && p.PropertyType.IsInstanceOfType(values[0]) && p.CanWrite)) foreach (var v in values) l.Add(v);
                else if (values.Count == 1) SetMember(obj, pname, values[0], el);
                else if (values.Count == 0 && c.Value.Trim() != "") SetMember(obj, pname, c.Value.Trim(), el);
                continue;
            }
            AddContent(obj, c, inner, el);
        }
        if (!el.HasElements && el.Value.Trim() != "") { var cp = ContentProp(obj.GetType()); if (cp != null) SetMember(obj, cp, el.Value.Trim(), el); }
    }

    void AddAll(ResourceDictionary d, IEnumerable<XElement> els, Scope scope)
    {
        foreach (var c in els)
        {
            var key = (string)c.Attribute(X + "Key");
            var v = Create(c, scope);
            // A keyless entry throws here even when it is a Style; Xamarin.Forms keys such an
            // implicit Style by its TargetType's full name.
            if (key != null) d[key] = v; else throw new XamlParseException("Resource without x:Key");
        }
    }

    static string ContentProp(Type t) => t.GetCustomAttributes(typeof(ContentPropertyAttribute), true).Cast<ContentPropertyAttribute>().FirstOrDefault()?.Name;

    void AddContent(object obj, XElement c, Scope scope, XElement el)
    {
        if (obj is ResourceDictionary rd) { AddAll(rd, new[] { c }, scope); return; }
        var v = Create(c, scope);
        if (obj is IList list && !(obj is Element)) { list.Add(v); return; }
        var cp = ContentProp(obj.GetType()) ?? throw new XamlParseException($"{obj.GetType().Name} has no content property for <{c.Name.LocalName}>");
        var p = XamlLoader.Prop(obj.GetType(), cp);
        if (p.GetValue(obj) is IList l && !p.PropertyType.IsInstanceOfType(v)) l.Add(v);
        else SetMember(obj, cp, v, el);
    }
}

sealed class Markup
{
    public string Name; public List<string> Positional = new List<string>(); public Dictionary<string, string> Named = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    public static Markup Parse(string s)
    {
        s = s.Trim();
        if (!s.StartsWith("{") || !s.EndsWith("}")) throw new XamlParseException("Bad markup " + s);
        s = s.Substring(1, s.Length - 2).Trim();
        var m = new Markup();
        int i = 0;
        while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != ',') i++;
        m.Name = s.Substring(0, i);
        var parts = new List<string>(); var cur = new System.Text.StringBuilder(); int depth = 0; char quote = '\0';
        for (; i < s.Length; i++)
        {
            var ch = s[i];
            if (quote != '\0') { if (ch == quote) quote = '\0'; else cur.Append(ch); continue; }
            if (ch == '\'' || ch == '"') { quote = ch; continue; }
            if (ch == '{') depth++; if (ch == '}') depth--;
            if (ch == ',' && depth == 0) { parts.Add(cur.ToString()); cur.Clear(); continue; }
            cur.Append(ch);
        }
        parts.Add(cur.ToString());
        foreach (var part in parts.Select(p => p.Trim()).Where(p => p != ""))
        {
            var eq = part.IndexOf('=');
            if (eq > 0 && !part.StartsWith("{") && part.Substring(0, eq).Trim().All(ch => char.IsLetterOrDigit(ch) || ch == '.' || ch == ':'))
                m.Named[part.Substring(0, eq).Trim()] = part.Substring(eq + 1).Trim();
            else m.Positional.Add(part);
        }
        return m;
    }
}
