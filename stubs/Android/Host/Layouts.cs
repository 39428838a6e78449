// Stand-in of the Android host: the app's resources. Ids come from the app's generated
// _Microsoft.Android.Resource.Designer.ResourceConstant (found by reflection); layouts are read
// from Resources/layout/NAME.xml beside the app and turned into view objects.
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    public static class Layouts
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static Dictionary<int, (string Kind, string Name)> _names;
        private static Dictionary<string, int> _ids;
        private static Dictionary<string, string> _values;
        private static Dictionary<string, Type> _viewTypes;
        private static string _folder;

        /// <summary>The folder of the app's assembly (where its Resources and Assets folders are copied).</summary>
        internal static string AppFolder
        {
            get
            {
                Load();
                return Path.GetDirectoryName(_folder);
            }
        }

        /// <summary>The kind and name of a resource id ("layout", "main"), or null when the app has no such id.</summary>
        public static (string Kind, string Name)? NameOf(int id)
        {
            Load();
            return _names != null && _names.TryGetValue(id, out var name) ? name : null;
        }

        /// <summary>The int of @+id/NAME, or View.NoId.</summary>
        public static int IdOf(string name)
        {
            Load();
            return _ids.TryGetValue(name, out var id) ? id : View.NoId;
        }

        /// <summary>A value from Resources/values/*.xml (string or color), by kind and name; null when there is none.</summary>
        public static string Value(string kind, string name)
        {
            Load();
            return _values.TryGetValue(kind + "/" + name, out var value) ? value : null;
        }

        public static View Inflate(Context context, int layoutId, ViewGroup root, bool attachToRoot)
        {
            var name = NameOf(layoutId);
            if (name == null || name.Value.Kind != "layout")
            {
                throw new InvalidOperationException($"No layout with id {layoutId} in the app's ResourceConstant.");
            }
            var element = ReadLayout(name.Value.Name);
            // A merge root is added to root even when attachToRoot is false, and a null root
            // throws NullReferenceException at its first child; Android's inflater throws
            // InflateException unless root is given and attachToRoot is true.
            if (element.Name.LocalName == "merge")
            {
                AddChildren(context, element, root);
                return root;
            }
            // No layout params are made from root here, whereas Android's inflater sets them from
            // root's generateLayoutParams even when it does not attach.
            var view = Build(context, element, root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private static XElement ReadLayout(string name)
        {
            var path = Path.Combine(_folder, "layout", name + ".xml");
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Layout file missing: " + path);
            }
            return XDocument.Load(path).Root;
        }

        private static View Build(Context context, XElement element, ViewGroup parent)
        {
            var tag = element.Name.LocalName;
            if (tag == "include")
            {
                // An included layout whose root is merge is built as a ViewGroup or View here,
                // whereas Android adds the merge's children straight to the parent.
                var included = ReadLayout(Reference(element.Attribute("layout")?.Value));
                var view = Build(context, included, parent);
                Apply(view, element);
                return view;
            }
            if (tag == "view")
            {
                tag = element.Attribute("class")?.Value ?? "View";
            }
            // An unknown tag falls back to a plain ViewGroup or View, whereas Android's inflater
            // throws InflateException for a class it cannot find.
            var type = ViewType(tag) ?? (element.HasElements ? typeof(ViewGroup) : typeof(View));
            var created = Create(type, context, new AttributeSet(element));
            Apply(created, element);
            if (created is ViewGroup group)
            {
                AddChildren(context, element, group);
            }
            return created;
        }

        private static void AddChildren(Context context, XElement element, ViewGroup group)
        {
            foreach (var child in element.Elements())
            {
                // requestFocus is skipped, whereas Android uses it to give focus to the enclosing
                // view.
                if (child.Name.LocalName == "merge" || child.Name.LocalName == "requestFocus")
                {
                    continue;
                }
                group.AddView(Build(context, child, group));
            }
        }

        private static void Apply(View view, XElement element)
        {
            var id = element.Attribute(AndroidNs + "id")?.Value;
            if (id != null)
            {
                // @android:id/NAME is looked up by NAME among the app's own ids, not the
                // platform's.
                view.IdName = Reference(id);
                view.Id = IdOf(view.IdName);
            }
            switch (element.Attribute(AndroidNs + "visibility")?.Value)
            {
                case "gone":
                    view.Visibility = ViewStates.Gone;
                    break;
                case "invisible":
                    view.Visibility = ViewStates.Invisible;
                    break;
                case "visible":
                    view.Visibility = ViewStates.Visible;
                    break;
            }
            if (element.Attribute(AndroidNs + "enabled")?.Value == "false")
            {
                view.Enabled = false;
            }
            var background = element.Attribute(AndroidNs + "background")?.Value;
            if (background != null)
            {
                SetBackground(view, background);
            }
            var tag = element.Attribute(AndroidNs + "tag")?.Value;
            if (tag != null)
            {
                view.Tag = tag;
            }
            if (view is TextView text)
            {
                var value = element.Attribute(AndroidNs + "text")?.Value;
                if (value != null)
                {
                    text.Text = Text(value);
                }
                var hint = element.Attribute(AndroidNs + "hint")?.Value;
                if (hint != null)
                {
                    text.Hint = Text(hint);
                }
            }
            if (view is CompoundButton button && element.Attribute(AndroidNs + "checked")?.Value == "true")
            {
                button.Checked = true;
            }
        }

        /// <summary>android:background: a drawable ("@drawable/NAME") or a colour ("@color/NAME", "#RRGGBB").</summary>
        private static void SetBackground(View view, string value)
        {
            if (value.StartsWith("@drawable/"))
            {
                view.Background = new Android.Graphics.Drawables.Drawable { Name = Reference(value) };
                return;
            }
            var color = value.StartsWith("@color/") ? Value("color", Reference(value)) : value;
            if (color != null && color.StartsWith("#"))
            {
                view.SetBackgroundColor(Android.Graphics.Color.ParseColor(color));
            }
        }

        private static string Text(string value)
        {
            return value.StartsWith("@string/") ? Value("string", Reference(value)) ?? Reference(value) : value;
        }

        private static string Reference(string value) => value?.Substring(value.IndexOf('/') + 1);

        private static View Create(Type type, Context context, IAttributeSet attrs)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var withAttrs = type.GetConstructor(flags, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            if (withAttrs != null)
            {
                return (View)withAttrs.Invoke(new object[] { context, attrs });
            }
            return (View)type.GetConstructor(flags, null, new[] { typeof(Context) }, null).Invoke(new object[] { context });
        }

        private static Type ViewType(string tag)
        {
            Load();
            var key = tag.ToLowerInvariant();
            if (!key.Contains('.'))
            {
                key = "android.widget." + key;
                if (!_viewTypes.ContainsKey(key))
                {
                    key = "android.views." + tag.ToLowerInvariant();
                }
            }
            else if (key.StartsWith("com.google."))
            {
                key = key.Substring(4);
            }
            return _viewTypes.TryGetValue(key, out var type) ? type : null;
        }

        private static void Load()
        {
            if (_names != null)
            {
                return;
            }
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            var designer = assemblies.Select(a => a.GetType("_Microsoft.Android.Resource.Designer.ResourceConstant")).FirstOrDefault(t => t != null);
            var names = new Dictionary<int, (string, string)>();
            var ids = new Dictionary<string, int>();
            foreach (var kind in designer?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                foreach (var field in kind.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).Where(f => f.FieldType == typeof(int)))
                {
                    var value = (int)field.GetValue(null);
                    names[value] = (kind.Name.ToLowerInvariant(), field.Name);
                    if (kind.Name == "Id")
                    {
                        ids[field.Name] = value;
                    }
                }
            }
            _folder = new[] { designer?.Assembly.Location, typeof(Layouts).Assembly.Location }
                .Where(l => !string.IsNullOrEmpty(l))
                .Select(l => Path.Combine(Path.GetDirectoryName(l), "Resources"))
                .Append(Path.Combine(AppContext.BaseDirectory, "Resources"))
                .FirstOrDefault(Directory.Exists) ?? Path.Combine(AppContext.BaseDirectory, "Resources");
            _values = new Dictionary<string, string>();
            // Only the unqualified values folder is read; qualified folders such as values-night,
            // which Android picks by device configuration, are ignored.
            var valuesFolder = Path.Combine(_folder, "values");
            foreach (var file in Directory.Exists(valuesFolder) ? Directory.GetFiles(valuesFolder, "*.xml") : Array.Empty<string>())
            {
                foreach (var item in XDocument.Load(file).Root.Elements())
                {
                    // Values are taken as raw text, whereas Android unescapes string values such
                    // as \n and \' and resolves values that refer to other resources.
                    _values[item.Name.LocalName + "/" + item.Attribute("name")?.Value] = item.Value;
                }
            }
            _viewTypes = new Dictionary<string, Type>();
            foreach (var type in assemblies.SelectMany(Types).Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition))
            {
                _viewTypes.TryAdd(type.FullName.Replace('+', '.').ToLowerInvariant(), type);
                var register = type.GetCustomAttribute<Android.Runtime.RegisterAttribute>();
                if (register != null)
                {
                    _viewTypes.TryAdd(register.Name.Replace('/', '.').ToLowerInvariant(), type);
                }
            }
            _ids = ids;
            _names = designer == null ? null : names;
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private sealed class AttributeSet : Java.Lang.Object, IAttributeSet
        {
            private readonly XElement _element;

            public AttributeSet(XElement element)
            {
                _element = element;
            }

            public int AttributeCount => _element.Attributes().Count();

            public string GetAttributeValue(string namespaceUri, string name) => _element.Attribute(XName.Get(name, namespaceUri ?? ""))?.Value;
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        int AttributeCount { get; }

        string GetAttributeValue(string namespaceUri, string name);
    }
}
