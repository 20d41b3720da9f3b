// Stand-in for the engine's GameObject: a named holder of components with a tag, a layer, an
// active state and the scene it lives in.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        private Transform m_transform;
        private bool m_activeSelf = true;
        internal SceneData m_scene;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, new Type[0])
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tag = "Untagged";
            m_scene = SceneManager.ActiveSceneData;
            m_transform = new Transform();
            AttachComponent(m_transform);
            m_scene.m_roots.Add(this);
            foreach (Type type in components)
                AddComponent(type);
        }

        public Transform transform
        {
            get { return m_transform; }
        }

        /// <summary>
        /// Any string is kept as the tag, while the engine throws for a tag that is not defined.
        /// </summary>
        public string tag { get; set; }

        /// <summary>
        /// Any int is kept as the layer, while the engine accepts only 0 to 31 and logs an error
        /// for anything else.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return m_activeSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || !m_activeSelf)
                    return false;
                Transform parent = m_transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public Scene scene
        {
            get { return new Scene(transform.root.gameObject.m_scene); }
        }

        /// <summary>Sets the active state of an object still being built (a copy), with no messages.</summary>
        internal void SetActiveSelfSilently(bool value)
        {
            m_activeSelf = value;
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
                return;
            List<Behaviour> before = EngineLoop.CollectBehaviours(this);
            List<bool> wasActive = before.ConvertAll(b => b.isActiveAndEnabled);
            m_activeSelf = value;
            EngineLoop.OnActivationChanged(before, wasActive);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component component;
            if (componentType == typeof(Transform) || componentType.IsSubclassOf(typeof(Transform)))
            {
                // A RectTransform (or other transform) replaces the plain transform, keeping its place.
                Transform replacement = (Transform)Activator.CreateInstance(componentType, true);
                replacement.CopyFrom(m_transform);
                m_components[m_components.IndexOf(m_transform)] = replacement;
                replacement.m_gameObject = this;
                m_transform = replacement;
                return replacement;
            }
            // DisallowMultipleComponent is not checked here, so a second component of such a type
            // is added, whereas the engine refuses it.
            component = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(component);
            foreach (object attribute in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent require = (RequireComponent)attribute;
                // Only two required types are read here, while the engine's RequireComponent also
                // honours a third.
                foreach (Type required in new[] { require.m_Type0, require.m_Type1 })
                {
                    if (required != null && GetComponent(required) == null)
                        AddComponent(required);
                }
            }
            EngineLoop.OnComponentAdded(component);
            return component;
        }

        internal void AttachComponent(Component component)
        {
            component.m_gameObject = this;
            component.SetNameFromGameObject(name);
            m_components.Add(component);
        }

        internal void MoveToScene(SceneData scene)
        {
            if (m_scene == scene)
                return;
            m_scene.m_roots.Remove(this);
            m_scene = scene;
            if (m_transform.parent == null)
                scene.m_roots.Add(this);
        }

        public override string name
        {
            get { return base.name; }
            set
            {
                base.name = value;
                foreach (Component component in m_components)
                    component.SetNameFromGameObject(value);
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_components)
            {
                if (component is T && !component.m_destroyed)
                    return (T)(object)component;
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in m_components)
            {
                if (type.IsInstanceOfType(component) && !component.m_destroyed)
                    return component;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> results = new List<T>();
            GetComponents(results);
            return results.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component component in m_components)
            {
                if (component is T && !component.m_destroyed)
                    results.Add((T)(object)component);
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                T own = GetComponent<T>();
                if (own != null)
                    return own;
            }
            foreach (Transform child in m_transform.m_children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                    return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> results = new List<T>();
            GetComponentsInChildren(includeInactive, results);
            return results.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(includeInactive, results);
        }

        private void CollectInChildren<T>(bool includeInactive, List<T> results)
        {
            if (includeInactive || activeInHierarchy)
            {
                foreach (Component component in m_components)
                {
                    if (component is T && !component.m_destroyed)
                        results.Add((T)(object)component);
                }
            }
            foreach (Transform child in m_transform.m_children)
                child.gameObject.CollectInChildren(includeInactive, results);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> results = new List<Component>();
            CollectInChildren(includeInactive, results);
            return results.FindAll(c => type.IsInstanceOfType(c)).ToArray();
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return GetComponentsInChildren(type, false);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }

        /// <summary>Finds an active object by name, or by a path of names split by '/'.</summary>
        public static GameObject Find(string name)
        {
            foreach (SceneData scene in SceneManager.LoadedScenes())
            {
                foreach (GameObject root in scene.m_roots.ToArray())
                {
                    GameObject found = FindIn(root, name);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        private static GameObject FindIn(GameObject obj, string name)
        {
            if (!obj.activeInHierarchy)
                return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                if (obj.name != path.Substring(0, slash))
                    return null;
                Transform found = obj.transform.Find(path.Substring(slash + 1));
                return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
            }
            if (obj.name == name)
                return obj;
            foreach (Transform child in obj.transform.m_children)
            {
                GameObject found = FindIn(child.gameObject, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array here, whereas the engine throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> results = new List<GameObject>();
            foreach (SceneData scene in SceneManager.LoadedScenes())
            {
                foreach (GameObject root in scene.m_roots.ToArray())
                {
                    foreach (Transform t in root.GetComponentsInChildren<Transform>())
                    {
                        if (t.gameObject.tag == tag)
                            results.Add(t.gameObject);
                    }
                }
            }
            return results.ToArray();
        }

        internal override void OnDestroyInternal()
        {
            base.OnDestroyInternal();
            m_scene.m_roots.Remove(this);
        }
    }
}
