// Stand-in for the game engine's UI (UnityEngine.UI: Graphic, Text, Image, Selectable, Button, Toggle, ToggleGroup, Slider; CanvasGroup): state and events, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {
public class CanvasGroup : Behaviour {
    [SerializeField] float m_Alpha = 1;
    public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
    [field: SerializeField] public bool interactable { get; set; } = true;
    [field: SerializeField] public bool blocksRaycasts { get; set; } = true;
}
}

namespace UnityEngine.UI {
public abstract class Graphic : UIBehaviour {
    [SerializeField] Color m_Color = Color.white;
    public virtual Color color { get => m_Color; set => m_Color = value; }
}
public abstract class MaskableGraphic : Graphic { }

public class Text : MaskableGraphic {
    [SerializeField] string m_Text = "";
    public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
}

public class Image : MaskableGraphic {
    [SerializeField] float m_FillAmount = 1;
    [field: SerializeField] public Sprite sprite { get; set; }
    public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
}

public class Selectable : UIBehaviour {
    [SerializeField] bool m_Interactable = true;
    public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    internal bool Live => enabled && gameObject.activeInHierarchy;
}

public class Button : Selectable, IPointerClickHandler {
    [Serializable] public class ButtonClickedEvent : UnityEvent { }
    [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
    public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
    /// <summary>
    /// The click ignores eventData and parent CanvasGroups; Unity's Button reacts only to the left
    /// pointer button and also stays inert under a CanvasGroup that is not interactable.
    /// </summary>
    public virtual void OnPointerClick(PointerEventData eventData) { if (Live && interactable) m_OnClick.Invoke(); }
}

public class Toggle : Selectable, IPointerClickHandler {
    [Serializable] public class ToggleEvent : UnityEvent<bool> { }
    public ToggleEvent onValueChanged = new ToggleEvent();
    [SerializeField] bool m_IsOn;
    [SerializeField] ToggleGroup m_Group;

    public ToggleGroup group {
        get => m_Group;
        set { m_Group?.UnregisterToggle(this); m_Group = value; Join(); }
    }
    public bool isOn { get => m_IsOn; set => Set(value, true); }
    public void SetIsOnWithoutNotify(bool value) => Set(value, false);

    // In a live group, turning on turns the others off; the last one on stays on unless the group allows switching off.
    void Set(bool value, bool notify) {
        if (m_IsOn == value) return;
        m_IsOn = value;
        if (m_Group != null && m_Group.Live && Live && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))) {
            m_IsOn = true;
            m_Group.NotifyToggleOn(this, notify);
        }
        // This stays silent when the group forces the toggle back on, whereas Unity's Toggle still
        // invokes onValueChanged with the forced value whenever it notifies.
        if (notify && m_IsOn == value) onValueChanged.Invoke(m_IsOn);
    }
    void Join() {
        if (m_Group == null || !Live) return;
        m_Group.RegisterToggle(this);
        if (m_IsOn && m_Group.Live) m_Group.NotifyToggleOn(this);
    }
    protected virtual void OnEnable() => Join();
    protected virtual void OnDisable() => m_Group?.UnregisterToggle(this);
    public virtual void OnPointerClick(PointerEventData eventData) { if (Live && interactable) isOn = !isOn; }
}

public class ToggleGroup : UIBehaviour {
    [SerializeField] bool m_AllowSwitchOff;
    public bool allowSwitchOff { get => m_AllowSwitchOff; set => m_AllowSwitchOff = value; }
    readonly List<Toggle> toggles = new List<Toggle>();
    internal bool Live => enabled && gameObject.activeInHierarchy;

    public void RegisterToggle(Toggle toggle) { if (!toggles.Contains(toggle)) toggles.Add(toggle); }
    public void UnregisterToggle(Toggle toggle) => toggles.Remove(toggle);
    /// <summary>
    /// There is no membership check here; Unity's ToggleGroup throws an ArgumentException for a
    /// toggle it does not hold.
    /// </summary>
    public void NotifyToggleOn(Toggle toggle, bool sendCallback = true) {
        foreach (var t in toggles.ToArray())
            if (t != toggle) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
    }
    public bool AnyTogglesOn() => toggles.Exists(t => t.isOn);
    public IEnumerable<Toggle> ActiveToggles() => toggles.FindAll(t => t.isOn);
}

public class Slider : Selectable {
    [Serializable] public class SliderEvent : UnityEvent<float> { }
    [SerializeField] float m_Value;
    [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
    public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
    public virtual float value { get => m_Value; set => Set(value); }
    void Set(float input) {
        float v = Mathf.Clamp01(input);
        if (v == m_Value) return;
        m_Value = v;
        m_OnValueChanged.Invoke(v);
    }
}
}
