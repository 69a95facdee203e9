/*
 * A timed status effect on one monster. affectMonster starts the effect's visuals, sounds, speed
 * and control changes, and unaffectMonster reverses them when it ends. decreseRemainTime counts
 * down once per call and reports expiry. owner and ownerSprite must both be set first; otherwise
 * both methods only log a warning. The static tables classify types as attribute-changing or
 * stackable and give default durations. Some attribute effects call owner.feedAttr(1f, true) when
 * they start or end.
 */
using UnityEngine;
using System;


public class Effect {

	public enum Type {
		Unknown				= 0,
		RestoreHp			= 1,
		Berserk				= 2,
		Invisible			= 3,
		WarRoar				= 4,
		Fragile				= 5,
		Taunt				= 6,
		MightyAura			= 7,
		DodgeAura			= 8,
		SpeedAura			= 9,
		Anger				= 10,
		Bloodlust			= 11,
		Fear				= 12,
		Stunned				= 13,
		Chaos				= 14,
		Curse				= 15,
		BreakArmor			= 16,
		Slow				= 17,
		IncrCon				= 18,
		IncrStr				= 19,
		IncrDex				= 20,
		IncrInt				= 21,
		DecrCon				= 22,
		DecrStr				= 23,
		DecrDex				= 24,
		DecrInt				= 25,
		TotemHealing		= 26,
		TotemRestoreMp		= 27,
		TotemPowerUp		= 28,
		Frozen				= 29,
		Poison				= 30
	}
	
	public const int CHANGE_ATTR_DURATION = 3;

	public Effect.Type type;
	public int remainTime;
	public int workingPoints; // AttrPoints for Type.Anger and Type.Bloodlust
	
	public Monster owner;
	public MonsterSprite ownerSprite;
	
	public Effect ()
	{
	}
	
	public static Effect getInstance(Effect.Type type, int remainTime, int workingPoints)
	{
		Effect instance = new Effect();
		instance.type = type;
		instance.remainTime = remainTime;
		instance.workingPoints = workingPoints;
		return instance;
	}
	
	public override string ToString()
	{
		return "[Effect: " + this.type + "] remainTime: " + this.remainTime + ", workingPoints: " + this.workingPoints + ", owner: " + owner.getName();
	}
	
	/// <summary>
	/// Stops the current action, returns the sprite to standing, drops its attraction and schedules
	/// the next action with no delay. Fear, Stunned and Frozen use this.
	/// </summary>
	public void stopOwnerActionImmediately()
	{
		this.ownerSprite.stop();
		this.ownerSprite.stand();
		this.ownerSprite.unattract();
		this.ownerSprite.reProcessNextActionRoutine(0f);
	}
	
	/// <summary>
	/// The sprite must also be active in the hierarchy. If it is inactive, the same warning is
	/// logged and nothing is drawn. Effect sprites are created under the type's name, which
	/// unaffectMonster later removes by that same name.
	/// </summary>
	public void updateOwnerDisplay()
	{
		if ( this.owner != null && this.ownerSprite != null && this.ownerSprite.gameObject.activeInHierarchy )
		{
			switch (this.type)
			{
			case Effect.Type.Berserk:
				this.owner.tmpDisplayColor = new Color32(255,90,32,255);
				this.ownerSprite.restoreSprites();
				break;
			case Effect.Type.Invisible:
				this.ownerSprite.setOpacity(0.3f);
				this.ownerSprite.restoreSprites();
				break;
			case Effect.Type.WarRoar:
				this.ownerSprite.createEffect1Animation(this.type.ToString(), new Color32(254,73,24,160) );
				this.ownerSprite.playAttackUpEffect();
				break;
			case Effect.Type.MightyAura:
				this.ownerSprite.createAuraAnimation(this.type.ToString(), new Color32(254,73,24,160) );
				break;
			case Effect.Type.DodgeAura:
				this.ownerSprite.createAuraAnimation(this.type.ToString(), new Color32(24,254,254,160) );
				break;
			case Effect.Type.SpeedAura:
				this.ownerSprite.createAuraAnimation(this.type.ToString(), new Color32(246,207,81,160) );
				break;
			case Effect.Type.Fear:
				this.ownerSprite.createFearAnimation(this.type.ToString());
				break;
			case Effect.Type.Stunned:
				this.ownerSprite.createStunnedAnimation(this.type.ToString());
				break;
			case Effect.Type.Chaos:
				this.ownerSprite.createChaosAnimation(this.type.ToString());
				break;
			case Effect.Type.Fragile:
				this.ownerSprite.createFragileAnimation(this.type.ToString());
				break;
			case Effect.Type.Taunt:
				this.ownerSprite.createTauntAnimation(this.type.ToString());
				break;
			case Effect.Type.Curse:
				this.ownerSprite.createCurseAnimation(this.type.ToString());
				break;
			case Effect.Type.Slow:
				this.ownerSprite.createSlowAnimation(this.type.ToString());
				break;
			case Effect.Type.BreakArmor:
				this.ownerSprite.createFragileAnimation(this.type.ToString());
				break;
			case Effect.Type.TotemHealing:
				Vector2 offsetPos = new Vector2(0f, 0.2f);
				this.ownerSprite.createParticleEffect1(this.type.ToString(), offsetPos);
				break;
			case Effect.Type.Frozen:
				this.ownerSprite.playFrozenEffect();
				break;
			case Effect.Type.Poison:
				this.ownerSprite.playPoisionEffect();
				break;
			default:
				break;
			}
		}
		else
		{
			Utils.logWarning("owner or ownerSprite is null!");
		}
	}
	
