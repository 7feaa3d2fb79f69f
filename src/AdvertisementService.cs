/*
 * Wraps Unity Ads to show a plain video placement and a rewarded one, with a cooldown on the
 * rewarded one measured in unscaled time. Both play methods report back through their callbacks
 * even when no ad is shown.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdvertisementService : MonoBehaviour, IAdvertisementService
{
    private const string VideoPlacementId = "video";
    private const string RewardedVideoPlacementId = "rewardedVideo";


    /// <summary>
    /// Unscaled time before which rewarded videos are refused. It starts at zero, so the first
    /// rewarded video is limited only by ad readiness.
    /// </summary>
    private float nextRewardedVideoTime;
    [SerializeField]
    private float rewardedVideoRate = 15;

    public bool CanPlayVideo { get { return Advertisement.IsReady(VideoPlacementId); } }

    public bool CanPlayRewardedVideo
    {
        get
        {
            // The comparison is strict. After a show at t=100 with the default rate of 15, this
            // stays false until unscaled time passes 115.
            if (Time.unscaledTime > nextRewardedVideoTime) { return Advertisement.IsReady(RewardedVideoPlacementId); }
            return false;
        }
    }


    private void Start()
    {

    }
    
    

    public void PlayVideo() { PlayVideo(null); }
    public void PlayVideo(Action callback)
    {
        if (Log.level >= Debug.Level.Info) { Debug.Log("Advertisement: play video"); }
        // When the placement is not ready, the callback runs at once, so callers can go on without
        // waiting for an ad.
        if (!CanPlayVideo) { if (callback != null) { callback(); } return; }

        if (callback == null)
        {
            Advertisement.Show(VideoPlacementId);
        }
        else
        {
            ShowOptions options = new ShowOptions { resultCallback = (result) => callback() };
            Advertisement.Show(VideoPlacementId, options);
        }
    }

    public void PlayRewardedVideo(Action<bool> callback)
    {
        if (Log.level >= Debug.Level.Info) { Debug.Log("Advertisement: play rewarded video"); }
        if (!CanPlayRewardedVideo) { callback(false); return; }

        // The cooldown starts when the show is requested, not when the ad ends.
        nextRewardedVideoTime = Time.unscaledTime + rewardedVideoRate;
        // Only a finished view counts as rewarded; a skipped or failed show reports false.
        ShowOptions options = new ShowOptions { resultCallback = (result) => callback(result == ShowResult.Finished) };
        Advertisement.Show(RewardedVideoPlacementId, options);
    }
}
