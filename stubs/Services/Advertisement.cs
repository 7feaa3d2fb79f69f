// Stand-in for the ads SDK (UnityEngine.Advertisements): a shown video plays to its end (Finished) and answers on a later frame.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Finished }

    public class ShowOptions { public Action<ShowResult> resultCallback; }

    public static class Advertisement
    {
        static bool showing;
        static float shownAt;

        // ready unless a video is showing (a video shown this frame ends at the start of the next one)
        public static bool IsReady(string placementId) => !string.IsNullOrEmpty(placementId) && !(showing && Time.unscaledTime == shownAt);

        public static void Show(string placementId) => Show(placementId, null);

        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (!IsReady(placementId)) { Debug.LogWarning("Advertisement: '" + placementId + "' not ready"); Host.Later(() => showOptions?.resultCallback?.Invoke(ShowResult.Failed)); return; }
            showing = true; shownAt = Time.unscaledTime;
            Debug.Log("Advertisement: showing '" + placementId + "'");
            Host.Later(() =>
            {
                showing = false;
                Debug.Log("Advertisement: '" + placementId + "' finished");
                showOptions?.resultCallback?.Invoke(ShowResult.Finished);
            });
        }
    }
}
