using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace FenleVio.Options
{
    /// <summary>
    /// Persistence shared by every options object: one JSON file per runtime type in
    /// SettingsFolder. Objects loaded through LoadCoreOptions are remembered and saved again when
    /// the application exits (or through SaveAll).
    /// </summary>
    public abstract class ObjectOptions
    {
        /// <summary>
        /// Where the option files live; tests point it elsewhere before any options are loaded.
        /// </summary>
        public static string SettingsFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FenleVio", "Settings");

        private static readonly List<ObjectOptions> loaded = new List<ObjectOptions>();

        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ContractResolver = new OptionsContractResolver(),
            Converters = { new EnhancedTypeConverter(), new StringEnumConverter() },
            // A member that cannot be written or read is skipped; the rest still loads.
            Error = (s, e) => e.ErrorContext.Handled = true,
        };

        /// <summary>
        /// The file name (without extension); the runtime type by default.
        /// </summary>
        protected virtual string StoreName { get { return GetType().FullName; } }

        protected string FilePath { get { return Path.Combine(SettingsFolder, StoreName + ".json"); } }

        public void Save()
        {
            try
            {
                Directory.CreateDirectory(SettingsFolder);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, JsonSettings));
            }
            catch (Exception ex)
            {
                ErrorManager.LogException(this, "Save()", ex);
            }
        }

        /// <summary>
        /// Reads the saved file, if any, into this object.
        /// </summary>
        public abstract void Reload();

        public static void SaveAll()
        {
            ObjectOptions[] all;
            lock (loaded)
                all = loaded.ToArray();
            foreach (var options in all)
                options.Save();
        }

        protected static void Register(ObjectOptions options)
        {
            lock (loaded)
            {
                if (loaded.Count == 0)
                    Application.ApplicationExit += (s, e) => SaveAll();
                if (!loaded.Contains(options))
                    loaded.Add(options);
            }
        }

        /// <summary>
        /// Leaves out events, delegates and controls, and replaces collections rather than
        /// appending to the defaults.
        /// </summary>
        private class OptionsContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var t = property.PropertyType;
                if (typeof(Delegate).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t) || t == typeof(VoidEvent) ||
                    (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(VoidEventWithParam<>)))
                    property.Ignored = true;
                else if (t != typeof(string) && typeof(IEnumerable).IsAssignableFrom(t) && property.Writable)
                    property.ObjectCreationHandling = ObjectCreationHandling.Replace;
                return property;
            }
        }

        /// <summary>
        /// An EnhancedType (BOOL included) is stored as its plain value and read back into the
        /// existing instance, so subscribers stay attached.
        /// </summary>
        private class EnhancedTypeConverter : JsonConverter
        {
            static Type ValueType(Type t)
            {
                for (; t != null; t = t.BaseType)
                    if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(EnhancedType<>))
                        return t.GetGenericArguments()[0];
                return null;
            }

            static PropertyInfo ValueProperty(Type valueType)
            {
                return typeof(EnhancedType<>).MakeGenericType(valueType).GetProperty("Value");
            }

            public override bool CanConvert(Type objectType)
            {
                return ValueType(objectType) != null;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                object v = ValueProperty(ValueType(value.GetType())).GetValue(value, null);
                serializer.Serialize(writer, v is BoolValue ? (object)(bool)(BoolValue)v : v);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                Type vt = ValueType(objectType);
                bool isBool = vt == typeof(BoolValue);
                object v = serializer.Deserialize(reader, isBool ? typeof(bool) : vt);
                if (isBool)
                    v = (BoolValue)(bool)v;
                if (existingValue == null)
                    return isBool && objectType == typeof(BOOL) ? new BOOL((BoolValue)v) : Activator.CreateInstance(objectType, v);
                ValueProperty(vt).SetValue(existingValue, v, null);
                return existingValue;
            }
        }
    }

    /// <summary>
    /// An options class of type T. LoadCoreOptions keeps the object it is given (so the runtime
    /// type is kept) and copies the saved state in: the file is read into a fresh object from
    /// NewObjectOptions, which SetObject then copies from.
    /// </summary>
    public abstract class ObjectOptions<T> : ObjectOptions where T : ObjectOptions<T>
    {
        protected abstract T NewObjectOptions();

        protected virtual void SetObject(object obj)
        {
        }

        public static T LoadCoreOptions(T defaults)
        {
            defaults.Reload();
            Register(defaults);
            return defaults;
        }

        public override void Reload()
        {
            try
            {
                if (!File.Exists(FilePath))
                    return;
                T saved = NewObjectOptions();
                JsonConvert.PopulateObject(File.ReadAllText(FilePath), saved, JsonSettings);
                SetObject(saved);
            }
            catch (Exception ex)
            {
                ErrorManager.LogException(this, "Reload()", ex);
            }
        }
    }
}
