/*
 * Runs the startup service calls in order, each one waiting for the previous one's callback. If
 * all succeed, it loads the Lobby; the first failure stops the chain and reports a failed login.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Loader : MonoBehaviour {
    private void Start() {
        var service = Game.My.Service;
        Run(new Action<Action<bool>>[] {
            service.Login, service.LoadActualGameVersion, service.LoadGameData, service.LoadPlayerData
        }, 0);
    }

    private void Run(Action<Action<bool>>[] steps, int index) {
        // With four steps, index 4 means every step has succeeded.
        if (index == steps.Length) {
            SceneManager.LoadScene("Lobby");
            return;
        }

        steps[index](success => {
            if (success) {
                Run(steps, index + 1);
            }
            else {
                GameWatcher.Instance.ReportLoginFailed();
            }
        });
    }
}
