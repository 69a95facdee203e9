/*
 * Sandbox scene that lays a grid of dirt tiles, spawns a player at the origin with a camera
 * follower, and steers it with the W, A, S and D keys through detectKeyCode.
 */
using UnityEngine;

public class TestingScene : MyScene
{
	public const float MOVE_DISTANCE = 0.3f;

	private Vector2 moveOffset = Vector2.zero;

	public static TestingScene instance = null;

	protected override void Awake()
	{
		base.Awake();

		if (instance == null)
		{
			instance = this;
		}
		else if (instance != this)
		{
			Destroy(gameObject);
		}

		// Builds 10 columns by 18 rows at 0.6 spacing, from (-2.8, -5.25) to (2.6, 4.95).
		for (int i = 0; i < 10; i++)
		{
			for (int j = 0; j < 18; j++)
			{
				GameObject tilePrefab = Utils.getPrefab("tile_dirt");
				// If the prefab lookup returns null, the tile is skipped.
				if (tilePrefab != null)
				{
					GameObject newObj = Instantiate(tilePrefab, Vector3.zero, Quaternion.identity) as GameObject;
					newObj.name = "Dirt";
					newObj.transform.SetParent(transform);

					float pos_x = -2.8f + i * 0.6f;
					float pos_y = -5.25f + j * 0.6f;
					newObj.transform.position = new Vector2(pos_x, pos_y);
				}
			}
		}

	}

	protected override void Start () 
	{
		base.Start();

		initPlayer();
	}

	protected override void Update ()
	{
		base.Update();
	}

	private void initPlayer()
	{
		createPlayer(Vector2.zero);
		MyCameraFollower follower = player.gameObject.AddComponent<MyCameraFollower>();
		follower.targetCamera = GameObject.Find("MainCamera");

		player.prepareForAdventure(false);
		player.initPickRadius();
		player.dataobj.speed = 1.8f;
		player.setWalkSpeed(1.8f);
		player.activate();
	}

	protected override bool detectKeyCode()
	{
		// Keys are read only when base.detectKeyCode returns true, and that result is passed on.
		if (base.detectKeyCode())
		{
			// Each press adds 0.3 along one axis; because of the else-if chain, only one key is
			// counted per frame.
			if (Input.GetKeyDown(KeyCode.W))
			{
				moveOffset.y += MOVE_DISTANCE;
			}
			else if (Input.GetKeyDown(KeyCode.S))
			{
				moveOffset.y -= MOVE_DISTANCE;
			}
			else if (Input.GetKeyDown(KeyCode.A))
			{
				moveOffset.x -= MOVE_DISTANCE;
			}
			else if (Input.GetKeyDown(KeyCode.D))
			{
				moveOffset.x += MOVE_DISTANCE;
			}

			// Releasing W or S clears only y, and releasing A or D clears only x.
			if (Input.GetKeyUp(KeyCode.W) || Input.GetKeyUp(KeyCode.S))
			{
				moveOffset.y = 0;
			}
			else if (Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.D))
			{
				moveOffset.x = 0;
			}

			log("######### moveOffset: " + moveOffset);

			if (moveOffset.x != 0 || moveOffset.y != 0)
			{
				// The target is offset from this scene object's position, not the player's; one D
				// press aims at the scene position plus (0.3, 0).
				Vector3 moveDest = (transform.position + (Vector3)moveOffset);
				player.moveTo((Vector2)moveDest);
			}

			return true;
		}
		return false;
	}

	protected override void testing()
	{
		base.testing();
	}
}
