// Stand-in for Unity Ads (namespace UnityEngine.Advertisements): no ad network here, so no ad is ever ready unless a test says so.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished,
	}

	public class ShowOptions
	{
		/// <summary>Called with how the shown ad ended.</summary>
		public Action<ShowResult> resultCallback;
	}

	/// <summary>
	/// Unity Ads. This host is not an ads platform: isSupported is false, IsReady is false, and Show
	/// reports Failed. Only a test may make one ad ready (SetReadyForTest); showing it uses it up
	/// and reports the result the test chose.
	/// </summary>
	public static class Advertisement
	{
		private static bool readyForTest;
		private static ShowResult testResult = ShowResult.Finished;

		public static bool isSupported {
			get { return false; }
		}

		public static bool isInitialized { get; private set; }

		public static string gameId { get; private set; }

		public static bool testMode { get; private set; }

		/// <summary>For tests only: makes the next ad ready (or not) and sets how showing it ends.</summary>
		public static void SetReadyForTest(bool ready, ShowResult result = ShowResult.Finished)
		{
			readyForTest = ready;
			testResult = result;
		}

		public static void Initialize(string appId, bool enableTestMode)
		{
			gameId = appId;
			testMode = enableTestMode;
			isInitialized = true;
		}

		public static bool IsReady(string placementId)
		{
			return readyForTest;
		}

		public static void Show(string placementId, ShowOptions options)
		{
			ShowResult result = ShowResult.Failed;
			if (readyForTest) {
				readyForTest = false;
				result = testResult;
			}
			if (options != null && options.resultCallback != null) {
				options.resultCallback(result);
			}
		}
	}
}
