// Stand-in for the Unity engine's prefab assets: an asset read through JsonUtility (Resources.Load of a
// .json ScriptableObject) may name a prefab where a GameObject field is, as
// {"name": "...", "components": ["Namespace.Type", ...], "children": [ ...the same... ]}, or by the Resources path
// of such a prefab asset; a component given as {"$class": "Namespace.Type", ...} has its serialized fields set. The prefab is
// built under an inactive holder kept across scene loads, so it never wakes or updates itself, though a search
// of its children finds their components as on an asset; an Instantiate of it gives a live copy, as from a
// prefab asset.
// A field that holds another asset (a ScriptableObject) names it by its Resources path, or holds it
// inline as an object; either may name its own class as "$class", for a field of an abstract type.
// As the engine's serializer, a loaded asset or prefab component has every serialized field of a plain
// [Serializable] class created (and its own such fields), and its arrays and lists empty, where its data left
// them out; references to engine objects stay null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
                if (component.Type == JTokenType.String) { SerializedFields.Fill(go.AddComponent(TypeNamed((string)component))); continue; }
                Type type = AssetConverter.OwnClass((JObject)component);
                Component added = go.GetComponent(type) ?? go.AddComponent(type);
                serializer.Populate(component.CreateReader(), added);
                SerializedFields.Fill(added);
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
            SerializedFields.Fill(asset);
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

    /// <summary>What the engine's serializer creates on load where the data leaves a serialized field out.</summary>
    static class SerializedFields
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Creates the left-out fields of an object, and of the plain objects it holds, to the engine's depth limit.</summary>
        internal static void Fill(object target, int depth = 0)
        {
            if (target == null || depth > 10) return;
            for (Type t = target.GetType(); t != null && Own(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    object value = f.GetValue(target);
                    if (value == null && (value = Create(f.FieldType)) != null) f.SetValue(target, value);
                    if (value is IList list && !(value is Object)) { foreach (object item in list) if (item != null && Plain(item.GetType())) Fill(item, depth + 1); }
                    else if (value != null && Plain(value.GetType())) Fill(value, depth + 1);
                }
        }

        /// <summary>A type declared by the game, not by the engine nor the framework.</summary>
        static bool Own(Type t) { return t.Assembly != typeof(Object).Assembly && !(t.Namespace ?? "").StartsWith("System"); }

        /// <summary>A plain class the engine serializes by value: [Serializable], concrete, not an engine object nor a framework type.</summary>
        static bool Plain(Type t)
        {
            return t.IsClass && !t.IsAbstract && t.IsSerializable && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
                && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        static bool Element(Type t) { return t.IsPrimitive || t.IsEnum || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || Plain(t); }

        /// <summary>The value the engine gives a left-out field of this type: an empty array or list, a new plain object, else null.</summary>
        static object Create(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType()) ? Array.CreateInstance(t.GetElementType(), 0) : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]) ? Activator.CreateInstance(t) : null;
            if (!Plain(t)) return null;
            return t.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}
