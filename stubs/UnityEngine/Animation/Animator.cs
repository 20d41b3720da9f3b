// Stand-in for the engine's Animator. Plain: it keeps the parameters the code sets and answers the
// getters from them; it keeps, per layer, the state that Play last chose and how long it has played
// (advanced by Update, by the given time). A controller's state graph is an asset that is not
// loaded, so no transition happens by itself. The controller's state scripts
// (StateMachineBehaviour) are told of entering, updating and leaving states.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private sealed class LayerState
        {
            public int m_fullPathHash;
            public int m_shortNameHash;
            public float m_time;
            public bool m_entered;
        }

        private static readonly uint[] s_crcTable = BuildCrcTable();
        /// <summary>The names hashed so far, so that a state played by the hash of its full path knows its short name.</summary>
        private static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();

        private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        private readonly List<LayerState> m_layers = new List<LayerState>();
        private RuntimeAnimatorController m_controller;
        private List<StateMachineBehaviour> m_behaviours = new List<StateMachineBehaviour>();

        public float speed { get; set; } = 1.0f;

        public AnimatorUpdateMode updateMode { get; set; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_controller; }
            set
            {
                if (m_controller == value)
                    return;
                m_controller = value;
                m_behaviours = value != null ? new List<StateMachineBehaviour>(value.m_behaviours) : new List<StateMachineBehaviour>();
                Rebind();
            }
        }

        /// <summary>True once the animator has a controller and its object is active.</summary>
        public bool isInitialized
        {
            get { return m_controller != null && isActiveAndEnabled; }
        }

        private int LayerCount
        {
            get { return Math.Max(1, m_layers.Count); }
        }

        #region Hashes

        private static uint[] BuildCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }

        /// <summary>The id of a parameter or state name: the CRC-32 of its text.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
                crc = s_crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            int hash = (int)(crc ^ 0xFFFFFFFFu);
            lock (s_names)
                s_names[hash] = name ?? string.Empty;
            return hash;
        }

        #endregion

        #region Parameters

        public void SetFloat(int id, float value)
        {
            m_floats[id] = value;
        }

        public void SetInteger(int id, int value)
        {
            m_ints[id] = value;
        }

        public void SetInteger(string name, int value)
        {
            SetInteger(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            m_bools[id] = value;
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public bool GetBool(int id)
        {
            bool value;
            return m_bools.TryGetValue(id, out value) && value;
        }

        public bool GetBool(string name)
        {
            return GetBool(StringToHash(name));
        }

        /// <summary>A trigger is a bool that stays set until reset (no transition consumes it here).</summary>
        public void SetTrigger(int id)
        {
            m_bools[id] = true;
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            m_bools[id] = false;
        }

        public void ResetTrigger(string name)
        {
            ResetTrigger(StringToHash(name));
        }

        #endregion

        #region States

        private LayerState Layer(int layerIndex)
        {
            if (layerIndex < 0)
                layerIndex = 0;
            while (m_layers.Count <= layerIndex)
                m_layers.Add(new LayerState());
            return m_layers[layerIndex];
        }

        /// <summary>The clip that a state plays: the controller's clip named as the state.</summary>
        private AnimationClip ClipOf(LayerState layer)
        {
            if (m_controller == null)
                return null;
            foreach (AnimationClip clip in m_controller.animationClips)
            {
                if (clip == null)
                    continue;
                int hash = StringToHash(clip.name);
                if (hash == layer.m_shortNameHash || hash == layer.m_fullPathHash)
                    return clip;
            }
            return null;
        }

        private AnimatorStateInfo Info(LayerState layer)
        {
            AnimationClip clip = ClipOf(layer);
            // A state without a clip lasts one second, as in the engine.
            float length = clip != null && clip.length > 0.0f ? clip.length : 1.0f;
            AnimatorStateInfo info = new AnimatorStateInfo();
            info.m_FullPath = layer.m_fullPathHash;
            info.m_Name = layer.m_shortNameHash;
            info.m_Tag = 0;
            info.m_Length = length;
            info.m_NormalizedTime = layer.m_time / length;
            info.m_Speed = 1.0f;
            return info;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return Info(Layer(layerIndex));
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            AnimationClip clip = ClipOf(Layer(layerIndex));
            if (clip == null)
                return new AnimatorClipInfo[0];
            AnimatorClipInfo info = new AnimatorClipInfo();
            info.m_Clip = clip;
            return new[] { info };
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (layer < 0)
                layer = 0;
            LayerState state = Layer(layer);
            bool sameState = stateNameHash == 0 || stateNameHash == state.m_fullPathHash || stateNameHash == state.m_shortNameHash;
            if (!sameState)
            {
                if (state.m_entered)
                    SendToBehaviours(state, layer, (b, info) => b.OnStateExit(this, info, layer));
                state.m_fullPathHash = stateNameHash;
                state.m_shortNameHash = stateNameHash;
                string name;
                if (s_names.TryGetValue(stateNameHash, out name) && name.Contains("."))
                    state.m_shortNameHash = StringToHash(name.Substring(name.LastIndexOf('.') + 1));
                state.m_entered = false;
            }
            if (!float.IsNegativeInfinity(normalizedTime))
                state.m_time = normalizedTime * Info(state).m_Length;
            else if (!sameState)
                state.m_time = 0.0f;
            if (!state.m_entered)
            {
                state.m_entered = true;
                SendToBehaviours(state, layer, (b, info) => b.OnStateEnter(this, info, layer));
            }
        }

        public void Play(string stateName)
        {
            Play(StringToHash(stateName), -1, float.NegativeInfinity);
        }

        /// <summary>Advances every layer's state by deltaTime (scaled by speed) and updates the state scripts.</summary>
        public void Update(float deltaTime)
        {
            for (int i = 0; i < LayerCount; i++)
            {
                LayerState state = Layer(i);
                state.m_time += deltaTime * speed;
                if (!state.m_entered)
                {
                    state.m_entered = true;
                    int layer = i;
                    SendToBehaviours(state, layer, (b, info) => b.OnStateEnter(this, info, layer));
                }
                int index = i;
                SendToBehaviours(state, index, (b, info) => b.OnStateUpdate(this, info, index));
            }
        }

        /// <summary>Puts every layer back in its first state, at its start; parameters are kept.</summary>
        public void Rebind()
        {
            m_layers.Clear();
        }

        private void SendToBehaviours(LayerState state, int layer, Action<StateMachineBehaviour, AnimatorStateInfo> message)
        {
            foreach (StateMachineBehaviour behaviour in m_behaviours.ToArray())
            {
                if (behaviour != null)
                    message(behaviour, Info(state));
            }
        }

        #endregion

        #region State scripts

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            foreach (StateMachineBehaviour behaviour in m_behaviours)
            {
                if (behaviour is T)
                    return (T)behaviour;
            }
            return null;
        }

        #endregion
    }
}
