/*
 * Stand-in for MelonLoader, the loader that runs the mod inside the game: a small working
 * replacement with the members the mod calls. The host creates the mod from its MelonInfo and calls
 * the callbacks. The logger writes to the console with the mod's name, and preferences read their
 * section of UserData/MelonPreferences.cfg under the working directory. The file is never written.
 */
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }

        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }

    public abstract class MelonMod
    {
        /// <summary>Set by the loader when it creates the mod.</summary>
        public MelonLogger.Instance LoggerInstance { get; set; }

        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnGUI() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnSceneWasUnloaded(int buildIndex, string sceneName) { }
        public virtual void OnDeinitializeMelon() { }
    }

    public static class MelonLogger
    {
        /// <summary>A warning under the name of the mod that calls.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Warning(string message)
            => new Instance(Assembly.GetCallingAssembly().GetCustomAttribute<MelonInfoAttribute>()?.Name ?? "MelonLoader")
                .Warning(message);

        public sealed class Instance
        {
            private readonly string _name;

            public Instance(string name) { _name = name; }

            public void Msg(string message) => Console.WriteLine($"[{_name}] {message}");
            public void Warning(string message) => Console.WriteLine($"[{_name}] [WARNING] {message}");
            public void Error(string message) => Console.WriteLine($"[{_name}] [ERROR] {message}");
        }
    }

    public static class MelonDebug
    {
        public static void Msg(string message) => Console.WriteLine($"[DEBUG] {message}");
    }

    public static class MelonPreferences
    {
        /// <summary>
        /// A new category, holding the values of its section of the player's file.
        /// </summary>
        public static MelonPreferences_Category CreateCategory(string identifier, string display_name = null)
        {
            var values = new Dictionary<string, string>();
            var path = Path.Combine(Directory.GetCurrentDirectory(), "UserData", "MelonPreferences.cfg");
            string section = null;
            foreach (var raw in File.Exists(path) ? File.ReadAllLines(path) : [])
            {
                var line = raw.Trim();
                var equals = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']'))
                    section = line[1..^1].Trim();
                else if (section == identifier && equals > 0 && !line.StartsWith('#'))
                    values[line[..equals].Trim()] = line[(equals + 1)..].Trim().Trim('"');
            }
            return new MelonPreferences_Category(identifier, display_name, values);
        }
    }

    public sealed class MelonPreferences_Category
    {
        private readonly Dictionary<string, string> _values;

        internal MelonPreferences_Category(string identifier, string displayName, Dictionary<string, string> values)
        {
            Identifier = identifier;
            DisplayName = displayName;
            _values = values;
        }

        public string Identifier { get; }
        public string DisplayName { get; }
        public List<MelonPreferences_Entry> Entries { get; } = new();

        /// <summary>
        /// The file's value when it has one, else the default.
        /// </summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value,
            string display_name = null, string description = null, bool is_hidden = false,
            bool dont_save_default = false)
        {
            var value = default_value;
            if (_values.TryGetValue(identifier, out var text))
                value = typeof(T).IsEnum
                    ? (T)Enum.Parse(typeof(T), text, true)
                    : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            var entry = new MelonPreferences_Entry<T>(identifier, description) { Value = value };
            Entries.Add(entry);
            return entry;
        }
    }

    public abstract class MelonPreferences_Entry
    {
        protected MelonPreferences_Entry(string identifier, string description)
        {
            Identifier = identifier;
            Description = description;
        }

        public string Identifier { get; }
        public string Description { get; }
    }

    public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        internal MelonPreferences_Entry(string identifier, string description) : base(identifier, description) { }

        public T Value { get; set; }
    }
}
