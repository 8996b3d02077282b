// Stands in for Android.Graphics of Mono.Android: Color (an ARGB value, usable where Android takes an int colour)
// and Matrix; the empty Drawables.TransitionDrawable that a head file imports with `using static`.
namespace Android.Graphics
{
    public struct Color
    {
        readonly int m_argb;

        public Color(int argb)
        {
            m_argb = argb;
        }

        public byte A => (byte)(m_argb >> 24);

        public byte R => (byte)(m_argb >> 16);

        public byte G => (byte)(m_argb >> 8);

        public byte B => (byte)m_argb;

        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static Color Blue => new Color(unchecked((int)0xFF0000FF));

        public static Color Gray => new Color(unchecked((int)0xFF808080));

        public static Color Green => new Color(unchecked((int)0xFF008000));

        public static Color Orange => new Color(unchecked((int)0xFFFFA500));

        public static Color OrangeRed => new Color(unchecked((int)0xFFFF4500));

        public static Color Red => new Color(unchecked((int)0xFFFF0000));

        public static Color Argb(int alpha, int red, int green, int blue) => new Color((alpha << 24) | (red << 16) | (green << 8) | blue);

        /// <summary>#RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            // Android also parses colour names such as red and rejects other lengths with an
            // IllegalArgumentException. Here a name throws a FormatException, and a short string
            // like #FFF is read with alpha 0.
            var v = System.Convert.ToUInt32(colorString.TrimStart('#'), 16);
            if (colorString.Length == 7)
                v |= 0xFF000000;
            return new Color(unchecked((int)v));
        }

        public int ToArgb() => m_argb;

        public static implicit operator int(Color color) => color.m_argb;

        public override string ToString() => "#" + unchecked((uint)m_argb).ToString("X8");
    }

    public class Matrix : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables
{
    public class TransitionDrawable : Java.Lang.Object
    {
    }
}

namespace Android.Icu.Text
{
    public class CaseMap : Java.Lang.Object
    {
    }

    public class LocaleDisplayNames : Java.Lang.Object
    {
    }
}
