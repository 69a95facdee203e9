using System;

/// <summary>
/// What the game server reported: its clock, and whether interstitial and rewarded-video ads are
/// to be played.
/// </summary>
public class ServerInfo : Singleton<ServerInfo> {

    public DateTime systemTime = Utils.getNowDate();
    public bool bPlayInterstitialAd = true;
    public bool bPlayRewardedVideoAd = true;
}
