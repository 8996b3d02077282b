// Stand-in for the Xamarin.Forms XAML loader: builds a page or view from its embedded .xaml at run time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType);
            return view;
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            XamlLoader.LoadText(view, xaml);
            return view;
        }
    }

    public static class XamlLoader
    {
        public const string FormsNs = "http://xamarin.com/schemas/2014/forms";
        public const string MauiNs = "http://schemas.microsoft.com/dotnet/2021/maui";
        public const string XNs2009 = "http://schemas.microsoft.com/winfx/2009/xaml";
        public const string XNs2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly Dictionary<Assembly, Dictionary<string, string>> s_xaml = new Dictionary<Assembly, Dictionary<string, string>>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        static string FindXaml(Type type)
        {
            lock (s_xaml)
            {
                if (!s_xaml.TryGetValue(type.Assembly, out var map))
                {
                    map = new Dictionary<string, string>();
                    foreach (var name in type.Assembly.GetManifestResourceNames())
                    {
                        if (!name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)) continue;
                        using (var s = type.Assembly.GetManifestResourceStream(name))
                        using (var r = new StreamReader(s))
                        {
                            var text = r.ReadToEnd();
                            try
                            {
                                var cls = XDocument.Parse(text).Root.Attribute(XName.Get("Class", XNs2009))?.Value
                                    ?? XDocument.Parse(text).Root.Attribute(XName.Get("Class", XNs2006))?.Value;
                                if (cls != null) map[cls] = text;
                            }
                            catch (Exception) { }
                        }
                    }
                    s_xaml[type.Assembly] = map;
                }
                return map.TryGetValue(type.FullName, out var x) ? x : null;
            }
        }

        public static void Load(object view, Type callingType)
        {
            var xaml = FindXaml(callingType);
            if (xaml == null) throw new XamlParseException("No embedded XAML for " + callingType.FullName);
            LoadText(view, xaml);
        }

        public static void LoadText(object view, string xaml)
        {
            var doc = XDocument.Parse(xaml);
            var ctx = new Context { Root = view, Scope = new NameScope() };
            if (view is Element e) e.NameScope = ctx.Scope;
            ctx.Ancestors.Push(view);
            ctx.Populate(view, doc.Root);
            ctx.Ancestors.Pop();
            foreach (var p in ctx.Pending) p();
        }

        internal static bool IsX(string ns) => ns == XNs2009 || ns == XNs2006;

        public const string McNs = "http://schemas.openxmlformats.org/markup-compatibility/2006";

        /// <summary>mc:Ignorable itself, and attributes in a namespace it lists (the designer's d:...).</summary>
        static bool IsIgnorable(XAttribute attr)
        {
            var ns = attr.Name.NamespaceName;
            if (ns == McNs) return true;
            if (ns.Length == 0) return false;
            for (var e = attr.Parent; e != null; e = e.Parent)
            {
                var ign = e.Attribute(XName.Get("Ignorable", McNs));
                if (ign == null) continue;
                foreach (var prefix in ign.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    if (e.GetNamespaceOfPrefix(prefix)?.NamespaceName == ns) return true;
            }
            return false;
        }

        /// <summary>Resolves "prefix:Name" or "Name" against the namespaces in scope at the element.</summary>
        public static Type ResolveTypeName(string qualified, XElement scope)
        {
            string prefix = "", name = qualified.Trim();
            int i = name.IndexOf(':');
            if (i >= 0) { prefix = name.Substring(0, i); name = name.Substring(i + 1); }
            string ns = scope == null ? FormsNs : (prefix == "" ? scope.GetDefaultNamespace().NamespaceName : scope.GetNamespaceOfPrefix(prefix)?.NamespaceName);
            return ResolveType(ns ?? FormsNs, name, null);
        }

        static readonly Dictionary<string, Type> s_xTypes = new Dictionary<string, Type>
        {
            ["String"] = typeof(string), ["Int32"] = typeof(int), ["Int64"] = typeof(long), ["Double"] = typeof(double), ["Single"] = typeof(float),
            ["Boolean"] = typeof(bool), ["Object"] = typeof(object), ["Decimal"] = typeof(decimal), ["TimeSpan"] = typeof(TimeSpan),
            ["DateTime"] = typeof(DateTime), ["Char"] = typeof(char), ["Byte"] = typeof(byte), ["Int16"] = typeof(short), ["Uri"] = typeof(Uri), ["Array"] = typeof(Array),
        };

        static readonly string[] s_shapes = { "Line", "Rectangle", "Ellipse", "Path", "Polygon", "Polyline" };

        public static Type ResolveType(string xmlns, string name, Type[] typeArgs)
        {
            if (IsX(xmlns) && s_xTypes.TryGetValue(name, out var xt)) return xt;
            var candidates = new List<string>();
            if (xmlns == FormsNs || xmlns == MauiNs || string.IsNullOrEmpty(xmlns))
            {
                if (s_shapes.Contains(name)) candidates.Add("Xamarin.Forms.Shapes." + name);
                candidates.Add("Xamarin.Forms." + name);
                candidates.Add("Xamarin.Forms.Shapes." + name);
            }
            else
            {
                var spec = xmlns.StartsWith("using:") ? xmlns.Substring(6) : xmlns.StartsWith("clr-namespace:") ? xmlns.Substring(14) : xmlns;
                var parts = spec.Split(';');
                var ns = parts[0];
                foreach (var p in parts.Skip(1))
                    if (p.StartsWith("assembly=")) TryLoad(p.Substring(9));
                candidates.Add(ns + "." + name);
            }
            foreach (var c in candidates)
            {
                var t = FindType(c, typeArgs);
                if (t != null) return t;
                t = FindType(c + "Extension", typeArgs);
                if (t != null) return t;
            }
            return null;
        }

        static void TryLoad(string assembly)
        {
            try { if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == assembly)) Assembly.Load(assembly); } catch { }
        }

        static Type FindType(string fullName, Type[] typeArgs)
        {
            var key = typeArgs == null ? fullName : fullName + "`" + typeArgs.Length;
            Type found;
            lock (s_types)
            {
                if (!s_types.TryGetValue(key, out found))
                {
                    foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (a.IsDynamic) continue;
                        found = a.GetType(key, false);
                        if (found != null) break;
                    }
                    if (found != null) s_types[key] = found;
                }
            }
            if (found != null && typeArgs != null) found = found.MakeGenericType(typeArgs);
            return found;
        }

        /// <summary>One load of a XAML document: its root, names, and the objects being built.</summary>
        sealed class Context
        {
            public object Root;
            public INameScope Scope;
            public Context Outer;

            /// <summary>An x:Name of this document: in the template being made, else around it.</summary>
            object Lookup(string name) => Scope.FindByName(name) ?? Outer?.Lookup(name);

            object LookupOrFail(string name, XObject node) => Lookup(name) ?? throw Error(node, "x:Reference " + name + " not found");
            public readonly Stack<object> Ancestors = new Stack<object>();
            public readonly List<Action> Pending = new List<Action>();
            public readonly Stack<Type> TargetTypes = new Stack<Type>();
            public readonly HashSet<XAttribute> Consumed = new HashSet<XAttribute>();

            Exception Error(XObject node, string message)
            {
                var li = node as System.Xml.IXmlLineInfo;
                return new XamlParseException(message + (li != null && li.HasLineInfo() ? " (line " + li.LineNumber + ")" : ""));
            }

            Type TypeOf(XElement el)
            {
                Type[] args = null;
                var ta = el.Attribute(XName.Get("TypeArguments", XNs2009)) ?? el.Attribute(XName.Get("TypeArguments", XNs2006));
                if (ta != null) args = ta.Value.Split(',').Select(s => ResolveTypeName(s, el)).ToArray();
                var t = ResolveType(el.Name.NamespaceName, el.Name.LocalName, args);
                if (t == null) throw Error(el, "Type " + el.Name + " not found");
                return t;
            }

            public object Create(XElement el)
            {
                if (IsX(el.Name.NamespaceName))
                {
                    switch (el.Name.LocalName)
                    {
                        case "Null": return null;
                        case "Static": return StaticMember(el.Attribute("Member").Value, el);
                        case "Type": return ResolveTypeName(el.Attribute("TypeName").Value, el);
                        case "Reference": return LookupOrFail(el.Attribute("Name").Value, el);
                        case "Array":
                            {
                                var type = ResolveTypeName(el.Attribute("Type").Value.Trim('{', '}').Replace("x:Type ", "").Trim(), el);
                                var items = el.Elements().Select(Create).ToList();
                                var arr = Array.CreateInstance(type, items.Count);
                                for (int i = 0; i < items.Count; i++) arr.SetValue(TypeConversion.ConvertTo(items[i], type), i);
                                return arr;
                            }
                    }
                }
                if ((el.Name.NamespaceName == FormsNs || el.Name.NamespaceName == MauiNs) && (el.Name.LocalName == "StaticResource" || el.Name.LocalName == "DynamicResource"))
                {
                    var key = el.Attribute("Key")?.Value ?? el.Value.Trim();
                    if (TryResource(key, out var res)) return res;
                    throw Error(el, "Resource " + key + " not found");
                }
                var t = TypeOf(el);
                if (t == typeof(string)) return el.Value;
                if (t.IsPrimitive || t.IsEnum || t == typeof(decimal) || t == typeof(TimeSpan) || t == typeof(DateTime) || t == typeof(Color) || t == typeof(Thickness) || t == typeof(GridLength))
                    return TypeConversion.FromString(el.Value.Trim(), t);
                if (typeof(ElementTemplate).IsAssignableFrom(t) && !typeof(DataTemplateSelector).IsAssignableFrom(t))
                    return MakeTemplate(t, el);

                object obj;
                var argsEl = el.Elements().FirstOrDefault(c => IsX(c.Name.NamespaceName) && c.Name.LocalName == "Arguments");
                if (argsEl != null)
                {
                    var args = argsEl.Elements().Select(Create).ToArray();
                    obj = Construct(t, args, el);
                }
                else if ((obj = ConstructFromAttributes(t, el, true)) != null) { }
                else if (t.GetConstructor(Type.EmptyTypes) != null || t.IsValueType) obj = Activator.CreateInstance(t);
                else if (t.GetConstructor(new[] { typeof(Type) }) != null)
                {
                    var tt = el.Attribute("TargetType")?.Value;
                    obj = Activator.CreateInstance(t, tt == null ? TargetTypes.FirstOrDefault() ?? typeof(BindableObject) : ResolveTypeName(tt.Trim('{', '}').Replace("x:Type ", ""), el));
                }
                else if ((obj = ConstructFromAttributes(t, el)) == null) throw Error(el, "Type " + t.Name + " has no default constructor");

                Ancestors.Push(obj);
                var pushedTarget = obj is Style st ? st.TargetType : obj is TriggerBase tb ? tb.TargetType : null;
                if (pushedTarget != null) TargetTypes.Push(pushedTarget);
                try { Populate(obj, el); }
                finally { Ancestors.Pop(); if (pushedTarget != null) TargetTypes.Pop(); }

                // The implicit style is looked up once, when the element is built, and only among
                // the dictionaries being built around it and the application's resources.
                // Xamarin.Forms applies an implicit style again when the element gets a parent,
                // and it picks up styles added later.
                if (obj is NavigableElement ne && !ne.IsSet(NavigableElement.StyleProperty) && TryResource(t.FullName, out var implicitStyle) && implicitStyle is Style s2)
                    ne.Style = s2;
                if (obj is IMarkupExtension me && !(obj is BindingBase)) return me.ProvideValue(new Services(this, null, null));
                return obj;
            }

            object Construct(Type t, object[] args, XElement el)
            {
                foreach (var c in t.GetConstructors())
                {
                    var ps = c.GetParameters();
                    if (ps.Length != args.Length) continue;
                    try { return c.Invoke(ps.Select((p, i) => TypeConversion.ConvertTo(args[i], p.ParameterType)).ToArray()); }
                    catch (Exception) { }
                }
                throw Error(el, "No constructor of " + t.Name + " takes these arguments");
            }

            /// <summary>A constructor whose parameters are all given as attributes: named by [Parameter] (ListView's CachingStrategy),
            /// or, for a type without a default constructor, of the parameter's own name.</summary>
            object ConstructFromAttributes(Type t, XElement el, bool markedOnly = false)
            {
                foreach (var c in t.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
                {
                    var ps = c.GetParameters();
                    if (markedOnly && ps.Any(p => p.GetCustomAttribute<ParameterAttribute>() == null)) continue;
                    string NameOf(ParameterInfo p) => p.GetCustomAttribute<ParameterAttribute>()?.Name ?? p.Name;
                    var attrs = ps.Select(p => el.Attributes().FirstOrDefault(a => a.Name.Namespace == XNamespace.None && string.Equals(a.Name.LocalName, NameOf(p), StringComparison.OrdinalIgnoreCase))).ToArray();
                    if (ps.Length == 0 || attrs.Any(a => a == null)) continue;
                    var args = ps.Select((p, i) => ConvertFor(Value(attrs[i].Value, attrs[i], null, p.Name), p.ParameterType, attrs[i])).ToArray();
                    foreach (var a in attrs) Consumed.Add(a);
                    return c.Invoke(args);
                }
                return null;
            }

            object MakeTemplate(Type t, XElement el)
            {
                var byLoader = t.GetConstructor(new[] { typeof(Func<object>) });
                var template = (ElementTemplate)(byLoader != null ? byLoader.Invoke(new object[] { null }) : Activator.CreateInstance(t));
                var content = el.Elements().FirstOrDefault(c => !c.Name.LocalName.Contains("."));
                var ancestors = Ancestors.ToArray();
                var targets = TargetTypes.ToArray();
                if (content != null)
                {
                    template.LoadTemplate = () =>
                    {
                        var inner = new Context { Root = Root, Scope = new NameScope(), Outer = this };
                        foreach (var a in ancestors.Reverse()) inner.Ancestors.Push(a);
                        foreach (var tt in targets.Reverse()) inner.TargetTypes.Push(tt);
                        var made = inner.Create(content);
                        if (made is Element e) e.NameScope = inner.Scope;
                        foreach (var p in inner.Pending) p();
                        return made;
                    };
                }
                return template;
            }

            object StaticMember(string member, XElement scope)
            {
                int dot = member.LastIndexOf('.');
                var type = ResolveTypeName(member.Substring(0, dot), scope);
                if (type == null) throw Error(scope, "Type of " + member + " not found");
                var name = member.Substring(dot + 1);
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
                var f = type.GetField(name, flags);
                if (f != null) return f.GetValue(null);
                var p = type.GetProperty(name, flags);
                if (p != null) return p.GetValue(null);
                throw Error(scope, "Member " + member + " not found");
            }

            public bool TryResource(string key, out object value)
            {
                foreach (var a in Ancestors)
                {
                    if (a is ResourceDictionary rd && rd.TryGetValue(key, out value)) return true;
                    if (a is Element e && e.TryFindLocalResource(key, out value)) return true;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)) return true;
                value = null;
                return false;
            }

            public void Populate(object target, XElement el)
            {
                // x:Name first, so that references and handlers find it
                var xname = el.Attribute(XName.Get("Name", XNs2009)) ?? el.Attribute(XName.Get("Name", XNs2006));
                if (xname != null)
                {
                    Scope.RegisterName(xname.Value, target);
                    if (target is Element e && e.StyleId == null) e.StyleId = xname.Value;
                }
                foreach (var attr in el.Attributes())
                {
                    if (attr.IsNamespaceDeclaration || IsX(attr.Name.NamespaceName) || Consumed.Contains(attr) || IsIgnorable(attr)) continue;
                    if (target is Style && attr.Name.LocalName == "TargetType") continue;
                    if (target is TriggerBase && attr.Name.LocalName == "TargetType") continue;
                    var local = attr.Name.LocalName;
                    if (local.Contains('.'))
                    {
                        var prefix = el.GetPrefixOfNamespace(attr.Name.Namespace);
                        var ownerName = local.Substring(0, local.IndexOf('.'));
                        var ns = attr.Name.Namespace == XNamespace.None ? el.GetDefaultNamespace().NamespaceName : attr.Name.NamespaceName;
                        SetAttached(target, ResolveType(ns, ownerName, null), local.Substring(local.IndexOf('.') + 1), attr.Value, attr);
                    }
                    else SetMember(target, local, attr.Value, attr);
                }

                var children = el.Elements().Where(c => !(IsX(c.Name.NamespaceName) && c.Name.LocalName == "Arguments")).ToList();
                foreach (var child in children)
                {
                    var local = child.Name.LocalName;
                    if (local.Contains('.') && !IsX(child.Name.NamespaceName))
                    {
                        var ownerName = local.Substring(0, local.IndexOf('.'));
                        var propName = local.Substring(local.IndexOf('.') + 1);
                        var owner = ResolveType(child.Name.NamespaceName, ownerName, null);
                        if (owner == null) throw Error(child, "Type " + ownerName + " not found");
                        if (propName.Contains('.'))
                        {
                            var attachedOwner = ResolveType(child.Name.NamespaceName, propName.Substring(0, propName.IndexOf('.')), null);
                            object value = child.HasElements ? Create(child.Elements().First()) : child.Value.Trim();
                            SetAttached(target, attachedOwner, propName.Substring(propName.IndexOf('.') + 1), value, child);
                        }
                        else if (owner.IsInstanceOfType(target)) SetPropertyElement(target, propName, child);
                        else
                        {
                            // an attached property given as an element, e.g. <NavigationPage.TitleView>
                            object value = child.HasElements ? Create(child.Elements().First()) : child.Value;
                            SetAttached(target, owner, propName, value, child);
                        }
                    }
                    else AddContent(target, Create(child), child);
                }
                if (children.Count == 0 && !string.IsNullOrWhiteSpace(el.Value) && !(target is string))
                {
                    var cp = ContentPropertyName(target.GetType());
                    if (cp != null) SetMember(target, cp, el.Value.Trim(), el);
                }
            }

            void SetPropertyElement(object target, string propName, XElement child)
            {
                var prop = FindProperty(target.GetType(), propName);
                object current = prop != null && prop.CanRead ? prop.GetValue(target) : null;
                var items = child.Elements().ToList();
                if (current != null && !(current is string) && (current is IList || current is ResourceDictionary || IsGenericCollection(current)) && !(items.Count == 1 && prop.CanWrite && prop.SetMethod.IsPublic && PeekType(items[0]) is Type single && prop.PropertyType.IsAssignableFrom(single)))
                {
                    Ancestors.Push(current);
                    try { foreach (var it in items) AddContent(current, Create(it), it); }
                    finally { Ancestors.Pop(); }
                    return;
                }
                if (items.Count == 0) { SetMember(target, propName, child.Value.Trim(), child); return; }
                if (prop != null && prop.PropertyType == typeof(ResourceDictionary) && !(items[0].Name.LocalName == "ResourceDictionary"))
                {
                    var rd = new ResourceDictionary();
                    Ancestors.Push(rd);
                    try { foreach (var it in items) AddContent(rd, Create(it), it); }
                    finally { Ancestors.Pop(); }
                    SetMember(target, propName, rd, child);
                    return;
                }
                SetMember(target, propName, Create(items[0]), child);
            }

            /// <summary>The type an element will make, when it names one (null for x:Null, StaticResource and the like).</summary>
            Type PeekType(XElement el)
            {
                if (IsX(el.Name.NamespaceName) || el.Name.LocalName.Contains('.')) return null;
                try { return TypeOf(el); } catch (XamlParseException) { return null; }
            }

            static bool IsGenericCollection(object o) => o.GetType().GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));

            static string ContentPropertyName(Type t)
            {
                for (var c = t; c != null; c = c.BaseType)
                {
                    var a = c.GetCustomAttribute<global::Xamarin.Forms.ContentPropertyAttribute>(false);
                    if (a != null) return a.Name;
                }
                return null;
            }

            void AddContent(object target, object value, XElement node)
            {
                var key = node.Attribute(XName.Get("Key", XNs2009))?.Value ?? node.Attribute(XName.Get("Key", XNs2006))?.Value;
                if (target is ResourceDictionary rd)
                {
                    if (key != null) rd[key] = value;
                    else if (value is Style s) rd.Add(s);
                    else if (value is ResourceDictionary merged) rd.Add(merged);
                    return;
                }
                var cp = ContentPropertyName(target.GetType());
                if (cp != null)
                {
                    var prop = FindProperty(target.GetType(), cp);
                    var current = prop?.GetValue(target);
                    if (current is IList list && !(current is Array)) { list.Add(value); return; }
                    if (current != null && IsGenericCollection(current) && !(current is string)) { AddGeneric(current, value); return; }
                    SetMember(target, cp, value, node);
                    return;
                }
                if (target is IList l) { l.Add(value); return; }
                if (IsGenericCollection(target)) { AddGeneric(target, value); return; }
                throw Error(node, "Cannot add content to " + target.GetType().Name);
            }

            static void AddGeneric(object collection, object value)
            {
                var add = collection.GetType().GetMethods().First(m => m.Name == "Add" && m.GetParameters().Length == 1);
                add.Invoke(collection, new[] { TypeConversion.ConvertTo(value, add.GetParameters()[0].ParameterType) });
            }

            static PropertyInfo FindProperty(Type t, string name)
            {
                for (var c = t; c != null; c = c.BaseType)
                {
                    var p = c.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                    if (p != null) return p;
                }
                return null;
            }

            static BindableProperty FindBindable(Type t, string name)
            {
                for (var c = t; c != null; c = c.BaseType)
                {
                    var f = c.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                    if (f != null && f.FieldType == typeof(BindableProperty)) return (BindableProperty)f.GetValue(null);
                }
                return null;
            }

            object Value(object raw, XObject node, object target, string property)
            {
                if (raw is string s)
                {
                    var t = s.Trim();
                    if (t.StartsWith("{}")) return t.Substring(2);
                    if (t.StartsWith("{") && t.EndsWith("}")) return Markup(t, node, target, property);
                }
                return raw;
            }

            void SetAttached(object target, Type owner, string propName, object raw, XObject node)
            {
                // An unresolved owner type is only written to the error stream and the attribute
                // is skipped. The Xamarin.Forms XAML loader throws a XamlParseException here.
                if (owner == null) { Console.Error.WriteLine("XAML: attached owner not found for " + propName); return; }
                var bp = FindBindable(owner, propName);
                // A missing attached property, or a target that is not a BindableObject, is only
                // logged and loading goes on. Xamarin.Forms throws a XamlParseException instead.
                if (bp == null || !(target is BindableObject b)) { Console.Error.WriteLine("XAML: attached property " + owner.Name + "." + propName + " not found"); return; }
                var value = Value(raw, node, target, propName);
                if (value == NoValue) return;
                if (value is BindingBase binding) b.SetBinding(bp, binding);
                else b.SetValue(bp, ConvertFor(value, bp.ReturnType, node));
            }

            object ConvertFor(object value, Type type, XObject node)
            {
                try { return TypeConversion.ConvertTo(value, type); }
                catch (Exception e) { throw Error(node, "Cannot convert " + value + " to " + type.Name + ": " + e.Message); }
            }

            public void SetMember(object target, string name, object raw, XObject node)
            {
                var type = target.GetType();
                if (target is Setter setter && name == "Property" && raw is string pn)
                {
                    var owner = TargetTypes.FirstOrDefault() ?? typeof(VisualElement);
                    if (pn.Contains('.')) { var parts = pn.Split('.'); owner = ResolveTypeName(parts[0], node as XElement ?? node.Parent); pn = parts[1]; }
                    setter.Property = FindBindable(owner, pn) ?? throw Error(node, "Property " + pn + " not found on " + owner.Name);
                    if (setter.Value is string sv) setter.Value = ConvertFor(sv, setter.Property.ReturnType, node);
                    return;
                }
                if (target is Setter setter2 && name == "Value")
                {
                    var v = Value(raw, node, target, name);
                    if (v == NoValue) return;
                    setter2.Value = setter2.Property != null && !(v is BindingBase) ? ConvertFor(v, setter2.Property.ReturnType, node) : v;
                    return;
                }
                if ((target is Trigger || target is PropertyCondition) && name == "Property" && raw is string tp)
                {
                    var bp = FindBindable(TargetTypes.FirstOrDefault() ?? typeof(VisualElement), tp);
                    FindProperty(type, "Property").SetValue(target, bp);
                    return;
                }
                var ev = type.GetEvent(name);
                if (ev != null && raw is string handler)
                {
                    var m = FindMethod(Root.GetType(), handler);
                    if (m == null) throw Error(node, "Handler " + handler + " not found on " + Root.GetType().Name);
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, m.IsStatic ? null : Root, m));
                    return;
                }
                var value = Value(raw, node, target, name);
                if (value == NoValue) return;
                if (value is PendingReference pr)
                {
                    Pending.Add(() => SetMember(target, name, LookupOrFail(pr.Name, node), node));
                    return;
                }
                if (value is Binding bnd && bnd.Source is PendingReference src)
                {
                    Pending.Add(() => { bnd.Source = LookupOrFail(src.Name, node); SetMember(target, name, bnd, node); });
                    return;
                }
                var bprop = FindBindable(type, name);
                if (bprop != null && target is BindableObject bo)
                {
                    if (value is BindingBase b) bo.SetBinding(bprop, b);
                    else
                    {
                        var prop = FindProperty(type, name);
                        if (prop != null && prop.CanWrite && prop.SetMethod.IsPublic && prop.PropertyType != bprop.ReturnType)
                            prop.SetValue(target, ConvertFor(value, prop.PropertyType, node));
                        else bo.SetValue(bprop, ConvertFor(value, bprop.ReturnType, node));
                    }
                    return;
                }
                var p = FindProperty(type, name);
                if (p != null)
                {
                    if (value is BindingBase && !typeof(BindingBase).IsAssignableFrom(p.PropertyType))
                    {
                        // A binding given to a plain property is logged and dropped. Xamarin.Forms
                        // raises a XamlParseException, because only bindable properties accept a
                        // binding.
                        Console.Error.WriteLine("XAML: " + type.Name + "." + name + " is not bindable");
                        return;
                    }
                    if (p.CanWrite && p.SetMethod.IsPublic) { p.SetValue(target, ConvertFor(value, p.PropertyType, node)); return; }
                    var current = p.GetValue(target);
                    if (current is IList list && value is IEnumerable items) { foreach (var i in items) list.Add(i); return; }
                }
                var f = type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                if (f != null) { f.SetValue(target, ConvertFor(value, f.FieldType, node)); return; }
                // A name that matches no event, bindable property, property or field is only
                // written to the error stream. In Xamarin.Forms this is a XamlParseException, so a
                // misspelled attribute fails loudly there and passes silently here.
                Console.Error.WriteLine("XAML: " + type.Name + " has no property " + name);
            }

            static MethodInfo FindMethod(Type t, string name)
            {
                for (var c = t; c != null; c = c.BaseType)
                {
                    var m = c.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
                    if (m != null) return m;
                }
                return null;
            }

            sealed class PendingReference { public string Name; }

            /// <summary>What a markup extension gives when the property is to stay unset.</summary>
            static readonly object NoValue = new object();

            object Markup(string text, XObject node, object target, string property)
            {
                var scope = node as XElement ?? node.Parent;
                var body = text.Substring(1, text.Length - 2).Trim();
                int sp = 0;
                while (sp < body.Length && !char.IsWhiteSpace(body[sp]) && body[sp] != ',') sp++;
                var head = body.Substring(0, sp);
                var args = SplitArgs(body.Substring(sp));
                var positional = args.Where(a => a.Key == null).Select(a => a.Value).ToList();
                var named = args.Where(a => a.Key != null).ToDictionary(a => a.Key, a => a.Value);
                string P0() => positional.FirstOrDefault();

                switch (head)
                {
                    case "Binding":
                        {
                            var b = new Binding(P0() ?? (named.TryGetValue("Path", out var path) ? path : "."));
                            foreach (var kv in named)
                            {
                                switch (kv.Key)
                                {
                                    case "Path": break;
                                    case "Mode": b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), kv.Value); break;
                                    case "Converter": b.Converter = (IValueConverter)Value(kv.Value, node, target, property); break;
                                    case "ConverterParameter": b.ConverterParameter = Value(kv.Value, node, target, property); break;
                                    case "StringFormat": b.StringFormat = kv.Value; break;
                                    case "Source": b.Source = Value(kv.Value, node, target, property); break;
                                    case "TargetNullValue": b.TargetNullValue = kv.Value; break;
                                    case "FallbackValue": b.FallbackValue = kv.Value; break;
                                    case "UpdateSourceEventName": b.UpdateSourceEventName = kv.Value; break;
                                }
                            }
                            return b;
                        }
                    case "TemplateBinding":
                        return new TemplateBinding { Path = P0() };
                    case "StaticResource":
                    case "DynamicResource":
                        {
                            var key = P0() ?? named["Key"];
                            if (TryResource(key, out var res)) return res;
                            // a dynamic resource that no dictionary holds leaves the property as it is
                            if (head == "DynamicResource") return NoValue;
                            throw Error(node, "Resource " + key + " not found");
                        }
                    case "x:Static": case "Static": return StaticMember(P0() ?? named["Member"], scope);
                    case "x:Null": case "Null": return null;
                    case "x:Type": case "Type": return ResolveTypeName(P0() ?? named["TypeName"], scope);
                    case "x:Reference":
                    case "Reference":
                        {
                            var name = P0() ?? named["Name"];
                            return Lookup(name) ?? (object)new PendingReference { Name = name };
                        }
                    case "RelativeSource":
                        {
                            var mode = P0();
                            if (mode == "Self") return RelativeBindingSource.Self;
                            var rs = new RelativeBindingSource { Mode = RelativeBindingSourceMode.FindAncestor };
                            if (named.TryGetValue("Mode", out var m)) rs.Mode = (RelativeBindingSourceMode)Enum.Parse(typeof(RelativeBindingSourceMode), m);
                            if (named.TryGetValue("AncestorType", out var at)) rs.AncestorType = (Type)Value(at, node, target, property);
                            return rs;
                        }
                    case "OnPlatform":
                        // OnPlatform always takes the Android value, then Default, then the first
                        // positional value. Xamarin.Forms picks the entry for the platform it runs
                        // on, so iOS values are never seen here.
                        return named.TryGetValue("Android", out var a) ? a : named.TryGetValue("Default", out var d) ? d : P0();
                    case "OnIdiom":
                        // OnIdiom is fixed to Phone, falling back to Default and then the first
                        // positional value. Xamarin.Forms chooses by the device's actual idiom,
                        // such as Tablet or Desktop.
                        return named.TryGetValue("Phone", out var ph) ? ph : named.TryGetValue("Default", out var d2) ? d2 : P0();
                    case "AppThemeBinding":
                        // AppThemeBinding always yields the Light value, and is null when neither
                        // Light nor Default is given. Xamarin.Forms follows the current app theme
                        // and updates the property when the theme switches. Here, a Dark-only
                        // value is never applied.
                        return named.TryGetValue("Light", out var l) ? Value(l, node, target, property) : named.TryGetValue("Default", out var d3) ? d3 : null;
                }
                // a markup extension class of the project's own
                var t = ResolveTypeName(head, scope);
                if (t == null) throw Error(node, "Markup extension " + head + " not found");
                var ext = Activator.CreateInstance(t);
                var cp = ContentPropertyName(t);
                if (P0() != null && cp != null) SetMember(ext, cp, P0(), node);
                foreach (var kv in named) SetMember(ext, kv.Key, kv.Value, node);
                if (ext is IMarkupExtension me) return me.ProvideValue(new Services(this, target, property));
                return ext;
            }

            static List<KeyValuePair<string, string>> SplitArgs(string s)
            {
                var result = new List<KeyValuePair<string, string>>();
                int depth = 0; bool quote = false; var cur = new System.Text.StringBuilder();
                void Flush()
                {
                    var part = cur.ToString().Trim(); cur.Clear();
                    if (part.Length == 0) return;
                    int eq = -1, d = 0;
                    for (int i = 0; i < part.Length; i++)
                    {
                        if (part[i] == '{') d++; else if (part[i] == '}') d--;
                        else if (part[i] == '=' && d == 0) { eq = i; break; }
                    }
                    if (eq > 0 && !part.StartsWith("{") && !part.StartsWith("'")) result.Add(new KeyValuePair<string, string>(part.Substring(0, eq).Trim(), Unquote(part.Substring(eq + 1).Trim())));
                    else result.Add(new KeyValuePair<string, string>(null, Unquote(part)));
                }
                foreach (var c in s)
                {
                    if (c == '\'' && depth == 0) { quote = !quote; cur.Append(c); continue; }
                    if (!quote)
                    {
                        if (c == '{') depth++;
                        else if (c == '}') depth--;
                        else if (c == ',' && depth == 0) { Flush(); continue; }
                    }
                    cur.Append(c);
                }
                Flush();
                return result;
            }

            static string Unquote(string s) => s.Length >= 2 && s[0] == '\'' && s[s.Length - 1] == '\'' ? s.Substring(1, s.Length - 2) : s;

            sealed class Services : IServiceProvider, IProvideValueTarget, IRootObjectProvider
            {
                readonly Context m_ctx;
                public Services(Context ctx, object target, object property) { m_ctx = ctx; TargetObject = target; TargetProperty = property; }
                public object TargetObject { get; }
                public object TargetProperty { get; }
                public object RootObject => m_ctx.Root;
                public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
            }
        }
    }
}

namespace Xamarin.Forms
{
    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            var o = element.FindByName(name);
            return o is T t ? t : default(T);
        }
    }

    public abstract partial class Element
    {
    }
}
