// Stand-in for Xamarin.Forms: value types (Color, Thickness, LayoutOptions, GridLength, Rectangle, ...) and enums.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color : IEquatable<Color>
    {
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        readonly bool m_set;

        public Color(double r, double g, double b, double a) { R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a); m_set = true; }
        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        public Color(double value) : this(value, value, value, 1) { }
        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        /// <summary>
        /// Default has 0 in R, G, B and A here and is told apart only by IsDefault; in
        /// Xamarin.Forms those four channels read -1.
        /// </summary>
        public static Color Default => default(Color);
        public bool IsDefault => !m_set;
        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0);
        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
        public Color MultiplyAlpha(double a) => new Color(R, G, B, A * a);
        public Color WithAlpha(double a) => new Color(R, G, B, a);

        /// <summary>
        /// Xamarin.Forms returns Default for a string shorter than three characters or with a digit
        /// count other than 3, 4, 6 or 8. Here an empty string throws from uint.Parse, and other
        /// lengths are parsed into whatever bits they give. Surrounding whitespace and every
        /// leading '#' are dropped first.
        /// </summary>
        public static Color FromHex(string hex)
        {
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4) { var s = ""; foreach (var c in hex) s += new string(c, 2); hex = s; }
            uint v = uint.Parse(hex, NumberStyles.HexNumber);
            if (hex.Length == 6) return FromRgb((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255);
            return FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, (int)(v >> 24) & 255);
        }

        public string ToHex() => IsDefault ? "Default" : string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", (int)(A * 255), (int)(R * 255), (int)(G * 255), (int)(B * 255));
        public override string ToString() => ToHex();
        public bool Equals(Color o) => m_set == o.m_set && R == o.R && G == o.G && B == o.B && A == o.A;
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A, m_set);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);

        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color DarkGray = FromRgb(169, 169, 169);
        public static readonly Color Yellow = FromRgb(255, 255, 0);
        public static readonly Color Orange = FromRgb(255, 165, 0);
        public static readonly Color Accent = FromRgb(51, 153, 255);

        public static Color Parse(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#")) return FromHex(s);
            if (s.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                var inner = s.Substring(s.IndexOf('(') + 1).TrimEnd(')').Split(',');
                var a = inner.Length > 3 ? double.Parse(inner[3], CultureInfo.InvariantCulture) : 1;
                return new Color(double.Parse(inner[0]) / 255, double.Parse(inner[1]) / 255, double.Parse(inner[2]) / 255, a);
            }
            if (s.StartsWith("Color.")) s = s.Substring(6);
            if (s.Equals("Default", StringComparison.OrdinalIgnoreCase)) return Default;
            var f = typeof(Color).GetField(s, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
            if (f != null) return (Color)f.GetValue(null);
            try
            {
                var sd = System.Drawing.Color.FromName(s);
                if (sd.A != 0 || s.Equals("Transparent", StringComparison.OrdinalIgnoreCase)) return FromRgba((int)sd.R, sd.G, sd.B, sd.A);
            }
            catch { }
            throw new FormatException("Cannot convert \"" + s + "\" into Color");
        }
    }

    public struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;
        public static implicit operator Thickness(double d) => new Thickness(d);
        public static Thickness Parse(string s)
        {
            s = s.Trim();
            if (!s.Contains(",") && s.Contains(" "))
            {
                // the CSS order: top right bottom left
                var c = Array.ConvertAll(s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), x => double.Parse(x, CultureInfo.InvariantCulture));
                return c.Length == 2 ? new Thickness(c[1], c[0]) : c.Length == 3 ? new Thickness(c[1], c[0], c[1], c[2]) : new Thickness(c[3], c[0], c[1], c[2]);
            }
            var p = s.Split(',');
            var d = Array.ConvertAll(p, x => double.Parse(x.Trim(), CultureInfo.InvariantCulture));
            return d.Length == 1 ? new Thickness(d[0]) : d.Length == 2 ? new Thickness(d[0], d[1]) : new Thickness(d[0], d[1], d[2], d[3]);
        }
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        /// <summary>
        /// Takes a negative or NaN value without complaint; Xamarin.Forms throws ArgumentException
        /// for either.
        /// </summary>
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double d) => new GridLength(d);
        public static GridLength Parse(string s)
        {
            s = s.Trim();
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) return Auto;
            if (s.EndsWith("*")) return new GridLength(s.Length == 1 ? 1 : double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
        }
    }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point(double x, double y) { X = x; Y = y; }
    }

    public struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public Size(double w, double h) { Width = w; Height = h; }
    }

    public struct Rectangle
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Rectangle(double x, double y, double w, double h) { X = x; Y = y; Width = w; Height = h; }
        public static Rectangle Parse(string s)
        {
            var d = Array.ConvertAll(s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries), x => x.Trim() == "AutoSize" ? -1 : double.Parse(x.Trim(), CultureInfo.InvariantCulture));
            return new Rectangle(d[0], d[1], d.Length > 2 ? d[2] : -1, d.Length > 3 ? d[3] : -1);
        }
    }

    public struct CornerRadius
    {
        public double TopLeft { get; } public double TopRight { get; } public double BottomLeft { get; } public double BottomRight { get; }
        public CornerRadius(double u) : this(u, u, u, u) { }
        public CornerRadius(double tl, double tr, double bl, double br) { TopLeft = tl; TopRight = tr; BottomLeft = bl; BottomRight = br; }
        public static implicit operator CornerRadius(double d) => new CornerRadius(d);
    }

    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum TextAlignment { Start, Center, End }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    /// <summary>
    /// Lacks the [Flags] attribute that Xamarin.Forms puts on TextDecorations, so ToString of
    /// Underline | Strikethrough gives "3" here instead of "Underline, Strikethrough".
    /// </summary>
    public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum TextType { Text, Html }
    public enum TextTransform { Default, None, Lowercase, Uppercase }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    [Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = 15 }
    public enum ListViewCachingStrategy { RetainElement, RecycleElement, RecycleElementAndDataTemplate }
    public enum SeparatorVisibility { Default, None }
    public enum SelectionMode { None, Single, Multiple }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum ToolbarItemOrder { Default, Primary, Secondary }
    public enum ReturnType { Default, Done, Go, Next, Search, Send }
    public enum ClearButtonVisibility { Never, WhileEditing }
    public enum FlowDirection { MatchParent, LeftToRight, RightToLeft }
    /// <summary>
    /// Also lacks [Flags], unlike Xamarin.Forms. Since Keyboard.Create names its keyboard with
    /// flags.ToString(), CapitalizeSentence | Spellcheck gives a keyboard named "3".
    /// </summary>
    public enum KeyboardFlags { None = 0, CapitalizeSentence = 1, Spellcheck = 2, Suggestions = 4, CapitalizeWord = 8, CapitalizeCharacter = 16, CapitalizeNone = 32, All = -1 }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum FlexDirection { Row, RowReverse, Column, ColumnReverse }
    public enum FlexWrap { NoWrap, Wrap, Reverse }
    public enum FlexJustify { Start = 1, Center = 2, End = 3, SpaceBetween = 4, SpaceAround = 5, SpaceEvenly = 6 }
    public enum FlexAlignItems { Stretch, Center, Start, End }
    public enum FlexAlignContent { Stretch, Center, Start, End, SpaceBetween, SpaceAround, SpaceEvenly }
    public enum ItemSizingStrategy { MeasureAllItems, MeasureFirstItem }
    public enum SwipeMode { Reveal, Execute }
    public enum GestureStatus { Started, Running, Completed, Canceled }
    public enum SwipeDirection { Right = 1, Left = 2, Up = 4, Down = 8 }

    public class Keyboard
    {
        readonly string m_name;
        Keyboard(string n) { m_name = n; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Url { get; } = new Keyboard("Url");
        public static Keyboard Chat { get; } = new Keyboard("Chat");
        public static Keyboard Plain { get; } = new Keyboard("Plain");
        /// <summary>
        /// Xamarin.Forms returns a keyboard type that keeps the flags themselves; in this stub only
        /// their string survives, as the name.
        /// </summary>
        public static Keyboard Create(KeyboardFlags flags) => new Keyboard(flags.ToString());
        public override string ToString() => m_name;
    }

    /// <summary>
    /// A class in this stub, so assignments share one mutable object; Font in Xamarin.Forms is a
    /// struct.
    /// </summary>
    public class Font
    {
        public double FontSize { get; set; }
        public string FontFamily { get; set; }
        public FontAttributes FontAttributes { get; set; }
        public static Font SystemFontOfSize(double size) => new Font { FontSize = size };
        public static Font SystemFontOfSize(double size, FontAttributes a) => new Font { FontSize = size, FontAttributes = a };
        public static Font Default => new Font();
    }
}
