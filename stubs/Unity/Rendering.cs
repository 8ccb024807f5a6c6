// Stand-in for Unity's rendering, audio and animation components (not Unity). Nothing is drawn or
// heard: renderers, materials and audio sources hold their values so the host can show them, and
// the Animator runs a small state machine of named states, clip lengths and trigger transitions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A named placeholder image.</summary>
    public class Sprite : Object
    {
        public Sprite() { }
        public Sprite(string name) { this.name = name; }
    }

    /// <summary>A named placeholder sound of a given length.</summary>
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public AudioClip() { }
        public AudioClip(string name) { this.name = name; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public int renderQueue { get; set; } = 3000;

        /// <summary>A sprite material with a _Color property, as Unity's default sprite shader has.</summary>
        public Material() { name = "Sprites-Default"; properties["_Color"] = Color.white; }
        public Material(Material source)
        {
            name = source.name;
            foreach (var kv in source.properties) properties[kv.Key] = kv.Value;
            foreach (var k in source.keywords) keywords.Add(k);
            renderQueue = source.renderQueue;
        }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public bool HasProperty(string name) => properties.ContainsKey(name);
        public Color GetColor(string name) => properties.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetInt(string name, int value) => properties[name] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public class Renderer : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        [SerializeField] internal string m_SortingLayerName = "Default";
        [SerializeField] internal int m_SortingOrder;
        [SerializeField] internal Material[] m_Materials = { new Material() };
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        /// <summary>
        /// Unity's getter returns copies of the materials for this renderer. This one returns the
        /// same Material objects in a new array, so editing them changes every renderer that shares
        /// them.
        /// </summary>
        public Material[] materials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }
        /// <summary>
        /// Unity's getter makes a copy for this renderer on first access. Here the stored material
        /// itself is returned.
        /// </summary>
        public Material material { get => m_Materials.Length > 0 ? m_Materials[0] : null; set => m_Materials = new[] { value }; }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] internal Sprite m_Sprite;
        [SerializeField] internal Color m_Color = Color.white;
        [SerializeField] internal bool m_FlipX;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] internal AudioClip m_Clip;
        [SerializeField] internal bool m_Loop;
        [SerializeField] internal float m_Volume = 1f;
        [SerializeField] internal float m_Pitch = 1f;
        float playStarted = -1f;

        /// <summary>Host: every sound started, with the source's object.</summary>
        public static event Action<AudioSource, AudioClip> Played;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public bool isPlaying => m_Clip != null && playStarted >= 0 && (m_Loop || Time.unscaledTime - playStarted < m_Clip.length / Math.Max(0.01f, Math.Abs(m_Pitch)));

        /// <summary>
        /// Unity does not play a disabled source and logs a warning. Here the enabled and active
        /// state are not checked.
        /// </summary>
        public void Play()
        {
            if (m_Clip == null) return;
            playStarted = Time.unscaledTime;
            Played?.Invoke(this, m_Clip);
        }
        public void Stop() => playStarted = -1f;
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
            Played?.Invoke(this, clip);
        }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public bool isLooping { get; set; }
        public AnimationClip() { }
        public AnimationClip(string name, float length, bool loop = false) { this.name = name; this.length = length; isLooping = loop; }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    /// <summary>
    /// An animator controller asset: states named after their clips, an entry state, transitions
    /// fired by triggers or bools (from a state or from any state), and exit transitions taken when a
    /// state's clip has played once.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        public class Transition { public string from, to, trigger, boolName; public bool boolValue; }
        public readonly List<AnimationClip> clips = new List<AnimationClip>();
        public readonly List<AnimatorControllerParameter> parameterList = new List<AnimatorControllerParameter>();
        public readonly List<Transition> transitions = new List<Transition>();
        public readonly Dictionary<string, string> exitTo = new Dictionary<string, string>();
        public string entryState;
        public AnimationClip[] animationClips => clips.ToArray();

        public RuntimeAnimatorController AddState(string state, float length, bool loop = false, string thenState = null)
        {
            clips.Add(new AnimationClip(state, length, loop));
            if (thenState != null) exitTo[state] = thenState;
            if (entryState == null) entryState = state;
            return this;
        }
        public RuntimeAnimatorController AddTrigger(string trigger, string toState, string fromState = null)
        {
            if (!parameterList.Any(p => p.name == trigger)) parameterList.Add(new AnimatorControllerParameter { name = trigger, type = AnimatorControllerParameterType.Trigger });
            transitions.Add(new Transition { from = fromState, to = toState, trigger = trigger });
            return this;
        }
        public RuntimeAnimatorController AddBool(string name, string toState = null, bool value = true, string fromState = null)
        {
            if (!parameterList.Any(p => p.name == name)) parameterList.Add(new AnimatorControllerParameter { name = name, type = AnimatorControllerParameterType.Bool });
            if (toState != null) transitions.Add(new Transition { from = fromState, to = toState, boolName = name, boolValue = value });
            return this;
        }
        internal AnimationClip Clip(string state) => clips.FirstOrDefault(c => c.name == state);
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool IsName(string name) => state == name || (state != null && state.EndsWith("." + name));
    }

    public class Animator : Behaviour
    {
        [SerializeField] internal RuntimeAnimatorController m_Controller;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();
        string currentState;
        float stateTime;
        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set { m_Controller = value; currentState = value?.entryState; stateTime = 0; }
        }
        public AnimatorControllerParameter[] parameters => m_Controller?.parameterList.ToArray() ?? Array.Empty<AnimatorControllerParameter>();
        /// <summary>The state the animator is in (host display).</summary>
        public string CurrentState => currentState ?? m_Controller?.entryState;

        /// <summary>
        /// Unity consumes triggers on its next update. Here the transition is taken during the
        /// call, and an unknown parameter name gives no warning.
        /// </summary>
        public void SetTrigger(string name) { triggers.Add(name); Evaluate(); }
        public void ResetTrigger(string name) => triggers.Remove(name);
        public void SetBool(string name, bool value) { values[name] = value; Evaluate(); }
        public bool GetBool(string name) => values.TryGetValue(name, out var v) && v is bool b && b;
        /// <summary>
        /// Always false in this stub, because state changes are instant. Unity reports true while a
        /// transition blend runs.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;

        public void Play(string stateName) => Play(stateName, 0, 0f);
        public void Play(string stateName, int layer, float normalizedTime)
        {
            currentState = stateName;
            float len = m_Controller?.Clip(stateName)?.length ?? 1f;
            stateTime = Math.Max(0, normalizedTime) * len;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            string state = CurrentState;
            float len = m_Controller?.Clip(state)?.length ?? 1f;
            return new AnimatorStateInfo { state = state, length = len, normalizedTime = len > 0 ? stateTime / len : 1f };
        }

        void Evaluate()
        {
            if (m_Controller == null || !isActiveAndEnabled) return;
            foreach (var t in m_Controller.transitions)
            {
                if (t.from != null && t.from != CurrentState) continue;
                if (t.to == CurrentState && t.from == null) continue;
                bool fire = t.trigger != null ? triggers.Contains(t.trigger) : GetBool(t.boolName) == t.boolValue;
                if (!fire) continue;
                if (t.trigger != null) triggers.Remove(t.trigger);
                currentState = t.to;
                stateTime = 0;
                return;
            }
        }

        internal void Tick(float dt)
        {
            if (m_Controller == null) return;
            Evaluate();
            stateTime += dt * speed;
            var clip = m_Controller.Clip(CurrentState);
            if (clip != null && !clip.isLooping && stateTime >= clip.length && m_Controller.exitTo.TryGetValue(clip.name, out var next))
            {
                currentState = next;
                stateTime = 0;
            }
        }
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve { public float constantMax { get; set; } public MinMaxCurve(float v) { constantMax = v; } }
        public struct MainModule
        {
            internal ParticleSystem owner;
            public float duration => owner.duration;
            public MinMaxCurve startLifetime => new MinMaxCurve(owner.startLifetime);
        }
        [SerializeField] internal float duration = 1f;
        [SerializeField] internal float startLifetime = 1f;
        public MainModule main => new MainModule { owner = this };
        /// <summary>
        /// Empty body: nothing is emitted, unlike Unity, which starts the system.
        /// </summary>
        public void Play() { }
    }

    public class Canvas : Behaviour { }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
}
