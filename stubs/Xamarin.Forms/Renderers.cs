// Stand-in for Xamarin.Forms' renderer registry: [assembly: ExportRenderer] and the creation of each exported
// renderer when its element is shown (the platform, here the Android stand-in, says how to make one).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target)
        {
            Handler = handler;
            Target = target;
        }

        /// <summary>The element type.</summary>
        public Type Handler { get; }

        /// <summary>The renderer type.</summary>
        public Type Target { get; }
    }
}

namespace Xamarin.Forms.Internals
{
    public static class Renderers
    {
        static readonly Dictionary<Type, Type> s_exported = new Dictionary<Type, Type>();
        static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();
        static readonly ConditionalWeakTable<VisualElement, object> s_made = new ConditionalWeakTable<VisualElement, object>();

        /// <summary>Set by the platform: makes the renderer of the given type for the element and gives it the element.</summary>
        public static Func<VisualElement, Type, object> Create { get; set; }

        /// <summary>The renderer made for the element, or null.</summary>
        public static object Of(VisualElement element) => s_made.TryGetValue(element, out var r) ? r : null;

        /// <summary>Makes the renderers of the elements under root (pages below it excepted) that have none yet.</summary>
        public static void Realise(Element root)
        {
            if (Create == null || root == null) return;
            if (root is VisualElement ve && Of(ve) == null)
            {
                var type = RendererFor(ve.GetType());
                if (type != null)
                {
                    s_made.Add(ve, type);   // taken before creating: the renderer may change the element
                    var renderer = Create(ve, type);
                    s_made.AddOrUpdate(ve, renderer);
                }
            }
            foreach (var c in new List<Element>(root.LogicalChildren))
                if (!(c is Page)) Realise(c);
        }

        static Type RendererFor(Type elementType)
        {
            lock (s_exported)
            {
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (!s_scanned.Add(a) || a.IsDynamic) continue;
                    foreach (var e in a.GetCustomAttributes<ExportRendererAttribute>()) s_exported[e.Handler] = e.Target;
                }
                for (var t = elementType; t != null && t != typeof(View); t = t.BaseType)
                    if (s_exported.TryGetValue(t, out var r)) return r;
                return null;
            }
        }
    }
}
