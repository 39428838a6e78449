// Stand-in of the Android host: Android.Content.Res.Resources over the app's resources
// (ids by reflection, colours and strings from Resources/values/*.xml when the app ships them).
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>The colour of a colour resource; black when the app ships no value for it.</summary>
        public Color GetColor(int id) => Lookup("color", id, out var value) ? Color.ParseColor(value) : Color.Black;

        public Color GetColor(int id, Theme theme) => GetColor(id);

        public ColorStateList GetColorStateList(int id) => new ColorStateList(GetColor(id));

        public ColorStateList GetColorStateList(int id, Theme theme) => GetColorStateList(id);

        public Drawable GetDrawable(int id) => new Drawable { Name = Layouts.NameOf(id)?.Name };

        private static bool Lookup(string kind, int id, out string value)
        {
            var name = Layouts.NameOf(id);
            value = name == null ? null : Layouts.Value(kind, name.Value.Name);
            return value != null && (kind != "color" || value.StartsWith("#"));
        }

        public class Theme : Java.Lang.Object
        {
        }
    }

    /// <summary>The app's Assets folder, copied beside the app.</summary>
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(Layouts.AppFolder, "Assets", fileName));
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(Color defaultColor)
        {
            DefaultColor = defaultColor;
        }

        public Color DefaultColor { get; }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density => 2f;
    }
}
