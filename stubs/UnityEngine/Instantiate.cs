// Stand-in for the engine's Object.Instantiate and Object.FindObjectOfType(s). Instantiate copies
// as the engine's serializer would: a GameObject with its components and children (a component
// argument copies its GameObject and answers the copy's component), with the serialized fields of
// the game's scripts (public or [SerializeField], not readonly or [NonSerialized]) copied by value,
// and references into the copied hierarchy pointing at the copies. The engine's own classes keep
// their state in fields, so all of their fields are copied. The copies get Awake and OnEnable once
// the whole hierarchy is built.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class Object
    {
        public static Object Instantiate(Object original)
        {
            return ObjectCopier.Copy(original, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return ObjectCopier.Copy(original, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        /// <summary>The first live object of the type: a component on an active GameObject, or an active GameObject.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return (T[])FindObjectsOfType(typeof(T));
        }

        /// <summary>Every live object of the type in the loaded scenes; the array is of that type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> results = new List<Object>();
            foreach (SceneData scene in SceneManager.LoadedScenes())
            {
                foreach (GameObject root in scene.m_roots.ToArray())
                {
                    foreach (Transform t in root.GetComponentsInChildren<Transform>(false))
                    {
                        GameObject gameObject = t.gameObject;
                        if (type.IsInstanceOfType(gameObject))
                            results.Add(gameObject);
                        foreach (Component component in gameObject.m_components)
                        {
                            if (!component.m_destroyed && type.IsInstanceOfType(component))
                                results.Add(component);
                        }
                    }
                }
            }
            Object[] array = (Object[])Array.CreateInstance(type, results.Count);
            for (int i = 0; i < results.Count; i++)
                array[i] = results[i];
            return array;
        }
    }

    /// <summary>The copying that Object.Instantiate does.</summary>
    internal static class ObjectCopier
    {
        private const int c_maxDepth = 7;

        private sealed class Copying
        {
            public readonly Dictionary<object, object> m_map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            public readonly List<Component> m_originals = new List<Component>();
            public readonly List<Component> m_copies = new List<Component>();
        }

        /// <summary>A copy of the original; a GameObject's copy is at the position and rotation given, else where the original is.</summary>
        public static Object Copy(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("Instantiate: the original is null");
            GameObject gameObject = original as GameObject;
            Component component = original as Component;
            if (component != null)
                gameObject = component.gameObject;
            if (gameObject != null)
            {
                Copying copying = new Copying();
                GameObject copy = CopyHierarchy(gameObject, position, rotation, copying);
                return component != null ? (Object)copying.m_map[component] : copy;
            }
            return CopyAsset(original);
        }

        private static GameObject CopyHierarchy(GameObject original, Vector3? position, Quaternion? rotation, Copying copying)
        {
            EngineLoop.BeginDeferredAwake();
            try
            {
                GameObject copy = CreateShell(original, null, copying);
                copy.name = original.name + "(Clone)";
                Transform source = original.transform;
                Transform target = copy.transform;
                target.position = position ?? source.position;
                target.rotation = rotation ?? source.rotation;
                for (int i = 0; i < copying.m_originals.Count; i++)
                {
                    ISerializationCallbackReceiver receiver = copying.m_originals[i] as ISerializationCallbackReceiver;
                    if (receiver != null)
                        receiver.OnBeforeSerialize();
                    CopyFields(copying.m_originals[i], copying.m_copies[i], copying.m_map, 0);
                    Behaviour behaviour = copying.m_originals[i] as Behaviour;
                    if (behaviour != null)
                        ((Behaviour)copying.m_copies[i]).m_enabled = behaviour.m_enabled;
                }
                foreach (Component component in copying.m_copies)
                {
                    ISerializationCallbackReceiver receiver = component as ISerializationCallbackReceiver;
                    if (receiver != null)
                        receiver.OnAfterDeserialize();
                }
                foreach (Component component in copying.m_copies)
                {
                    if (!(component is Transform))
                        EngineLoop.OnComponentAdded(component);
                }
                return copy;
            }
            finally
            {
                EngineLoop.EndDeferredAwake();
            }
        }

        /// <summary>Makes the GameObjects and empty components of the copy, depth first.</summary>
        private static GameObject CreateShell(GameObject original, Transform parent, Copying copying)
        {
            GameObject copy = new GameObject(original.name);
            copy.tag = original.tag;
            copy.layer = original.layer;
            copy.SetActiveSelfSilently(original.activeSelf);
            copying.m_map[original] = copy;

            Transform source = original.transform;
            if (source.GetType() != typeof(Transform))
                copy.AddComponent(source.GetType());
            Transform target = copy.transform;
            copying.m_map[source] = target;
            copying.m_originals.Add(source);
            copying.m_copies.Add(target);
            if (parent != null)
                target.SetParent(parent, false);
            target.localPosition = source.localPosition;
            target.localRotation = source.localRotation;
            target.localScale = source.localScale;

            foreach (Component component in original.m_components)
            {
                if (component is Transform || component.m_destroyed)
                    continue;
                Component componentCopy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.AttachComponent(componentCopy);
                copying.m_map[component] = componentCopy;
                copying.m_originals.Add(component);
                copying.m_copies.Add(componentCopy);
            }
            foreach (Transform child in source.m_children.ToArray())
            {
                if (!child.gameObject.m_destroyed)
                    CreateShell(child.gameObject, target, copying);
            }
            return copy;
        }

        /// <summary>A ScriptableObject or other asset: a new object of its type with its fields copied.</summary>
        private static Object CopyAsset(Object original)
        {
            Type type = original.GetType();
            Object copy;
            try
            {
                copy = (Object)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                copy = (Object)RuntimeHelpers.GetUninitializedObject(type);
                copy.AssignNewInstanceId();
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            map[original] = copy;
            ISerializationCallbackReceiver receiver = original as ISerializationCallbackReceiver;
            if (receiver != null)
                receiver.OnBeforeSerialize();
            CopyFields(original, copy, map, 0);
            copy.name = original.name + "(Clone)";
            receiver = copy as ISerializationCallbackReceiver;
            if (receiver != null)
                receiver.OnAfterDeserialize();
            if (copy is ScriptableObject)
            {
                EngineLoop.Send(copy, "Awake");
                EngineLoop.Send(copy, "OnEnable");
            }
            return copy;
        }

        private static bool IsEngineBase(Type type)
        {
            return type == typeof(object) || type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour)
                || type == typeof(MonoBehaviour) || type == typeof(Transform) || type == typeof(GameObject) || type == typeof(ScriptableObject);
        }

        private static bool IsEngineType(Type type)
        {
            return type.Assembly == typeof(Object).Assembly;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            for (Type type = source.GetType(); type != null && !IsEngineBase(type); type = type.BaseType)
            {
                bool engineType = IsEngineType(type);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false))
                        continue;
                    if (!engineType && (field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || !IsSerializable(field.FieldType, 0)))
                        continue;
                    object copied;
                    if (TryCopyValue(field.GetValue(source), map, engineType, depth, out copied))
                        field.SetValue(target, copied);
                }
            }
        }

        /// <summary>Whether the engine's serializer would keep a field of this type.</summary>
        private static bool IsSerializable(Type type, int depth)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
                return true;
            if (depth > 1)
                return false;
            // An array or list of arrays or lists passes here at depth 1, while the engine's
            // serializer skips such nested collections.
            if (type.IsArray)
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType(), depth + 1);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializable(type.GetGenericArguments()[0], depth + 1);
            // Any non-generic struct counts as serializable here, while the engine keeps a struct
            // of the game's own only when it is marked [Serializable].
            if (type.IsValueType)
                return !type.IsGenericType;
            return !type.IsAbstract && !type.IsInterface && !typeof(Delegate).IsAssignableFrom(type)
                && !type.IsGenericTypeDefinition && type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool TryCopyValue(object value, Dictionary<object, object> map, bool keepOthers, int depth, out object result)
        {
            result = value;
            // A null field value stays null in the copy, while for a game script the engine's
            // serializer would give an empty string, an empty array or list, or a new instance of
            // a [Serializable] class.
            if (value == null)
                return true;
            if (value is Object)
            {
                object mapped;
                if (map.TryGetValue(value, out mapped))
                    result = mapped;
                return true;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string)
                return true;
            if (depth > c_maxDepth)
            {
                result = null;
                return true;
            }
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    object element;
                    if (TryCopyValue(source.GetValue(i), map, keepOthers, depth + 1, out element))
                        copy.SetValue(element, i);
                }
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList copy = (IList)Activator.CreateInstance(type, source.Count);
                Type elementType = type.GetGenericArguments()[0];
                foreach (object item in source)
                {
                    object element;
                    if (TryCopyValue(item, map, keepOthers, depth + 1, out element))
                        copy.Add(element);
                    else
                        copy.Add(elementType.IsValueType ? Activator.CreateInstance(elementType) : null);
                }
                result = copy;
                return true;
            }
            if (type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type))
            {
                if (type.IsValueType && IsPlainValue(type, 0))
                    return true;
                object copy = type.IsValueType ? value : CreateInstance(type);
                ISerializationCallbackReceiver receiver = value as ISerializationCallbackReceiver;
                if (receiver != null)
                    receiver.OnBeforeSerialize();
                // A boxed struct from GetValue is a copy already; its fields are copied into it in place.
                CopyFields(value, copy, map, depth + 1);
                receiver = copy as ISerializationCallbackReceiver;
                if (receiver != null)
                    receiver.OnAfterDeserialize();
                result = copy;
                return true;
            }
            if (!keepOthers)
                return false;
            if (IsEngineType(type) && !type.IsValueType && !type.IsPublic && !type.IsNestedPublic && !typeof(Delegate).IsAssignableFrom(type))
            {
                // An engine object's own hidden helper (a material's property table...): copied
                // once per Instantiate, so that the copy has its own and what shares it still
                // shares it. Public engine classes (a connection, a command buffer) are kept.
                object helper;
                if (!map.TryGetValue(value, out helper))
                {
                    helper = CreateInstance(type);
                    map[value] = helper;
                    CopyFields(value, helper, map, depth + 1);
                }
                result = helper;
                return true;
            }
            result = CopyEngineCollection(value, type, map, depth);
            return true;
        }

        /// <summary>
        /// An engine object's own table or set (an animator's parameters, a material's properties)
        /// is copied, so that the copy does not share it; anything else is kept as it is.
        /// </summary>
        private static object CopyEngineCollection(object value, Type type, Dictionary<object, object> map, int depth)
        {
            IDictionary dictionary = value as IDictionary;
            if (dictionary != null && type.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in dictionary)
                {
                    object element;
                    TryCopyValue(entry.Value, map, true, depth + 1, out element);
                    copy[entry.Key] = element;
                }
                return copy;
            }
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(HashSet<>) || type.GetGenericTypeDefinition() == typeof(Queue<>)))
                return Activator.CreateInstance(type, value);
            return value;
        }

        /// <summary>A struct of numbers alone (Vector3, Color...), which copies as it is.</summary>
        private static bool IsPlainValue(Type type, int depth)
        {
            if (type.IsPrimitive || type.IsEnum)
                return true;
            if (!type.IsValueType || depth > 3)
                return false;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!IsPlainValue(field.FieldType, depth + 1))
                    return false;
            }
            return true;
        }

        private static object CreateInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }
    }
}
