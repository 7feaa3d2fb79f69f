/*
 * Plays UI sounds for the element it sits on: a Popup tag plays on every enable, plain selectables
 * play a click when clicked while interactable, and toggles sound through their value change
 * instead of the click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UISoundEffect : MonoBehaviour, IPointerClickHandler
{
    public enum AudioTag
    {
        Button,
        Check,
        Popup
    }

    [SerializeField] private AudioTag audioTag;

    private bool isButton;
    private Selectable selectable;
    private Toggle toggle;
    private bool toggleSelected;

    private void Start()
    {
        selectable = GetComponent<Selectable>();
        isButton = selectable != null;
        toggle = GetComponent<Toggle>();
        if (toggle != null) {
            toggleSelected = toggle.isOn;
            toggle.onValueChanged.AddListener(OnToggleValueChanged);
        }
    }

    private void OnEnable()
    {
        if (audioTag == AudioTag.Popup) {
            UIAudio.Instance.PlayPopup();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Toggles are skipped here so a click on one does not sound twice.
        if (!isButton || toggle != null) {
            return;
        }

        if (selectable != null && !selectable.interactable) {
            return;
        }

        UIAudio.Instance.PlayClick();
    }

    private void OnToggleValueChanged(bool on)
    {
        if (selectable != null && !selectable.interactable) {
            return;
        }

        // Ignores a repeated "on" while already on; a Button toggle clicks only when turned on,
        // and a Check toggle plays on both on and off.
        if (on && toggleSelected) {
            return;
        }

        toggleSelected = on;

        if (audioTag == AudioTag.Button && toggleSelected) {
            UIAudio.Instance.PlayClick();
        } else if (audioTag == AudioTag.Check) {
            UIAudio.Instance.PlayCheck();
        }
    }
}
