/*
 * Preloads and shows interstitial and rewarded video ads through Unity Ads and Chartboost. init
 * runs once: it starts Unity Ads when supported, subscribes the Chartboost handlers and caches
 * both Chartboost ad types. showStaticAD covers the current scene with a mask and loading
 * animation, then tries a Chartboost interstitial after a delay. showVideoAD tries Unity Ads
 * first. If the request is still pending when the scene's auto-hide-loading callback runs, it
 * falls back to Chartboost. The flags bShowingStaticAd and bShowingVideoAd mark an outstanding
 * request, and whichever path shows the ad clears the flag so no other path shows it again.
 * Rewards go through earnGems, which pays once per armed video request.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Advertisements;
using ChartboostSDK;

/**
 * This manager preload an advertisement and then display it at a suitable place in-game.
 * This class support the static and rewarded ad types, currently.
 */
public class ADManager : Singleton<ADManager> {
    // ID for Android
    private const string		UNITY_ID_ANDROID						= "YOUR_UNITY_ANDROID_GAME_ID";
    // ID for iOS
    private const string		UNITY_ID_IOS							= "YOUR_UNITY_IOS_GAME_ID";
    // Enable if we are testing with unity
    private const bool			TESTING_DISABLE_UNITY_AD				= false;

    // YoMob app ID
    private const string 		YOMOB_APP_ID							= "YOUR_YOMOB_APP_ID";
    // YoMob ID for static ads
    private const string		YOMOB_STATIC_SCENE_ID					= "YOUR_YOMOB_STATIC_SCENE_ID";
    // YoMob ID for rewarded video
    private const string 		YOMOB_VIDEO_SCENE_ID					= "YOUR_YOMOB_VIDEO_SCENE_ID";
    private const bool 			TESTING_YOMOB							= false;

    /// <summary>
    /// Set on the first init call; later calls skip SDK setup, which would otherwise subscribe
    /// every Chartboost handler a second time.
    /// </summary>
    public bool bInitialized;
    /// <summary>
    /// True while a static ad request is pending; cleared by whichever path shows the interstitial
    /// or by a load failure.
    /// </summary>
    private bool                bShowingStaticAd;
    /// <summary>
    /// True while a video request is pending; the Unity coroutine, the Chartboost fallback and
    /// didCacheRewardedVideo each check it, and the first to show clears it.
    /// </summary>
    private bool                bShowingVideoAd;
    /// <summary>
    /// Armed by showVideoAD and consumed by earnGems, so a single request pays at most once even if
    /// several completion callbacks arrive.
    /// </summary>
    private bool	            bAbleToEarnReward;

    static Utils.MyCallback callback;

    // Initialize the Unity and Chartboost Advertisement SDK
    public void		init() {
        if (!bInitialized) {
            bInitialized = true;

            if (Advertisement.isSupported) {
                // The iOS game id is used on iPhone players and the Android id on every other
                // platform; the second argument is the Unity Ads test-mode flag.
                Advertisement.Initialize(Application.platform == RuntimePlatform.IPhonePlayer ? UNITY_ID_IOS : UNITY_ID_ANDROID, TESTING_DISABLE_UNITY_AD);
            }

            // The handlers are subscribed before the cache requests, so the cache and failure
            // events of these first loads reach this class.
            CBListenEvents();
            Chartboost.cacheInterstitial(CBLocation.Default);
            Chartboost.cacheRewardedVideo(CBLocation.Default);
        }
    }

    public void		log(string str) { Utils.log(str); }
    public void		logWarning(string str) { Utils.logWarning(str); }
    public void		logError(string str) { Utils.logError(str); }

    /***********************
      * Alert Message Box
     */
    private void		alert(string key) {
        Singleton<GameManager>.Instance.getCurrScene().alert (key);
    }

    /**
     * Show a growl notification at the bottom of the screen
     **/
    private void 		growl(string key) {
        Singleton<GameManager>.Instance.getCurrScene().growl (key);
    }

    /**
     * Deactivate the masks and hide loading indicator
     * - when ads is about to be shown
     */
    private void		hideLoadingAndMask() {
        // There may be no current scene, so the mask and loading animation are only touched when
        // one exists.
        MyScene scene = Singleton<GameManager>.Instance.getCurrScene();
        if (scene != null) {
            scene.hideMask();
            scene.hideLoadingAnim();
        }
    }

    /**
     * Earn gems when player completing an ADS.
     */
    void earnGems() {
        if (GameData.instance != null && bAbleToEarnReward) {
            // The flag is cleared before paying, so a second completion callback for the same ad
            // adds no further gems.
            bAbleToEarnReward = false;

            // A fixed 3 gems per completed video; the same number drives the flying-gem animation.
            int reward = 3;
            GameData.instance.increaseGem (reward);

            MyScene scene = Singleton<GameManager>.Instance.getCurrScene();
            if (scene != null) {
                scene.playFlyingGemAnimation (reward);
            }

            // One rewarded video is used up from the remaining count, and the data is saved at
            // once while the scene shows its saving mask.
            GameData.instance.remainRewardVideo--;
            GameData.save();

            if (scene != null) {
                scene.showSavingMask (true);
            }

        }
        else {
            logWarning("There is no game data!");
        }
    }

