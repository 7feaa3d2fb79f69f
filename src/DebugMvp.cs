/*
 * Test harness that shows the MvpScreen on the same object with the inspector-set id and nickname
 * on Awake, then counts down from 60 to 0 at one step per second; OnLike simulates a received
 * like.
 */
using System.Collections;
using UnityEngine;

public class DebugMvp : MonoBehaviour
{
    public string mvpId;
    public string mvpNickname;

    private MvpScreen mvp;

    private void Awake()
    {
        Debug.LogError("Activated " + GetType() + "!");
        mvp = GetComponent<MvpScreen>();
        mvp.ShowMvp(new MvpInfo() {
            playerId = mvpId,
            nickname = mvpNickname
        }, true);

        StartCoroutine(DisplayCountdown());
    }

    public void OnLike()
    {
        mvp.OnPlayerGotLike();
    }

    private IEnumerator DisplayCountdown()
    {
        for (int i = 60; i >= 0; i--) {
            mvp.DisplayCountdown(i);
            yield return new WaitForSeconds(1);
        }
    }
}
