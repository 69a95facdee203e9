/*
 * Shows an item maker in the store, either as an empty level-0 placeholder or as its built sprite
 * with an animator and children. init runs from Start and picks the look by whether the data
 * object is already built.
 */
using UnityEngine;

public class ItemMakerSprite : MyObject
{
	public ItemMaker dataobj;
	public Vector2 makingPosOffset;
	public bool bAnimating;

    protected override void Start()
    {
        base.Start();
        init();
    }

	public void init()
	{
		if (!dataobj.isAlreadyBuilt())
		{
			displayAsLevel0();
		}
		else
		{
			string imgName = dataobj.getSpriteName();
			Sprite sp = Utils.getSpriteFromSheet(imgName, "store_atlas");
			Utils.changeSprite(this, sp);

			Animator animator = GetComponent<Animator>();
			if (animator != null)
			{
				animator.enabled = true;
			}

			// Every child except spark is shown; spark still gets a sorting order so that
			// showSpark displays it correctly.
			foreach (Transform child in transform)
			{
				child.gameObject.SetActive(string.Compare(child.gameObject.name,"spark") != 0);
				MyObject myObj = child.GetComponent<MyObject>();
				if (myObj != null)
				{
					// MyObject children set their own order from 10. Other children go above this
					// object's order: spark by 20, forger and store_pot by 10, and all others by
					// 1.
					myObj.initSortingOrder(10);
				}
				else
				{
					int sortingOrder = Utils.getSortingOrder(gameObject);
					int increment = 1;
					if (string.Compare(child.gameObject.name, "spark") == 0)
					{
						increment = 20;
					}
					else if (string.Compare(child.gameObject.name, "forger") == 0)
					{
						increment = 10;
					}
					else if (string.Compare(child.gameObject.name, "store_pot") == 0)
					{
						increment = 10;
					}
					Utils.setSortingOrder(child.gameObject, sortingOrder + increment);
				}
			}
		}
	}

	/// <summary>
	/// Shows the level-0 sprite, disables the animator and hides every child.
	/// </summary>
	public void displayAsLevel0()
	{
		Sprite sp = Utils.getSpriteFromSheet("store_item_maker_level_0", "store_atlas");
		Utils.changeSprite(this, sp);

		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			animator.enabled = false;
		}

		foreach (Transform child in transform)
		{
			child.gameObject.SetActive(false);
		}
	}

	public void show()
	{
		gameObject.SetActive(true);
	}

	public void hide()
	{
		gameObject.SetActive(false);
	}

	public void showSpark()
	{
		Transform tra = transform.Find("spark");
		if (tra != null)
		{
			tra.gameObject.SetActive(true);
		}
	}

	public void hideSpark()
	{
		Transform tra = transform.Find("spark");
		if (tra != null)
		{
			tra.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The center-bottom point shifted by makingPosOffset.
	/// </summary>
	public Vector2 getMakingPos()
	{
		Vector2 basePos = getCenterBottomPos();
		basePos.x += makingPosOffset.x;
		basePos.y += makingPosOffset.y;

		return basePos;
	}

}
