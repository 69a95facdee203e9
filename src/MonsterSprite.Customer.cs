/*
 * Runs a shop customer monster from choosing where to go until it leaves. goShopping builds a list
 * of racks and service equipment, filters it and picks a target, or falls back to readyToCheckout
 * when nothing is left. When the player comes within range, onResponse hands over to
 * processResponse. That either settles the chosen items at a checkout counter through
 * processCheckout, or opens an enchant, repair or upgrade dialog. Training stations and bookcases
 * instead run the startOperating coroutine, which ends in finishOperating. targetEquipment and the
 * equipment's occupiedMonster are the shared state, and the finishing paths reset targetEquipment
 * before processNextActionInShopRoutine schedules the next step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public partial class MonsterSprite : MyObject 
{
	// method implemetation area 
	
	// -------------------- shopping in game --------------------

	protected void goShopping()                                     // <
	{
		// Every later step reads racks and equipment from the scene, so without it nothing is
		// chosen and the monster keeps its current state.
		if (gameScene == null) {
			logWarning ("gameScene is null!");
			return;
		}

		// maybe it is forced to select new equipment because of time expired
		if (targetEquipment == null)
		{
		
			// find all positive equipments
			List<EquipmentSprite> equipments = new List<EquipmentSprite>();
			
			List<EquipmentSprite> foundEquipments 	= null;
			// Racks are always candidates, while each service type below is added only when its
			// isAbleTo check passes; those checks include whether the monster can afford the
			// service.
			List<RackSprite> foundRacks				= gameScene.getRacks();
			
			// add all all rack, scan order is desc <
			foreach (RackSprite rs in foundRacks) {
				equipments.Add(rs);
			}
			
			if (isAbleToUpgrade())
			{
				// add all upgrader
				foundEquipments = gameScene.getEquipmentSprites(Equipment.Type.Upgrader);
				equipments.AddRange(foundEquipments);
			}
			
			if (isAbleToTraining())
			{
				// add all training station
				foundEquipments = gameScene.getEquipmentSprites(Equipment.Type.TrainingStation);
				equipments.AddRange(foundEquipments);
			}
			
			if (isAbleToReadBook())
			{
				// add all bookcase
				foundEquipments = gameScene.getEquipmentSprites(Equipment.Type.Bookcase);
				equipments.AddRange(foundEquipments);
			}

            // shuffle above equipments to avoid same order result <
            if (equipments.Count > 0)
            {
                // Only the racks, upgraders, training stations and bookcases gathered so far are
                // shuffled; enchanters and repairers are appended afterwards in the order the
                // scene returns them.
                Utils.shuffle(equipments);
            }
			
			if (isAbleToEnchant())
			{
				// add all enchanter
				foundEquipments = gameScene.getEquipmentSprites(Equipment.Type.Enchanter);
				equipments.AddRange(foundEquipments);
			}
			
			if (isAbleToRepair())
			{
				// add all repairer
				foundEquipments = gameScene.getEquipmentSprites(Equipment.Type.Repairer);
				equipments.AddRange(foundEquipments);
				
				// add all advance repairer
				foundEquipments = gameScene.getEquipmentSprites(Equipment.Type.AdvanceRepairer);
				equipments.AddRange(foundEquipments);
			}
			
			// remove all browsed equipments
			foreach (EquipmentSprite eqs in browsedEquipments) {
				// Remove drops the first matching entry, so equipment already browsed in this
				// visit is not picked again.
				equipments.Remove(eqs);
			}
			
			// remove all rejected equipments <
			List<EquipmentSprite> rejectedEquipments = new List<EquipmentSprite>();
			// Rejects are collected first and removed in a second loop, because removing from
			// equipments inside this foreach would invalidate the enumerator.
			foreach (EquipmentSprite eqs in equipments) {
				// An equipment is rejected if this monster is on its blacklist, if it targets Vip
				// and the monster is not bCustomer, or if it targets Normal and the monster is
				// bCustomer; a bCustomer monster therefore keeps only equipment whose targetType
				// is not Normal.
				if (eqs.dataobj.isContainBlacklist(dataobj)) {
					rejectedEquipments.Add(eqs);
				} else if (eqs.dataobj.targetType == Equipment.TargetType.Vip && !dataobj.bCustomer) {
					rejectedEquipments.Add(eqs);
				} else if (eqs.dataobj.targetType == Equipment.TargetType.Normal && dataobj.bCustomer) {
					rejectedEquipments.Add(eqs);
                }
			}
			
			foreach (EquipmentSprite eqs in rejectedEquipments) {
                equipments.Remove(eqs);
			}
			
			if (equipments.Count > 0) {
				// Half the time the highest priority wins: the comparison is eqs2 against eqs1, so
				// priorities 1, 5, 3 sort to 5, 3, 1 and index 0 is taken; otherwise every
				// remaining candidate is equally likely.
				if (Utils.chance(50)) {
					// opreate the highest priority equiment <
					equipments.Sort((eqs1, eqs2) => eqs2.dataobj.priority.CompareTo(eqs1.dataobj.priority));
					
					targetEquipment = equipments[0];
					
				} else {
					// chooese any equipment
					int index = Utils.randomInt(equipments.Count);

					targetEquipment = equipments[index];
				}
							
			}
					
		}
		
		// Reached with either the target picked above or one that was already set before this
		// call.
		if (targetEquipment != null) {
			moveToEquipment(targetEquipment, false);
			
			// occupy the target equipment
			if (targetEquipment.dataobj.isAbleToBeOccupied()) {
				// Occupancy and visitCount change only for equipment that allows occupation; other
				// targets are approached without being marked.
				targetEquipment.occupiedMonster = this;

                // count the visiting times of the equipment <
                targetEquipment.dataobj.visitCount++;
            }
			
			// start operating <
			if (targetEquipment.dataobj.isAbleToBeOperated()) {
				// Resetting the timer makes the startOperating loops count their 10 seconds from
				// zero.
				elapsedOperatingTime = 0.0f;
			}
			
		} else {
            // no actionable equipment, got to checkout <
            dataobj.status = Monster.Status.CheckOut;
            // With no candidate the status becomes CheckOut first; readyToCheckout then heads to a
            // counter if items were chosen and otherwise leaves after a delay.
            readyToCheckout ();
		}
	}

    // -------------------- thief in game --------------------

    public void becomeThief ()                                     // <
    {
        // active "thief" icon
        showThiefIcon();

        // increase walk speed
        setWalkSpeed(2.0f);

        // force change the status to Leaving
        dataobj.status = Monster.Status.Leaving;

        // increase stealCount
        dataobj.stealCount++;

        // show thief tutorial
        gameScene.showThiefTutorial ();
    }

    /// <summary>
    /// Takes one random item from the given rack, stores it as dataobj.stolenItem and turns the
    /// monster into a thief; nothing happens when the monster is not actionable or the rack is
    /// empty.
    /// </summary>
    protected void stealItem(RackSprite rs)                             // <
    {
        log("is going to steal items.");

        if (isActionable)
        {
            List<Item> items = rs.getItems();
            if (items.Count > 0)
            {
                int index = Utils.randomInt(items.Count);

                // steal an item <
                Item stolenItem = items[index];
                dataobj.stolenItem = stolenItem;

                // remove item from items <
                stolenItem.rack.removeItem(stolenItem);
                // The item is taken off its own rack before that reference is cleared, so the
                // carried item no longer points at a shelf; catchedStealing can later drop it back
                // as a collectable.
                stolenItem.rack = null;

                // update display <
                rs.updateDisplay();

                // show package <
                showPackage();

                // become a thief <
                SoundManager.play("thief");

                // becomeThief sets walk speed 2.0, forces status Leaving and raises stealCount,
                // after the package and thief sound are already shown.
                becomeThief();
            }
        }
    }

	// -------------------- browsing --------------------

	public float caluclateWeaponValue(Weapon wep)
	{
		// Value is the evaluated price scaled by the monster's familiarity with the weapon, e.g.
		// price 200 with factor 1.5 gives 300, so a familiar cheaper weapon can outrank a dearer
		// one.
		Monster.WeaponFamiliar familiar = dataobj.getWeaponFamiliar(wep);
		float factor = dataobj.getWeaponFamiliarFactor(familiar);
		int price = wep.evalPrice(false);

		return price * factor;
	}

	public float caluclateArmorValue(Armor arm)
	{
		// Armor value ignores familiarity and is just the evaluated price, so armor comparisons in
		// browseItems are pure price comparisons.
		return arm.evalPrice(false);
	}

	/// <summary>
	/// Returns one item worth buying, or null. Unknown judges a single random item, while Weapon,
	/// Armor and Potion scan the whole list and expect every element to be of that kind, since each
	/// is cast directly. The list is shuffled in place, so the caller's list order changes.
	/// </summary>
	protected Item browseItems(List<Item> items, Item.Kind targetKind)
	{
		if (isActionable && items != null)
		{
			int count = items.Count;
			// -1 means nothing chosen; the final check returns an item only when an index was set.
			int selectedIndex = -1;

			if (count > 0)
			{
				Utils.shuffle(items);

				switch (targetKind)
				{
				case Item.Kind.Unknown:
				{
					// pick any one of items <
					int index = Utils.randomInt(count);
					Item it = items[index];

					// Only this one random item is judged; if its level is too high or it is no
					// improvement, the call returns null instead of trying another.
					if (dataobj.level >= it.getRequiredLevel())
					{
						if (it.isWeapon)
						{
							Weapon weaponData = (Weapon) it;

							float currentValue = 0.0f;
							if (dataobj.weapon != null) {
								currentValue = caluclateWeaponValue(dataobj.weapon);
							}

							// A weapon qualifies only when strictly better than the equipped one;
							// with no weapon the bar is 0, so any positive value passes.
							if (caluclateWeaponValue(weaponData) > currentValue) {
								selectedIndex = index;
							}
						}
						else if (it.isArmor)
						{
							Armor armorData = (Armor) it;

							float currentValue = 0.0f;
							// The candidate is compared with the armor currently worn for the same
							// type, and only a strictly higher price qualifies.
							Armor currentArmor = dataobj.getArmor(armorData.type);
							if (currentArmor != null) {
								currentValue = caluclateArmorValue(currentArmor);
							}

							if (caluclateArmorValue(armorData) > currentValue) {
								selectedIndex = index;
							}
						}
						else if (it.isPotion && dataobj.isAbleToCarryMorePotions())
						{
							Potion potion = (Potion) it;
							// Unlike the Potion case, money is not checked here; a mana potion
							// counts only for a wise monster with regenMp below 3 and at least one
							// magic, any other potion whenever another can be carried.
							if (potion.isManaPotion()) {
								// only wise monster with magics needs mana potion <
								if (dataobj.isWiseMonster() && dataobj.regenMp < 3 && dataobj.magics.Count > 0) {
									selectedIndex = index;
								}
							} else {
								selectedIndex = index;
							}
						}
					}
					break;
				}

				case Item.Kind.Weapon:
				{
					// bestValue starts at the equipped weapon's value, so only strict upgrades are
					// selected. For example, with 100 equipped, candidates 80 (ignored), 150
					// Terrible (skipped), 120 (taken) and 130 Favorite end on the 130.
					float bestValue = 0.0f;
					if (dataobj.weapon != null) {
						bestValue = caluclateWeaponValue(dataobj.weapon);
					}

					for (int i = 0; i < count; i++)
					{
						Weapon weaponData = (Weapon) items[i];
						int requiredLevel = weaponData.getRequiredLevel();
						float value = caluclateWeaponValue(weaponData);

						if (dataobj.level >= requiredLevel && value > bestValue)
						{
							Monster.WeaponFamiliar familiar = dataobj.getWeaponFamiliar(weaponData);
							// A favorite weapon that beats bestValue ends the scan at once, even
							// if a later item would be worth more.
							if (familiar == Monster.WeaponFamiliar.Favorite) {
								// favorite weapon is chosen immediately <
								selectedIndex = i;
								bestValue = value;
								break;
							}

							// A terrible weapon is taken only while bestValue is still 0, that is
							// with no valued weapon equipped and nothing picked yet.
							if (familiar == Monster.WeaponFamiliar.Terrible && bestValue > 0.0f) {
								continue;
							}

							selectedIndex = i;
							bestValue = value;
						}
					}
					break;
				}

				case Item.Kind.Armor:
				{
					// Only positive gains count, and the first level-eligible armor for a type the
					// monster has no armor in wins immediately and stops the scan.
					float bestGain = 0.0f;

					for (int i = 0; i < count; i++)
					{
						Armor armorData = (Armor) items[i];
						int requiredLevel = armorData.getRequiredLevel();
						float value = caluclateArmorValue(armorData);

						if (dataobj.level >= requiredLevel)
						{
							Armor currentArmor = dataobj.getArmor(armorData.type);
							if (currentArmor != null) {
								// For example, worn armor at 80 and candidates at 100 and 130 give
								// gains 20 and 50, so the 130 piece is selected.
								float gain = value - caluclateArmorValue(currentArmor);
								if (gain > bestGain) {
									selectedIndex = i;
									bestGain = gain;
								}
							} else {
								// no armor of this type yet <
								selectedIndex = i;
								bestGain = value;
								break;
							}
						}
					}
					break;
				}

				case Item.Kind.Potion:
				{
					// Potions are taken in shuffled order: the first one the monster can use and
					// afford ends the search, and mana potions are passed over unless the
					// wise-monster rule holds.
					if (dataobj.isAbleToCarryMorePotions())
					{
						for (int i = 0; i < count; i++)
						{
							Potion potion = (Potion) items[i];
							int requiredLevel = potion.getRequiredLevel();
							int price = potion.getAcutalPrice();

							if (dataobj.level >= requiredLevel && dataobj.money >= price)
							{
								if (potion.isManaPotion()) {
									if (dataobj.isWiseMonster() && dataobj.regenMp < 3 && dataobj.magics.Count > 0) {
										selectedIndex = i;
										break;
									}

									log(dataobj.getName() + " is not a wise monster, don't buy blue potion.");
								} else {
									selectedIndex = i;
									break;
								}
							}
						}
					}
					else
					{
						log("can't carry more potions...");
					}
					break;
				}
				}

				if (selectedIndex >= 0)
				{
					Item selectedItem = items[selectedIndex];
					// Even a selected item is returned only if isAbleToEquipItem accepts it;
					// otherwise the result is null with no fallback to the next candidate.
					if (dataobj.isAbleToEquipItem(selectedItem)) {
						return selectedItem;
					}
				}
			}
		}
		else
		{
			log("the monster is not actionable.");
		}

		return null;
	}
	
	// -------------------- packages --------------------
	protected void showPackage()                                    // <
	{
		// hidePackage runs first so repeated calls leave a single child named Package, which is
		// the name hidePackage later looks for.
		if (isValid && gameScene != null && stuffPanel != null)
		{
			hidePackage();

			string spriteName = "package";
			GameObject packageObj = Utils.createSpriteGameObject(spriteName, null);
			if (packageObj != null)
			{
				// stuffPanel is re-centred before the package is attached at a fixed offset, and
				// the x scale of -1 mirrors the sprite horizontally.
				stuffPanel.transform.localPosition = Vector2.zero;

				packageObj.name = "Package";
				packageObj.transform.SetParent(stuffPanel.transform);
				packageObj.transform.localScale = new Vector2(-1.0f, 1.0f);
				packageObj.transform.localPosition = new Vector2(-0.32f, 0.27f);

				// show package above hands <
				int sortingOrder = Utils.getSortingOrder(hands);
				// One above the hands' sorting order keeps the package drawn over them.
				Utils.setSortingOrder(packageObj, sortingOrder + 1);
			}
			else
			{
				logWarning("cannot create sprite object! spriteName: " + spriteName);
			}
		}
	}

	protected void hidePackage()                                    // <
	{
		// Removal is by child name, so it only finds the object named Package in showPackage.
		Utils.removeChild(stuffPanel, "Package");
	}

	/// <summary>
	/// Returns true only when items were chosen and a checkout counter was found; that counter then
	/// becomes targetEquipment and the monster walks to it.
	/// </summary>
	private bool readyToCheckout()                                // <
    {
		bool bResult = false;
		
		if (dataobj.chosenItems.Count > 0) {
			// monster is ready to checkout <
			EquipmentSprite counter = gameScene.getACheckoutCounter();
			if (counter != null) {
				
				targetEquipment = counter;
				moveToEquipment(targetEquipment, false);

				bResult = true;
				
			} else {
                // no counter available, leave with anger  <
					
				// drop all chosen items immediately
				dropAllChosenItems();
				hidePackage();
					
				// open bad score review <
				speak("S_SPEAK_CANNOT_CHECKOUT", 0.7f, true, 2.5f);
									
				// The no-checkout review is Bad, or Poor for a monster in bRush, and its message
				// is generated from that score.
				Review.Score score = Review.Score.Bad;
				if (dataobj.bRush) {
					score = Review.Score.Poor;
				}

				string message = Review.generateMessageByNoCheckoutScore(score);
				addReview(score, message);


				// makr monster <
				stop();
				// Movement is halted first; after 3 seconds the monster shows disappointment and
				// leaves through decideWhenArriveInShop with status Leaving.
				delayProcess(3.0f, () => {
					showEmotion(Emotion.Disappoint);
					SoundManager.play("disappoint");

					dataobj.status = Monster.Status.Leaving;
					decideWhenArriveInShop();
				});
			}
					
		} else {
			// checkout but no chosen item: cannot happen <
			delayProcess(1.0f, () => {
				// This one second delay before leaving is taken when no items were chosen.
				dataobj.status = Monster.Status.Leaving;
				decideWhenArriveInShop();
			});
		}
		
		return bResult;
	}
	
	public void forceLeaving()                                      // <
    {
		// Drops chosen items, stops any operating so the equipment is released, clears the pending
		// response and sends the monster out at walk speed 4.0, twice the thief speed.
		dropAllChosenItems();
		hidePackage();
		
		if (bOperating) { stopOperating(); }
		setWalkSpeed(4.0f);
		
		bWaitingResponse 	= false;
		
		dataobj.status = Monster.Status.Leaving;
		decideWhenArriveInShop();
	}
	
	// > packages

	// -------------------- item & gold related --------------------
	protected void dropAllChosenItems() {                           // <
		// Each item drops silently and one jump sound plays for the whole batch; the list is
		// cleared after the loop because it cannot change during foreach.
		if (dataobj.chosenItems.Count > 0) {
			foreach (Item it in dataobj.chosenItems) {
                dropItem(it, false);
			}
		
			dataobj.chosenItems.Clear();
			
			// play sound <
			SoundManager.playJump();
		}
	}

    /// <summary>
    /// Creates a collectable at the monster's position in the game scene if set, else the adventure
    /// scene. Only the game scene records the item as lost. Returns null after a warning for a null
    /// item or when no collectable is made.
    /// </summary>
    public CollectableItem dropItem(Item it, bool bPlaySound = true)      // <
    {
		CollectableItem collectableItem = null;
		if (it != null)
		{
			if (gameScene != null)
			{
				// add it into lost list <
				GameData.instance.addLostItem(it);
				
				collectableItem = gameScene.createCollectableItem(it);
			} 
			else if (adventureScene != null)
			{
				collectableItem = adventureScene.createCollectableItem(it);
			}   
			         
			if (collectableItem != null)
			{
				// The trigger flag is turned off before positioning, as dropGold does for gold.
				collectableItem.setTriggerFlag(false);
				
				// setup transform
				collectableItem.transform.position = transform.position;
				
				// jump item by random value <
				float offsetX = Utils.randomWithin(-0.3f, 0.3f);
				// The horizontal offset is symmetric within plus or minus 0.3, while the vertical
				// one comes from Utils.random with 0.3.
				float offsetY = Utils.random(0.3f);

				collectableItem.jump(offsetX, offsetY, 1.0f);
				
				//  play jump sound effect <
                if (bPlaySound)
                {
				    SoundManager.playJump();
                }
			}
			else
			{
				logWarning("cannot create collectable item!");
			}
		}
		else
		{
			logWarning("passed item parameter is null!");
		}
		
		return collectableItem;
	}
	
	protected virtual Gold dropGold(int value, float jumpPower = 1.0f, float offsetXRange = 0.3f, float offsetYRange = 0.3f, bool bPlaySoundEffect = true)	// <
    {
        // Non-positive amounts drop nothing and return null.
        if (value <= 0) {
			return null;
		}

		if (gameScene != null) {
			// add it into lost list <
			GameData.instance.addLostGold(value);

			// In the game scene the amount is recorded as lost gold before the coin is created;
			// offsets are symmetric in both axes from the passed ranges, e.g. plus or minus 0.3
			// with the defaults.
			Gold gold = gameScene.createLostGold (value);
			if (gold != null) {
				// setup runtime data
				gold.setTriggerFlag (false);
				
				// setup transform
				gold.transform.position = transform.position;
				
				// jump item by random value <
				float offsetX = Utils.randomWithin (-offsetXRange, offsetXRange);
				float offsetY = Utils.randomWithin (-offsetYRange, offsetYRange);

				gold.jump(offsetX, offsetY, jumpPower);
				
				//  play jump sound effect <
                if (bPlaySoundEffect)
                {
				    SoundManager.playJump();
                }

				return gold;

			} else {
				logWarning ("create lost gold failed!");
			}

		} else if (adventureScene != null) {
			// The adventure branch builds the coin with Gold.getInstance, parents it to the object
			// layer and uses jumpRandomly, so the offset ranges apply only to the game-scene
			// branch; its sound is money_dropped.
			Gold gold = Gold.getInstance (value);

			gold.setTriggerFlag (false);
			gold.adventureScene = adventureScene;
			gold.transform.SetParent(adventureScene.getObjectLayer());

			// setup transform
			gold.transform.position = transform.position;
			gold.initSortingOrder ();
			
			// jump item by random value <
			gold.jumpRandomly (jumpPower);
			
			//  play jump sound effect <
            if (bPlaySoundEffect)
            {
			    SoundManager.play("money_dropped");
            }

			return gold;
		}
		
		// Reached when neither scene is set, or when the game scene could not create the coin.
		return null;
	}

    // -------------------- operation --------------------

    // force thief leave shop because of caught
    public void catchedStealing ()                                  // <
    {
        // Undoes the theft: chosen items drop, the stolen item drops back with sound and is
        // cleared, then the package and thief icon are hidden.
        dropAllChosenItems();

        // resume stolen item <
        if (dataobj.stolenItem != null)
        {
            dropItem(dataobj.stolenItem);

            dataobj.stolenItem = null;
        }

        hidePackage();
        
        hideThiefIcon();
    }

    public void kickout()                                           // <
    {
        // handle extra <
        deactivate ();
        
        dropAllChosenItems();

        hidePackage();
        
	    if (gameScene != null)
		{
			// Every equipment this monster occupies is released, and the scene's selected and
			// waiting-recommend references are cleared, so nothing keeps pointing at a monster
			// about to fade out.
			List<EquipmentSprite> list = gameScene.getEquipmentSprites (Equipment.Type.Unknown, false);
			foreach (EquipmentSprite eqs in list) {
				if (eqs.occupiedMonster == this) {
					eqs.occupiedMonster = null;
				}
			}

			if (gameScene.selectedMonster == this) {
				gameScene.selectedMonster = null;
			}
		
			if (gameScene.waitingRecommendMonster == this) {
				gameScene.waitingRecommendMonster = null;
			}
		}
        
        // kickout <
        showEmotion(Emotion.Angry);
        SoundManager.play("angry");
        
        // wait a moment then fade out <
        delayProcess(2.0f, 
        	() => {
        		// After 2 seconds of the angry emotion, the extra display is removed and the
        		// sprite fades out over 1 second.
        		removeExtraDisplay(false);
        		
        		fadeOut(1.0f, true);
        	}
        );
    }

	// -------------------- status --------------------

	public void onResponse ()
	{
		log("on response.........");

        Player player = getPlayer();
		if (player != null) {
            float distance = getDistance(player.gameObject);
            // Without a target the player must be within MAX_TALKING_DISTANCE of the monster. With
            // one, the distance from the player to the operate position is checked against 0.5:
            // 0.4 answers at once, 0.6 sends the player walking there.
            float tolerance = MAX_TALKING_DISTANCE;

            // get target position for player to talk with <
            Vector2 posTalk = new Vector2(-9999.0f, -9999.0f);
            // With no target, posTalk keeps its initial value and is passed to moveToTalk
            // unchanged.
            if (targetEquipment != null) {
                // ready to operate an equipment
                posTalk = targetEquipment.getOperatePos();

                // calculate distance between player and monster
                distance = Utils.getDistance(player.transform.position, posTalk);

                // can talk with square range if target equipment is available <
                tolerance = 0.5f;
            }

            // check distance to talk <
            if (distance < tolerance) {
						// responding <
                player.stop();
                // Stopping and idling the player first leaves it standing while processResponse
                // runs.
                player.idle();

                // process response <
                processResponse();
            } else {
                log("player move to talk with " + dataobj.getName());

                // move to monsters' position to speak <
                player.moveToTalk(this, posTalk);
            }

		}
	}

    public float getDistance(MonsterSprite another)
    {
        // another must not be null, since its gameObject is read directly.
        return getDistance(another.gameObject);
    }

    public float getDistance(GameObject aObj)
    {
        if (isValid && aObj != null)
        {
            Vector3 oPos = transform.position;
            Vector3 aPos = aObj.transform.position;

            return Utils.getDistance(oPos, aPos);
        }

        // The large fallback makes an invalid sprite or a null object compare as out of range in
        // checks like onResponse.
        return 999999.0f;
    }

	// process after player arrive the target equipment
	public void processResponse ()
	{		
		log("processResponse...");
		
		if (gameScene == null) {
			logWarning ("gameScene is null!");
			return;
		}
		
		// The waiting state is cleared and the monster marked as answered before dispatch;
		// notifyEquipmentActionDone and resetHasResponsedFlag reset bHasResponsed.
		bWaitingResponse 	= false;

        bHasResponsed = true;

        // hide callout
        stopCanelWaitingRoutine();

        // resume remain time
        elapsedWaitingTime = 0;

        // hide dialog <
        hideDialogue ();

		if (targetEquipment != null) {
			
			// Only counters, enchanters, repairers and upgraders react here; other equipment types
			// fall to default with no action.
			switch (targetEquipment.dataobj.type)
			{
			case Equipment.Type.CheckoutCounter:
				processCheckout(dataobj.chosenItems);
				// Chosen items are cleared after payment so a later checkout starts empty, and the
				// target is nulled before the next shop action is scheduled.
				dataobj.chosenItems.Clear();
                hidePackage();

                targetEquipment = null;

                string soundTag = "S_SPEAK_CHECKOUT";

                Player aPlayer = getPlayer();
                if (aPlayer != null)
                {
                    aPlayer.speak(soundTag, 1.0f, true, 2.5f);
                }

                processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY);
				
				break;
			
			case Equipment.Type.Enchanter:
				// Enchant, repair and upgrade open the monster info dialog in the matching mode,
				// or end through notifyEquipmentActionDone(false) when their check fails.
				processEnchant();
				break;
				
			case Equipment.Type.Repairer:
				processRepair(false);
				break;
				
			case Equipment.Type.AdvanceRepairer:
				processRepair(true);
				break;
				
			case Equipment.Type.Upgrader:
				processUpgrade();
				break;
					
			default:
				break;
			}
			
		} else {
			logWarning ("targetEquipment is null!");
		}
	}
	
	/// <summary>
	/// Wraps a single item in a one-element list so it goes through the same pricing and review
	/// path.
	/// </summary>
	private void processCheckout(Item aItem)
	{
		List<Item> list = new List<Item> ();
		list.Add (aItem);
		
		processCheckout(list);
	}
	
	private void processCheckout(List<Item> itemList) {
		if (itemList != null && itemList.Count > 0)
		{
			int totalScores = 0;
            int totalPrice = 0;             // it may be inaccurate because of custom discount
			foreach (Item it in itemList) {
				int price = it.getAcutalPrice();
				
				// calculate discount price if it is on a checkout counter <
				if (targetEquipment != null && targetEquipment.dataobj.type == Equipment.Type.CheckoutCounter)
				{
					// apply customer kind discount
					float factor = targetEquipment.dataobj.getCheckoutCounterSellingFactor();
					// At a checkout counter each price is scaled by the counter's selling factor
					// and rounded, e.g. 120 at 0.9 becomes 108.
					price = Mathf.RoundToInt(price * factor);
				}			
				
				// decrease monster's money
				if (dataobj.decreaseMoney(price, true))
				{
					// increase user's money
					gameScene.increaseMoney(price);
                    // Money moves to the player and into totalPrice only when decreaseMoney
                    // succeeds, while the sales statistics below count every item.
                    totalPrice += price;
				}
				
				GameData.instance.increaseTotalSoldItems(it);
				GameData.instance.increaseTotalEarnedMoney(price);
				
				// try to feed monster's value attribute
				if (it.bRecommended || dataobj.checkItemValue(it)) {
					// do increase monster's recommand chance
					dataobj.feedItem(it);
				}

				// do calculation review score <
				totalScores += (int) calculateReviewScore(it);
			}

            // feedAttr runs once per checkout, not once per item.
            dataobj.feedAttr(1.0f, false);
			
			myScene.showFlyingGainedMoney (totalPrice, getHeadPos ());
			
			// calculate average review score <
			int size = itemList.Count;					// do it neccessary

			// get a random one as the bad or good review key item <
			int index = Utils.randomInt(size);

			Item reviewItem = itemList[index];

			// Per-item scores are averaged and rounded, e.g. 3, 4 and 4 give 11 / 3 = 3.67, so 4.
			int scoreValue = Mathf.RoundToInt(totalScores / (float) size);

			if (targetEquipment != null && targetEquipment.dataobj.type == Equipment.Type.CheckoutCounter)
			{
				// At a counter, more than 14 seconds of waiting time left raises the score one
				// step and less than 4 lowers it one; anything between keeps the average.
				float remainTime = getWaitingRemainTime();

				// tolerate objects can give a high score <
				if (remainTime > 14.0f)
				{
					scoreValue ++;

				} 

                // rush objcet may give a low score <
				if (remainTime < 4.0f)
                {
                    scoreValue --;
                }

			} 
			
			// The adjusted average is cast straight to Review.Score and attached to one randomly
			// chosen item from the list.
			addReviewByItem((Review.Score) scoreValue, reviewItem);

		} else {
			log("there is no chosen item!");
		}
	}

    // -------------------- process operating event --------------------
    private void processOperating ()
    {
        if (targetEquipment != null)
        {
            // stop current routine
            if (operatingCoroutine != null)
            {
                // Stopping any earlier coroutine first means only one operating loop drives this
                // monster at a time.
                StopCoroutine(operatingCoroutine);
            }

            operatingCoroutine = startOperating();
            StartCoroutine(operatingCoroutine);
        }
    }
	
	private IEnumerator startOperating ()
	{
		// Training stations and bookcases run timed loops; any other target type goes straight to
		// finishOperating.
		if (targetEquipment != null) {
			
			// start operating <
			bOperating = true;
			targetEquipment.startOperating();
			
			if (targetEquipment.dataobj.type == Equipment.Type.TrainingStation) {
				
				// create weapon in hand <
				createHoldingWeapon(dataobj.weapon);
				
				float interval = getAttackInterval ();
				// Each pass attacks, plays the training sound and then adds one attack interval,
				// so the total can pass 10 by up to one interval.
				while (elapsedOperatingTime < 10.0f) {

                    // do attack animation <
				    attack (true);

				    // always play this sound otherwise feel no feedback <
				    SoundManager.play("training");
					
					yield return new WaitForSeconds(interval);
					
					elapsedOperatingTime += interval;

				}

			} else if (targetEquipment.dataobj.type == Equipment.Type.Bookcase) {
				// put down hands <
				take ();
				
				// create book sprite <
				GameObject prefab 	= Resources.Load("Prefabs/anim_reading_book", typeof(GameObject)) as GameObject;
				// The book animation is attached only if the prefab loads; reading still runs its
				// full time without it.
				if (prefab != null) {
					GameObject gobj = (GameObject) Instantiate (prefab);
					gobj.name				= "Book";
					
					// create resource item sprite script runtime
					ItemSprite its			= gobj.AddComponent<ItemSprite>();
					its.setOffset(-0.45f, 0.53f);
				
					createHoldingItem (gobj);
				}
				
                float interval = 1.5f;
				// With the fixed 1.5 second interval the loop runs at 0, 1.5 up to 9.0, seven page
				// turns, and exits at 10.5.
				while (elapsedOperatingTime < 10.0f) {
                    SoundManager.play ("turn_page");
					yield return new WaitForSeconds(interval);
					
					elapsedOperatingTime += interval;
				}

			}
			
			// finishOperating settles cost and results, and acts only if this monster still
			// occupies the equipment.
			finishOperating();
	
		}
		
		yield return null;
	}
	
	private void stopOperating ()
	{
		// Acts only while this monster occupies its target; it resets the timer, hides the held
		// item, releases the equipment and stops the coroutine, with no cost or review, unlike
		// finishOperating.
		if (targetEquipment != null && targetEquipment.occupiedMonster == this)
		{
			elapsedOperatingTime = 0.0f;
			bOperating = false;
			
			// hide monster's holding item <
			hideHoldingItem();
			
			// clear occupies flag for equipment
			targetEquipment.stopOperating();
			targetEquipment.occupiedMonster = null;

			targetEquipment = null;
			
			if (operatingCoroutine != null)
			{
				StopCoroutine(operatingCoroutine);
				operatingCoroutine = null;
			}
		}
	}
	
	private void finishOperating ()
	{
		// finish <
		if (targetEquipment != null && targetEquipment.occupiedMonster == this)
		{
			elapsedOperatingTime = 0.0f;
			bOperating = false;
			
			// hide monster's holding item <
			hideHoldingItem();

			// clear occupies flag for equipment
			Equipment.Type type = targetEquipment.dataobj.type;
			
			targetEquipment.stopOperating();
			targetEquipment.occupiedMonster = null;

            // totalCost stays 0 for types other than training stations and bookcases, so nothing
            // is charged or shown for them.
            int totalCost = 0;

            // response when done <
            bool bToEmotionHappy = false;
            
			if (type == Equipment.Type.TrainingStation) {
                totalCost = dataobj.getTraningCost();

                if (dataobj.decreaseMoney (totalCost, false)) {
                    // processing training <
                    Review.Score score = Review.Score.Normal;
                    // Half of the paid sessions succeed.
                    if (Utils.chance(50)) { 
                        // increase 3% ~ 10% of next level exp <
                        bToEmotionHappy = true;

                        int totalExp = dataobj.getTotalNextLvDiffExp();
                        
                        float r = Utils.randomWithin(.03f, .10f);
                        // For example, 1000 exp to the next level with r = 0.07 grants 70.
                        int exp = Mathf.RoundToInt(totalExp * r);
                        increaseExp(exp, false);

                        // calculate review score by gain(cost) ratio <
                        float wt = .07f;
                        // max is 0.03 + 0.07 * 0.8 = 0.086, so r above 0.086, the top fifth of the
                        // range, adds two steps to Normal and any other r above 0.03 adds one.
                        float max = .03f + wt * 0.8f;

                        if (r > max) {
                            score += 2;

                        } else if (r > .03f) {	// 8/10 : 2 		
                            score += 1;
                        }

                    } else {
                        // A failed session scores Bad, or Poor for a monster in bRush.
                        score = Review.Score.Bad;
                        if (dataobj.bRush) {
                            score = Review.Score.Poor;
                        }
                    }
                    
                    // Equipment income and the global earned total grow by the cost whether the
                    // session succeeded or not.
                    targetEquipment.dataobj.income += totalCost;
                    GameData.instance.increaseTotalEarnedMoney(totalCost);

                } else {
                    logWarning("should not happen this.");
                }

			} else if (type == Equipment.Type.Bookcase) {
                totalCost = dataobj.getTraningMagicCost();

                if (dataobj.decreaseMoney (totalCost, false)) {
                    // processing training <
                    Review.Score score = Review.Score.Normal;
                    if (Utils.chance (50)) {
                        // attempt to learn a magic <
                        int oldCount = dataobj.magics.Count;
                        // Unknown means no magic was learned, which leaves the emotion at
                        // disappointment.
                        Magic.Type magicType = dataobj.attemptLearnMagic();
                        if (magicType != Magic.Type.Unknown)
                        {
                            bToEmotionHappy = true;

                            // show learned text <
                            Vector2 messagePos = getHigherHeadPos();
                            string message = Utils.getString("S_LEARNED_MAGIC");
                            myScene.showFlyingText(message, messagePos, 36, MyColor.purple);

                            // one level up <
                            int count = dataobj.magics.Count;
                            // A higher magic count means a new magic was added and scores two
                            // steps; otherwise one.
                            if (count > oldCount)
                            {
                                score += 2;

                            } else {
                                score += 1;
                            }

                        } else {
                            // failed to find magic in book case
                        }

                    } else {
                        score = Review.Score.Bad;
                        if (dataobj.bRush) {
                            score = Review.Score.Poor;
                        }
                    }
                    
                    targetEquipment.dataobj.income += totalCost;
                    GameData.instance.increaseTotalEarnedMoney(totalCost);

                } else {
                    logWarning("should not happen this.");
                }
                
			}
			
			// The target is cleared after its income is updated; occupancy was already released
			// above.
			targetEquipment = null;

            if (bToEmotionHappy)
            {
                showEmotion(Emotion.Happy);
            }
            else
            {
                showEmotion(Emotion.Disappoint);
                SoundManager.play("disappoint");
            }

            // increaase gained money no matter succeeded or fail (unless not enough money) <
            if (totalCost > 0)
            {
                gameScene.increaseMoney(totalCost);
                myScene.showFlyingGainedMoney(totalCost, getHigherHeadPos());
            }
			
            // bDidShopping is set after any finished operation, then the next step is scheduled
            // after the standard delay.
            dataobj.bDidShopping = true;

            processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY);
		} else {
			logWarning ("there is no target equipment.");
		}
	}
	
	public void notifyEquipmentActionDone (bool result)
	{
		// Ends an enchant, repair or upgrade visit: the equipment is released if this monster
		// holds it, bHasResponsed is reset so a later visit can be answered, and result selects
		// Happy or Talking.
		if (targetEquipment != null && targetEquipment.occupiedMonster == this)
		{
			targetEquipment.occupiedMonster = null;
		}

        bHasResponsed = false;
		
		targetEquipment = null;
		dataobj.bDidShopping = true;
		
		if (result) {
			showEmotion(Emotion.Happy);
		} else {
			showEmotion(Emotion.Talking);
		}

        processNextActionInShopRoutine(PROCESS_ACTION_IN_SHOP_DELAY);
	}
	
	private bool isAbleToTraining ()
	{
        // Training needs the level not exceeded, a level below 99 and enough money for the
        // training cost.
        if (dataobj.isLevelExceed() == false && dataobj.level < 99)
		{	
            int cost = dataobj.getTraningCost();
			int money = dataobj.money;
			
			return money >= cost;
		}
		
		return false;
	}
	
	private bool isAbleToReadBook ()
	{
        // monster with intelligence growth and not all magics learned <
        if (dataobj.growInte > 0.0f && !dataobj.hasLearnedAllMagic())
        {
            // Reading needs intelligence growth above zero, an unlearned magic left and money for
            // the magic training cost.
            int cost = dataobj.getTraningMagicCost();
            int money = dataobj.money;

            return money >= cost;
        }
		
		return false;
	}
	
	private bool isAbleToEnchant ()
	{
		int money = dataobj.money;
		
		// check weapon <
		Weapon weaponData = dataobj.weapon;
		// An item can be enchanted while it has fewer than 10 attributes, its prototype is learned
		// and the cost for ItemAttr.Type.Unknown is affordable; the first matching weapon or armor
		// answers true.
		if (weaponData != null && weaponData.attrList.Count < 10) {
			int price = weaponData.getEnchantCost (ItemAttr.Type.Unknown);
			if (money >= price && weaponData.isLearnedPrototype()) {
				return true;
			}			
		}
		
		// check armors <
		foreach (Armor armorData in dataobj.armors.Values) {
			if (armorData != null && armorData.attrList.Count < 10) {
				int price = armorData.getEnchantCost (ItemAttr.Type.Unknown);
				if (money >= price && armorData.isLearnedPrototype()) {
					return true;
				}				
			}
		}
		
		return false;
	}
	
	private void processEnchant ()
	{
		// The check repeats here because money or items may have changed since goShopping chose
		// the enchanter.
		if (gameScene != null && isAbleToEnchant())
		{
			gameScene.showMonsterInfo(dataobj, ItemInfoDialog.Mode.Enchant);

            // hide dialog <
            hideDialogue ();
		} else {
			log ("can't enchant!");
			notifyEquipmentActionDone(false);
		}
	}
	
	private bool isAbleToRepair ()
	{
		int money = dataobj.money;
		
		// check weapon <
		Weapon weaponData = dataobj.weapon;
		// Repair is offered only below half durability, e.g. below 50 when the maximum is 100, and
		// only if the repair cost is affordable.
		if (weaponData != null && weaponData.durability < weaponData.maxDurability / 2) {
			int price = weaponData.getRepairCost ();
			if (money >= price) {
				return true;
			}			
		}
		
		// check armors <
		foreach (Armor armorData in dataobj.armors.Values) {
			if (armorData != null &&  armorData.durability < armorData.maxDurability / 2) {
				int price = armorData.getRepairCost ();
				if (money >= price) {
					return true;
				}				
			}
		}
		
		return false;
	}
	
	private void processRepair (bool bAdvance)
	{
		if (gameScene != null && isAbleToRepair())
		{
            // bAdvance selects AdvanceRepair for advance repairers and GeneralRepair otherwise.
            ItemInfoDialog.Mode mode = (bAdvance == true ? ItemInfoDialog.Mode.AdvanceRepair : ItemInfoDialog.Mode.GeneralRepair);
			gameScene.showMonsterInfo (dataobj, mode);

            // hide dialog <
            hideDialogue();
			
		} else {
			log ("can't repair!");
			notifyEquipmentActionDone(false);
		}
	}

	// repeat attempts until no monster proper to upgrade <
	private bool isAbleToUpgrade ()							// <
	{
        bool bDebug = false;

        const int ITEM_LIMIT = 10;

		int money = dataobj.money;
        int playerLevel = GameData.instance.getPlayerLevel();
		
		// check weapon <
		Weapon weaponData = dataobj.weapon;
		if (weaponData != null) {
            
            // ignore items that reach limit
            if (weaponData.level < ITEM_LIMIT) {
			    // Items at level 10 or more are skipped; an item of level n needs the monster and
			    // the player at n * 10 or more, e.g. 30 for level 3, plus the upgrade cost and a
			    // learned prototype for level n + 1.
			    int requireLevel = weaponData.level * 10;
                if (dataobj.level >= requireLevel && playerLevel >= requireLevel) { 
				
				    int price 		= weaponData.getUpgradeCost ();
                    bool bLearnedProto = Item.isLearnedPrototype(weaponData.kind, (int) weaponData.type, weaponData.level + 1);
				    // The first upgradable weapon or armor answers true.
				    if (money >= price && bLearnedProto) {
					    return true;
				    }

                    if (bDebug) {
                        log("monster's money is not enough");
                    }
                }
                else
                {
                    if (bDebug) {
                        log("monster or player's level is not enough");
                    }
                }
            }
		
		}
		
		// check armors <
		foreach (Armor armorData in dataobj.armors.Values) {
			if (armorData != null) {

                // ignore items that reach limit
                if (armorData.level < ITEM_LIMIT) {
                    int requireLevel = armorData.level * 10;
                    if (dataobj.level >= requireLevel && playerLevel >= requireLevel) { 

					    int price 		= armorData.getUpgradeCost ();
                        bool bLearnedProto = Item.isLearnedPrototype(armorData.kind, (int) armorData.type, armorData.level + 1);
					    if (money >= price && bLearnedProto) {
						    return true;
					    }

                        if (bDebug) {
                            log("monster's money is not enough");
                        }
                    }
                    else
                    {
                        if (bDebug) {
                            log("monster or player's level is not enough");
                        }
                    }
                }
			}
		}
		
		return false;
	}
	
	private void processUpgrade ()
	{
		// Rechecked so a dialog opens only if an item can still be upgraded when the player
		// arrives.
		if (gameScene != null && isAbleToUpgrade())
		{
			gameScene.showMonsterInfo (dataobj, ItemInfoDialog.Mode.Upgrade);

            // hide dialog <
            hideDialogue();
			
		} else {
			logWarning ("can't upgrade!");
			notifyEquipmentActionDone(false);
		}
	}

	// -------------------- getter and setter --------------------

	public void resetHasResponsedFlag ()
	{
		// Clears the answered flag set by processResponse so the monster can be answered again.
		bHasResponsed = false;
	}

}
