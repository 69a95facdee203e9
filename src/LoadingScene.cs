/*
 * Runs the startup screen. Awake keeps a single instance, picks a platform start delay and sets up
 * the language dialog. Start schedules a sound and a later choice between asking for a language
 * and leaving the scene. Update grows a light over that same delay.
 */
using UnityEngine;
using UnityEngine.UI;
using DynamicLight2D;

public class LoadingScene : MyScene
{
	private const int CLOUD_TYPES = 6;
	private const float DURATION = 0.7f;
	public GameObject ligthObj = null;

	private float elapsedTime = 0;
	/// <summary>
	/// Seconds before the light starts growing; stays 0 on platforms other than iOS and Android.
	/// </summary>
	private float beginDelay = 0;

	public MyDialog languageDlg = null;

	public static LoadingScene instance = null;
		
	protected override void Awake()
	{
        base.Awake();

		if (LoadingScene.instance == null) {
            LoadingScene.instance = this;
		}
        else if (LoadingScene.instance != this) {
            // There is no return here, so the rest of Awake still runs for the duplicate.
            Destroy(gameObject);
        }

        if (Utils.isIOS()) {
            beginDelay = 4;
        }
        else if (Utils.isAndroid()) {
            beginDelay = 2;
        }

        if (languageDlg != null) {
			setupDialog (languageDlg);
		}

		UserPref.setDeveloperMode (false);
		// The server requests send this device's id; it is made once, on the first start.
		GameManager.generateDeviceId ();
		// The ad networks are set up once, at the start.
		Singleton<ADManager>.Instance.init ();
	}

	protected override void Start()
	{
        base.Start();

        Utils.delayProcess(beginDelay, delegate () {
            SoundManager.play("light", 0, false);
        });

        DynamicLight a = ligthObj.GetComponent<DynamicLight>();
        // Starting at radius 0 keeps the light dark until Update begins growing it.
        a.LightRadius = 0;

        Const.Language la = UserPref.getLanguage();

        // For example, on iOS the language check runs 4 + 2 = 6 seconds after start.
        float delay = beginDelay + 2;
        Utils.delayProcess(delay, delegate () {
            if (UserPref.getLanguage() == Const.Language.Unknown) {
				languageDlg.show(MyDialog.AnimationMode.Slide);
            }
            else {
				goNextScene ();
			}
		});
	}

	protected override void Update()
	{
        base.Update();
        float t = Time.deltaTime;
        elapsedTime += t;

        if (elapsedTime > beginDelay)
        {
            // With DURATION 0.7, at 0.35 seconds past the delay percent is 0.5, giving radius 7.5.
            // After the clamp the radius stays at 15.
            float percent = (elapsedTime - beginDelay) / DURATION;
            if (percent > 1) percent = 1;

            DynamicLight a = ligthObj.GetComponent<DynamicLight>();
            a.LightRadius = 15 * percent;
        }
	}

    #region NEXT
    public void goNextScene()
    {
        Singleton<GameManager>.Instance.changeScene("MainScene");
    }
    #endregion

    protected override void testing()
	{
		base.testing ();
	}
}
