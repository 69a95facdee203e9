/*
 * Drives an event pop-up: a character slides in, types out a localized message, then the dialog
 * that suits the event appears. show() rebuilds the character, fills the order and reward panels
 * from the GameEvent and tweens the character in. When the tween completes, speak() starts a
 * TextTyper, whose finish calls didSpeak() to reveal the panels and pick a dialog. Every button
 * handler goes through hide(), which slides the character out, deactivates the view and resumes
 * GameScene.
 */
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class EventView : MonoBehaviour
{
	/// <summary>
	/// X position the character starts from and returns to; its negation, 400, is also the special
	/// character's width and height.
	/// </summary>
	private const float INIT_POS_X = -400;

	/// <summary>
	/// Captured in Awake before the character is hidden; show() tweens each new character to this x
	/// and keeps its y.
	/// </summary>
	private Vector2 orgCharacterPos = Vector2.zero;

	public GameObject character;
	public GameObject speakDlg;
	public GameObject orderInfoPanel;
	public GameObject orderField;
	public GameObject orderIcon;
	public GameObject qualityIcon;
	public GameObject orderNumber;
	public GameObject rewardPanel;
	public GameObject rewardField;
	public GameObject rewardGem;
	public GameObject rewardGold;
	public GameObject orderDlg;
	public GameObject confirmDlg;
	public GameObject notifyDlg;
	public GameObject downloadDlg;
	
	/// <summary>
	/// True from show() until hide(); didSpeak() fires didSpeakCB only while it holds, so a message
	/// that finishes after hide() doesn't call it.
	/// </summary>
	private bool bProcessing;
	/// <summary>
	/// Keeps speak() from starting a second typing run before didSpeak() clears it.
	/// </summary>
	private bool bSpeaking;
	private DidSpeakDelegate didSpeakCB;
	
	private GameEvent eventData;

	/// <summary>
	/// Hides every panel and dialog so that nothing shows until show() and didSpeak() turn the
	/// parts on.
	/// </summary>
	void Awake ()
	{
		orgCharacterPos = character.transform.position;
		character.SetActive(false);
		speakDlg.SetActive(false);
		orderInfoPanel.SetActive(false);
		rewardPanel.SetActive(false);
		orderDlg.SetActive(false);
		confirmDlg.SetActive(false);
		notifyDlg.SetActive(false);
		downloadDlg.SetActive(false);
	}

	/// <summary>
	/// Writes localized labels into the dialog titles and buttons; each Find path must match the
	/// child names in the dialog hierarchy.
	/// </summary>
	void Start ()
	{
		//i18n
		string aYourDecisionStr = Utils.getString("S_YOUR_ANSWER");

		Transform titleOrderTra = orderDlg.transform.Find("Title");
		Utils.changeText(titleOrderTra, aYourDecisionStr);

		Transform titleConfirmTra = confirmDlg.transform.Find("Title");
		Utils.changeText(titleConfirmTra, aYourDecisionStr);

		string aAcceptStr = Utils.getString("S_ACCEPT");

		Transform acceptOrderBut = orderDlg.transform.Find("Accept Button");
		Transform acceptOrderTra = acceptOrderBut.transform.Find("Text");
		Utils.changeText(acceptOrderTra, aAcceptStr);

		Transform acceptConfirmBut = confirmDlg.transform.Find("Accept Button");
		Transform acceptConfirmTra = acceptConfirmBut.transform.Find("Text");
		Utils.changeText(acceptConfirmTra, aAcceptStr);

		string aDenyStr = Utils.getString("S_DENY");

		Transform denyOrderBut = orderDlg.transform.Find("Deny Button");
		Transform denyOrderTra = denyOrderBut.transform.Find("Text");
		Utils.changeText(denyOrderTra, aDenyStr);
		
		Transform denyConfirmBut = confirmDlg.transform.Find("Deny Button");
		Transform denyConfirmTra = denyConfirmBut.transform.Find("Text");
		Utils.changeText(denyConfirmTra, aDenyStr);

		string aOkayStr = Utils.getString("S_OKAY");

		Transform acceptNotifyBut = notifyDlg.transform.Find("Okay Button");
		Transform acceptNotifyTra = acceptNotifyBut.transform.Find("Text");
		Utils.changeText(acceptNotifyTra, aOkayStr);

		string aDownloadStr = Utils.getString("S_DOWNLOAD");

		Transform acceptDownloadBut = downloadDlg.transform.Find("Accept Button");
		Transform acceptDownloadTra = acceptDownloadBut.transform.Find("Text");
		Utils.changeText(acceptDownloadTra, aDownloadStr);

		string aNotNowStr = Utils.getString("S_NOT_NOW");

		Transform denyDownloadBut = downloadDlg.transform.Find("Deny Button");
		Transform denyDownloadTra = denyDownloadBut.transform.Find("Text");
		Utils.changeText(denyDownloadTra, aNotNowStr);

	}
	
	// Update is called once per frame
	protected void Update ()
	{
	
	}

	/// <summary>
	/// A null event only logs a warning, but bProcessing, the callback and eventData are still
	/// replaced first.
	/// </summary>
	public void show(GameEvent ev, DidSpeakDelegate callback = null)
	{
		bProcessing = true;
		didSpeakCB = callback;
		eventData = ev;
		if (eventData != null)
		{
			gameObject.SetActive(true);
			speakDlg.SetActive(false);
			orderInfoPanel.SetActive(false);
			rewardPanel.SetActive(false);
			// The previous character is destroyed and rebuilt for each event, so the field always
			// refers to the one made below.
			Destroy(character);

			if (ev.isSpecial())
			{
				Sprite spr = Utils.getSpriteFromSheet("goblin_grandpa");
				character = Utils.createImageGameObject(spr);
				// Special events show a fixed sprite sized 400 by 400, which is INIT_POS_X times
				// -1.
				character.SetSize(new Vector2(EventView.INIT_POS_X*-1, EventView.INIT_POS_X*-1));
			}
			else
			{
				character = Monster.createImageObjByType(eventData.characterType, 1, MyColor.white);
			}
			character.name = "Character";
			character.transform.SetParent(transform);
			// Starts at x = INIT_POS_X at the original height; the negative x scale mirrors the
			// character.
			Vector2 srcPos = new Vector2(INIT_POS_X, orgCharacterPos.y);
			character.transform.position = srcPos;
			character.transform.localScale = new Vector2(-1, 1);

			Sprite sp = eventData.getTargetSprite();
			if (sp != null)
			{
				Utils.changeImage(orderIcon, sp);
			}

			if (eventData.type == GameEvent.Type.OrderItems)
			{
				qualityIcon.SetActive(true);

				GameObject textGO = qualityIcon.transform.Find("Text").gameObject;
				Color bgColor = Item.getColorByQuality(eventData.targetQuality);
				Color fgColor = Item.getIconColorByQuality(eventData.targetQuality);

				// Normal quality hides the badge again, and Magic, Rare and Epic color it and set
				// its letter. Any other quality leaves the badge active with its previous look.
				switch (eventData.targetQuality)
				{
				case Item.Quality.Normal:
					qualityIcon.gameObject.SetActive(false);
					break;

				case Item.Quality.Magic:
					Utils.setColor(qualityIcon.gameObject, bgColor);
					Utils.setColor(textGO, fgColor);
					Utils.changeText(textGO, "M");
					break;

				case Item.Quality.Rare:
					Utils.setColor(qualityIcon.gameObject, bgColor);
					Utils.setColor(textGO, fgColor);
					Utils.changeText(textGO, "R");
					break;

				case Item.Quality.Epic:
					Utils.setColor(qualityIcon.gameObject, bgColor);
					Utils.setColor(textGO, fgColor);
					Utils.changeText(textGO, "E");
					break;

				default:
					break;
				}
			}
			else
			{
				qualityIcon.SetActive(false);
			}

			Utils.changeText(orderField, Utils.getString("S_ORDER")+":");
			Utils.changeText(orderNumber, eventData.targetNumber.ToString());

			Utils.changeText(rewardField, Utils.getString("S_REWARD_2")+":");
			Utils.changeText(rewardGem, eventData.gems.ToString());
			Utils.changeText(rewardGold, eventData.money.ToString());

			// After the 0.5 s slide to the original x, the event's message key is typed out, which
			// later leads to didSpeak().
			Tweener tw = character.transform.DOMoveX(orgCharacterPos.x, 0.5f).OnComplete(delegate
			{
				speak(eventData.getMessage());
			});

			Utils.delayProcess(0.1f, delegate
			{
				SoundManager.play("person_show_up");
			});
		}
		else
		{
			Utils.logWarning("event data is null!");
		}
	}
	
	/// <summary>
	/// Shows the full text at once, closes all dialogs and slides the character back to INIT_POS_X.
	/// The view is deactivated and GameScene resumed only when that 0.5 s tween completes.
	/// </summary>
	public void hide()
	{
		bProcessing = false;
		displayFullMessage();
		speakDlg.SetActive(false);
		orderDlg.SetActive(false);
		confirmDlg.SetActive(false);
		notifyDlg.SetActive(false);
		downloadDlg.SetActive(false);
		
		// Finds the character by the name set in show(), so that name must stay "Character".
		GameObject character = transform.Find("Character").gameObject;
		Tweener tw = character.transform.DOMoveX(INIT_POS_X, 0.5f).OnComplete(delegate
		{
			gameObject.SetActive(false);
			if (GameScene.instance != null)
			{
				GameScene.instance.resume(true);
			}
		});

		Utils.delayProcess(0.1f, delegate
		{
			SoundManager.play("person_disappear");
		});
	}

	/// <summary>
	/// Finds the TextTyper under Scroll View/Viewport/Content, registers didSpeak as its finish
	/// callback and types the localized text for msgKey.
	/// </summary>
	private void speak(string msgKey)
	{
		if (speakDlg != null && !bSpeaking)
		{
			bSpeaking = true;
			speakDlg.SetActive(true);
			Transform scrollView = speakDlg.transform.Find("Scroll View");
			Transform vr = scrollView.transform.Find("Viewport");
			Transform cont = vr.transform.Find("Content");
			TextTyper tt = cont.GetComponent<TextTyper>();
			string msg = Utils.getString(msgKey);
			tt.onFinishCB = didSpeak;
			tt.begin(msg);
		}
	}

	/// <summary>
	/// Reveals the order and reward panels, then opens the first dialog that matches, tested in the
	/// order order, special, notify, download. An event that matches none gets no dialog.
	/// </summary>
	private void didSpeak()
	{
		bSpeaking = false;
		orderInfoPanel.SetActive(true);
		rewardPanel.SetActive(true);

		if (eventData.isOrder())
		{
			orderDlg.SetActive(true);
		}
		else if (eventData.isSpecial())
		{
			confirmDlg.SetActive(true);
		}
		else if (eventData.isNotify())
		{
			Transform titleTra = notifyDlg.transform.Find("Title");
			string msgStr = eventData.getDescription();
			Utils.changeText(titleTra, msgStr);
			notifyDlg.SetActive(true);
		}
		else if (eventData.isDownload())
		{
			Transform gameTitleTra = downloadDlg.transform.Find("Title Panel").Find("Text");
			string gameStr = eventData.getGameName();
			Utils.changeText(gameTitleTra, gameStr);
			Transform numTra =  downloadDlg.transform.Find("Reward Panel").Find("Number");
			// This 10 matches the gems that doAcceptDownload adds.
			Utils.changeText(numTra, (10).ToString());

			downloadDlg.SetActive(true);
		}

		if (bProcessing && didSpeakCB != null)
		{
			didSpeakCB();
		}
	}

	private void displayFullMessage()
	{
		if (speakDlg != null)
		{
			speakDlg.SetActive(true);
			Transform scrollView = speakDlg.transform.Find("Scroll View");
			Transform vr = scrollView.transform.Find("Viewport");
			Transform cont = vr.transform.Find("Content");
			TextTyper tt = cont.GetComponent<TextTyper>();
			tt.displayFull();
		}
	}

	/// <summary>
	/// Hides first, then stores the event in GameData and shows the event button on GameScene.
	/// </summary>
	public void doAcceptOrder()
	{
		hide();

		GameData.instance.setEvent(eventData);
		if (GameScene.instance != null)
		{
			GameScene.instance.showEventButton();
		}
	}

	public void doAcceptConfirm()
	{
		hide();
	}

	public void doAcceptNotify()
	{
		hide();
	}

	public void doDeny()
	{
		hide();
	}

	/// <summary>
	/// With a URL, opens it, adds 10 gems and plays the flying-gem animation 0.5 s later; without
	/// one, only logs the event type.
	/// </summary>
	public void doAcceptDownload()
	{
		hide();

		string url = eventData.getDownloadUrl();
		if (url != null)
		{
			Utils.openURL(url);
			GameData.instance.increaseGem(10);

			Utils.delayProcess(0.5f, delegate
			{
				GameScene.instance.playFlyingGemAnimation(1);
			});
		}
		else
		{
			Utils.logWarning("url is null! event type: " + eventData.type);
		}
	}

	public delegate void DidSpeakDelegate();
}
