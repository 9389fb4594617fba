// Stand-in for Animator (parameter store), AudioMixer (parameter store) and the base UI graphics and Slider (state with events).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Events;

namespace UnityEngine
{
    public partial class Animator : Behaviour
    {
        /// <summary>
        /// Setting a parameter the controller never declared creates it here, and reading one never
        /// set gives the type's default. Unity logs a warning that the parameter does not exist in
        /// both cases.
        /// </summary>
        internal readonly Dictionary<int, object> parameters = new();
        static uint[] crc;
        // Unity hashes parameter names with CRC-32.
        public static int StringToHash(string name)
        {
            if (crc == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
                crc = t;
            }
            uint h = 0xFFFFFFFFu;
            foreach (var b in Encoding.UTF8.GetBytes(name ?? "")) h = crc[(h ^ b) & 0xFF] ^ (h >> 8);
            return (int)(h ^ 0xFFFFFFFFu);
        }
        T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetFloat(int id, float value) => parameters[id] = value;
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public float GetFloat(int id) => Get<float>(id);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public void SetInteger(int id, int value) => parameters[id] = value;
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public int GetInteger(int id) => Get<int>(id);
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public void SetBool(int id, bool value) => parameters[id] = value;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public bool GetBool(int id) => Get<bool>(id);
        public bool GetBool(string name) => GetBool(StringToHash(name));
        /// <summary>
        /// The trigger stays true until something sets it again, because no state machine consumes
        /// it. In Unity, a transition resets it.
        /// </summary>
        public void SetTrigger(int id) => parameters[id] = true;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
    }
}

namespace UnityEngine.Audio
{
    public partial class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new();
        /// <summary>
        /// This stub always returns true and stores any name. Unity returns false for a name that
        /// is not an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public abstract partial class Graphic : EventSystems.UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
    }
    public abstract partial class MaskableGraphic : Graphic { }
    public partial class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }
    public partial class Image : MaskableGraphic
    {
        [SerializeField] float m_FillAmount = 1f;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public Sprite sprite { get; set; }
    }
    public partial class Selectable : EventSystems.UIBehaviour { }
    public partial class Slider : Selectable
    {
        [Serializable] public partial class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_Value, m_MinValue, m_MaxValue = 1f;
        public float minValue { get => m_MinValue; set { m_MinValue = value; this.value = m_Value; } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; this.value = m_Value; } }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public virtual float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (v == m_Value) return;
                m_Value = v; onValueChanged.Invoke(v);
            }
        }
    }
}
