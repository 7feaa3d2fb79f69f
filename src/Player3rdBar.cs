/*
 * Controls an overhead bar with nickname, emoji and health: each part can be shown or hidden, and
 * one color mode tints the name and health fill alike.
 */
using UnityEngine;
using UnityEngine.UI;

public class Player3rdBar : MonoBehaviour {
    public enum ColorMode {
        Hunter, Prop, Enemy, Teammate
    }
    #region Component fields
    [SerializeField]
    Text nickname;
    [SerializeField]
    GameObject emoji;
    [SerializeField]
    GameObject health;
    [SerializeField]
    Image healthBar;
    [SerializeField]
    Color hunterColor;
    [SerializeField]
    Color propColor;
    [SerializeField]
    Color enemyColor;
    [SerializeField]
    Color teammateColor;
    #endregion
    #region Properties
    /// <summary>
    /// These properties read and set each part's own active flag, not its effective visibility in
    /// the hierarchy.
    /// </summary>
    public bool NicknameActive {
        get { return nickname.gameObject.activeSelf; }
        set { nickname.gameObject.SetActive(value); }
    }
    public bool EmojiActive {
        get { return emoji.activeSelf; }
        set { emoji.SetActive(value); }
    }
    public bool HealthActive {
        get { return health.activeSelf; }
        set { health.SetActive(value); }
    }
    #endregion
    #region Player3rdBar
    /// <summary>
    /// Each mode applies its single color to both the nickname text and the health fill.
    /// </summary>
    public void SetColorMode(ColorMode colorMode) {
        switch (colorMode) {
            case ColorMode.Hunter:
                nickname.color = hunterColor;
                healthBar.color = hunterColor;
                break;
            case ColorMode.Prop:
                nickname.color = propColor;
                healthBar.color = propColor;
                break;
            case ColorMode.Enemy:
                nickname.color = enemyColor;
                healthBar.color = enemyColor;
                break;
            case ColorMode.Teammate:
                nickname.color = teammateColor;
                healthBar.color = teammateColor;
                break;
        }
    }
    /// <summary>
    /// Scales all three axes equally relative to the parent.
    /// </summary>
    public void SetScale(float scale) {
        transform.localScale = new Vector3(scale, scale, scale);
    }
    public void DisplayNickname(string value) {
        nickname.text = value;
    }
    public void DisplayHealth(int current, int max) {
        // Casting to float avoids integer division; 30 of 120 gives a fill of 0.25, and the Image
        // fill amount is clamped to 0..1.
        healthBar.fillAmount = (float)current / (float)max;
    }
    #endregion
}
