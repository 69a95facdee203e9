using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The customers' reviews on the shop sign, newest first, with the average score in the title.
/// The list is rebuilt only after GameScene.notifyReviewDataChanged sets bUpdateDisplay.
/// </summary>
public class ReviewListDialog : MyDialog
{
	public bool bUpdateDisplay = true;

	protected override void Awake()
	{
		base.Awake();

		templateBlock.SetActive(false);
	}

	public override bool show(AnimationMode mode = AnimationMode.Slide, bool bPlaySoundEffect = true)
	{
		if (base.show(mode, bPlaySoundEffect)) {
			float avg = GameData.instance.getAvgReviewScores();
			Utils.changeText(lblTitle, Utils.getString("S_REVIEW_LIST_DLG_TITLE") + " (" + avg.ToString("F1") + ")");

			if (bUpdateDisplay) {
				updateDisplay();
				bUpdateDisplay = false;
			}

			displayPanel.transform.localPosition = new Vector2(0, 0);
			return true;
		}
		return false;
	}

	public void updateDisplay()
	{
		Utils.removeAllChildren(displayPanel);

		List<Review> reviews = GameData.instance.getReviews();
		float blockHeight = Utils.getBoundarySize(templateBlock).y;

		if (reviews.Count == 0) {
			string reminder = Utils.getString("S_NO_REVIEWS");
			GameObject reminderText = Utils.createTextGameObject(reminder, MyColor.textColor, 32);
			reminderText.transform.SetParent(displayPanel.transform);
			reminderText.transform.localPosition = new Vector2(0, 0);
			return;
		}

		for (int i = 0; i < reviews.Count; i++) {
			Review review = reviews[i];

			GameObject block = (GameObject) Instantiate(templateBlock);
			block.name = "Review Block";
			block.transform.SetParent(displayPanel.transform);
			block.transform.localScale = new Vector2(1f, 1f);
			block.transform.localPosition = new Vector2(0, -i * blockHeight);
			block.SetActive(true);

			// The reviewer is drawn as the customer looked when leaving the review.
			GameObject imageObj = Monster.createImageObjByType(review.type, review.style, review.color, 80);
			imageObj.transform.SetParent(block.transform);
			imageObj.transform.localPosition = new Vector2(50, -blockHeight / 2);

			Transform msgTr = block.transform.Find("Message");
			if (msgTr != null) {
				Utils.changeText(msgTr.gameObject, review.message);
			}

			// One star per score point, from Poor (1) to Excellent (5).
			Transform scoreTr = block.transform.Find("Score");
			if (scoreTr != null) {
				Utils.changeText(scoreTr.gameObject, new string('*', (int) review.score));
			}
		}

		RectTransform rt = displayPanel.GetComponent<RectTransform>();
		if (rt != null) {
			rt.sizeDelta = new Vector2(rt.sizeDelta.x, reviews.Count * blockHeight);
		}
	}
}
