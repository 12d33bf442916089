// Stand-in for the Unity engine's prefab assets: an asset read through JsonUtility (Resources.Load of a
// .json ScriptableObject) may name a prefab where a GameObject field is, as
// {"name": "...", "components": ["Namespace.Type", ...], "children": [ ...the same... ]}, or by the Resources path
// of such a prefab asset; a component given as {"$class": "Namespace.Type", ...} has its serialized fields set. The prefab is
// built under an inactive holder kept across scene loads, so it never wakes or updates itself, though a search
// of its children finds their components as on an asset; an Instantiate of it gives a live copy, as from a
// prefab asset.
// A field that holds another asset (a ScriptableObject) names it by its Resources path, or holds it
// inline as an object; either may name its own class as "$class", for a field of an abstract type.
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    sealed class PrefabConverter : JsonConverter
    {
        static GameObject s_holder;
        internal static GameObject Holder { get { return s_holder; } }

        public override bool CanConvert(Type objectType) { return objectType == typeof(GameObject); }
        public override bool CanWrite { get { return false; } }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            if (reader.TokenType == JsonToken.String) return Resources.Load((string)reader.Value, typeof(GameObject));
            if (s_holder == null)
            {
                s_holder = new GameObject("(prefabs)");
                s_holder.SetActive(false);
                Object.DontDestroyOnLoad(s_holder);
            }
            return Build(JObject.Load(reader), s_holder.transform, serializer);
        }

        static GameObject Build(JObject description, Transform parent, JsonSerializer serializer)
        {
            var go = new GameObject((string)description["name"] ?? "Prefab");
            go.transform.SetParent(parent, false);
            foreach (JToken component in description["components"] ?? new JArray())
            {
                if (component.Type == JTokenType.String) { go.AddComponent(TypeNamed((string)component)); continue; }
                Type type = AssetConverter.OwnClass((JObject)component);
                Component added = go.GetComponent(type) ?? go.AddComponent(type);
                serializer.Populate(component.CreateReader(), added);
            }
            foreach (JToken child in description["children"] ?? new JArray())
                Build((JObject)child, go.transform, serializer);
            return go;
        }

        internal static Type TypeNamed(string name)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
            if (type == null) throw new ArgumentException("No component type named " + name);
            return type;
        }
    }

    sealed class AssetConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) { return typeof(ScriptableObject).IsAssignableFrom(objectType); }
        public override bool CanWrite { get { return false; } }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            if (reader.TokenType == JsonToken.String) return Resources.Load((string)reader.Value, objectType);
            JObject description = JObject.Load(reader);
            Type type = OwnClass(description) ?? objectType;
            var asset = ScriptableObject.CreateInstance(type);
            serializer.Populate(description.CreateReader(), asset);
            (asset as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return asset;
        }

        /// <summary>The class an asset's JSON names as "$class", or null when it names none.</summary>
        internal static Type OwnClass(JObject description)
        {
            string name = (string)description["$class"];
            return name == null ? null : PrefabConverter.TypeNamed(name);
        }
    }
}