	/// <summary>
	/// Visuals come first through updateOwnerDisplay, then the per-type gameplay side effects.
	/// </summary>
	public void affectMonster()
	{
		if ( this.owner != null && this.ownerSprite != null )
		{
			this.updateOwnerDisplay();
			
			switch (this.type)
			{
			case Effect.Type.Berserk:
				this.ownerSprite.initWalkSpeed();
				SoundManager.play("berserk");
				break;
			case Effect.Type.Invisible:
				SoundManager.play("become_invisible");
				break;
			case Effect.Type.SpeedAura:
				this.ownerSprite.initWalkSpeed();
				break;
			case Effect.Type.Anger:
				this.owner.feedAttr(1f, true);
				// The tint deepens with workingPoints: 10 points gives 0.8, which scales green and
				// blue by 0.8 and shifts the color toward red. 50 points removes green and blue
				// entirely.
				float redLevel = 1F - this.workingPoints / 50F;
				Color changedColor = this.owner.displayColor;
				changedColor.g *= redLevel;
				changedColor.b *= redLevel;
				this.owner.tmpDisplayColor = changedColor;
				this.ownerSprite.restoreSprites();
				break;
			case Effect.Type.Bloodlust:
				float redLevel2 = 1F - this.workingPoints / 50F;
				Color changedColor2 = this.owner.displayColor;
				changedColor2.g *= redLevel2;
				changedColor2.b *= redLevel2;
				this.owner.tmpDisplayColor = changedColor2;
				this.ownerSprite.restoreSprites();
				break;
			case Effect.Type.Fear:
				this.stopOwnerActionImmediately();
				this.ownerSprite.initWalkSpeed();
				SoundManager.play("fear");
				if ( this.ownerSprite is Player )
				{
					Player player = (Player)this.ownerSprite;
					player.makeUncontrollable();
				}
				break;
			case Effect.Type.Stunned:
				this.stopOwnerActionImmediately();
				SoundManager.play("stun");
				break;
			case Effect.Type.Frozen:
				this.stopOwnerActionImmediately();
				SoundManager.play("frozen", 0f, true);
				break;
			case Effect.Type.Chaos:
				SoundManager.play("chaos");
				if ( this.ownerSprite is Player )
				{
					Player player = (Player)this.ownerSprite;
					player.makeUncontrollable();
				}
				break;
			case Effect.Type.Slow:
				this.ownerSprite.initWalkSpeed();
				SoundManager.play("slow");
				break;
			default:
				break;
			}
		}
		else
		{
			Utils.logWarning("owner or ownerSprite is null!");
		}
	}
	
	/// <summary>
	/// Removes the effect sprite registered under the type's name. Color-changing effects reset
	/// tmpDisplayColor to an all-zero Color32.
	/// </summary>
	public void unaffectMonster()
	{
		if ( this.owner != null && this.ownerSprite != null )
		{
			this.ownerSprite.removeEffectSprite(this.type.ToString());
			
			switch (this.type)
			{
			case Effect.Type.Berserk:
				this.ownerSprite.initWalkSpeed();
				this.owner.tmpDisplayColor = new Color32(0,0,0,0);
				this.ownerSprite.restoreSprites();
				break;
			case Effect.Type.Invisible:
				this.ownerSprite.setOpacity(1F);
				this.ownerSprite.restoreSprites();
				break;
			case Effect.Type.SpeedAura:
			case Effect.Type.Slow:
				this.ownerSprite.initWalkSpeed();
				break;
			case Effect.Type.Anger:
				this.owner.feedAttr(1f, true);
				this.owner.tmpDisplayColor = new Color32(0,0,0,0);
				this.ownerSprite.restoreSprites();
				break;
			case Effect.Type.Bloodlust:
				this.owner.tmpDisplayColor = new Color32(0,0,0,0);
				this.ownerSprite.restoreSprites();
				break;
			case Effect.Type.Fear:
				this.ownerSprite.initWalkSpeed();
				if ( this.ownerSprite is Player )
				{
					Player player = (Player)this.ownerSprite;
					player.makeControllable();
				}
				break;
			case Effect.Type.Chaos:
				if ( this.ownerSprite is Player )
				{
					Player player = (Player)this.ownerSprite;
					player.makeControllable();
				}
				break;
			case Effect.Type.IncrCon:
				this.owner.feedAttr(1f, true);
				break;
			case Effect.Type.IncrStr:
				this.owner.feedAttr(1f, true);
				break;
			case Effect.Type.IncrDex:
				this.owner.feedAttr(1f, true);
				break;
			case Effect.Type.IncrInt:
				this.owner.feedAttr(1f, true);
				break;
			case Effect.Type.DecrCon:
				this.owner.feedAttr(1f, true);
				break;
			case Effect.Type.DecrStr:
				this.owner.feedAttr(1f, true);
				break;
			case Effect.Type.DecrDex:
				this.owner.feedAttr(1f, true);
				break;
			case Effect.Type.DecrInt:
				this.owner.feedAttr(1f, true);
				break;
			case Effect.Type.Frozen:
				// When the freeze ends, it deals 5–10% of max HP, scaled by ice resistance. For
				// example, maxHp 200 at 0.08 gives 16, and a resist factor of 0.5 brings that to
				// 8. The freeze count is then reset.
				float curse = Utils.randomWithin(0.05f, 0.1f);
				int frozenHurt = Mathf.RoundToInt(this.owner.maxHp * curse);
				float resistFactor = Monster.getResistFactor(this.owner.r_iceResist);
				frozenHurt = Mathf.RoundToInt(frozenHurt * resistFactor);
				this.ownerSprite.hurt(0, frozenHurt, null, false, false);
				this.ownerSprite.resetFreezeCount();
				break;
			case Effect.Type.Poison:
				this.ownerSprite.removePoisonEffect();
				break;
			default:
				break;
			}
		}
		else
		{
			Utils.logWarning("owner or ownerSprite is null!");
		}
	}
	
