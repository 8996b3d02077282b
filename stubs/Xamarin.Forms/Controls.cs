// Stand-in for Xamarin.Forms: controls (Label, Entry, Button, Image, CheckBox, Switch, pickers, WebView, ...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    static class P
    {
        public static BindableProperty Make<TOwner, TValue>(string name, TValue def = default(TValue), BindingMode mode = BindingMode.OneWay,
            BindableProperty.BindingPropertyChangedDelegate changed = null)
            => BindableProperty.Create(name, typeof(TValue), typeof(TOwner), def, mode, propertyChanged: changed);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double oldValue, double newValue) { OldValue = oldValue; NewValue = newValue; }
        public double OldValue { get; }
        public double NewValue { get; }
    }

    public class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime oldDate, DateTime newDate) { OldDate = oldDate; NewDate = newDate; }
        public DateTime OldDate { get; }
        public DateTime NewDate { get; }
    }

    [ContentProperty("Text")]
    public class Label : View
    {
        public static readonly BindableProperty TextProperty = P.Make<Label, string>(nameof(Text));
        public static readonly BindableProperty FormattedTextProperty = P.Make<Label, FormattedString>(nameof(FormattedText), null, BindingMode.OneWay,
            (b, o, n) => { var l = (Label)b; if (o is FormattedString of) l.RemoveLogical(of); if (n is FormattedString nf) l.AddLogical(nf); });
        public static readonly BindableProperty TextColorProperty = P.Make<Label, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = P.Make<Label, double>(nameof(FontSize), 14.0);
        public static readonly BindableProperty FontAttributesProperty = P.Make<Label, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty FontFamilyProperty = P.Make<Label, string>(nameof(FontFamily));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = P.Make<Label, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = P.Make<Label, TextAlignment>(nameof(VerticalTextAlignment));
        public static readonly BindableProperty LineBreakModeProperty = P.Make<Label, LineBreakMode>(nameof(LineBreakMode), LineBreakMode.WordWrap);
        public static readonly BindableProperty MaxLinesProperty = P.Make<Label, int>(nameof(MaxLines), -1);
        public static readonly BindableProperty TextDecorationsProperty = P.Make<Label, TextDecorations>(nameof(TextDecorations));
        public static readonly BindableProperty PaddingProperty = P.Make<Label, Thickness>(nameof(Padding));
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public FormattedString FormattedText { get { return (FormattedString)GetValue(FormattedTextProperty); } set { SetValue(FormattedTextProperty, value); } }
        public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontAttributes FontAttributes { get { return (FontAttributes)GetValue(FontAttributesProperty); } set { SetValue(FontAttributesProperty, value); } }
        public string FontFamily { get { return (string)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public TextAlignment HorizontalTextAlignment { get { return (TextAlignment)GetValue(HorizontalTextAlignmentProperty); } set { SetValue(HorizontalTextAlignmentProperty, value); } }
        public TextAlignment VerticalTextAlignment { get { return (TextAlignment)GetValue(VerticalTextAlignmentProperty); } set { SetValue(VerticalTextAlignmentProperty, value); } }
        public TextAlignment XAlign { get { return HorizontalTextAlignment; } set { HorizontalTextAlignment = value; } }
        public TextAlignment YAlign { get { return VerticalTextAlignment; } set { VerticalTextAlignment = value; } }
        public LineBreakMode LineBreakMode { get { return (LineBreakMode)GetValue(LineBreakModeProperty); } set { SetValue(LineBreakModeProperty, value); } }
        public int MaxLines { get { return (int)GetValue(MaxLinesProperty); } set { SetValue(MaxLinesProperty, value); } }
        public TextDecorations TextDecorations { get { return (TextDecorations)GetValue(TextDecorationsProperty); } set { SetValue(TextDecorationsProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        /// <summary>
        /// These five are plain auto-properties with no bindable property behind them, so they
        /// cannot be bound or styled. Xamarin.Forms backs each of them with a bindable property.
        /// The same holds for the plain properties on the other controls in this file.
        /// </summary>
        public double LineHeight { get; set; } = -1;
        public double CharacterSpacing { get; set; }
        public TextType TextType { get; set; }
        public TextTransform TextTransform { get; set; }
        public Font Font { get; set; }
    }

    [ContentProperty("Text")]
    public class Span : GestureElement
    {
        public static readonly BindableProperty TextProperty = P.Make<Span, string>(nameof(Text), "");
        public static readonly BindableProperty TextColorProperty = P.Make<Span, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty BackgroundColorProperty = P.Make<Span, Color>(nameof(BackgroundColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = P.Make<Span, double>(nameof(FontSize), 14.0);
        public static readonly BindableProperty FontAttributesProperty = P.Make<Span, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty StyleProperty = P.Make<Span, Style>(nameof(Style), null, BindingMode.OneWay, (b, o, n) => (n as Style)?.Apply(b));
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
        public Color ForegroundColor { get { return TextColor; } set { TextColor = value; } }
        public Color BackgroundColor { get { return (Color)GetValue(BackgroundColorProperty); } set { SetValue(BackgroundColorProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontAttributes FontAttributes { get { return (FontAttributes)GetValue(FontAttributesProperty); } set { SetValue(FontAttributesProperty, value); } }
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }
        public string FontFamily { get; set; }
        public TextDecorations TextDecorations { get; set; }
        public double LineHeight { get; set; }
    }

    public class GestureElement : Element
    {
        public IList<IGestureRecognizer> GestureRecognizers { get; }
        public GestureElement()
        {
            GestureRecognizers = new AttachingList<IGestureRecognizer>(g => { if (g is Element e) AddLogical(e); }, g => { if (g is Element e) RemoveLogical(e); });
        }
    }

    [ContentProperty("Spans")]
    public class FormattedString : Element
    {
        public IList<Span> Spans { get; }
        public FormattedString()
        {
            Spans = new AttachingList<Span>(s => { AddLogical(s); s.PropertyChanged += OnSpanChanged; }, s => { RemoveLogical(s); s.PropertyChanged -= OnSpanChanged; });
        }
        void OnSpanChanged(object s, System.ComponentModel.PropertyChangedEventArgs e) => OnPropertyChanged(nameof(Spans));
        public static implicit operator FormattedString(string s) { var f = new FormattedString(); f.Spans.Add(new Span { Text = s }); return f; }
        public static explicit operator string(FormattedString f) => f?.ToString();
        public override string ToString() { var s = ""; foreach (var sp in Spans) s += sp.Text; return s; }
    }

    public abstract class InputView : View
    {
        public static readonly BindableProperty TextProperty = P.Make<InputView, string>(nameof(Text), null, BindingMode.TwoWay,
            (b, o, n) => ((InputView)b).OnTextChanged((string)o, (string)n));
        public static readonly BindableProperty PlaceholderProperty = P.Make<InputView, string>(nameof(Placeholder));
        public static readonly BindableProperty PlaceholderColorProperty = P.Make<InputView, Color>(nameof(PlaceholderColor), Color.Default);
        public static readonly BindableProperty TextColorProperty = P.Make<InputView, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = P.Make<InputView, double>(nameof(FontSize), 14.0);
        public static readonly BindableProperty KeyboardProperty = P.Make<InputView, Keyboard>(nameof(Keyboard), Keyboard.Default);
        public static readonly BindableProperty MaxLengthProperty = P.Make<InputView, int>(nameof(MaxLength), int.MaxValue);
        public static readonly BindableProperty IsReadOnlyProperty = P.Make<InputView, bool>(nameof(IsReadOnly));
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public string Placeholder { get { return (string)GetValue(PlaceholderProperty); } set { SetValue(PlaceholderProperty, value); } }
        public Color PlaceholderColor { get { return (Color)GetValue(PlaceholderColorProperty); } set { SetValue(PlaceholderColorProperty, value); } }
        public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public Keyboard Keyboard { get { return (Keyboard)GetValue(KeyboardProperty); } set { SetValue(KeyboardProperty, value); } }
        public int MaxLength { get { return (int)GetValue(MaxLengthProperty); } set { SetValue(MaxLengthProperty, value); } }
        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }
        public bool IsSpellCheckEnabled { get; set; }
        public bool IsTextPredictionEnabled { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public string FontFamily { get; set; }
        public TextTransform TextTransform { get; set; }
        public double CharacterSpacing { get; set; }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        protected virtual void OnTextChanged(string oldValue, string newValue) => TextChanged?.Invoke(this, new TextChangedEventArgs(oldValue, newValue));
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = P.Make<Entry, bool>(nameof(IsPassword));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = P.Make<Entry, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = P.Make<Entry, TextAlignment>(nameof(VerticalTextAlignment));
        public static readonly BindableProperty ReturnCommandProperty = P.Make<Entry, ICommand>(nameof(ReturnCommand));
        public bool IsPassword { get { return (bool)GetValue(IsPasswordProperty); } set { SetValue(IsPasswordProperty, value); } }
        public TextAlignment HorizontalTextAlignment { get { return (TextAlignment)GetValue(HorizontalTextAlignmentProperty); } set { SetValue(HorizontalTextAlignmentProperty, value); } }
        public TextAlignment VerticalTextAlignment { get { return (TextAlignment)GetValue(VerticalTextAlignmentProperty); } set { SetValue(VerticalTextAlignmentProperty, value); } }
        public ICommand ReturnCommand { get { return (ICommand)GetValue(ReturnCommandProperty); } set { SetValue(ReturnCommandProperty, value); } }
        public object ReturnCommandParameter { get; set; }
        public ReturnType ReturnType { get; set; }
        public ClearButtonVisibility ClearButtonVisibility { get; set; }
        public int CursorPosition { get; set; }
        public int SelectionLength { get; set; }
        public event EventHandler Completed;
        /// <summary>
        /// ReturnCommand runs without asking CanExecute first, whereas Xamarin.Forms skips the
        /// command when CanExecute returns false.
        /// </summary>
        public void SendCompleted() { ReturnCommand?.Execute(ReturnCommandParameter); Completed?.Invoke(this, EventArgs.Empty); }
    }

    public class Editor : InputView
    {
        public EditorAutoSizeOption AutoSize { get; set; }
        public event EventHandler Completed;
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public enum EditorAutoSizeOption { Disabled, TextChanges }

    public class SearchBar : InputView
    {
        public ICommand SearchCommand { get; set; }
        public object SearchCommandParameter { get; set; }
        public event EventHandler SearchButtonPressed;
        /// <summary>
        /// A null SearchCommandParameter is replaced by Text here, and CanExecute is not asked.
        /// Xamarin.Forms passes SearchCommandParameter unchanged and does not search when
        /// CanExecute returns false.
        /// </summary>
        public void OnSearchButtonPressed() { SearchCommand?.Execute(SearchCommandParameter ?? Text); SearchButtonPressed?.Invoke(this, EventArgs.Empty); }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = P.Make<Button, string>(nameof(Text));
        public static readonly BindableProperty CommandProperty = P.Make<Button, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = P.Make<Button, object>(nameof(CommandParameter));
        public static readonly BindableProperty TextColorProperty = P.Make<Button, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = P.Make<Button, double>(nameof(FontSize), 14.0);
        public static readonly BindableProperty ImageSourceProperty = P.Make<Button, ImageSource>(nameof(ImageSource));
        public static readonly BindableProperty BorderColorProperty = P.Make<Button, Color>(nameof(BorderColor), Color.Default);
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }
        public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public ImageSource ImageSource { get { return (ImageSource)GetValue(ImageSourceProperty); } set { SetValue(ImageSourceProperty, value); } }
        public Color BorderColor { get { return (Color)GetValue(BorderColorProperty); } set { SetValue(BorderColorProperty, value); } }
        public double BorderWidth { get; set; }
        public int CornerRadius { get; set; }
        public Thickness Padding { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public string FontFamily { get; set; }
        public TextTransform TextTransform { get; set; }
        public ButtonContentLayout ContentLayout { get; set; }
        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;
        /// <summary>
        /// One call raises Pressed, runs the command, then raises Clicked and Released, as for a
        /// whole tap. Xamarin.Forms raises Pressed and Released from separate press and release
        /// calls.
        /// </summary>
        public void SendClicked()
        {
            if (!IsEnabled) return;
            Pressed?.Invoke(this, EventArgs.Empty);
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
            Released?.Invoke(this, EventArgs.Empty);
        }

        public sealed class ButtonContentLayout
        {
            public enum ImagePosition { Left, Top, Right, Bottom }
            public ButtonContentLayout(ImagePosition position, double spacing) { Position = position; Spacing = spacing; }
            public ImagePosition Position { get; }
            public double Spacing { get; }
        }
    }

    public class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = P.Make<ImageButton, ImageSource>(nameof(Source));
        public static readonly BindableProperty CommandProperty = P.Make<ImageButton, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = P.Make<ImageButton, object>(nameof(CommandParameter));
        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }
        public Aspect Aspect { get; set; }
        public Color BorderColor { get; set; }
        public double BorderWidth { get; set; }
        public int CornerRadius { get; set; }
        public Thickness Padding { get; set; }
        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;
        public void SendClicked()
        {
            if (!IsEnabled) return;
            Pressed?.Invoke(this, EventArgs.Empty);
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Clicked?.Invoke(this, EventArgs.Empty);
            Released?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = P.Make<Image, ImageSource>(nameof(Source));
        public static readonly BindableProperty AspectProperty = P.Make<Image, Aspect>(nameof(Aspect));
        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Aspect Aspect { get { return (Aspect)GetValue(AspectProperty); } set { SetValue(AspectProperty, value); } }
        public bool IsOpaque { get; set; }
        public bool IsAnimationPlaying { get; set; }
        /// <summary>
        /// This is fixed at false here, whereas Xamarin.Forms reports true while the source is
        /// loading.
        /// </summary>
        public bool IsLoading => false;
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = P.Make<CheckBox, bool>(nameof(IsChecked), false, BindingMode.TwoWay,
            (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));
        public static readonly BindableProperty ColorProperty = P.Make<CheckBox, Color>(nameof(Color), Color.Default);
        public bool IsChecked { get { return (bool)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = P.Make<Switch, bool>(nameof(IsToggled), false, BindingMode.TwoWay,
            (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));
        public bool IsToggled { get { return (bool)GetValue(IsToggledProperty); } set { SetValue(IsToggledProperty, value); } }
        public Color OnColor { get; set; }
        public Color ThumbColor { get; set; }
        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = P.Make<ActivityIndicator, bool>(nameof(IsRunning));
        public static readonly BindableProperty ColorProperty = P.Make<ActivityIndicator, Color>(nameof(Color), Color.Default);
        public bool IsRunning { get { return (bool)GetValue(IsRunningProperty); } set { SetValue(IsRunningProperty, value); } }
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = P.Make<BoxView, Color>(nameof(Color), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = P.Make<BoxView, CornerRadius>(nameof(CornerRadius));
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }
    }

    public class ProgressBar : View
    {
        // kept between 0 and 1, as on a phone
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBar), 0.0,
            coerceValue: (b, v) => Math.Min(1.0, Math.Max(0.0, (double)v)));
        public static readonly BindableProperty ProgressColorProperty = P.Make<ProgressBar, Color>(nameof(ProgressColor), Color.Default);
        public double Progress { get { return (double)GetValue(ProgressProperty); } set { SetValue(ProgressProperty, value); } }
        public Color ProgressColor { get { return (Color)GetValue(ProgressColorProperty); } set { SetValue(ProgressColorProperty, value); } }
        /// <summary>
        /// Progress is set at once, and length and easing are ignored. Xamarin.Forms animates to
        /// the value over length milliseconds.
        /// </summary>
        public Task<bool> ProgressTo(double value, uint length, Easing easing) { Progress = value; return Task.FromResult(true); }
    }

    public class Slider : View
    {
        public static readonly BindableProperty MinimumProperty = P.Make<Slider, double>(nameof(Minimum));
        public static readonly BindableProperty MaximumProperty = P.Make<Slider, double>(nameof(Maximum), 1.0);
        /// <summary>
        /// Value is neither coerced nor checked here, so it can fall outside Minimum and Maximum.
        /// Xamarin.Forms clamps Value into that range.
        /// </summary>
        public static readonly BindableProperty ValueProperty = P.Make<Slider, double>(nameof(Value), 0.0, BindingMode.TwoWay,
            (b, o, n) => ((Slider)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs((double)o, (double)n)));
        public Slider() { }
        public Slider(double min, double max, double val) { Minimum = min; Maximum = max; Value = val; }
        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public Color MinimumTrackColor { get; set; }
        public Color MaximumTrackColor { get; set; }
        public Color ThumbColor { get; set; }
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        public event EventHandler DragStarted;
        public event EventHandler DragCompleted;
        public void SendDragCompleted() => DragCompleted?.Invoke(this, EventArgs.Empty);
    }

    public class Stepper : View
    {
        /// <summary>
        /// Minimum, Maximum and Increment are plain properties here, and Value is not clamped to
        /// them. Xamarin.Forms makes them bindable and clamps Value.
        /// </summary>
        public static readonly BindableProperty ValueProperty = P.Make<Stepper, double>(nameof(Value), 0.0, BindingMode.TwoWay,
            (b, o, n) => ((Stepper)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs((double)o, (double)n)));
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public double Minimum { get; set; }
        public double Maximum { get; set; } = 100;
        public double Increment { get; set; } = 1;
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
    }

    public class DatePicker : View
    {
        /// <summary>
        /// DateTime.Today is read once, when the type's static fields are set up, so a picker
        /// created after midnight still defaults to the earlier day. Dates outside MinimumDate and
        /// MaximumDate, or carrying a time of day, are stored as given. Xamarin.Forms computes the
        /// default on use and coerces the date into the range with the time part removed.
        /// </summary>
        public static readonly BindableProperty DateProperty = P.Make<DatePicker, DateTime>(nameof(Date), DateTime.Today, BindingMode.TwoWay,
            (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)o, (DateTime)n)));
        public static readonly BindableProperty FormatProperty = P.Make<DatePicker, string>(nameof(Format), "d");
        public static readonly BindableProperty TextColorProperty = P.Make<DatePicker, Color>(nameof(TextColor), Color.Default);
        public DateTime Date { get { return (DateTime)GetValue(DateProperty); } set { SetValue(DateProperty, value); } }
        public string Format { get { return (string)GetValue(FormatProperty); } set { SetValue(FormatProperty, value); } }
        public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
        public DateTime MinimumDate { get; set; } = new DateTime(1900, 1, 1);
        public DateTime MaximumDate { get; set; } = new DateTime(2100, 12, 31);
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public event EventHandler<DateChangedEventArgs> DateSelected;
    }

    public class TimePicker : View
    {
        /// <summary>
        /// Any TimeSpan is accepted here. Xamarin.Forms rejects a time that is negative or 24 hours
        /// or longer.
        /// </summary>
        public static readonly BindableProperty TimeProperty = P.Make<TimePicker, TimeSpan>(nameof(Time), TimeSpan.Zero, BindingMode.TwoWay);
        public static readonly BindableProperty FormatProperty = P.Make<TimePicker, string>(nameof(Format), "t");
        public static readonly BindableProperty TextColorProperty = P.Make<TimePicker, Color>(nameof(TextColor), Color.Default);
        public TimeSpan Time { get { return (TimeSpan)GetValue(TimeProperty); } set { SetValue(TimeProperty, value); } }
        public string Format { get { return (string)GetValue(FormatProperty); } set { SetValue(FormatProperty, value); } }
        public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
    }

    public class Picker : View
    {
        public static readonly BindableProperty TitleProperty = P.Make<Picker, string>(nameof(Title));
        public static readonly BindableProperty ItemsSourceProperty = P.Make<Picker, IList>(nameof(ItemsSource), null, BindingMode.OneWay,
            (b, o, n) => ((Picker)b).OnItemsSourceChanged());
        /// <summary>
        /// SelectedIndex is not coerced, so an out-of-range index stays as set and only makes
        /// SelectedItem null. Xamarin.Forms clamps it to between -1 and the last item.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = P.Make<Picker, int>(nameof(SelectedIndex), -1, BindingMode.TwoWay,
            (b, o, n) => ((Picker)b).OnSelectedIndexChanged());
        public static readonly BindableProperty SelectedItemProperty = P.Make<Picker, object>(nameof(SelectedItem), null, BindingMode.TwoWay,
            (b, o, n) => ((Picker)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty TextColorProperty = P.Make<Picker, Color>(nameof(TextColor), Color.Default);
        public string Title { get { return (string)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public IList ItemsSource { get { return (IList)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        public Color TextColor { get { return (Color)GetValue(TextColorProperty); } set { SetValue(TextColorProperty, value); } }
        public Color TitleColor { get; set; }
        public double FontSize { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public BindingBase ItemDisplayBinding { get; set; }
        /// <summary>
        /// Items is never filled from ItemsSource, and changes to either collection are not
        /// watched. Xamarin.Forms refills Items through ItemDisplayBinding and updates the
        /// selection when a collection changes.
        /// </summary>
        public IList<string> Items { get; } = new ObservableCollection<string>();
        public event EventHandler SelectedIndexChanged;
        bool m_syncing;

        /// <summary>The text of each item as the phone shows it.</summary>
        public IList<string> DisplayItems()
        {
            var list = new List<string>();
            if (ItemsSource == null) { list.AddRange(Items); return list; }
            foreach (var item in ItemsSource)
            {
                object shown = item;
                // Only the binding's path is walked, so its converter and StringFormat do not
                // change the shown text.
                if (ItemDisplayBinding is Binding b && b.Path != null && b.Path != ".")
                {
                    object cur = item;
                    foreach (var part in Binding.Split(b.Path)) if (!Internals.PropertyPath.TryGet(cur, part, out cur)) break;
                    shown = cur;
                }
                list.Add(shown?.ToString());
            }
            return list;
        }

        void OnItemsSourceChanged()
        {
            if (SelectedItem != null && ItemsSource != null) SelectedIndex = ItemsSource.IndexOf(SelectedItem);
        }

        void OnSelectedIndexChanged()
        {
            if (m_syncing) { SelectedIndexChanged?.Invoke(this, EventArgs.Empty); return; }
            m_syncing = true;
            var count = ItemsSource?.Count ?? Items.Count;
            SelectedItem = SelectedIndex >= 0 && SelectedIndex < count ? (ItemsSource != null ? ItemsSource[SelectedIndex] : Items[SelectedIndex]) : null;
            m_syncing = false;
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        void OnSelectedItemChanged(object item)
        {
            if (m_syncing) return;
            m_syncing = true;
            SelectedIndex = ItemsSource != null ? ItemsSource.IndexOf(item) : Items.IndexOf(item as string);
            m_syncing = false;
        }
    }

    public class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
        public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.ToString() };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
        public override string ToString() => Url;
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public string Html { get; set; }
        public string BaseUrl { get; set; }
        public override string ToString() => Html;
    }

    public enum WebNavigationEvent { Back = 1, Forward, NewPage, Refresh }
    public enum WebNavigationResult { Success = 1, Cancel, Timeout, Failure }

    public class WebNavigatingEventArgs : EventArgs
    {
        public WebNavigatingEventArgs(WebNavigationEvent e, WebViewSource source, string url) { NavigationEvent = e; Source = source; Url = url; }
        public WebNavigationEvent NavigationEvent { get; }
        public WebViewSource Source { get; }
        public string Url { get; }
        public bool Cancel { get; set; }
    }

    public class WebNavigatedEventArgs : EventArgs
    {
        public WebNavigatedEventArgs(WebNavigationEvent e, WebViewSource source, string url, WebNavigationResult result) { NavigationEvent = e; Source = source; Url = url; Result = result; }
        public WebNavigationEvent NavigationEvent { get; }
        public WebViewSource Source { get; }
        public string Url { get; }
        public WebNavigationResult Result { get; }
    }

    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = P.Make<WebView, WebViewSource>(nameof(Source));
        public WebViewSource Source { get { return (WebViewSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public bool CanGoBack { get; private set; }
        public bool CanGoForward { get; private set; }
        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;
        /// <summary>
        /// The navigation and script members do nothing. CanGoBack and CanGoForward stay false, and
        /// EvaluateJavaScriptAsync returns null. Setting Source raises neither Navigating nor
        /// Navigated; only the Send methods raise them.
        /// </summary>
        public void GoBack() { }
        public void GoForward() { }
        public void Reload() { }
        public void Eval(string script) { }
        public Task<string> EvaluateJavaScriptAsync(string script) => Task.FromResult<string>(null);
        public void SendNavigated(WebNavigatedEventArgs args) => Navigated?.Invoke(this, args);
        public void SendNavigating(WebNavigatingEventArgs args) => Navigating?.Invoke(this, args);
    }

    public abstract class ImageSource : Element
    {
        public static implicit operator ImageSource(string source)
            => source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out var u) && (u.Scheme == "http" || u.Scheme == "https") ? FromUri(u) : FromFile(source);
        public static implicit operator ImageSource(Uri uri) => FromUri(uri);
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = t => Task.FromResult(stream()) };
        /// <summary>
        /// The resource name becomes a file source, and the assembly or type is ignored.
        /// Xamarin.Forms loads the embedded resource as a stream.
        /// </summary>
        public static ImageSource FromResource(string resource, System.Reflection.Assembly sourceAssembly = null) => new FileImageSource { File = resource };
        public static ImageSource FromResource(string resource, Type resolvingType) => new FileImageSource { File = resource };
        /// <summary>
        /// No subclass overrides this, so a FileImageSource with a null or empty File still reports
        /// false. Xamarin.Forms reports true in that case.
        /// </summary>
        public virtual bool IsEmpty => false;
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public static implicit operator FileImageSource(string file) => new FileImageSource { File = file };
        public static implicit operator string(FileImageSource f) => f?.File;
        public override string ToString() => File;
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        /// <summary>
        /// CachingEnabled defaults to false and CacheValidity to zero here. Xamarin.Forms defaults
        /// them to true and one day.
        /// </summary>
        public bool CachingEnabled { get; set; }
        public TimeSpan CacheValidity { get; set; }
        public override string ToString() => Uri?.ToString();
    }

    public class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }
        public override string ToString() => "stream";
    }

    public class FontImageSource : ImageSource
    {
        public string Glyph { get; set; }
        public string FontFamily { get; set; }
        public Color Color { get; set; }
        public double Size { get; set; }
        public override string ToString() => Glyph;
    }

    /// <summary>
    /// This class is empty. The Xamarin.Forms class also offers a render loop flag, a display
    /// callback and Display.
    /// </summary>
    public class OpenGLView : View { }
}
