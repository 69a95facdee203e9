using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Full-screen story panel: shows the pages of one story one after another, a tap (or the next
/// button) turning the page, then hides and reports the end. Page texts are the localized keys
/// S_STORY_&lt;INDEX&gt;_1, _2, ... up to the first key without a text.
/// </summary>
public class StoryView : MonoBehaviour
{
	public enum Index
	{
		Unknown = 0,
		Final = 1,
	}

	private const int MAX_PAGES = 50;

	public GameObject lblStory;

	private List<string> pages = new List<string>();
	private int pageIndex = 0;
	private Utils.MyCallback finishCB;
	/// <summary>
	/// The tap that opened the story does not also turn its first page.
	/// </summary>
	private bool bWaitRelease = false;

	public void show(Index index, Utils.MyCallback callback = null)
	{
		finishCB = callback;
		pages.Clear();
		for (int i = 1; i <= MAX_PAGES; i++) {
			string key = "S_STORY_" + index.ToString().ToUpper() + "_" + i;
			string text = Utils.getString(key);
			if (string.IsNullOrEmpty(text) || text == key) {
				break;
			}
			pages.Add(text);
		}

		if (pages.Count == 0) {
			finish();
			return;
		}

		pageIndex = 0;
		bWaitRelease = true;
		gameObject.SetActive(true);
		Utils.changeText(lblStory, pages[pageIndex]);
	}

	void Update()
	{
		if (bWaitRelease) {
			bWaitRelease = false;
			return;
		}
		if (Input.GetButtonDown("Fire1")) {
			doNext();
		}
	}

	public void doNext()
	{
		pageIndex++;
		if (pageIndex < pages.Count) {
			Utils.changeText(lblStory, pages[pageIndex]);
		} else {
			finish();
		}
	}

	private void finish()
	{
		gameObject.SetActive(false);
		Utils.MyCallback cb = finishCB;
		finishCB = null;
		if (cb != null) {
			cb();
		}
	}
}
