// Stand-in for the Android device and the Mono.Android members that the app calls.
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace _Microsoft.Android.Resource.Designer
{
    // Stands in for what the Android build generates from src/Resources.
    public class ResourceConstant
    {
        public static class Layout { public const int activity_main = 1, activity_dashboard = 2; }
        public static class Id
        {
            public const int input_login = 1, input_password = 2, btn_login = 3, txt_msg = 4, txt_hello = 5, txt_sub = 6,
                txt_main = 7, txt_aeps = 8, txt_reward = 9, list_services = 10, btn_logout = 11;
        }
    }
}

namespace Android.OS { public class Bundle { } }

namespace Android.Graphics
{
    public struct Color
    {
        public int Argb;
        /// <summary>
        /// Android also accepts color names and gives "#RRGGBB" full alpha, while this stub only
        /// reads hex digits, so six digits give alpha zero and a name throws.
        /// </summary>
        public static Color ParseColor(string hex) => new Color { Argb = Convert.ToInt32(hex.TrimStart('#'), 16) };
    }
}

namespace Android.Content
{
    public enum FileCreationMode { Private }
    public class Intent { public readonly Type Type; public Intent(App.Activity context, Type type) => Type = type; }
    public interface ISharedPreferences { string GetString(string key, string defValue); ISharedPreferencesEditor Edit(); }
    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        void Apply();
    }

    /// <summary>
    /// Edit returns this same object, so changes show in GetString before Apply, unlike Android,
    /// where an editor's changes stay unseen until Apply or Commit.
    /// </summary>
    class Preferences(string path) : ISharedPreferences, ISharedPreferencesEditor
    {
        readonly Dictionary<string, string> values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new();
        public string GetString(string key, string defValue) => values.GetValueOrDefault(key, defValue);
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutString(string key, string value) { values[key] = value; return this; }
        public ISharedPreferencesEditor Remove(string key) { values.Remove(key); return this; }
        public void Apply() => File.WriteAllText(path, JsonSerializer.Serialize(values));
    }
}

namespace Android.Views
{
    public class View
    {
        public string Id;
        public bool Enabled;
        public event EventHandler Click;
        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
        public IEnumerable<View> All() => (this as LinearLayout)?.Children.SelectMany(c => c.All()).Prepend(this) ?? [this];
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        public string Text;
        public float TextSize;
        public TextView() { }
        public TextView(App.Activity context) { }
        /// <summary>
        /// Padding and text color are ignored here, unlike Android, which applies them.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }
        public void SetTextColor(Graphics.Color color) { }
    }
    public class EditText : TextView { }
    public class Button : TextView { }
    public class LinearLayout : View
    {
        public readonly List<View> Children = [];
        public void AddView(View child) => Children.Add(child);
        public void RemoveAllViews() => Children.Clear();
    }
}

namespace Android.App
{
    using _Microsoft.Android.Resource.Designer;

    public class ActivityAttribute : Attribute { public string Label, Theme; public bool MainLauncher; }

    public class Activity
    {
        // The open activities; the last one is the screen.
        public static readonly List<Activity> Open = [];
        public View Root;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        static string Name(Type constants, int value) => constants.GetFields().First(f => (int)f.GetRawConstantValue() == value).Name;

        public void SetContentView(int layout) => Root = Inflate(XElement.Load(Path.Combine(AppContext.BaseDirectory,
            "Resources/layout", Name(typeof(ResourceConstant.Layout), layout) + ".xml")));

        static View Inflate(XElement e)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var view = (View)Activator.CreateInstance(Type.GetType("Android.Widget." + e.Name.LocalName, true));
            view.Id = ((string)e.Attribute(android + "id"))?.Split('/')[1];
            if (view is TextView text) text.Text = (string)e.Attribute(android + "text");
            foreach (var child in e.Elements()) ((LinearLayout)view).AddView(Inflate(child));
            return view;
        }

        public T FindViewById<T>(int id) where T : View
        {
            var name = Name(typeof(ResourceConstant.Id), id);
            // Android returns null for a missing id, but this stub throws.
            return (T)Find(name) ?? throw new InvalidOperationException("No view " + name);
        }

        public View Find(string id) => Root.All().FirstOrDefault(v => v.Id == id);

        public void StartActivity(Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(intent.Type);
            Open.Add(activity);
            // OnCreate runs before StartActivity returns, whereas Android creates the activity
            // later on the main thread.
            activity.OnCreate(null);
        }

        public void Finish() => Open.Remove(this);

        /// <summary>
        /// Each call reads the file into a new object, while Android returns one shared instance
        /// per name.
        /// </summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) =>
            new Preferences(Path.Combine(AppContext.BaseDirectory, name + ".prefs"));
    }

    // Android's main looper, the launcher and the screen as text.
    public class Device : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = [];
        int operations;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        // Runs the action on the UI thread until the async work it started has finished.
        static void Run(Action action)
        {
            var looper = new Device();
            var old = Current;
            SetSynchronizationContext(looper);
            action();
            while (looper.operations > 0 || looper.queue.Count > 0) { var (d, state) = looper.queue.Take(); d(state); }
            SetSynchronizationContext(old);
        }

        public static void Launch()
        {
            Activity.Open.Clear();
            var main = Assembly.GetExecutingAssembly().GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Run(() => new Activity().StartActivity(new Intent(null, main)));
        }

        // "<id> <text>" types the text into that view; a bare "<id>" taps it.
        public static void Input(string line)
        {
            var space = line.IndexOf(' ');
            var view = Activity.Open.Last().Find(space < 0 ? line : line[..space]);
            if (view != null) Run(() => { if (space < 0) view.PerformClick(); else ((TextView)view).Text = line[(space + 1)..]; });
        }

        public static string Screen() =>
            string.Join("\n", Activity.Open.LastOrDefault()?.Root.All().OfType<TextView>().Select(v => v.Id + " " + v.Text) ?? []);
    }
}
