/*
 * Converts objects to and from JSON with Newtonsoft.Json using three static setting profiles built
 * once per process, and also treats a JSON document as a set of named top-level sections. Each
 * call picks a profile, optionally layers caller converters onto a new settings object, then hands
 * off to JsonConvert. The named operations parse the document into a JObject, read, replace or
 * merge the property under the given name, and reserialize the whole object. Reading always uses
 * the main profile, whatever profile wrote the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Torrovio.Shared.Persistence
{
    /// <summary>
    /// Service to serialize and deserialize objects.
    /// </summary>
    public class SerializerService : ISerializerService
    {
        private static readonly JsonSerializerSettings mSettings;

        private static readonly JsonSerializerSettings mSettingsNoFormatting;

        private static readonly JsonSerializerSettings mSettingsDefaults;

        static SerializerService()
        {
            // Main profile: indented, unknown JSON members ignored, default-valued members left
            // out on write and filled in on read, type names only where the resolver asks for
            // them, and Version and enum values written as strings.
            mSettings = new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                TypeNameHandling = TypeNameHandling.None,
                DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
                ContractResolver = new JsonIncludeTypeNameContractResolver()
            };
            mSettings.Converters.Add(new VersionJsonConverter());
            mSettings.Converters.Add(new StringEnumConverter());

            // The compact and default-including profiles receive the very same converter list and
            // resolver instance as the main profile, so all three behave alike apart from the
            // changed setting.
            mSettingsNoFormatting = new JsonSerializerSettings
            {
                Formatting = Formatting.None,
                MissingMemberHandling = mSettings.MissingMemberHandling,
                TypeNameHandling = mSettings.TypeNameHandling,
                DefaultValueHandling = mSettings.DefaultValueHandling,
                ContractResolver = mSettings.ContractResolver,
                Converters = mSettings.Converters
            };

            // Default-valued members are written here, which the property merge relies on to
            // overwrite stored values with defaults.
            mSettingsDefaults = new JsonSerializerSettings
            {
                Formatting = mSettings.Formatting,
                MissingMemberHandling = mSettings.MissingMemberHandling,
                TypeNameHandling = mSettings.TypeNameHandling,
                DefaultValueHandling = DefaultValueHandling.Include,
                ContractResolver = mSettings.ContractResolver,
                Converters = mSettings.Converters
            };
        }

        public string Serialize(object instance)
        {
            return Serialize(instance, SerializationType.Formatted, null);
        }

        public string Serialize(object instance, IEnumerable<ISerializerConverter> converters)
        {
            return Serialize(instance, SerializationType.Formatted, converters);
        }

        public string Serialize(object instance, SerializationType serializationType)
        {
            return Serialize(instance, serializationType, null);
        }

        public string Serialize(object instance, SerializationType serializationType, IEnumerable<ISerializerConverter> converters)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // The tests use equality, so only exactly Formatted or exactly DefaultValue select
            // those profiles; any other value, including a combination of flags, gets the compact
            // one.
            var settings = serializationType == SerializationType.Formatted
                ? mSettings
                : (serializationType == SerializationType.DefaultValue ? mSettingsDefaults : mSettingsNoFormatting);

            settings = GetConverterSettings(settings, converters);

            var serialized = JsonConvert.SerializeObject(instance, settings);
            return serialized;
        }

        public string Serialize(object instance, string data, string name)
        {
            return Serialize(instance, data, name, SerializationType.Instance | SerializationType.Formatted);
        }

        public string Serialize(object instance, string data, string name, SerializationType serializationType)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // The existing data must hold a JSON object at its top level.
            var json = Deserialize<JObject>(data);

            // Instance wins when both Instance and Properties are set: the whole section is
            // replaced or appended.
            if (serializationType.HasFlag(SerializationType.Instance))
            {
                var serialized = Serialize(instance);
                // The section is written with the main profile, so members at their default values
                // are absent from it.
                var tokens = JToken.Parse(serialized);

                if (json.ContainsKey(name))
                {
                    json[name].Replace(tokens);
                }
                else
                {
                    // For example, data {"a":1} with name "b" becomes {"a":1,"b":{...}} holding
                    // the serialized instance.
                    json.Add(name, tokens);
                }
            }
            else if (serializationType.HasFlag(SerializationType.Properties) && json.TryGetValue(name, out var current))
            {
                // Only merge complex objects.
                if (current is JObject obj)
                {
                    // Reached only with Properties set and an existing object section; otherwise
                    // the document comes back unchanged. Writing defaults makes every value
                    // present, so a stored 5 for a property whose instance value is 0 becomes 0.
                    var defaultSerialized = Serialize(instance, SerializationType.DefaultValue);
                    var defaultJson = JToken.Parse(defaultSerialized);
                    // Only properties declared on the runtime type itself are copied; inherited
                    // ones and stored keys the type lacks keep their stored values.
                    var propertyInfos = instance.GetType().GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);

                    foreach (var info in propertyInfos)
                    {
                        var propertyName = info.Name;
                        // The lookup uses the CLR property name, so a property written under a
                        // different JSON name is not found and is skipped.
                        var update = defaultJson.SelectToken(propertyName);

                        if (update != null)
                        {
                            obj[propertyName] = update;
                        }
                    }

                    json[name] = obj;
                }
            }

            // Only the Formatted flag carries into the output; Instance and Properties served only
            // to pick the merge mode.
            var serializationTypeFinal = serializationType.HasFlag(SerializationType.Formatted) ? SerializationType.Formatted : SerializationType.None;
            return Serialize(json, serializationTypeFinal);
        }

        public object Deserialize(string data, Type type)
        {
            return Deserialize(data, type, null);
        }

        public object Deserialize(string data, Type type, IEnumerable<ISerializerConverter> converters)
        {
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            var settings = GetConverterSettings(mSettings, converters);
            var deserialized = JsonConvert.DeserializeObject(data, type, settings);
            return deserialized;
        }

        public T Deserialize<T>(string data)
        {
            // The cast selects this converters overload, since a bare null would also fit the
            // overload taking a name.
            return Deserialize<T>(data, (IEnumerable<ISerializerConverter>)null);
        }

        public T Deserialize<T>(string data, IEnumerable<ISerializerConverter> converters)
        {
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentNullException(nameof(data));
            }

            var settings = GetConverterSettings(mSettings, converters);
            var deserialized = JsonConvert.DeserializeObject<T>(data, settings);
            return deserialized;
        }

        public T Deserialize<T>(string data, string name)
        {
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // JObject.Parse rejects data whose top level is not an object, and the name must match
            // a top-level key exactly.
            var json = JObject.Parse(data);

            if (!json.ContainsKey(name))
            {
                return default(T);
            }

            var current = json[name];
            // Uses the main profile's settings, so the built-in converters and resolver apply but
            // caller converters cannot be supplied.
            var value = current.ToObject<T>(JsonSerializer.Create(mSettings));
            return value;
        }

        public string DeserializeContent(string data, string name)
        {
            if (string.IsNullOrEmpty(data))
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            var json = JObject.Parse(data);

            if (!json.ContainsKey(name))
            {
                return null;
            }

            var current = json[name];
            // The section comes back as Json.NET's text rendering of the token, indented for
            // objects and arrays.
            var value = current.ToString();
            return value;
        }

        private JsonSerializerSettings GetConverterSettings(JsonSerializerSettings settings, IEnumerable<ISerializerConverter> converters)
        {
            if (converters == null || !converters.Any())
            {
                return settings;
            }

            // Each converter must also derive from JsonConverter, since ISerializerConverter alone
            // cannot be registered with Json.NET; the check runs before any settings are built.
            if (converters.Any(c => !typeof(JsonConverter).IsAssignableFrom(c.GetType())))
            {
                throw new ArgumentException($"Converters must implement {typeof(JsonConverter)} interface.", nameof(converters));
            }

            // Caller converters are added to a new settings object built from the chosen profile
            // rather than to the static one.
            settings = new JsonSerializerSettings(settings);

            foreach (var converter in converters.Cast<JsonConverter>())
            {
                settings.Converters.Add(converter);
            }

            return settings;
        }
    }
}
