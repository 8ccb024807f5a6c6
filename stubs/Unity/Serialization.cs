// Stand-in for Unity's serialization (not Unity): which fields Unity serializes, Instantiate's copy
// of an object's hierarchy with its serialized field values, and JsonUtility. Serialized fields are
// public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type;
// references into the copied hierarchy point at their copies. JsonUtility writes a UnityEngine.Object
// reference as its instance id, valid only within the same run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Of(Type type)
        {
            if (cache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Fields marked CompilerGenerated, such as auto-property backing fields, are
                    // skipped here even when they carry [field: SerializeField]; Unity serializes
                    // such backing fields.
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(CompilerGeneratedAttribute))) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    if (!IsSerializableType(f.FieldType)) continue;
                    list.Add(f);
                }
            return cache[type] = list.ToArray();
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElementType(t.GetGenericArguments()[0]);
            return IsElementType(t);
        }

        static bool IsElementType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && !typeof(Events.UnityEventBase).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        internal static object NewInstance(Type t, int depth = 0)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            object o = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            FillDefaults(o, depth);
            return o;
        }

        /// <summary>
        /// Unity's serializer never leaves a serialized field null unless it is an object reference:
        /// strings become "", lists and arrays empty, serializable classes (events too) new instances.
        /// </summary>
        internal static void FillDefaults(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Of(target.GetType()))
            {
                if (f.FieldType.IsValueType || typeof(Object).IsAssignableFrom(f.FieldType) || f.GetValue(target) != null) continue;
                if (f.FieldType == typeof(string)) f.SetValue(target, "");
                else if (f.FieldType.IsArray) f.SetValue(target, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else f.SetValue(target, NewInstance(f.FieldType, depth + 1));
            }
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool setPosition, Vector3 position)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)SerializedFields.NewInstance(so.GetType());
                copy.name = so.name + "(Clone)";
                var soMap = new Dictionary<Object, Object> { [so] = copy };
                CopyFields(so, copy, soMap);
                return copy;
            }
            // Only ScriptableObject, GameObject and Component originals are copied in this stub
            // and anything else throws, while Unity's Instantiate also clones other Object types
            // such as materials.
            if (!(original is GameObject) && !(original is Component))
                throw new ArgumentException($"Instantiate of {original.GetType().Name} is not supported by this stand-in.");

            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            Engine.BeginLoading();
            GameObject clone;
            try
            {
                clone = CloneHierarchy(source, map);
                clone.name = source.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
                if (parent != null) clone.transform.SetParent(parent, false);
                else clone.transform.position = source.transform.position;
                if (setPosition) clone.transform.position = position;
            }
            finally { Engine.EndLoadingQuiet(); }
            Engine.Wake(clone);
            return original is Component oc ? map[oc] : clone;
        }

        static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
        {
            var types = src.components.Select(c => c.GetType()).ToArray();
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                tag = src.tag, layer = src.layer
            };
            go.activeFlag = src.activeFlag;
            go.isAsset = false;
            Engine.RegisterRoot(go);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                map[c] = Engine.CreateComponent(go, c.GetType());
            }
            foreach (var child in src.transform.children)
            {
                var cc = CloneHierarchy(child.gameObject, map);
                cc.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields.Of(src.GetType()))
                f.SetValue(dst, CloneValue(f.GetValue(src), f.FieldType, map));
        }

        static object CloneValue(object v, Type type, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Array arr:
                {
                    var et = type.GetElementType() ?? arr.GetType().GetElementType();
                    var copy = Array.CreateInstance(et, arr.Length);
                    for (int i = 0; i < arr.Length; i++) copy.SetValue(CloneValue(arr.GetValue(i), et, map), i);
                    return copy;
                }
                case IList list when v.GetType().IsGenericType:
                {
                    var et = v.GetType().GetGenericArguments()[0];
                    var copy = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in list) copy.Add(CloneValue(item, et, map));
                    return copy;
                }
                // A UnityEvent field comes out as a freshly constructed event in this stub;
                // Unity's copy keeps the event's persistent listeners and drops only those added
                // at run time with AddListener.
                case Events.UnityEventBase _:
                    return SerializedFields.NewInstance(v.GetType());
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || (t.IsValueType && t.Namespace == "UnityEngine")) return v;
            var obj = SerializedFields.NewInstance(t);
            foreach (var f in SerializedFields.Of(t)) f.SetValue(obj, CloneValue(f.GetValue(v), f.FieldType, map));
            return obj;
        }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var node = Write(obj, obj.GetType());
            return node.ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (!(JsonNode.Parse(json) is JsonObject root)) throw new ArgumentException("JSON parse error: the document root must be an object.");
            // FromJson here builds an instance of any type, a MonoBehaviour or ScriptableObject
            // included; Unity throws for those types and fills an existing one only through
            // FromJsonOverwrite.
            var obj = SerializedFields.NewInstance(type);
            Read(root, obj);
            return obj;
        }

        static JsonObject Write(object obj, Type type)
        {
            var o = new JsonObject();
            foreach (var f in SerializedFields.Of(type)) o[f.Name] = Value(f.GetValue(obj), f.FieldType);
            return o;
        }

        static JsonNode Value(object v, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
                return new JsonObject { ["instanceID"] = v is Object uo && uo != null ? uo.GetInstanceID() : 0 };
            if (type == typeof(string)) return JsonValue.Create((string)v ?? "");
            if (type == typeof(bool)) return JsonValue.Create((bool)v);
            if (type.IsEnum) return JsonValue.Create(System.Convert.ToInt32(v));
            if (type == typeof(float)) return JsonValue.Create((float)v);
            if (type == typeof(double)) return JsonValue.Create((double)v);
            if (type.IsPrimitive) return JsonValue.Create(System.Convert.ToInt64(v));
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var a = new JsonArray();
                if (v != null) foreach (var item in (IEnumerable)v) a.Add(Value(item, et));
                return a;
            }
            return Write(v ?? SerializedFields.NewInstance(type), type);
        }

        static void Read(JsonObject o, object target)
        {
            foreach (var f in SerializedFields.Of(target.GetType()))
                if (o.TryGetPropertyValue(f.Name, out var node) && node != null)
                    f.SetValue(target, Convert(node, f.FieldType, f.GetValue(target)));
        }

        static object Convert(JsonNode node, Type type, object existing)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                int id = node is JsonObject r && r["instanceID"] != null ? (int)r["instanceID"].GetValue<long>() : 0;
                var found = id == 0 ? null : Object.FindByInstanceID(id);
                return found != null && type.IsInstanceOfType(found) ? found : null;
            }
            if (type == typeof(string)) return node.GetValue<string>();
            if (type == typeof(bool)) return node.GetValue<bool>();
            if (type.IsEnum) return Enum.ToObject(type, node.GetValue<long>());
            if (type.IsPrimitive) return System.Convert.ChangeType(node.GetValue<double>(), type, CultureInfo.InvariantCulture);
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = ((JsonArray)node).Select(n => n == null ? null : Convert(n, et, null)).ToList();
                if (type.IsArray)
                {
                    var arr = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            var obj = existing ?? SerializedFields.NewInstance(type);
            if (node is JsonObject jo) Read(jo, obj);
            return obj;
        }
    }
}
