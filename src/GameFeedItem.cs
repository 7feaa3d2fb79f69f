/*
 * Renders a single feed line in one of five layouts and removes itself after lifeTime seconds.
 * Each public state method first calls SetState to show only the widgets that layout needs, then
 * fills the nickname text and team color from GameFeedConfig, plus either localized event text or,
 * for kills, a damage icon and victim name. Entries are set up by GameFeed straight after
 * instantiation.
 */
using System.Collections.Generic;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class GameFeedItem : MonoBehaviour {
    #region Types
    public enum GameFeedItemState {
        JoinToGame, LeftGame, Died, Respawned, Killed
    }
    #endregion
    #region Component fields
    [SerializeField]
    GameFeedConfig config;
    /// <summary>
    /// Seconds the entry stays on screen before it destroys itself.
    /// </summary>
    [SerializeField]
    float lifeTime;

    [SerializeField, Space]
    Image diedIcon;
    [SerializeField]
    Image respawnedIcon;
    [SerializeField]
    Text firstNickname;
    [SerializeField]
    Image damageIcon;
    [SerializeField]
    Text secondNickname;
    [SerializeField]
    Text eventText;
    #endregion
    #region MonoBehaviour life circle
    /// <summary>
    /// Start runs before the entry's first frame, so the countdown begins once it is active in the
    /// scene, not when a state method is called.
    /// </summary>
    void Start() {
        StartCoroutine(WaitForDestroy());
    }
    #endregion
    #region MonoBehaviour Coroutines
    IEnumerator WaitForDestroy() {
        // WaitForSeconds uses scaled time, so pausing the time scale also pauses the countdown.
        yield return new WaitForSeconds(lifeTime);
        Destroy(gameObject);
    }
    #endregion

    #region Public
    public void JoinToGameState(string player, Team team) {
        SetState(GameFeedItemState.JoinToGame);
        firstNickname.text = player;
        firstNickname.color = config.GetTeamColor(team);
        eventText.text = Locale.GetString(config.EventsIds.joinToGame);
    }
    public void LeftGameState(string player, Team team) {
        SetState(GameFeedItemState.LeftGame);
        firstNickname.text = player;
        firstNickname.color = config.GetTeamColor(team);
        eventText.text = Locale.GetString(config.EventsIds.leftGame);
    }
    public void DiedState(string player, Team team) {
        SetState(GameFeedItemState.Died);
        firstNickname.text = player;
        firstNickname.color = config.GetTeamColor(team);
        eventText.text = Locale.GetString(config.EventsIds.died);
    }
    public void RespawnedState(string player, Team team) {
        SetState(GameFeedItemState.Respawned);
        firstNickname.text = player;
        firstNickname.color = config.GetTeamColor(team);
        eventText.text = Locale.GetString(config.EventsIds.respawned);
    }
    /// <summary>
    /// Kill entries show no event text; the damage icon between the two names stands in for it.
    /// </summary>
    public void KilledState(string killer, Team killerTeam, string killed, Team killedTeam, DamageType damageType) {
        SetState(GameFeedItemState.Killed);
        firstNickname.text = killer;
        firstNickname.color = config.GetTeamColor(killerTeam);
        damageIcon.sprite = config.GetDamageIcon(damageType);
        secondNickname.text = killed;
        secondNickname.color = config.GetTeamColor(killedTeam);
    }
    public void KilledState(string killer, string assistant, Team killerTeam, string killed, Team killedTeam, DamageType damageType) {
        SetState(GameFeedItemState.Killed);
        // Killer and assistant share the first name slot, so A and B become "A + B", colored with
        // the killer's team.
        firstNickname.text = killer + " + " + assistant;
        firstNickname.color = config.GetTeamColor(killerTeam);
        damageIcon.sprite = config.GetDamageIcon(damageType);
        secondNickname.text = killed;
        secondNickname.color = config.GetTeamColor(killedTeam);
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Every widget is hidden first so no element from an earlier layout can remain visible; the
    /// switch then re-enables just the set for the new state.
    /// </summary>
    void SetState(GameFeedItemState state) {
        diedIcon.gameObject.SetActive(false);
        respawnedIcon.gameObject.SetActive(false);
        firstNickname.gameObject.SetActive(false);
        damageIcon.gameObject.SetActive(false);
        secondNickname.gameObject.SetActive(false);
        eventText.gameObject.SetActive(false);

        switch (state) {
            // Join and leave share a layout: name plus event text, without an icon.
            case GameFeedItemState.JoinToGame:
            case GameFeedItemState.LeftGame:
                firstNickname.gameObject.SetActive(true);
                eventText.gameObject.SetActive(true);
                break;
            case GameFeedItemState.Died:
                diedIcon.gameObject.SetActive(true);
                firstNickname.gameObject.SetActive(true);
                eventText.gameObject.SetActive(true);
                break;
            case GameFeedItemState.Respawned:
                respawnedIcon.gameObject.SetActive(true);
                firstNickname.gameObject.SetActive(true);
                eventText.gameObject.SetActive(true);
                break;
            case GameFeedItemState.Killed:
                firstNickname.gameObject.SetActive(true);
                damageIcon.gameObject.SetActive(true);
                secondNickname.gameObject.SetActive(true);
                break;
        }
    }
    #endregion
}
