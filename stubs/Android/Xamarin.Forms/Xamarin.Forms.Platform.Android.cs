// Stands in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity, which hands the app to the Forms
// stand-in (Application.Current) and starts it; Forms.Init, which tells the Forms stand-in how to make an
// exported renderer (with the activity as its context); and the renderer bases (VisualElementRenderer,
// ViewRenderer) that give the renderer its element and pass on the element's property changes.
using System;
using System.ComponentModel;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(global::Xamarin.Forms.Application application)
        {
            if (application == null)
                throw new System.ArgumentNullException(nameof(application));
            global::Xamarin.Forms.Application.SetCurrentApplication(application);
            application.SendStart();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    public class FormsViewGroup : global::Android.Views.ViewGroup
    {
        public FormsViewGroup(global::Android.Content.Context context) : base(context)
        {
        }
    }

    public class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        global::Android.Views.View IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null)
                old.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }
    }

    public static class ContextExtensions
    {
        public static global::Android.App.Activity GetActivity(this global::Android.Content.Context self) => self as global::Android.App.Activity;
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Makes each exported renderer, when its element is shown, with the activity as its context; gives it the
        /// element and lays it out at the element's size (the page's when the element has none yet).
        /// </summary>
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Internals.Renderers.Create = (element, type) =>
            {
                var renderer = (Platform.Android.IVisualElementRenderer)Activator.CreateInstance(type, activity);
                renderer.SetElement(element);
                int width = (int)(element.Width > 0 ? element.Width : 360), height = (int)(element.Height > 0 ? element.Height : 640);
                renderer.View.Layout(0, 0, width, height);
                return renderer;
            };
        }
    }
}
