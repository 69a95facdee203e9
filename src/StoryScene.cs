/*
 * Plays a scripted intro as a numbered state machine, then waits for a tap before switching to the
 * game scene. Start builds the scenery, the player and two humans, sets state to -1 and schedules
 * the first step. Each step in playAnimByState either schedules the next one through gotoNextState
 * or leaves that to a callback: onPlayerFinishSpeak after a speech, or OnPlayerArrived after a
 * walk. Only step 19 sets bReadyToLeave, which lets Update call exit on a Fire1 press.
 */
using UnityEngine;

public class StoryScene : MainScene
{
	public GameObject lblTouchScreen;
	public GameObject btnSkip;

	/// <summary>
	/// Index of the current story step; it starts at -1 so the first delayed increment yields step
	/// 0.
	/// </summary>
	private int state;
	private bool bReadyToLeave;

	public static StoryScene theInstance = null;

	protected override void Awake()
	{
		base.Awake();

		if (theInstance == null)
		{
			theInstance = this;
		}
		else if (theInstance != this)
		{
			Destroy(gameObject);
		}

		Utils.changeText(lblTouchScreen, Utils.getString("S_TOUCH_TO_CONTINUE"));
		Utils.changeButtonText(btnSkip, Utils.getString("S_SKIP"));
	}

	protected override void Start() 
	{
		Singleton<GameManager>.Instance.setCurrentScene(this);

		lblTouchScreen.SetActive(false);
		Fade.Out(lblTouchScreen, 0.05f);

		SoundManager.playBGM("BGM_game");

		createDirts();
		createClouds();

		createPlayer();

		for (int i = 0; i < 2; i++)
		{
			MonsterSprite human = createHuman();
			human.dataobj.feedHumanItems();
			Vector2 footPos = human.getFootPos();
			// Humans stand at x 9.2 and 9.7, y 0.5 and 1.5, before PARA_OFFSET_POS is added.
			footPos.x = (i == 0 ? 9.2f : 9.7f);
			footPos.y = (i == 0 ? 0.5f : 1.5f);
			human.setFootPos(footPos + PARA_OFFSET_POS);
			human.initSortingOrder();
		}

		pauseParallaxObjects();
		player.changeDirection(true);
		player.idle();
		state = -1;

		gotoNextState();
	}

	protected override void Update()
	{
		float delta = Time.deltaTime;
		elapsedTime += delta;
		// Keeps elapsedTime in the range (0, 1]; for example, 0.98 plus 0.05 gives 1.03, which
		// wraps to 0.03.
		if (elapsedTime > 1.0f)
			elapsedTime -= 1f;

		if (Input.GetButtonDown("Fire1") && bReadyToLeave)
		{
			bReadyToLeave = false;
			exit();
			return;
		}
	}
		
	public void exit()
	{
		// bLeaving stops the scene change from being requested twice.
		if (!bLeaving)
		{
			bLeaving = true;
			Singleton<GameManager>.Instance.changeScene("GameScene");
		}
	}

	/// <summary>
	/// The increment happens inside the delayed callback, so state holds the step being played when
	/// playAnimByState reads it.
	/// </summary>
	private void gotoNextState(float delay = 2f)
	{
		Utils.delayProcess(delay, ()=>{
			state++;
			playAnimByState();
		});
	}

