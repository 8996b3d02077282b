// Stands in for Android.Content of Mono.Android: Context (shared preferences, app files, starting activities,
// resources, system services),
// Intent, BroadcastReceiver. SharedPreferences are kept as JSON in the phone's data folder (AGRIIOT_DATA,
// under shared_prefs/), so they last from one start of the program to the next. Intents the app starts are
// kept in Context.Started for the phone to show.
using System.Collections.Generic;
using System.IO;
using Xamarin.Essentials;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        /// <summary>Every intent passed to StartActivity, in order (the phone shows them).</summary>
        public static readonly List<Intent> Started = new List<Intent>();

        public Context ApplicationContext => global::Android.App.Application.Context;

        public global::Android.Content.PM.PackageManager PackageManager { get; } = new global::Android.Content.PM.PackageManager();

        public const string InputMethodService = "input_method";
        public const string LocationService = "location";

        /// <summary>The app's resources (the ids and layouts of its generated Resource class).</summary>
        public global::Android.Content.Res.Resources Resources => global::Android.Content.Res.Resources.App;

        public string PackageName => AppInfo.PackageName;

        /// <summary>
        /// Only the input-method and location names give a service here. Every other name, such as
        /// connectivity, gives null, whereas Android returns that system service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case InputMethodService: return s_inputMethod;
                case LocationService: return s_location;
                default: return null;
            }
        }

        static readonly global::Android.Views.InputMethods.InputMethodManager s_inputMethod = new global::Android.Views.InputMethods.InputMethodManager();
        static readonly global::Android.Locations.LocationManager s_location = new global::Android.Locations.LocationManager();

        /// <summary>
        /// The mode is ignored, and each call builds a new wrapper, whereas Android hands back one
        /// cached object per name.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) =>
            new SharedPreferences(PhoneStore.Open(Path.Combine("shared_prefs", name)));

        public Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = Path.Combine(PhoneData.Folder, "files", type ?? "");
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }

        /// <summary>
        /// Only records the intent, starting nothing and checking no flag. Android throws when a
        /// context that is not an activity starts one without NewTask.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            lock (Started) Started.Add(intent);
        }
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);

        ISharedPreferencesEditor Edit();

        bool GetBoolean(string key, bool defValue);

        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor
    {
        bool Commit();

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);
    }

    internal sealed class SharedPreferences : ISharedPreferences
    {
        readonly PhoneStore m_store;

        public SharedPreferences(PhoneStore store)
        {
            m_store = store;
        }

        public bool Contains(string key) => m_store.Contains(key);

        public ISharedPreferencesEditor Edit() => new Editor(m_store);

        public bool GetBoolean(string key, bool defValue) => m_store.Get(key, defValue);

        public string GetString(string key, string defValue) => m_store.Get(key, defValue);

        /// <summary>Collects the changes; Commit writes them to the file.</summary>
        sealed class Editor : ISharedPreferencesEditor
        {
            readonly PhoneStore m_store;
            readonly List<KeyValuePair<string, object>> m_changes = new List<KeyValuePair<string, object>>();

            public Editor(PhoneStore store)
            {
                m_store = store;
            }

            /// <summary>
            /// Returns true whenever Write returns, whereas Android's commit returns false when
            /// writing the file fails.
            /// </summary>
            public bool Commit()
            {
                m_store.Write(m_changes);
                m_changes.Clear();
                return true;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Change(key, value);

            // as on Android, putting null removes the key
            public ISharedPreferencesEditor PutString(string key, string value) => Change(key, value);

            public ISharedPreferencesEditor Remove(string key) => Change(key, null);

            ISharedPreferencesEditor Change(string key, object value)
            {
                m_changes.Add(new KeyValuePair<string, object>(key, value));
                return this;
            }
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        readonly List<string> m_categories = new List<string>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, global::Android.Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public string Action { get; set; }

        public global::Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddCategory(string category)
        {
            m_categories.Add(category);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetDataAndType(global::Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public override string ToString() =>
            "Intent { act=" + Action + (Data != null ? " dat=" + Data : "") + (Type != null ? " typ=" + Type : "")
            + (m_categories.Count > 0 ? " cat=[" + string.Join(",", m_categories) + "]" : "") + " flg=0x" + ((int)Flags).ToString("x") + " }";
    }

    [System.Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewTask = 0x10000000,
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// The app's resources: the ids of its generated Resource class (the one named by its
    /// [assembly: ResourceDesigner(IsApplication = true)]) and its layouts, embedded as res/layout/NAME.xml.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        static Resources s_app;
        readonly System.Reflection.Assembly m_assembly;
        readonly System.Type m_designer;

        Resources(System.Reflection.Assembly assembly, System.Type designer)
        {
            m_assembly = assembly;
            m_designer = designer;
        }

        internal static Resources App => s_app ?? (s_app = Find());

        static Resources Find()
        {
            foreach (var a in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.IsDynamic) continue;
                foreach (var d in System.Reflection.CustomAttributeExtensions.GetCustomAttributes<global::Android.Runtime.ResourceDesignerAttribute>(a))
                    if (d.IsApplication)
                        return new Resources(a, a.GetType(d.FullName, true));
            }
            throw new System.InvalidOperationException("no assembly has the app's Resource class");
        }

        /// <summary>The id of the resource NAME of the type (drawable, id, layout), 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored here, and name must be a bare entry name. Android also
            // resolves a name written as package:type/entry, which gives 0 here.
            var type = m_designer.GetNestedType(char.ToUpperInvariant(defType[0]) + defType.Substring(1));
            var field = type?.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            return field == null ? 0 : (int)field.GetValue(null);
        }

        public string GetResourceEntryName(int resid) => Entry(resid)?.Name ?? throw new NotFoundException("Resource ID #0x" + resid.ToString("x"));

        System.Reflection.FieldInfo Entry(int resid)
        {
            foreach (var t in m_designer.GetNestedTypes())
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                    if (f.FieldType == typeof(int) && (int)f.GetValue(null) == resid)
                        return f;
            return null;
        }

        /// <summary>The XML of a layout resource.</summary>
        internal System.Xml.Linq.XDocument GetXml(int id)
        {
            var entry = Entry(id);
            if (entry == null || entry.DeclaringType.Name != "Layout")
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            using (var stream = m_assembly.GetManifestResourceStream("res/layout/" + entry.Name + ".xml"))
                return System.Xml.Linq.XDocument.Load(stream);
        }

        public class NotFoundException : System.Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}
