// Stand-in for the Unity engine's Instantiate copying: a copy of an object's hierarchy and components
// with their serialised fields (public or [SerializeField], not [NonSerialized]); references to objects
// inside the copied hierarchy point at the copies, others stay.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class ObjectCopier
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static GameObject CopyHierarchy(GameObject source, Transform parent, bool worldSpace, Tuple<Vector3, Quaternion> pose)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CreateCopies(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c) CopyFields(c, pair.Value, map, 0);
            Transform t = copy.transform;
            if (parent != null) t.SetParent(parent, false);
            if (pose != null) { t.position = pose.Item1; t.rotation = pose.Item2; }
            else if (worldSpace && parent != null)
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            if (copy.activeInHierarchy) copy.PropagateHierarchyChange(true);
            return copy;
        }

        static GameObject CreateCopies(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform.GetType()) { tag = source.tag, layer = source.layer };
            go.m_activeSelf = false;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component cc = Component.Create(c.GetType(), go);
                if (c is Behaviour b) ((Behaviour)cc).m_enabled = b.m_enabled;
                go.m_components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.Children())
            {
                GameObject childCopy = CreateCopies(child.gameObject, map);
                childCopy.transform.SetParent(go.transform, false);
            }
            go.m_activeSelf = source.m_activeSelf;
            return go;
        }

        static bool IsSerialised(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            // Backing fields of auto-properties are always skipped here, even when marked [field:
            // SerializeField], which Unity does serialise and copy.
            if (f.IsDefined(typeof(CompilerGeneratedAttribute), false)) return false;
            if (f.DeclaringType.Assembly == typeof(Object).Assembly) return !f.IsDefined(typeof(NonSerializedAttribute), false);
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static bool IsSerialisableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return IsSerialisableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerialisableType(t.GetGenericArguments()[0]);
            return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t);
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            (source as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t.Assembly == typeof(object).Assembly) break;
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (IsSerialised(f) && IsSerialisableType(f.FieldType))
                        f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (depth > 7) return null;
            // A multi-dimensional array is cloned shallowly here, while Unity does not serialise
            // such arrays and so does not copy them.
            if (value is Array grid && grid.Rank > 1) return grid.Clone();
            if (value is Array a)
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            // Boxed structs are returned as they are, so Object references inside them are not
            // pointed at the copies, as Unity does for serialised structs; any struct counts as
            // serialisable in this stub, with or without [Serializable], unlike Unity with custom
            // structs.
            if (value.GetType().IsValueType) return value;
            return CopySerializable(value, map, depth + 1);
        }

        /// <summary>A copy of a plain serialisable object or a ScriptableObject, field by field.</summary>
        public static object CopySerializable(object source, Dictionary<Object, Object> map, int depth = 0)
        {
            Type type = source.GetType();
            object target = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(source, target, map ?? new Dictionary<Object, Object>(), depth);
            return target;
        }
    }
}