	public bool isWillAffectBasicAttribute()
	{
		return Effect.isWillAffectBasicAttribute(this.type);
	}
	
	public static bool isWillAffectBasicAttribute(Effect.Type aType)
	{
		bool isWillAffect = false;
		switch (aType)
		{
		case Effect.Type.Anger:
		case Effect.Type.IncrCon:
		case Effect.Type.IncrStr:
		case Effect.Type.IncrDex:
		case Effect.Type.IncrInt:
		case Effect.Type.DecrCon:
		case Effect.Type.DecrStr:
		case Effect.Type.DecrDex:
		case Effect.Type.DecrInt:
			isWillAffect = true;
			break;
		default:
			break;
		}
		return isWillAffect;
	}
	
	public bool isAbleToAccumulate()
	{
		return Effect.isAbleToAccumulate(this.type);
	}
	
	/// <summary>
	/// Unlike isWillAffectBasicAttribute, this list also includes Bloodlust and BreakArmor, but not
	/// Anger's display-only partner effects.
	/// </summary>
	public static bool isAbleToAccumulate(Effect.Type aType)
	{
		bool isAccumulatedAble = false;
		switch (aType)
		{
		case Effect.Type.Anger:
		case Effect.Type.Bloodlust:
		case Effect.Type.BreakArmor:
		case Effect.Type.IncrCon:
		case Effect.Type.IncrStr:
		case Effect.Type.IncrDex:
		case Effect.Type.IncrInt:
		case Effect.Type.DecrCon:
		case Effect.Type.DecrStr:
		case Effect.Type.DecrDex:
		case Effect.Type.DecrInt:
			isAccumulatedAble = true;
			break;
		default:
			break;
		}
		return isAccumulatedAble;
	}
	
	/// <summary>
	/// Returns true once the effect has expired. For Frozen, the disappear effect plays one call
	/// before expiry. With duration 4, successive calls leave 3, 2, 1 (effect plays) and then 0
	/// (returns true).
	/// </summary>
	public bool decreseRemainTime()
	{
		this.remainTime--;
		if ( this.remainTime <= 0 )
		{
			return true;
		}
		
		if (this.remainTime == 1 && this.type == Effect.Type.Frozen)
		{
			this.ownerSprite.playFrozenDisappearEffect();
			SoundManager.play("frozen_disappear", 0f, true);
		}
			
		return false;
	}
	
	public int getDefaultDuration()
	{
		return Effect.getDefaultDuration(this.type);
	}
	
	/// <summary>
	/// Types not listed here get 0.
	/// </summary>
	public static int getDefaultDuration(Effect.Type aType)
	{
		int duration = 0;
		switch (aType)
		{
		case Effect.Type.Stunned:
			duration = 2;
			break;
		case Effect.Type.Fear:
			duration = 3;
			break;
		case Effect.Type.Curse:
			duration = 5;
			break;
		case Effect.Type.BreakArmor:
			duration = 5;
			break;
		case Effect.Type.Slow:
			duration = 5;
			break;
		case Effect.Type.IncrCon:
		case Effect.Type.IncrStr:
		case Effect.Type.IncrDex:
		case Effect.Type.IncrInt:
		case Effect.Type.DecrCon:
		case Effect.Type.DecrStr:
		case Effect.Type.DecrDex:
		case Effect.Type.DecrInt:
			duration = 3;
			break;
		case Effect.Type.Frozen:
			duration = 4;
			break;
		case Effect.Type.Poison:
			duration = 10;
			break;
		default:
			break;
		}
		return duration;
	}
}