    /// <summary>
    /// Result callback for Unity Ads: only Finished pays; Skipped shows an alert, and Failed shows
    /// an alert and plays the error sound.
    /// </summary>
    void HandleShowResult (ShowResult result) {
        switch (result) {
        case ShowResult.Finished:
                log("The ad was successfully shown.");
                earnGems();
                break;
            case ShowResult.Skipped:
                log("The ad was skipped before reaching the end.");
                alert("S_ALERT_SKIP_REWARD_VIDEO");
                break;
            case ShowResult.Failed:
                logError("The ad failed to be shown.");
                alert("S_ALERT_INTERNAL_ERROR_SHORT");
                SoundManager.playError();
                break;
        }
    }

    /// <summary>
    /// With the default delay of 1 second, the Chartboost attempt runs one second after the mask
    /// appears; nothing happens if there is no current scene.
    /// </summary>
    public void	showStaticAD(float delay = 1f) {
        MyScene scene = Singleton<GameManager>.Instance.getCurrScene();
        if (scene != null) {
            // Set before the delayed call because showChartboostStaticAD and didCacheInterstitial
            // only show while this flag is true.
            bShowingStaticAd = true;
            scene.showMask ();
            scene.showLoadingAnim(1f, true);
            Utils.delayProcess(delay, ()=> { showChartboostStaticAD(); });
            // The auto-hide callback is empty, so static ads get no second ad network.
            scene.autoHideLoading (Const.AUTO_HIDE_LOADING_DURATION, ()=> { });
        }
    }

    public void	showVideoAD() {
        MyScene scene = Singleton<GameManager>.Instance.getCurrScene();
        if (scene != null) {
            // Arms the reward and the pending request before any network is tried, because both
            // earnGems and every show path check these flags.
            bAbleToEarnReward = true;
            bShowingVideoAd = true;

            scene.showMask ();
            scene.showLoadingAnim(1f, true);

            // Unity ads is the first-line ad network
            showUnityVideoAD();

            // After AUTO_HIDE_LOADING_DURATION, a request that Unity Ads has not yet served is
            // handed to Chartboost.
            scene.autoHideLoading (Const.AUTO_HIDE_LOADING_DURATION, ()=> {
                if (bShowingVideoAd) {
                    // Chartboost is the second-line ad network
                    showChartboostVideoAD();
                }
            });
        }
    }

    public void	showUnityVideoAD() {
        StartCoroutine (processShowUnityAD ());
    }

    IEnumerator	processShowUnityAD() {
        // A null zone id makes Unity Ads use its default placement.
        string zoneId = null; // Use default zone id "video"

        // Polls once per frame until Unity Ads reports ready; this loop has no time limit.
        while (!Advertisement.IsReady (zoneId)) {
            yield return null;
        }

        hideLoadingAndMask();

        if (Advertisement.IsReady(zoneId)) {
            // If Chartboost already showed the ad, the flag is false, so Unity only logs and shows
            // nothing.
            if (bShowingVideoAd) {
                bShowingVideoAd = false;
                ShowOptions options = new ShowOptions();
                // Sends the show result to HandleShowResult, which decides the reward or the
                // alert.
                options.resultCallback = HandleShowResult;
                Advertisement.Show(zoneId, options);
            }
            else {
                log (">>> bShowingVideoAd is false");
            }
        }
        else {
            logWarning ("Unity advertisement is not ready.");

            // Chartboost is the second-line ad network
            showChartboostVideoAD();
        }
    }

    /// <summary>
    /// If an interstitial is cached and still requested, it hides the mask, clears the flag and
    /// shows the ad. Otherwise it asks Chartboost to cache one, and didCacheInterstitial shows it
    /// once it arrives.
    /// </summary>
    public void showChartboostStaticAD() {
        log ("################### showChartboostStaticAD...");

        if (Chartboost.hasInterstitial(CBLocation.Default)) {
            if (bShowingStaticAd) {
                hideLoadingAndMask();
                bShowingStaticAd = false;
                Chartboost.showInterstitial(CBLocation.Default);
            }
            else {
                log (">>> bShowingStaticAd is false");
            }
        }
        else {
            log ("################### chartboost static ad is not ready...");
            Chartboost.cacheInterstitial(CBLocation.Default);
        }
    }

    /// <summary>
    /// Same flow as the static case for rewarded video: show now if cached and pending, or cache
    /// and let didCacheRewardedVideo finish the request.
    /// </summary>
    public void showChartboostVideoAD() {
        log ("################### showChartboostVideo...");

        if (Chartboost.hasRewardedVideo(CBLocation.Default)) {
            if (bShowingVideoAd) {
                hideLoadingAndMask();
                bShowingVideoAd = false;
                Chartboost.showRewardedVideo(CBLocation.Default);
            }
            else {
                log (">>> bShowingVideoAd is false");
            }
        }
        else {
            log ("################### chartboost video ad is not ready...");
            Chartboost.cacheRewardedVideo(CBLocation.Default);
        }
    }

