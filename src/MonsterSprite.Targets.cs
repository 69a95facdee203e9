/*
 * Handles a battle sprite's experience and level-ups, its state checks, target selection, ranged
 * attacks, use of skills, magic and potions, and timed body changes. Target lookups start from
 * getHostileTargets or getFriendlyTargets. These copy the lists from getMonstersCB and
 * getEnemiesCB and choose a side from bEnemy, a choice Chaos reverses for hostiles. The copies are
 * then narrowed by range, by alive or attackable state and by an except list, and reduced to the
 * closest entry or a random one. Size, shape, guardian and resurrection changes run as coroutines:
 * each locks the sprite (invincible, deactivated, stopped), changes its scale or dataobj, then
 * unlocks it and calls shouldReactivate. A shape change keeps the first dataobj in orgDataobj
 * until restoreShape swaps it back, and both directions carry HP and MP over as percentages.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public partial class MonsterSprite : MyObject
{
    /// <summary>
    /// Returns the exp that dataobj.increaseExp actually applied. It returns 0 in an arena, for a
    /// val of 0 or less, and when the data object is neither a monster nor the player. Applied exp
    /// is recorded in adventure scenes and shown as flying text in game scenes. A level-up check
    /// follows only while the sprite is alive.
    /// </summary>
    public virtual int increaseExp(int val, bool bSaveNonUsedExp = false)
    {
        if (arenaScene != null)
            return 0;

        if (val > 0)
        {
            if (dataobj.isMonster(true) || dataobj.isPlayer())
            {
                // A result of 0 or less means nothing was applied, and that is what selects the
                // half-save branch below instead of recording or showing exp.
                int exp = dataobj.increaseExp(val);

                if (exp > 0)
                {
                    Vector2 pos = getHeadPos();
                    if (adventureScene != null)
                    {
                        //assign the val excluding leveling used exp here
                        saveMonsterEarnedExpRecord(exp);
                    }
                    else if (gameScene != null)
                    {
                        myScene.showFlyingGainedExp(exp, pos);
                    }
                }
                else if (adventureScene != null && bSaveNonUsedExp)
                {
                    //attempt to save half of unused exp as half of levels was saved at capped level
                    int half = Mathf.RoundToInt((float)val * 0.5f);

                    // Mathf.RoundToInt rounds halves to the even integer. So val 7 gives 3.5,
                    // which records 4, and val 5 gives 2.5, which records 2.
                    saveMonsterEarnedExpRecord(half);
                }

                // A dead sprite keeps the exp in its data, but dataobj.levelUp is not tried for it
                // here.
                if (isAlive())
                {
                    checkLevelUp();
                }

                return exp;
            }
        }

        return 0;
    }

    /// <summary>
    /// Asks the data object to level up. Only when that succeeds does it play the sprite-side
    /// effects through levelUp, and it returns whether a level was gained.
    /// </summary>
    protected bool checkLevelUp()
    {
        int oldMagicCount = dataobj.magics.Count;

        bool b = dataobj.levelUp();

        if (b)
        {
            levelUp();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs after dataobj.levelUp has already succeeded, so it only handles what is seen and heard.
    /// It halts the current action, hides the health bar, plays the sound, shows flying text at the
    /// higher head position and starts the level-up animation.
    /// </summary>
    public virtual void levelUp()
    {
        log("level up!!!");

        stop();
        hideHealthBar(false);

        playSoundEffect("level_up");

        Vector2 pos = getHigherHeadPos();
        myScene.showFlyingLevelUp(pos);

        playLevelUpAnim(null);
    }

    /// <summary>
    /// Returns the nearest attackable hostile within 6 units, with the player included. It returns
    /// null when the sprite is invalid or nothing qualifies, because each helper in the chain
    /// passes a null or empty result on.
    /// </summary>
    protected MonsterSprite detectEnemy()
    {
        MonsterSprite targetEnemy = null;

        if (isValid)
        {
            List<MonsterSprite> hostileTargetsWithinRange = getHostileTargetsWithin(6f, true);
            // get attackable targets in the list
            List<MonsterSprite> tempList = getTargetsAttackableFromList(hostileTargetsWithinRange);
            // get the closest one
            targetEnemy = getClosestTargetFromList(tempList);
        }

        return targetEnemy;
    }

    # region isXX methods

    public bool isProcessingSpecialAction
    {
        get
        {
            return (bWillCharge || bBombing || bPoisoning || bCallingFire || bCallingNeedle);
        }
    }

    public bool isInvisible
    {
        get
        {
            return dataobj.hasEffect(Effect.Type.Invisible); 
        }
    }

    /// <summary>
    /// Condition 1 of getTargetsFromListByCondition, shootBullet and castLightning all rely on
    /// this. An inactive, dead, invincible or invisible sprite is therefore never chosen or hit by
    /// them.
    /// </summary>
    public bool isAttackable
    {
        get
        {
            return gameObject.activeInHierarchy && isAlive() && !bInvincible && !isInvisible;
        }
    }

    /// <summary>
    /// Allies (bAlly) and sprites that are thinking count as not actionable, and that also blocks
    /// isControllable and attractByMoney for them.
    /// </summary>
    public virtual bool isActionable
    {
        get
        {
            return gameObject.activeInHierarchy && isAlive() && bActive && !bThinking && !bAlly;
        }
    }

    public virtual bool isMovable
    {
        get
        {
            if (dataobj.hasEffect(Effect.Type.Stunned) || dataobj.hasEffect(Effect.Type.Frozen))
                return false;

            return true;
        }
    }

    /// <summary>
    /// Combines isActionable and isMovable with the fake flag and the Fear and Taunt effects. Any
    /// single one of them blocks control, and only player and monster data can pass at all.
    /// </summary>
    public virtual bool isControllable()
    {
        if (dataobj.isPlayer() ||  dataobj.isMonster(true))
        {
            if (isActionable && isMovable && !bFake && !dataobj.hasEffect(Effect.Type.Fear) && !dataobj.hasEffect(Effect.Type.Taunt))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A missing data object counts as dead rather than throwing.
    /// </summary>
    public bool isAlive()
    {
        if (dataobj != null)
            return dataobj.hp > 0;

        return false;
    }

    /// <summary>
    /// Either test is enough: below 30% of max HP, or below 30 HP outright. Example: 40 of 200 HP
    /// is 20% and so dangerous, while 35 of 100 passes neither test.
    /// </summary>
    public bool isDangerous()
    {
        if (isHpLower(0.3f) || dataobj.hp < 30)
            return true;

        return false;
    }

    public bool isHpLower(float percent)
    {
        // The comparison is strict, so a ratio exactly at percent is not lower. For example, 50 of
        // 100 HP with percent 0.5 returns false.
        float hpPercent = (float)dataobj.hp / (float)dataobj.maxHp;
        return (hpPercent < percent);
    }

    public bool isMpLower(float percent)
    {
        float mpPercent = (float)dataobj.mp / (float)dataobj.maxMp;
        return (mpPercent < percent);
    }

    public bool isFaceRight()
    {
        return bFaceRight;
    }

    /// <summary>
    /// Only a human, non-fake, actionable sprite that is not already controlled can be lured, and
    /// then only when Utils.chance(BRIBE_CHANCE) succeeds. A lured sprite shows the money eyes,
    /// sets bControlling, walks toward the gold's position and turns its collider on.
    /// </summary>
    public void attractByMoney(Gold g)
    {
        if (g.isValid && !bControlling && dataobj.isHuman(false) && !bFake && isActionable && Utils.chance(BRIBE_CHANCE))
        {
            showMoneyEyes();

            bControlling = true;

            Vector3 pos = g.transform.position;

            moveTo(pos);

            enableCollider(true);
        }
    }

    /// <summary>
    /// Reverses attractByMoney only for a sprite that bControlling marks as lured. It hides the
    /// eyes, turns the collider off again and raises bReProcessAction.
    /// </summary>
    public void unattract()
    {
        if (bControlling && dataobj.isHuman(false) && !bFake)
        {
            hideMoneyEyes();
            bControlling = false;
            bReProcessAction = true;

            disableCollider();
        }
    }

    public void showMoneyEyes()
    {
        if (moneyEyes != null)
        {
            // Bosses have the eyes placed 0.15 up in local y, and everyone else has them at 0.
            float yOffset = dataobj.isBoss ? 0.15f : 0f;
            Vector3 pos = moneyEyes.transform.localPosition;
            pos.y = yOffset;
            moneyEyes.transform.localPosition = pos;

            moneyEyes.SetActive(true);

            // playMoneyEyeAnimation never ends on its own, so any running loop is stopped first to
            // keep only one scale-swapping coroutine at a time.
            if (moneyEyesCoroutine != null)
                StopCoroutine(moneyEyesCoroutine);

            moneyEyesCoroutine = playMoneyEyeAnimation(0.4f);
            StartCoroutine(moneyEyesCoroutine);
        }
    }

    public void hideMoneyEyes()
    {
        if (moneyEyes != null)
        {
            moneyEyes.SetActive(false);

            // The loop runs forever, so it has to be stopped here as well as hidden.
            if (moneyEyesCoroutine != null)
                StopCoroutine(moneyEyesCoroutine);
        }
    }

    /// <summary>
    /// Loops until stopped, swapping the eye scale every duration/2 seconds. A scale under 0.41 is
    /// switched to 0.6, and anything else to 0.4.
    /// </summary>
    IEnumerator playMoneyEyeAnimation(float duration)
    {
        while (true)
        {
            // With the 0.4 that showMoneyEyes passes, the swap happens every 0.2 seconds.
            float interval = duration / 2;
            yield return new WaitForSeconds(interval);

            // Both child eyes are looked up by name on each pass, and the left eye's x scale alone
            // decides the next size for both.
            GameObject left_eye = moneyEyes.transform.Find("Left Eye").gameObject;
            GameObject right_eye = moneyEyes.transform.Find("Right Eye").gameObject;

            float scale = left_eye.transform.localScale.x;

            // Comparing against 0.41 makes a scale of exactly 0.4 count as small, so the two sizes
            // keep alternating.
            if (scale < 0.41f)
            {
                float newScale = 0.6f;
                left_eye.transform.localScale = new Vector2(newScale, newScale);
                right_eye.transform.localScale = new Vector2(newScale, newScale);
            }
            else
            {
                float newScale = 0.4f;
                left_eye.transform.localScale = new Vector2(newScale, newScale);
                right_eye.transform.localScale = new Vector2(newScale, newScale);
            }
        }
    }


    #endregion


    #region getXX methods

    public Player getPlayer()
    {
        return myScene.getPlayer();
    }

    /// <summary>
    /// 获得该sprite的敌人列表
    /// bIncludePlayer: 如果指定, 将敌人列表中添加player
    /// </summary>
    public List<MonsterSprite> getHostileTargets(bool bIncludePlayer = false)
    {
        // Both list callbacks are required; without them it logs and returns null, which callers
        // pass on. Normally an enemy-side sprite (bEnemy) targets the monsters list, and the
        // player is added only for enemy-side sprites. Under Chaos the sprite turns on its own
        // side instead: it copies its own side's list minus itself, and the player is added only
        // for non-enemy sprites. Either way the result is a new list, so callers can change it
        // without touching the callback data.
        if (isValid && getEnemiesCB != null && getMonstersCB != null)
        {
            List<MonsterSprite> hostileTargets = null;

            List<MonsterSprite> monsters = getMonstersCB();
            List<MonsterSprite> enemies = getEnemiesCB();

            if (dataobj.hasEffect(Effect.Type.Chaos))
            {
                hostileTargets = new List<MonsterSprite>(bEnemy ? enemies : monsters);
                hostileTargets.Remove(this);
                if (bIncludePlayer && !bEnemy)
                {
                    Player player = getPlayer();
                    if (player != null)
                    {
                        hostileTargets.Add((MonsterSprite)player);
                    }
                }
            }
            else
            {
                hostileTargets = new List<MonsterSprite>(bEnemy ? monsters : enemies);

                if (bIncludePlayer && bEnemy)
                {
                    Player player = getPlayer();
                    if (player != null)
                        hostileTargets.Add((MonsterSprite)player);
                }
            }

            return hostileTargets;
        }

        logWarning("object is invalid or callback function is null!");

        return null;
    }

    /// <summary>
    /// 获得该sprite的友军列表
    /// </summary>
    public List<MonsterSprite> getFriendlyTargets(bool bExceptSelf = true, bool bIncludePlayer = false)
    {
        // Copies the sprite's own side, which is enemies when bEnemy and monsters otherwise, and
        // can remove itself. The player is added only for non-enemy sprites. Chaos is not checked
        // here, so a sprite under Chaos still sees its own side as friendly while
        // getHostileTargets also returns that side.
        if (isValid && getEnemiesCB != null && getMonstersCB != null)
        {
            List<MonsterSprite> monsters = getMonstersCB();
            List<MonsterSprite> enemies = getEnemiesCB();
            List<MonsterSprite> friendlyTargets = new List<MonsterSprite>(bEnemy ? enemies : monsters);

            if (bExceptSelf)
                friendlyTargets.Remove(this);

            if (bIncludePlayer && !bEnemy)
            {
                Player player = getPlayer();
                if (player != null)
                    friendlyTargets.Add((MonsterSprite)player);
            }

            return friendlyTargets;
        }

        logWarning("object is invalid or callback function is null!");

        return null;
    }

    ///<summary>
    /// 获得该sprite指定范围内的敌人列表
    /// bIncludePlayer: 如果指定, 将敌人列表中添加player
    ///</summary>
    public List<MonsterSprite> getHostileTargetsWithin(float range, bool bIncludePlayer = false)
    {
        // Range is a 2D distance from this sprite's position and includes the edge. A null hostile
        // list comes back as null, with one more warning from getTargetsWithinFromList.
        if (isValid)
        {
            List<MonsterSprite> hostileTargets = getHostileTargets(bIncludePlayer);
            return getTargetsWithinFromList(hostileTargets, range);
        }

        logWarning("object is invalid!");

        return null;
    }

    ///<summary>
    /// 获得指定范围内的友军列表
    ///</summary>
    public List<MonsterSprite> getFriendlyTargetsWithin(float range, bool bExceptSelf = true, bool bIncludePlayer = false)
    {
        // Same range filter as the hostile version, with self exclusion and player inclusion
        // passed straight through to getFriendlyTargets.
        if (isValid)
        {
            List<MonsterSprite> friendlyTargets = getFriendlyTargets(bExceptSelf, bIncludePlayer);
            return getTargetsWithinFromList(friendlyTargets, range);
        }

        logWarning("object is invalid!");

        return null;
    }

    ///<summary>
    /// 获得指定范围内的非召唤的friendly目标列表
    ///</summary>
    public List<MonsterSprite> getFriendlyNonSummonedFakeTargetsWithin(float range, bool bExceptSelf = true, bool bIncludePlayer = false)
    {
        // Drops every summoned sprite and every fake before the range filter, so the result holds
        // neither.
        if (isValid)
        {
            List<MonsterSprite> friendlyTargets = getFriendlyTargets(bExceptSelf, bIncludePlayer);
            List<MonsterSprite> tmpList = new List<MonsterSprite>();

            if (friendlyTargets != null)
            {
                foreach (MonsterSprite ft in friendlyTargets)
                {
                    if (!ft.bSummoned && !ft.bFake)
                        tmpList.Add(ft);
                }
                return getTargetsWithinFromList(tmpList, range);
            }
            else
            {
                logWarning("list is null!");
                return null;
            }
        }

        logWarning("object is invalid!");

        return null;
    }

    /// <summary>
    /// Scans the list once using 2D distance. Because the comparison is strict, a tie keeps the
    /// earlier entry. An empty list returns null with no warning, while a null list or an invalid
    /// sprite logs one. Entries farther than 999999 units are never chosen.
    /// </summary>
    public MonsterSprite getClosestTargetFromList(List<MonsterSprite> list)
    {
        MonsterSprite targetEnemy = null;

        if (isValid && list != null)
        {
            float shortestDistance = 999999f;
            Vector2 pos = (Vector2)transform.position;

            foreach (MonsterSprite m in list)
            {
                Vector2 tpos = (Vector2)m.transform.position;

                float distance = Vector2.Distance(pos, tpos);
                if (distance < shortestDistance)
                {
                    shortestDistance = distance;
                    targetEnemy = m;
                }
            }
        }
        else
        {
            logWarning("object is invalid or list is null!");
        }

        return targetEnemy;
    }

    ///<summary>
    /// 从指定的列表中获得距离该sprite在指定范围内的目标列表
    ///</summary>
    public List<MonsterSprite> getTargetsWithinFromList(List<MonsterSprite> list, float range)
    {
        // Uses this sprite's own position as the reference point for the static overload.
        if (isValid && list != null)
        {
            Vector2 pos = (Vector2)transform.position;
            return getTargetsWithinFromList(list, pos, range);
        }

        logWarning("object is invalid os list is null!");

        return null;
    }

    /// <summary>
    /// Keeps entries whose 2D distance from refPos is at most range, so a target exactly at range
    /// is kept, and drops null entries and entries without a transform. It returns a new list,
    /// which is empty when nothing matches, or null for a null input.
    /// </summary>
    public static List<MonsterSprite> getTargetsWithinFromList(List<MonsterSprite> list, Vector2 refPos, float range)
    {
        if (list != null)
        {
            List<MonsterSprite> tmpList = new List<MonsterSprite>();

            foreach (MonsterSprite m in list)
            {
                if (m != null && m.transform != null)
                {
                    Vector2 pos = (Vector2)m.transform.position;
                    float distance = Vector2.Distance(refPos, pos);
                    if (distance <= range)
                    {
                        tmpList.Add(m);
                    }
                }
            }

            return tmpList;
        }
        else
        {
            Utils.logWarning("the list is null!");
        }

        return null;
    }

    /// <summary>
    /// 根据指定的状态值来在目标里筛选(尤其是enemis经常需要对每个成员的状态值进行判断)
    /// 0: 生存值大于0
    /// 1: 是否可殴打状态
    /// </summary>
    public static List<MonsterSprite> getTargetsFromListByCondition(List<MonsterSprite> list, int condition)
    {
        // Any condition other than 0 or 1 matches nothing and returns an empty list. Invalid
        // sprites are dropped before the condition is tested.
        if (list != null)
        {
            List<MonsterSprite> tmpList = new List<MonsterSprite>();

            foreach (MonsterSprite m in list)
            {
                if (m.isValid)
                {
                    bool bOk = false;

                    switch (condition)
                    {
                        case 0:
                            bOk = m.isAlive();
                            break;
                        case 1:
                            bOk = m.isAttackable;
                            break;
                    }

                    if (bOk)
                        tmpList.Add(m);
                }
            }

            return tmpList;
        }
        else
        {
            Utils.logWarning("the list is null!");
        }

        return null;
    }

    public List<MonsterSprite> getTargetsAliveFromList(List<MonsterSprite> list)
    {
        return getTargetsFromListByCondition(list, 0);
    }

    public List<MonsterSprite> getTargetsAttackableFromList(List<MonsterSprite> list)
    {
        return getTargetsFromListByCondition(list, 1);
    }

    /// <summary>
    /// Keeps the list's order and drops entries found in exceptList, along with null or
    /// transform-less entries. exceptList must not be null here; the random-target helpers call
    /// this only when one was given.
    /// </summary>
    public List<MonsterSprite> getTargetsExceptFromList(List<MonsterSprite> list, List<MonsterSprite> exceptList)
    {
        if (list != null)
        {
            List<MonsterSprite> tmpList = new List<MonsterSprite>();

            foreach (MonsterSprite m in list)
            {
                if (m != null && m.transform != null && !exceptList.Contains(m))
                {
                    tmpList.Add(m);
                }
            }

            return tmpList;
        }
        else
        {
            logWarning("the list is null!");
        }

        return null;
    }

    /// <summary>
    /// Picks uniformly with Utils.randomInt(count), which must return 0 to count-1 for the index to
    /// be valid. A null or empty list gives null.
    /// </summary>
    public static MonsterSprite getARandomTargetFromList(List<MonsterSprite> list)
    {
        if (list != null)
        {
            int count = list.Count;
            if (count > 0)
            {
                int index = Utils.randomInt(count);
                return list[index];
            }
        }

        return null;
    }

    ///<summary>
    /// 由hostile目标列表中获得一个随机攻击的目标
    ///<param name="exceptList">exceptList: 需要排除的目标</param>
    ///<returns>tpos: 返回的对象目标</returns>
    ///</summary>
    public MonsterSprite getARandomAttackableHostileTargetWithin(float range, List<MonsterSprite> exceptList = null)
    {
        // Works in stages: hostiles in range with the player left out, then the attackable ones,
        // then exceptList removed, then one random pick. A null at any stage, or an empty final
        // list, returns null.
        List<MonsterSprite> tartgetList = getHostileTargetsWithin(range);
        if (tartgetList != null)
        {
            List<MonsterSprite> tmpList = getTargetsAttackableFromList(tartgetList);

            if (tmpList != null)
            {
                List<MonsterSprite> list2 = exceptList != null ? getTargetsExceptFromList(tmpList, exceptList) : tmpList;
                return getARandomTargetFromList(list2);
            }
        }

        return null;
    }

    ///<summary>
    /// 由friendly目标列表中获得一个随机的目标
    ///<param name="exceptList">exceptList: 需要排除的目标</param>
    ///<returns>tpos: 返回的对象目标</returns>
    ///</summary>
    public MonsterSprite getARandomAttackableFriendlyTargetWithin(float range, List<MonsterSprite> exceptList = null)
    {
        // Runs the same stages over friendly targets with the default arguments, so self is
        // excluded and the player is not added. Friends must also be attackable, meaning active,
        // alive, visible and not invincible.
        List<MonsterSprite> tartgetList = getFriendlyTargetsWithin(range);
        if (tartgetList != null)
        {
            List<MonsterSprite> tmpList = getTargetsAttackableFromList(tartgetList);

            if (tmpList != null)
            {
                List<MonsterSprite> list2 = exceptList != null ? getTargetsExceptFromList(tmpList, exceptList) : tmpList;
                return getARandomTargetFromList(list2);
            }
        }

        return null;
    }

    ///<summary>
    /// 功能同 getARandomAttackableHostileTargetWithin, 只是该函数返回的目标只有活着的
    ///<param name="exceptList">exceptList: 需要排除的目标</param>
    ///<returns>tpos: 返回的对象目标</returns>
    ///</summary>
    public MonsterSprite getARandomAliveHostileTargetWithin(float range, List<MonsterSprite> exceptList = null)
    {
        // Filters by isAlive only, so invisible or invincible hostiles can still be returned here.
        List<MonsterSprite> tartgetList = getHostileTargetsWithin(range);
        if (tartgetList != null)
        {
            List<MonsterSprite> tmpList = getTargetsAliveFromList(tartgetList);

            if (tmpList != null)
            {
                List<MonsterSprite> list2 = exceptList != null ? getTargetsExceptFromList(tmpList, exceptList) : tmpList;
                return getARandomTargetFromList(list2);
            }
        }

        return null;
    }

    #endregion

    #region 普通攻击 - shootBullet, castLightning

    /// <summary>
    /// Returns null without firing when the target is null or not attackable. The bullet starts at
    /// the weapon sprite if one is given, otherwise at the hand, and aims at the target's hit
    /// position. Damage comes from attemptHurtTarget in the hit callback, so it is applied on
    /// impact rather than at launch, and only if the bullet still holds a target then.
    /// </summary>
    public Bullet shootBullet(Bullet.Type btype, MonsterSprite target, WeaponSprite ws = null, bool bPlaySoundEffect = true)
    {
        if (target != null && target.isAttackable)
        {
            Vector2 pos, targetPos;

            // arrow or fireball
            if (ws != null)
                pos = (Vector2)ws.transform.position;
            else
                pos = getHandPos();

            targetPos = target.getHitPos();

            // Staff wielders fire from the staff tip, 0.19 forward in the facing direction and
            // 0.21 up. Example: facing left with a start point of (2, 1) gives (1.81, 1.21).
            if (dataobj.weapon != null && dataobj.weapon.isStaff)
            {
                pos.x += bFaceRight ? 0.19f : -0.19f;
                pos.y += 0.21f;
            }

            // Only these four projectile types get the aim bias; all other bullets aim at the
            // exact hit point. Example: shooter at x 0 and target at x 3 gives an aim x of 2.8.
            if (btype == Bullet.Type.Arrow || btype == Bullet.Type.Crossbow_Arrow || btype == Bullet.Type.Fireball || btype == Bullet.Type.IceArrow)
            {
                float bias = 0.2f;
                // Moves the aim point toward the shooter by 0.2, so projectiles
                // land on the near side of the target.
                targetPos.x += (targetPos.x < pos.x) ? +bias : -bias;
            }

            Bullet bullet = Bullet.getInstance(btype, pos, targetPos, gameObject, target, new Bullet.onHitDelegate((Bullet aBullet) =>
            {
                if (aBullet.target != null)
                {
                    attemptHurtTarget(aBullet.target);
                }
            }));

            if (bullet != null && bPlaySoundEffect)
                bullet.playSoundEffect();

            return bullet;
        }

        return null;
    }

    /// <summary>
    /// Unlike shootBullet, damage is applied right after the animation starts, with no projectile
    /// to travel. With a weapon sprite the bolt starts 0.16 forward and 0.18 up from it, otherwise
    /// at the hand. Outside adventure and arena scenes only the sound and the damage happen.
    /// </summary>
    public void castLightning(MonsterSprite target, WeaponSprite ws = null)
    {
        if (target != null && target.isAttackable)
        {
            Vector2 pos = getHandPos();
            if (ws != null)
            {
                pos = (Vector2)ws.transform.position;
                pos.x += bFaceRight ? 0.16f : -0.16f;
                pos.y += 0.18f;
            }

            Vector2 targetPos = target.getHitPos();

            if (adventureScene != null)
                adventureScene.magicSystem.playLightningAnim(pos, targetPos);
            else if (arenaScene != null)
                arenaScene.magicSystem.playLightningAnim(pos, targetPos);

            playSoundEffect("attack_lightning");
            attemptHurtTarget(target);
        }
    }


    #endregion

    #region take potion, magic

    /// <summary>
    /// Summoned creatures and sprites without a skill never perform one. Friendly targets within 6
    /// include this sprite and the player; hostiles within 6 leave out the player and are cut to
    /// attackable ones. The skill runs only when some hostile remains or bSkipCheckCondition is
    /// set. On success the cooldown is reset to the skill's value, and the sprite idles 1.5 seconds
    /// with a cast animation.
    /// </summary>
    public bool attemptPerformSkill(bool bSkipCheckCoolDown = false, bool bSkipCheckCondition = false)
    {
        if (!dataobj.isSummonedCreature() && dataobj.skill != null)
        {
            if (skillCooldown <= 0 || bSkipCheckCoolDown)
            {
                List<MonsterSprite> friendlyTargets = getFriendlyTargetsWithin(6f, false, true);
                List<MonsterSprite> hostileTargets = getHostileTargetsWithin(6f);

                hostileTargets = getTargetsAttackableFromList(hostileTargets);

                if (hostileTargets.Count > 0 || bSkipCheckCondition)
                {

                    if (dataobj.skill.perform(this, friendlyTargets, hostileTargets))
                    {
                        skillCooldown = dataobj.skill.cooldown;
                        takeAndIdle(1.5f);
                        playCastMagicAnimation(0.2f);
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Tries potion kinds in a fixed order and stops at the first successful drink. The order is:
    /// resurrect (only while dataobj.bResurrect is false and an enemy is targeted), healing when
    /// dangerous, revive below 70% HP, mana below 70% MP, then power-up or defence-up when an enemy
    /// is targeted. Example: at 50 of 100 HP, which is not dangerous, and 20% MP, a revive potion
    /// is tried before mana.
    /// </summary>
    bool attemptDrinkPotion()
    {
        bool bTaken = false;

        if (!bTaken && !dataobj.bResurrect && targetEnemy != null)
        {
            //先看看是否有复活药水，有的话就马上喝！
            Potion p = findResurrectPotion();

            if (p != null)
            {
                bTaken = drink(p);
            }
        }

        //危险时马上吃药!
        if (!bTaken && isDangerous())
        {
            Potion p = findHealingPotion();

            if (p != null)
            {
                bTaken = drink(p);
            }
        }

        //濒死时吃重生药!
        if (!bTaken && isHpLower(0.7f))
        {
            Potion p = findRevivePotion();

            if (p != null)
            {
                bTaken = drink(p);
            }
        }

        //mp少的时候吃药!
        if (!bTaken && isMpLower(0.7f))
        {
            Potion p = findManaPotion();

            if (p != null)
            {
                bTaken = drink(p);
            }
        }

        // 有敌人时决定是否需要增加攻击力、或防守力.
        if (!bTaken && targetEnemy != null)
        {
            Potion p = findPowerUpPotion();

            if (p != null)
            {
                bTaken = drink(p);
            }

            if (!bTaken)
            {
                p = findDefenceUpPotion();

                if (p != null)
                {
                    bTaken = drink(p);
                }
            }
        }

        return bTaken;
    }

    /// <summary>
    /// Needs a real magic type and a caster that is not a summoned creature. It also needs a
    /// passing isAbleToCastMagic (unless skipped) and a caster level above 0 in that magic. A new
    /// Magic instance is bound to the current scene's magic system before perform runs. On success
    /// its cooldown is stored and the caster idles 1.5 seconds with the cast animation. Monsters
    /// also gain exp scaled by the spell's mana cost factor through increaseExp, which can lead to
    /// a level-up.
    /// </summary>
    public bool attemptCastMagic(Magic.Type type, MonsterSprite target = null, bool bSkipCheckCoolDown = false)
    {
   
        if (type != Magic.Type.None && !dataobj.isSummonedCreature())
        {
            if (bSkipCheckCoolDown || isAbleToCastMagic(type))
            {
                int level = dataobj.getMagicLevel(type);

                if (level > 0)
                {

                    Magic m = Magic.getInstance(type, level);

                    // Both scenes are checked on their own, so if both were set the arena's magic
                    // system would be the one used.
                    if (adventureScene != null)
                        m.magicSystem = adventureScene.magicSystem;

                    if (arenaScene != null)
                        m.magicSystem = arenaScene.magicSystem;

                    if (m.perform(this, target))
                    {
                        setMagicCD(type, m.cooldownTime);

                        takeAndIdle(1.5f);
                        playCastMagicAnimation(0.2f);

                        // gain exp for casting any magic
                        if (dataobj.isMonster(true))
                        {
                            float factor = m.getManaCostFactor();
                            int val = dataobj.calculateCastMagicExp(factor);
                            increaseExp(val);                            
                        }

                        return true;
                    }
                }
                else
                {
                    logWarning("the magic: " + type + " level is 0!");
                }
            }
        }

        return false;
    }


    #endregion

    #region - dimension change

    /// <summary>
    /// Sets bGiant at once, before the delayed resize to 1.5 times runs.
    /// </summary>
    public void becomeGiant(float delay = 1f)
    {
        bGiant = true;
        StartCoroutine(processChangeSizeRoutine(1.5f, delay));
    }

    /// <summary>
    /// Shrinks to half size and leaves bGiant unchanged, unlike becomeGiant.
    /// </summary>
    public void becomeTiny(float delay = 1f)
    {
        StartCoroutine(processChangeSizeRoutine(0.5f, delay));
    }

    /// <summary>
    /// Clears bGiant at once, and a dead sprite is resized with no delay.
    /// </summary>
    public void restoreNormalSize(float delay = 1f)
    {
        bGiant = false;

        if (!isAlive())
            delay = 0f;

        StartCoroutine(processChangeSizeRoutine(1f, delay));
    }

    /// <summary>
    /// After the delay, if the sprite is still valid, it is locked and its scale moves toward
    /// sizeFactor over 11 steps of 1/11 second, alternating full and half steps. Then
    /// dataobj.feedAttr(sizeFactor) changes the stats, HP and MP keep their percentages, and the
    /// sprite stands or dies by its resulting HP before being unlocked.
    /// </summary>
    public IEnumerator processChangeSizeRoutine(float sizeFactor, float delay = 1f)
    {
        yield return new WaitForSeconds(delay);

        if (isValid)
        {
            becomeInvincible(false);
            deactivate();
            stop();

            int shakeCount = 11;

            Vector2 currPos = getFootPos();

            // The current uniform x scale is the starting size for every step.
            float displayFactor = transform.localScale.x / 1f;

            // With 11 shakes the divisor is 11/2+1 = 6 in integer arithmetic. Growing from 1 to
            // 1.5 gives a diff of about 0.0833.
            float diff = (sizeFactor - displayFactor) / (shakeCount / 2 + 1);
            float duration = 1f / shakeCount;

            for (int i = 0; i < shakeCount; i++)
            {
                // Even steps take full increments and odd steps take half. Example from 1 to 1.5:
                // i 0 gives 1.083, i 1 gives 1.042, i 2 gives 1.167, and the last step, i 10,
                // gives 1 + 6 × 0.0833 = 1.5, exactly the target.
                float f = displayFactor + (i / 2 + 1) * diff * (i % 2 == 0 ? 1f : 0.5f);

                float scale = 1f * f;
                transform.localScale = new Vector2(scale, scale);

                // After each rescale the sprite moves down by as much as its foot rose, so the
                // foot stays at its starting height.
                Vector2 footPos = getFootPos();
                float diffY = footPos.y - currPos.y;

                Vector3 pos = transform.position;
                pos.y -= diffY;
                transform.position = pos;

                yield return new WaitForSeconds(duration);
            }

            // Percentages are taken before feedAttr changes the stats and applied again
            // afterwards. Example: 60 of 200 HP is 30%, so if the maximum becomes 300, HP becomes
            // 90.
            float hpPercent = (float)dataobj.hp / (float)dataobj.maxHp;
            float mpPercent = (float)dataobj.mp / (float)dataobj.maxMp;

            dataobj.feedAttr(sizeFactor);

            dataobj.hp = Mathf.RoundToInt(dataobj.maxHp * hpPercent);
            dataobj.mp = Mathf.RoundToInt(dataobj.maxMp * mpPercent);

            if (isAlive())
            {
                stand();
            }
            else
            {
                die(true);
            }

            initSortingOrder();

            becomeNonInvincible(false);
            shouldReactivate();
        }
    }

    #endregion

    #region - shape change

    /// <summary>
    /// Sets bTransform at once and starts the transformation after a one-second delay.
    /// </summary>
    public void changeShape()
    {
        bTransform = true;
        StartCoroutine(processChangeShapeRoutine(1f));
    }

    /// <summary>
    /// Works only when no original is stored, so a second change before restoreShape just logs.
    /// After the delay and a locked 0.5-second smoke phase, the current data goes into orgDataobj.
    /// It is replaced by a new Monster of the chosen type at the original's level, sharing its
    /// working potion, and the new type is unlocked in GameData. Sprites are rebuilt, onTransformCB
    /// is told, and the sprite is unlocked one second later.
    /// </summary>
    public IEnumerator processChangeShapeRoutine(float delay = 1f)
    {
        if (orgDataobj == null)
        {
            yield return new WaitForSeconds(delay);

            becomeInvincible(false);
            deactivate();
            stop();

            orgDataobj = dataobj;

            playSmokeAnimation(true);
            yield return new WaitForSeconds(0.5f);

            // Humans and Angels become Orc, and every other type becomes Bat.
            Monster.Type newType = (dataobj.isHuman(false) || dataobj.type == Monster.Type.Angel) ? Monster.Type.Orc : Monster.Type.Bat;

            dataobj = new Monster();
            dataobj.initWithType(newType, true);
            dataobj.assignLevel(orgDataobj.level);
            dataobj.workingPotion = orgDataobj.workingPotion;
            GameData.instance.unlockCreatureType(newType);

            // HP and MP carry over as fractions. Example: 30 of 120 HP is 25%, so a new form with
            // 80 max HP starts at 20.
            float hpPercent = (float)orgDataobj.hp / (float)orgDataobj.maxHp;
            float mpPercent = (float)orgDataobj.mp / (float)orgDataobj.maxMp;

            dataobj.hp = Mathf.RoundToInt(dataobj.maxHp * hpPercent);
            dataobj.mp = Mathf.RoundToInt(dataobj.maxMp * mpPercent);

            restoreSprites();

            if (isAlive())
            {
                stand();
            }
            else
            {
                die(true);
            }

            initSortingOrder();

            if (onTransformCB != null)
                onTransformCB(this);

            yield return new WaitForSeconds(1f);

            becomeNonInvincible(false);
            shouldReactivate();
        }
        else
        {
            logWarning("the monster has already been changed shape...");
        }
    }

    /// <summary>
    /// Clears bTransform at once, and a dead sprite is restored with no delay.
    /// </summary>
    public void restoreShape(float delay = 1f)
    {
        bTransform = false;

        if (!isAlive())
            delay = 0f;

        StartCoroutine(processRestoreShapeRoutine(delay));
    }

    /// <summary>
    /// Reverses processChangeShapeRoutine. The transformed form's HP and MP percentages are written
    /// back onto the stored original before it becomes dataobj again. orgDataobj is then cleared so
    /// another change can happen. With no stored original it only logs.
    /// </summary>
    public IEnumerator processRestoreShapeRoutine(float delay = 1f)
    {
        if (orgDataobj != null)
        {
            yield return new WaitForSeconds(delay);

            becomeInvincible(false);
            deactivate();
            stop();

            float hpPercent = (float)dataobj.hp / (float)dataobj.maxHp;
            float mpPercent = (float)dataobj.mp / (float)dataobj.maxMp;

            orgDataobj.hp = Mathf.RoundToInt(orgDataobj.maxHp * hpPercent);
            orgDataobj.mp = Mathf.RoundToInt(orgDataobj.maxMp * mpPercent);

            dataobj = orgDataobj;
            orgDataobj = null;

            playSmokeAnimation(true);

            restoreSprites();

            if (isAlive())
            {
                stand();
            }
            else
            {
                die(true);
            }

            if (onTransformCB != null)
                onTransformCB(this);

            yield return new WaitForSeconds(1f);

            becomeNonInvincible(false);
            shouldReactivate();
        }
        else
        {
            logWarning("the monster has not been changed shape yet...");
        }
    }

    public void playAngelGuardianAnim()
    {
        StartCoroutine(processAngelGaurdianRoutine(1f));
    }

    /// <summary>
    /// Locks the sprite for about one second while a wings sprite is shown at its body position,
    /// with a sorting order four below the sprite's own.
    /// </summary>
    IEnumerator processAngelGaurdianRoutine(float delay = 1f)
    {
        yield return new WaitForSeconds(delay);

        becomeInvincible(false);
        deactivate();
        stop();

        Sprite sprite = Utils.getSpriteFromSheet("angel_wings", "main_atlas");
        Vector2 pos = getBodyPos();

        FlyingSprite fs = myScene.showFlyingSprite(sprite, pos, 1f, false, true);

        if (fs != null)
        {
            int sortingOrder = getSortingOrder() - 4;
            Utils.setSortingOrder(fs.gameObject, sortingOrder);
        }

        playSoundEffect("angel_guardian");

        yield return new WaitForSeconds(1f);

        becomeNonInvincible(false);
        shouldReactivate();
    }

    #endregion

    #region resurrect

    /// <summary>
    /// Calls stopAutoDestoryRoutine before scheduling the revival coroutine.
    /// </summary>
    public void resurrect(int restoreHP, float delay = 2f)
    {
        stopAutoDestoryRoutine();
        StartCoroutine(processResurrectRoutine(restoreHP, delay));
    }

    /// <summary>
    /// restoreHP replaces HP outright, after dataobj.restoreAttributesAndCondition has run, rather
    /// than being added to it. The sprite stays locked for 1.3 seconds in all while the animation
    /// plays.
    /// </summary>
    IEnumerator processResurrectRoutine(int restoreHP, float delay)
    {
        yield return new WaitForSeconds(delay);

        if (restoreHP == 0)
        {
            logWarning("restoreHP is zero!");
        }

        if (isValid)
        {
            becomeInvincible(false);

            deactivate();
            stop();
            hideHealthBar(false);

            dataobj.restoreAttributesAndCondition();
            dataobj.hp = restoreHP;

            // The animation's order is taken from the dead sprite's order, with
            // SORTING_ORDER_OFFSET_DEAD removed and 100 added.
            int order = getSortingOrder() - SORTING_ORDER_OFFSET_DEAD + 100;

            playResurrectAnimation(transform.position, order);
            yield return new WaitForSeconds(0.3f);

            stand();

            initSortingOrder();

            // Charger enemies go straight back to running after they stand up.
            if (dataobj.enemyType == Monster.EnemyType.Charger)
            {
                running();
            }

            yield return new WaitForSeconds(1f);

            becomeNonInvincible(false);
            shouldReactivate();
        }
    }

    /// <summary>
    /// Loads and instantiates the resurrect prefab under the current scene's effect layer, 0.97
    /// above pos, with the given sorting order, and plays the sound. If the prefab cannot be loaded
    /// it only logs. With neither scene set, the parent is null and the object sits at the scene
    /// root.
    /// </summary>
    public void playResurrectAnimation(Vector2 pos, int sortingOrder)
    {
        GameObject prefab = Resources.Load("Prefabs/anim_resurrect_prefab", typeof(GameObject)) as GameObject;

        if (prefab != null)
        {
            GameObject animObject = GameObject.Instantiate(prefab) as GameObject;

            Transform parent = null;

            if (adventureScene != null)
                parent = adventureScene.getEffectLayer();
            else if (arenaScene != null)
                parent = arenaScene.getEffectLayer();

            animObject.transform.SetParent(parent);

            animObject.name = "Resurrect Animation";

            pos.y += 0.97f;
            animObject.transform.position = pos;

            Utils.setSortingOrder(animObject, sortingOrder);

            SoundManager.play("resurrect");
        }
        else
        {
            logWarning("cannot get the prefab data!");
        }
    }

    #endregion

    #region summon ghosts

    /// <summary>
    /// Works only in adventure scenes. It takes at most the first two hostiles, with the player
    /// left out, that are alive and neither fake, summoned nor transformed. The scene then creates
    /// ghosts from them with a duration of 20. Other scenes get null.
    /// </summary>
    public List<MonsterSprite> summonGhosts()
    {
        log("############## summonGhosts");

        if (adventureScene != null)
        {
            int duration = 20;

            List<MonsterSprite> tmp = getHostileTargets();

            List<MonsterSprite> tmp2 = new List<MonsterSprite>();
            foreach (MonsterSprite ms in tmp)
            {
                if (ms.isAlive() && !ms.bFake && !ms.bSummoned && !ms.bTransform)
                {
                    tmp2.Add(ms);

                    if (tmp2.Count >= 2)
                        break;
                }
            }

            return adventureScene.createGhosts(this, tmp2, duration);

        }

        return null;
    }

    #endregion

    #region createIllusions

    /// <summary>
    /// Passes the request to whichever scene is present, checking adventure first, and returns null
    /// in any other scene.
    /// </summary>
    public List<MonsterSprite> createIllusions(int count, float hpFactor, int duration)
    {
        if (adventureScene != null)
        {
            return adventureScene.createIllusions(this, count, hpFactor, duration);
        }
        else if (arenaScene != null)
        {
            return arenaScene.createIllusions(this, count, hpFactor, duration);
        }

        return null;
    }

    #endregion

    #region others

    // shoud only be called for player and ally
    public void savePositionInShop()
    {
        // Stores the world position in the data object so that loadPositionInShop can put it back
        // later.
        if (isValid)
        {
            if (dataobj != null)
            {
                dataobj.shopPosition = transform.position;
            }
        }
    }

    // shoud only be called for player and ally
    public virtual void loadPositionInShop()
    {
        if (isValid)
        {
            if (dataobj != null)
            {
                Vector3 shopPosition = dataobj.shopPosition;

                // Every coordinate must be above -9000 for the saved position to be used. A stored
                // value at or below that on any axis leaves the sprite where it is.
                if (shopPosition.x > -9000 && shopPosition.y > -9000 && shopPosition.z > -9000)
                    transform.position = shopPosition;
            }
        }
    }

    #endregion
}
