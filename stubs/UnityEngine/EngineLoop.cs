// Stand-in for the engine's player loop. It calls the message methods that scripts write (Awake,
// OnEnable, Start, FixedUpdate, Update, LateUpdate, OnRenderObject, OnDisable, OnDestroy,
// OnApplicationQuit...) by name, in the engine's order; steps coroutines once a frame; steps
// physics and animators; destroys objects at the end of the frame; and stops after
// Application.Quit, writing the player prefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private sealed class Routine
        {
            public Coroutine m_handle;
            public IEnumerator m_routine;
        }

        private sealed class PendingDestroy
        {
            public Object m_target;
            public float m_due;
        }

        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_toStart = new List<MonoBehaviour>();
        private static readonly List<Routine> s_routines = new List<Routine>();
        private static readonly List<PendingDestroy> s_destroyQueue = new List<PendingDestroy>();
        private static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        private static List<MonoBehaviour> s_deferredAwake;
        private static int s_deferDepth;
        private static bool s_quitRequested;
        private static bool s_focusSent;

        /// <summary>
        /// Where the cameras render, between LateUpdate and OnRenderObject: the camera stand-in
        /// hooks in here to send its scripts OnPreCull, OnPreRender, OnRenderImage and OnPostRender.
        /// </summary>
        internal static Action s_renderCameras;
        private static bool s_stopped;

        /// <summary>True until Application.Quit has ended the loop.</summary>
        public static bool IsRunning
        {
            get { return !s_stopped; }
        }

        /// <summary>
        /// Calls every static method of the assembly marked [RuntimeInitializeOnLoadMethod] with
        /// this load type, in the order of their type names; returns how many it called.
        /// </summary>
        public static int RunInitializeOnLoadMethods(Assembly assembly, RuntimeInitializeLoadType loadType)
        {
            List<MethodInfo> methods = new List<MethodInfo>();
            foreach (Type type in assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    RuntimeInitializeOnLoadMethodAttribute attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attribute != null && attribute.loadType == loadType)
                        methods.Add(method);
                }
            }
            methods.Sort((a, b) => string.CompareOrdinal(a.DeclaringType.FullName + "." + a.Name, b.DeclaringType.FullName + "." + b.Name));
            foreach (MethodInfo method in methods)
                method.Invoke(null, null);
            return methods.Count;
        }

        /// <summary>Finishes the scene loads asked for so far, as the start of a frame would.</summary>
        public static void LoadPendingScenes()
        {
            SceneManager.ProcessPendingLoads();
        }

        /// <summary>Runs frames until Application.Quit, or for at most maxFrames; returns the frames run.</summary>
        public static int Run(int maxFrames)
        {
            int frames = 0;
            while (!s_stopped && (maxFrames <= 0 || frames < maxFrames))
            {
                RunFrame();
                frames++;
            }
            return frames;
        }

        /// <summary>Runs one frame; returns false once the loop has ended.</summary>
        public static bool RunFrame()
        {
            if (s_stopped)
                return false;
            SceneManager.ProcessPendingLoads();
            Resources.ProcessPendingRequests();
            Time.Advance();

            RunStarts();
            // FixedUpdate and the physics step run exactly once a frame here; Unity runs them as
            // many times as whole fixed steps fit the elapsed time, possibly none.
            SendToAll("FixedUpdate");
            Physics.Simulate(Time.fixedDeltaTime);

            RunStarts();
            if (!s_focusSent)
            {
                // The player's window has the focus from the start, and says so once.
                s_focusSent = true;
                SendApplicationMessage("OnApplicationFocus", true);
            }
            SendToAll("Update");
            StepRoutines();
            UpdateAnimators();

            SendToAll("LateUpdate");
            if (s_renderCameras != null)
                s_renderCameras();
            SendToAll("OnRenderObject");

            // Destruction comes after rendering here, so an object destroyed in Update still
            // renders this frame; Unity destroys after the Update loop but before rendering.
            RunDestroys();
            Input.EndFrame();
            if (s_quitRequested)
            {
                Quit();
                return false;
            }
            return true;
        }

        /// <summary>Moves every active animator on by the frame's time, after the scripts' Update.</summary>
        private static void UpdateAnimators()
        {
            foreach (Animator animator in Object.FindObjectsOfType<Animator>())
            {
                if (animator.isActiveAndEnabled)
                    animator.Update(animator.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }

        /// <summary>Stand-in only: forgets every object, scene and timer, for a fresh start.</summary>
        public static void Reset()
        {
            s_behaviours.Clear();
            s_toStart.Clear();
            s_routines.Clear();
            s_destroyQueue.Clear();
            s_deferredAwake = null;
            s_deferDepth = 0;
            s_quitRequested = false;
            s_focusSent = false;
            s_stopped = false;
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Screen.Reset();
        }

        internal static void RequestQuit()
        {
            s_quitRequested = true;
        }

        private static void Quit()
        {
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
                Send(behaviour, "OnApplicationQuit");
            foreach (SceneData scene in SceneManager.LoadedScenes())
            {
                foreach (GameObject root in scene.m_roots.ToArray())
                    DestroyNow(root);
            }
            PlayerPrefs.Save();
            s_stopped = true;
        }

        /// <summary>Sends OnApplicationFocus or OnApplicationPause to every live script.</summary>
        public static void SendApplicationMessage(string methodName, bool value)
        {
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
                Send(behaviour, methodName, value);
        }

        #region Messages

        internal static MethodInfo FindMethod(Type type, string methodName)
        {
            string key = type.AssemblyQualifiedName + ":" + methodName;
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found))
                return found;
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == methodName && (found == null || method.GetParameters().Length < found.GetParameters().Length))
                        found = method;
                }
                if (found != null)
                    break;
            }
            s_methods[key] = found;
            return found;
        }

        private static bool IsEngineBase(Type type)
        {
            return type == typeof(MonoBehaviour) || type == typeof(Behaviour) || type == typeof(Component)
                || type == typeof(Object) || type == typeof(ScriptableObject) || type == typeof(object);
        }

        internal static void Send(Object target, string methodName, params object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), methodName);
            if (method == null)
                return;
            ParameterInfo[] parameters = method.GetParameters();
            object[] callArgs = parameters.Length == 0 ? null : args;
            if (callArgs != null && callArgs.Length != parameters.Length)
                return;
            try
            {
                method.Invoke(target, callArgs);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        /// <summary>Sends a message to every awake script of a GameObject and of its children.</summary>
        internal static void SendToHierarchy(GameObject gameObject, string methodName)
        {
            foreach (MonoBehaviour behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (behaviour.m_awoken)
                    Send(behaviour, methodName);
            }
        }

        private static void SendToAll(string methodName)
        {
            foreach (MonoBehaviour behaviour in s_behaviours.ToArray())
            {
                if (behaviour.m_started && behaviour.isActiveAndEnabled)
                    Send(behaviour, methodName);
            }
        }

        private static void RunStarts()
        {
            while (true)
            {
                MonoBehaviour next = s_toStart.Find(b => b.isActiveAndEnabled);
                if (next == null)
                    return;
                s_toStart.Remove(next);
                next.m_started = true;
                Send(next, "Start");
            }
        }

        #endregion

        #region Lifetime

        internal static void BeginDeferredAwake()
        {
            if (s_deferDepth++ == 0)
                s_deferredAwake = new List<MonoBehaviour>();
        }

        internal static void EndDeferredAwake()
        {
            if (--s_deferDepth > 0)
                return;
            List<MonoBehaviour> deferred = s_deferredAwake;
            s_deferredAwake = null;
            foreach (MonoBehaviour behaviour in deferred)
            {
                if (!behaviour.m_destroyed && !behaviour.m_awoken && behaviour.gameObject.activeInHierarchy)
                    Awaken(behaviour);
            }
        }

        internal static void OnComponentAdded(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour == null)
                return;
            if (s_deferredAwake != null)
                s_deferredAwake.Add(behaviour);
            else if (behaviour.gameObject.activeInHierarchy)
                Awaken(behaviour);
        }

        private static void Awaken(MonoBehaviour behaviour)
        {
            behaviour.m_awoken = true;
            s_behaviours.Add(behaviour);
            s_toStart.Add(behaviour);
            Send(behaviour, "Awake");
            if (behaviour.isActiveAndEnabled && !behaviour.m_enableSent)
            {
                behaviour.m_enableSent = true;
                Send(behaviour, "OnEnable");
            }
        }

        internal static List<Behaviour> CollectBehaviours(GameObject gameObject)
        {
            return new List<Behaviour>(gameObject.GetComponentsInChildren<Behaviour>(true));
        }

        internal static void OnActivationChanged(List<Behaviour> behaviours, List<bool> wasActive)
        {
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour behaviour = behaviours[i] as MonoBehaviour;
                if (behaviour == null || behaviour.m_destroyed)
                    continue;
                if (!behaviour.m_awoken)
                {
                    if (behaviour.gameObject.activeInHierarchy)
                    {
                        if (s_deferredAwake != null)
                            s_deferredAwake.Add(behaviour);
                        else
                            Awaken(behaviour);
                    }
                    continue;
                }
                bool isActive = behaviour.isActiveAndEnabled;
                if (isActive && !wasActive[i])
                {
                    behaviour.m_enableSent = true;
                    Send(behaviour, "OnEnable");
                }
                else if (!isActive && wasActive[i])
                {
                    Disable(behaviour);
                    if (!behaviour.gameObject.activeInHierarchy)
                        StopAllCoroutines(behaviour);
                }
            }
        }

        internal static void OnEnabledChanged(Behaviour changed, bool wasActive)
        {
            MonoBehaviour behaviour = changed as MonoBehaviour;
            if (behaviour == null || !behaviour.m_awoken)
                return;
            bool isActive = behaviour.isActiveAndEnabled;
            if (isActive && !wasActive)
            {
                behaviour.m_enableSent = true;
                Send(behaviour, "OnEnable");
            }
            else if (!isActive && wasActive)
            {
                Disable(behaviour);
            }
        }

        private static void Disable(MonoBehaviour behaviour)
        {
            if (!behaviour.m_enableSent)
                return;
            behaviour.m_enableSent = false;
            Send(behaviour, "OnDisable");
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            PendingDestroy pending = new PendingDestroy();
            pending.m_target = target;
            pending.m_due = Time.time + delay;
            s_destroyQueue.Add(pending);
        }

        private static void RunDestroys()
        {
            foreach (PendingDestroy pending in s_destroyQueue.ToArray())
            {
                if (pending.m_due <= Time.time)
                {
                    s_destroyQueue.Remove(pending);
                    DestroyNow(pending.m_target);
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (ReferenceEquals(target, null) || target.m_destroyed)
                return;
            GameObject gameObject = target as GameObject;
            Component component = target as Component;
            if (gameObject != null)
            {
                foreach (Transform child in gameObject.transform.m_children.ToArray())
                    DestroyNow(child.gameObject);
                List<Component> components = new List<Component>(gameObject.m_components);
                components.Reverse();
                foreach (Component c in components)
                    DestroyComponent(c);
                Transform parent = gameObject.transform.m_parent;
                if (parent != null)
                    parent.m_children.Remove(gameObject.transform);
                gameObject.OnDestroyInternal();
            }
            else if (component != null)
            {
                // A Transform is skipped silently in this stub; Unity logs an error when asked to
                // destroy one.
                if (component is Transform)
                    return;
                DestroyComponent(component);
                component.gameObject.m_components.Remove(component);
            }
            else
            {
                if (target is ScriptableObject)
                {
                    Send(target, "OnDisable");
                    Send(target, "OnDestroy");
                }
                target.OnDestroyInternal();
            }
        }

        private static void DestroyComponent(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                Disable(behaviour);
                StopAllCoroutines(behaviour);
                if (behaviour.m_awoken)
                    Send(behaviour, "OnDestroy");
                s_behaviours.Remove(behaviour);
                s_toStart.Remove(behaviour);
            }
            component.OnDestroyInternal();
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // There is no activity check here; Unity refuses, with an error, to start a coroutine
            // on an inactive GameObject.
            Routine state = new Routine();
            state.m_handle = new Coroutine();
            state.m_handle.m_owner = owner;
            state.m_routine = routine;
            s_routines.Add(state);
            Step(state);
            return state.m_handle;
        }

        private static void Finish(Routine state)
        {
            state.m_handle.m_finished = true;
            s_routines.Remove(state);
        }

        /// <summary>Runs the routine on to its next yield; whatever it yields, it goes on next frame.</summary>
        private static void Step(Routine state)
        {
            bool moved;
            try
            {
                // Unlike Unity, a yielded WaitForSeconds or nested coroutine does not hold the
                // routine back.
                moved = state.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                moved = false;
            }
            if (!moved)
                Finish(state);
        }

        private static void StepRoutines()
        {
            foreach (Routine state in s_routines.ToArray())
            {
                if (state.m_handle.m_finished)
                    continue;
                MonoBehaviour owner = state.m_handle.m_owner;
                if (owner.m_destroyed)
                {
                    Finish(state);
                    continue;
                }
                if (owner.gameObject.activeInHierarchy)
                    Step(state);
            }
        }

        internal static void StopCoroutine(Coroutine routine)
        {
            if (routine == null)
                return;
            Routine state = s_routines.Find(r => r.m_handle == routine);
            if (state != null)
                Finish(state);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Routine state in s_routines.FindAll(r => ReferenceEquals(r.m_handle.m_owner, owner)))
                Finish(state);
        }

        #endregion
    }
}
