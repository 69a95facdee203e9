// Stand-in for the Chartboost ads SDK (namespace ChartboostSDK): no ad network here, so no ad ever loads unless a test says so.
using System;
using System.Collections.Generic;

namespace ChartboostSDK
{
	/// <summary>A named place in the game where an ad may be shown.</summary>
	public sealed class CBLocation
	{
		public static readonly CBLocation Default = new CBLocation("Default");

		private readonly string name;

		private CBLocation(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>Why an ad could not be loaded or shown.</summary>
	public enum CBImpressionError
	{
		NoAdFound,
	}

	/// <summary>
	/// Caches and shows interstitials and rewarded videos. Without a network, caching reports
	/// didFailToLoad* with NoAdFound and has* stays false. Only a test may make ads available
	/// (SetAdsAvailableForTest); then caching reports didCache*, and showing a rewarded video the
	/// handlers allow reports didCompleteRewardedVideo.
	/// </summary>
	public static class Chartboost
	{
		public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
		public static event Func<CBLocation, bool> shouldDisplayInterstitial;
		public static event Action<CBLocation> didCacheInterstitial;
		public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
		public static event Func<CBLocation, bool> shouldDisplayRewardedVideo;
		public static event Action<CBLocation> didCacheRewardedVideo;
		public static event Action<CBLocation, int> didCompleteRewardedVideo;

		private static bool adsAvailableForTest;
		private static int testRewardAmount;
		private static readonly HashSet<CBLocation> cachedInterstitials = new HashSet<CBLocation>();
		private static readonly HashSet<CBLocation> cachedRewardedVideos = new HashSet<CBLocation>();

		/// <summary>
		/// For tests only: makes ads loadable (and a completed rewarded video report rewardAmount),
		/// or, with false, unloadable again and drops the cached ones.
		/// </summary>
		public static void SetAdsAvailableForTest(bool available, int rewardAmount = 0)
		{
			adsAvailableForTest = available;
			testRewardAmount = rewardAmount;
			if (!available) {
				cachedInterstitials.Clear();
				cachedRewardedVideos.Clear();
			}
		}

		public static void cacheInterstitial(CBLocation location)
		{
			if (adsAvailableForTest) {
				cachedInterstitials.Add(location);
				if (didCacheInterstitial != null) {
					didCacheInterstitial(location);
				}
			} else if (didFailToLoadInterstitial != null) {
				didFailToLoadInterstitial(location, CBImpressionError.NoAdFound);
			}
		}

		public static void cacheRewardedVideo(CBLocation location)
		{
			if (adsAvailableForTest) {
				cachedRewardedVideos.Add(location);
				if (didCacheRewardedVideo != null) {
					didCacheRewardedVideo(location);
				}
			} else if (didFailToLoadRewardedVideo != null) {
				didFailToLoadRewardedVideo(location, CBImpressionError.NoAdFound);
			}
		}

		public static bool hasInterstitial(CBLocation location)
		{
			return cachedInterstitials.Contains(location);
		}

		public static bool hasRewardedVideo(CBLocation location)
		{
			return cachedRewardedVideos.Contains(location);
		}

		/// <summary>Shows the cached interstitial if the handlers allow it; without one, reports a load failure.</summary>
		public static void showInterstitial(CBLocation location)
		{
			if (!cachedInterstitials.Remove(location)) {
				if (didFailToLoadInterstitial != null) {
					didFailToLoadInterstitial(location, CBImpressionError.NoAdFound);
				}
				return;
			}
			allowed(shouldDisplayInterstitial, location);
		}

		/// <summary>Shows the cached rewarded video if the handlers allow it, which the player watches to the end.</summary>
		public static void showRewardedVideo(CBLocation location)
		{
			if (!cachedRewardedVideos.Remove(location)) {
				if (didFailToLoadRewardedVideo != null) {
					didFailToLoadRewardedVideo(location, CBImpressionError.NoAdFound);
				}
				return;
			}
			if (allowed(shouldDisplayRewardedVideo, location) && didCompleteRewardedVideo != null) {
				didCompleteRewardedVideo(location, testRewardAmount);
			}
		}

		/// <summary>True unless a handler answers false.</summary>
		private static bool allowed(Func<CBLocation, bool> handlers, CBLocation location)
		{
			if (handlers == null) {
				return true;
			}
			bool result = true;
			foreach (Func<CBLocation, bool> handler in handlers.GetInvocationList()) {
				if (!handler(location)) {
					result = false;
				}
			}
			return result;
		}
	}
}
