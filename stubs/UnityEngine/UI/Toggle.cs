// Stand-in for UnityEngine.UI.Toggle and ToggleGroup (Unity UI): a toggle's value, flipped by the click and submit handlers the host calls and reported through onValueChanged; a group keeps at most one of its toggles on, and one on unless it allows switching off. Plain stand-in, not the product; no checkmark graphic.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public ToggleGroup group => m_Group;

        public bool isOn => m_IsOn;

        public void SetIsOnWithoutNotify(bool value) => Change(value, false);

        public virtual void OnPointerClick(PointerEventData eventData) => Flip();

        public virtual void OnSubmit(BaseEventData eventData) => Flip();

        void Flip()
        {
            if (Responsive)
            {
                Change(!m_IsOn, true);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null)
            {
                m_Group.Join(this);
            }
        }

        protected override void OnDisable()
        {
            if (m_Group != null)
            {
                m_Group.Leave(this);
            }
            base.OnDisable();
        }

        /// <summary>Sets the value, telling the listeners when notify is set. While the toggle and its group are enabled, a toggle turned on turns
        /// the group's others off, and the only toggle on stays on unless the group allows switching off.</summary>
        internal void Change(bool value, bool notify)
        {
            if (m_IsOn == value)
            {
                return;
            }
            bool grouped = m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled;
            if (grouped && !value && !m_Group.allowSwitchOff && !m_Group.ActiveToggles().Any(other => other != this))
            {
                return;
            }
            m_IsOn = value;
            if (grouped && value)
            {
                m_Group.NotifyToggleOn(this, notify);
            }
            if (notify)
            {
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;

        protected List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff => m_AllowSwitchOff;

        protected override void Start()
        {
            base.Start();
            EnsureValidState();
        }

        // Enabled toggles are members; one that is on when it joins turns the others off.
        internal void Join(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle))
            {
                m_Toggles.Add(toggle);
            }
            if (toggle.isOn)
            {
                NotifyToggleOn(toggle);
            }
        }

        internal void Leave(Toggle toggle) => m_Toggles.Remove(toggle);

        /// <summary>Turns the group's other toggles off, telling their listeners when sendCallback is set.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var other in m_Toggles.ToList())
            {
                if (other != toggle)
                {
                    other.Change(false, sendCallback);
                }
            }
        }

        /// <summary>Turns the first toggle on when none is and the group does not allow switching off, then leaves only the first one that is on.</summary>
        public void EnsureValidState()
        {
            if (!m_AllowSwitchOff && m_Toggles.Count > 0 && !AnyTogglesOn())
            {
                m_Toggles[0].Change(true, true);
            }
            var first = GetFirstActiveToggle();
            if (first != null)
            {
                NotifyToggleOn(first);
            }
        }

        public bool AnyTogglesOn() => m_Toggles.Any(toggle => toggle.isOn);

        public IEnumerable<Toggle> ActiveToggles() => m_Toggles.Where(toggle => toggle.isOn);

        public Toggle GetFirstActiveToggle() => ActiveToggles().FirstOrDefault();
    }
}
