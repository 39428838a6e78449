// Stand-in of the Android host: Android.Graphics (Color, Rect, PorterDuff) and drawables,
// which only remember the resource they came from.
namespace Android.Graphics
{
    public readonly struct Color : IEquatable<Color>
    {
        public static readonly Color Black = new Color(0xFF000000);
        public static readonly Color White = new Color(0xFFFFFFFF);
        public static readonly Color Red = new Color(0xFFFF0000);
        public static readonly Color Gray = new Color(0xFF888888);
        public static readonly Color Transparent = new Color(0);

        private readonly uint _argb;

        public Color(uint argb)
        {
            _argb = argb;
        }

        /// <summary>#RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            // Only hex is read; names such as "red", which Android's parseColor accepts, throw
            // FormatException here.
            var hex = colorString.TrimStart('#');
            var value = Convert.ToUInt32(hex, 16);
            return new Color(hex.Length == 6 ? 0xFF000000 | value : value);
        }

        public bool Equals(Color other) => other._argb == _argb;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => (int)_argb;

        public static bool operator ==(Color left, Color right) => left.Equals(right);

        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        public override string ToString() => "#" + _argb.ToString("X8");
    }

    public class Rect : Java.Lang.Object
    {
        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
    }

    public static class PorterDuff
    {
        public enum Mode
        {
            Multiply = 13
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        /// <summary>The resource name the drawable came from ("tick_large"), when it came from one.</summary>
        public string Name { get; internal set; }

        public virtual bool IsStateful => false;

        /// <summary>Opacity, 0 (clear) to 255 (opaque).</summary>
        public int Alpha { get; private set; } = 255;

        public void SetAlpha(int alpha) => Alpha = alpha;

        /// <summary>
        /// Bounds are discarded, whereas Android's Drawable keeps them for getBounds and drawing.
        /// </summary>
        public void SetBounds(int left, int top, int right, int bottom)
        {
        }

        protected virtual bool OnStateChange(int[] state) => false;
    }

    public class LayerDrawable : Drawable
    {
        public LayerDrawable(Drawable[] layers)
        {
            // Only the first layer's name is kept, whereas Android keeps and draws every layer.
            Name = layers.FirstOrDefault()?.Name;
        }
    }
}
