using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Base library item
/// </summary>
[Serializable]
public abstract class BaseLibItem
{
    /// <summary>
    /// Title of library item
    /// </summary>
    [SerializeField] public string title;
    /// <summary>
    /// Key in the library dictionary; must be unique within one library.
    /// </summary>
    [SerializeField] public int id;

    private static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new JTokenConstructorConverter() } });

    // Value types an entry may leave out; they are then empty, not null, as the serialized data had them.
    private static readonly Type[] emptyByDefault = { typeof(Needs), typeof(Drops), typeof(Price) };

    /// <summary>
    /// Sets the public fields named like the keys of a catalogue entry (names match case-insensitively);
    /// an entry that is not an object (e.g. a fragment's [id, num]) is left to the subclass.
    /// </summary>
    public virtual void Load(JToken source)
    {
        if (source is JObject)
        {
            using (JsonReader reader = source.CreateReader())
                serializer.Populate(reader, this);
        }
        foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (!field.IsNotSerialized && field.GetValue(this) == null && Array.IndexOf(emptyByDefault, field.FieldType) >= 0)
                field.SetValue(this, Activator.CreateInstance(field.FieldType, new JObject()));
        }
    }

    /// <summary>
    /// Builds the catalogue's value types (Drops, Needs, Price, ...) through their JToken constructors.
    /// </summary>
    private class JTokenConstructorConverter : JsonConverter
    {
        public override bool CanWrite { get { return false; } }

        public override bool CanConvert(Type objectType)
        {
            return objectType.GetConstructor(new[] { typeof(JToken) }) != null;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            return token.Type == JTokenType.Null ? null : Activator.CreateInstance(objectType, token);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
