// Stand-in for UnityEngine.UI.Toggle and ToggleGroup (isOn flips on a click; a group keeps one toggle on).
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Toggle : Selectable, IPointerClickHandler
    {
        [System.Serializable] public partial class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public ToggleGroup group
        {
            get => m_Group;
            // When a toggle that is already on joins a group, the group's other toggles stay on
            // here, whereas Unity switches them off.
            set { if (m_Group != null) m_Group.toggles.Remove(this); m_Group = value; if (value != null) value.toggles.Add(this); }
        }

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                // A group that does not allow switching off keeps its last toggle on.
                if (m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled
                    && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
                m_OnValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) isOn = !isOn;
        }
    }

    public partial class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }

        public bool AnyTogglesOn() => toggles.Exists(t => t != null && t.isOn);

        internal void NotifyToggleOn(Toggle on)
        {
            // Unity throws for a toggle outside the group, but this stub does not check.
            foreach (var t in toggles.ToArray()) if (t != null && t != on) t.isOn = false;
        }
    }
}