    /// <summary>
    /// Each += adds another handler, so this must run only once; init guarantees that through
    /// bInitialized.
    /// </summary>
    public void CBListenEvents() {
        Chartboost.didFailToLoadInterstitial += didFailToLoadInterstitial;
        Chartboost.shouldDisplayInterstitial += shouldDisplayInterstitial;
        Chartboost.didCacheInterstitial += didCacheInterstitial;

        Chartboost.didFailToLoadRewardedVideo += didFailToLoadRewardedVideo;
        Chartboost.shouldDisplayRewardedVideo += shouldDisplayRewardedVideo;
        Chartboost.didCacheRewardedVideo += didCacheRewardedVideo;
        Chartboost.didCompleteRewardedVideo += didCompleteRewardedVideo;
    }

    /// <summary>
    /// Removes the same handlers that CBListenEvents added.
    /// </summary>
    public void CBUnlistenEvents() {
        Chartboost.didFailToLoadInterstitial -= didFailToLoadInterstitial;
        Chartboost.shouldDisplayInterstitial -= shouldDisplayInterstitial;
        Chartboost.didCacheInterstitial -= didCacheInterstitial;

        Chartboost.didFailToLoadRewardedVideo -= didFailToLoadRewardedVideo;
        Chartboost.shouldDisplayRewardedVideo -= shouldDisplayRewardedVideo;
        Chartboost.didCacheRewardedVideo -= didCacheRewardedVideo;
        Chartboost.didCompleteRewardedVideo -= didCompleteRewardedVideo;
    }

    #region Chartboost interstitial ad delegate functions

    void didFailToLoadInterstitial(CBLocation location, CBImpressionError error) {
        string str = string.Format("didFailToLoadInterstitial: {0} at location {1}", error, location);
        log(str);

        // A load failure ends the pending static request, so a later cache event does not pop up
        // an ad the player is no longer waiting for.
        hideLoadingAndMask();

        bShowingStaticAd = false;
    }

    bool shouldDisplayInterstitial(CBLocation location) {
        log("shouldDisplayInterstitial: " + location);

        // Returning true lets Chartboost display every interstitial it is asked to show.
        return true;
    }

    void didCacheInterstitial(CBLocation location) {
        log("didCacheInterstitial: " + location);

        // Also fires for caches started by init or a retry, but it shows only when a static
        // request is still pending.
        if (Chartboost.hasInterstitial(location) && bShowingStaticAd) {
            hideLoadingAndMask();
            bShowingStaticAd = false;
            Chartboost.showInterstitial(location);
        }
    }
    #endregion

    #region Chartboost reward video delegate functions

    void didFailToLoadRewardedVideo(CBLocation location, CBImpressionError error) {
        log(string.Format("didFailToLoadRewardedVideo: {0} at location {1}", error, location));
        hideLoadingAndMask ();
        // Dropping the pending flag also stops the Unity coroutine from showing later; the reward
        // stays armed until the next request.
        bShowingVideoAd = false;
    }

    bool shouldDisplayRewardedVideo(CBLocation location) {
        log("shouldDisplayRewardedVideo: " + location);

        return true;
    }

    void didCacheRewardedVideo(CBLocation location) {
        log("didCacheRewardedVideo: " + location);

        // Completes a fallback request once the video is cached, provided neither network has
        // already shown it.
        if (Chartboost.hasRewardedVideo(location) && bShowingVideoAd) {
            hideLoadingAndMask ();
            bShowingVideoAd = false;
            Chartboost.showRewardedVideo(location);
        }
    }

    void didCompleteRewardedVideo(CBLocation location, int number) {
        log("############## didCacheRewardedVideo: " + location + ", number: " + number);
        // Pays through earnGems, which does nothing if the reward was already granted for this
        // request.
        earnGems ();
    }
    #endregion

    //--------------------------------
    #region YoMob advertisement delegate functions
    public void OnPreloadAdSuccess(string ret) {
    }

    public void OnPreloadAdFailed(string error) {
    }

    public void OnCPAdLoaded(string ret) {
    }

    public void OnVideoAdLoaded(string ret) {
    }

    public void OnAdShowSuccess(string ret) {
    }

    public void OnAdShowFailed(string error) {
    }

    public void OnAdComplete(string ret) {
        // Ad completion here also pays through earnGems, subject to the same
        // one-reward-per-request flag.
        earnGems ();
    }

    public void OnAdClose(string ret) {
    }

    public void OnAdClick(string ret) {
    }

    public void OnAdRewardSuccess(string ret) {
    }

    public void OnAdRewardFailed(string error) {
    }
    #endregion
}