	private void playAnimByState()
	{
		Utils.log(">>> state: " + state);

		// The player's foot position at the start of the step is the base for the targets in steps
		// 5, 7 and 19.
		Vector2 humanPos = player.getFootPos();
		switch (state)
		{
			case 0:
				pauseParallaxObjects();
				player.changeDirection(true);
				player.idle();
				playerSpeak("S_STORY_BEGIN_1", onPlayerFinishSpeak);

				break;
			case 1:
				pauseParallaxObjects();
				player.idle();
				playerSpeak("S_STORY_BEGIN_2", onPlayerFinishSpeak);

				break;
			case 2:
				// Lets the parallax scenery run for 4 seconds, then continues without waiting for
				// any callback.
				resumeParallaxObjects();
				gotoNextState(4f);

				break;
			case 3:
				{
					pauseParallaxObjects();
					player.idle();
					player.showEmotion(MonsterSprite.Emotion.Surprise);
					gotoNextState(2f);
				}
				break;
			case 4:
				pauseParallaxObjects();
				player.idle();
				playerSpeak("S_STORY_BEGIN_3", onPlayerFinishSpeak);
				break;
			case 5:
				{
					pauseParallaxObjects();

					player.hideDialogue();

					// Turn sequence: facing false at 0 s, true at 0.5, false at 1.0, true at 1.5
					// and false at 2.0; totalDelay then reaches 2.5, so the next step starts 2.5 s
					// in.
					float part1 = 0.5f;
					float totalDelay = 0f;

					player.changeDirection(false);
					totalDelay += part1;

					Utils.delayProcess(totalDelay, ()=>{
						player.changeDirection(true);
					});
					totalDelay += part1;

					Utils.delayProcess(totalDelay, ()=>{
						player.changeDirection(false);
					});
					totalDelay += part1;

					Utils.delayProcess(totalDelay, ()=>{
						player.changeDirection(true);
					});
					totalDelay += part1;

					Utils.delayProcess(totalDelay, ()=>{
						player.changeDirection(false);
					});
					totalDelay += part1;

					gotoNextState(totalDelay);
		
					int index = 0;
					foreach (MonsterSprite ms in humans)
					{
						ms.activate();
						ms.targetEnemy = player;

						Vector2 pos = humanPos;
						// The first human targets the player's position plus (0.3, -0.3) and the
						// second plus (0.5, 0.3); when each arrives, OnHumanArrived makes it
						// attack.
						pos.x += (index == 0 ? 0.3f : 0.5f);
						pos.y += (index == 0 ? -0.3f : 0.3f);
						ms.moveTo(pos);
					
						index++;
					}
				}
				break;
			case 6:
				pauseParallaxObjects();
				player.idle();
				playerSpeak("S_STORY_BEGIN_4", onPlayerFinishSpeak);
				break;
			case 7:
				{
					// This step schedules no timer, so the walk's arrival through OnPlayerArrived
					// starts step 8; the dirt and clouds are rebuilt shifted by the same -9.
					float xx = -9f;
					Vector2 pos = humanPos;
					pos.x += xx;

					player.setWalkSpeed(5.0f);
					player.moveTo(pos);

					foreach (MonsterSprite ms in humans)
					{
						ms.idle();
					}
					
					createDirts(new Vector2(xx, 0));
					createClouds(xx);
					pauseParallaxObjects(true);
				}
				break;
			case 8:
				pauseParallaxObjects();
				// Moves the camera by the same -9 that the player walked.
				shiftCamera(new Vector2(-9f, 0));
				gotoNextState();
				break;

			case 13:
				pauseParallaxObjects();

				// Same as the shared speech steps, except that it turns the player to face true
				// first.
				player.changeDirection(true);
				player.idle();

				string key = "S_STORY_BEGIN_9";
				playerSpeak(key, onPlayerFinishSpeak);
				break;

			case 9:
			case 10:
			case 11:
			case 12:
			case 14:
			case 15:
			case 16:
			case 17:
			case 18:
				{
					pauseParallaxObjects();
					player.idle();

					// The key number is state minus 4: state 9 gives S_STORY_BEGIN_5 and state 18
					// gives S_STORY_BEGIN_14.
					string str = "S_STORY_BEGIN_" + (state - 4);
					playerSpeak(str, onPlayerFinishSpeak);
				}
				break;
			case 19:
				//finished
				{
					Utils.log("story finished...");
					// No timer is set here; when the slow walk ends, OnPlayerArrived raises state
					// to 20, which goes to the default log.
					float xx = -9f;
					Vector2 pos = humanPos;
					pos.x += xx;
					player.setWalkSpeed(1.0f);
					player.moveTo(pos);
					showTouchScreenText();
					bReadyToLeave = true;
				}
				break;
			default:
				Utils.log("unknow state: " + state);
				break;
		}
	}

	protected override void OnHumanArrived(MonsterSprite ms)
	{
		ms.attack(true);
	}

	private void onPlayerFinishSpeak()
	{
		Utils.log("player finished speaking...");
		gotoNextState();
	}

	protected override void OnPlayerArrived(MonsterSprite ms)
	{
		Utils.log("player arrived...");
		// Advances 0.1 s after each walk ends, so step 7 leads to step 8 and step 19 leads to step
		// 20.
		gotoNextState(0.1f);
	}

	private void showTouchScreenText()
	{
		lblTouchScreen.SetActive(true);
		Fade.In(lblTouchScreen, 1f);
	}

	private void playerSpeak(string key, Utils.MyCallback callback = null)
	{
		// Passes the key and the callback to player.speak with fixed other arguments; speech steps
		// rely on this callback to advance.
		player.speak(key, 1f, false, -1f, callback);
	}

	private void shiftCamera(Vector2 offset)
	{
		// Sets the SmoothCamera2D target instead of its position, offset from where the camera is
		// now.
		SmoothCamera2D cam = GameObject.Find("MainCamera").GetComponent<SmoothCamera2D>();
		Vector3 pos = cam.transform.position;
		Vector3 pos2 = pos;
		pos2.x += offset.x;
		pos2.y += offset.y;
		cam.targetPosition = pos2;		
	}

	public override void doTest()
	{
		testing();
	}

	protected override void testing()
	{
		float xx = -9f;
		// Jumps straight to the layout after steps 7 and 8: scenery and camera shifted by -9.
		createDirts(new Vector2(xx, 0), true);
		shiftCamera(new Vector2(xx, 0));
		pauseParallaxObjects(true);

		base.testing();
		Utils.log("testing...");
	}
}
