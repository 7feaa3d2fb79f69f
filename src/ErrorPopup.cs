/*
 * Shows a localized error message with one of two buttons and, when either is pressed, runs an
 * optional callback and destroys the popup. Display picks the visible button from the error type
 * and looks up the text id in the serialized MessagesIds, which ErrorTypeToMessage passes to
 * Locale. The callback stored by Display is the only state read later, by OnConfirm.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class ErrorPopup : MonoBehaviour {
    #region Component fields
    [SerializeField]
    Text messageText;
    [SerializeField]
    Button restartButton;
    [SerializeField]
    Button backButton;
    
    [SerializeField]
    MessagesIds messagesIds;
    #endregion

    public enum ErrorType {
        LoginFailed = 0,
        FailedConnect = 1,
        TooManyPlayers = 2,
        AfkPlayer = 3,
        Cheating = 4,
        InactiveRoom = 5,
        PurchaseFailed = 6,
    }
    /// <summary>
    /// Holds one localization id per ErrorType, filled in the Inspector; ErrorTypeToMessage reads
    /// the field matching each enum value.
    /// </summary>
    [Serializable]
    public class MessagesIds {
        public string loginFailed;
        public string failedConnect;
        public string tooManyPlayers;
        public string afkPlayer;
        public string cheating;
        public string inactiveRoom;
        public string purchaseFailed;
    }

    Action confirmCallback;

    #region Mono MonoBehaviour life circle
    /// <summary>
    /// Both buttons share one handler, so whichever is visible ends the popup the same way.
    /// </summary>
    void Start() {
        restartButton.onClick.AddListener(OnConfirm);
        backButton.onClick.AddListener(OnConfirm);
    }
    #endregion
    #region MonoBehaviour ErrorPopup
    public void OnHelp() {
        Shared.OpenCommunity();
    }
    /// <summary>
    /// Only LoginFailed shows the restart button; every other type shows the back button instead. A
    /// later Display call replaces the stored callback.
    /// </summary>
    public void Display(ErrorType errorType, Action confirmCallback = null) {
        this.confirmCallback = confirmCallback;
        
        if (errorType == ErrorType.LoginFailed) {
            restartButton.gameObject.SetActive(true);
            backButton.gameObject.SetActive(false);
        } else {
            restartButton.gameObject.SetActive(false);
            backButton.gameObject.SetActive(true);
        }
        
        messageText.text = ErrorTypeToMessage(errorType);
    }
    #endregion

    #region Event handling
    /// <summary>
    /// The callback runs before Destroy, and Unity defers the destruction to the end of the frame,
    /// so the popup still exists while the callback executes.
    /// </summary>
    void OnConfirm() {
        if (confirmCallback != null) {
            confirmCallback();
        }

        Destroy(gameObject);
    }
    #endregion

    #region Helpers
    string ErrorTypeToMessage(ErrorType errorType) {
        var result = string.Empty;

        switch (errorType) {
            case ErrorType.LoginFailed:
                result = messagesIds.loginFailed;
                break;
            case ErrorType.FailedConnect:
                result = messagesIds.failedConnect;
                break;
            case ErrorType.TooManyPlayers:
                result = messagesIds.tooManyPlayers;
                break;
            case ErrorType.AfkPlayer:
                result = messagesIds.afkPlayer;
                break;
            case ErrorType.Cheating:
                result = messagesIds.cheating;
                break;
            case ErrorType.InactiveRoom:
                result = messagesIds.inactiveRoom;
                break;
            case ErrorType.PurchaseFailed:
                result = messagesIds.purchaseFailed;
                break;
        }

        return Locale.GetString(result);
    }
    #endregion
}
