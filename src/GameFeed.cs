/*
 * Adds one on-screen entry per game event to a list, choosing a plain or highlighted template, and
 * hands the entry to GameFeedItem to fill in. Templates are hidden at start so only their
 * instantiated copies show.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameFeed : MonoBehaviour {
    #region Component fields
    [SerializeField]
    GameObject feedTemplate;
    [SerializeField]
    GameObject highlightFeedTemplate;
    [SerializeField]
    Transform feedList;
    #endregion

    #region Mono MonoBehaviour life circle
    void Start() {
        feedTemplate.SetActive(false);
        highlightFeedTemplate.SetActive(false);
    }
    #endregion
    #region GameFeed
    public void OnPlayerJoinToGame(string player, Team team, bool highlight) {
        AddFeedItem(highlight).JoinToGameState(player, team);
    }
    public void OnPlayerLeftGame(string player, Team team, bool highlight) {
        AddFeedItem(highlight).LeftGameState(player, team);
    }
    public void OnPlayerDied(string player, Team team, bool highlight) {
        AddFeedItem(highlight).DiedState(player, team);
    }
    public void OnPlayerRespawned(string player, Team team, bool highlight) {
        AddFeedItem(highlight).RespawnedState(player, team);
    }
    public void OnPropKilled(string prop, string killer, DamageType damageType, bool highlight) {
        // Prop kills are always shown as a Hunters killer against a Props victim, whatever the
        // callers' teams.
        AddFeedItem(highlight).KilledState(killer, Team.Hunters, prop, Team.Props, damageType);
    }
    public void OnPropKilled(string prop, string killer, string assistant, DamageType damageType, bool highlight) {
        AddFeedItem(highlight).KilledState(killer, assistant, Team.Hunters, prop, Team.Props, damageType);
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Keeps the first two children of the list and destroys the rest; with five children, indices
    /// 2 to 4 go. Destroy is deferred, so the indices stay valid during the loop, and fewer than
    /// two children leaves nothing to do.
    /// </summary>
    public void Clear() {
        var childOffset = 2;
        var childCount = feedList.childCount - childOffset;
        
        for (int i = 0; i < childCount; i++) {
            Destroy(feedList.GetChild(i + childOffset).gameObject);
        }
    }
    GameFeedItem AddFeedItem(bool highlight) {
        var prefab = highlight ? highlightFeedTemplate : feedTemplate;
        var feedGameObject = Instantiate(prefab);

        feedGameObject.SetActive(true);
        feedGameObject.transform.SetParent(feedList, false);

        return feedGameObject.GetComponent<GameFeedItem>();
    }
    #endregion
}
